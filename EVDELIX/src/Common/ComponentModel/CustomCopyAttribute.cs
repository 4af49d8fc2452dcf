/*
 * Attribute carrying a single flag, IsGenericCopy, which is true unless false is passed to the
 * constructor.
 */
using System;

namespace EVDELIX.Common.ComponentModel
{
    internal class CustomCopyAttribute : System.Attribute
    {
        private bool isGenericCopy = true;

        public bool IsGenericCopy => isGenericCopy;

        public CustomCopyAttribute(bool genericCopy = true)
        {
            isGenericCopy = genericCopy;
        }
    }
}
