/*
 * Turns a key into a braced token and pairs that token with values as Placeholder objects.
 */
using System;

namespace EVDELIX.Common
{
    internal class PlaceholderCreator
    {
        public string Holder { get; private set; }
        public PlaceholderCreator(string holder)
        {
            if (string.IsNullOrEmpty(holder))
                throw new ArgumentException("holder = null");
            // For example, "name" becomes "{name}".
            Holder = string.Format("{{{0}}}", holder);
        }
        public Placeholder Create(object value) { return new Placeholder(Holder, value); }
    }
}
