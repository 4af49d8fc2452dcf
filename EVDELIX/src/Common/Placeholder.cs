/*
 * Substitutes each placeholder's token in a format string with its value's text, one placeholder
 * after another in collection order.
 */
namespace EVDELIX.Common
{
    using System.Collections.Generic;

    internal class Placeholder
    {
        public string Holder { get; private set; }

        public object Value { get; private set; }

        public Placeholder(string holder, object value)
        {
            this.Holder = holder;
            this.Value = value;
        }

        /// <summary>
        /// Replaces the specified format.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="placeholders">The placeholders.</param>
        /// <returns></returns>
        public static string Replace(object format, ICollection<Placeholder> placeholders)
        {
            // A null or empty format yields an empty string, while a format that is not a string
            // makes the cast throw.
            if (string.IsNullOrEmpty((string)format))
            {
                return string.Empty;
            }

            if (placeholders == null || placeholders.Count == 0)
            {
                return (string)format;
            }

            string s = (string)format;

            // Each pass works on the previous result, so a value that contains a later token is
            // itself replaced.
            foreach (Placeholder placeholder in placeholders)
            {
                // A null value is replaced with the String_Empty resource text.
                s = s.Replace(placeholder.Holder, placeholder.Value == null ? Properties.Resources.String_Empty : placeholder.Value.ToString());
            }

            return s;
        }
    }
}
