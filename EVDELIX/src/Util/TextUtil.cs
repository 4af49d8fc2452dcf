/*
 * Compares text to a pattern without regard to case, and returns false when either one is null or
 * empty.
 */
#region Using Declarations

using System;
using System.Text.RegularExpressions;

#endregion

namespace EVDELIX.Util
{
	internal static class TextUtil
	{
        public static bool Matches(object text, object expected, TextComparator comparator = TextComparator.RegExp)
        {
            if (string.IsNullOrEmpty((string)text)) return false;
            if (string.IsNullOrEmpty((string)expected)) return false;

            string value = ((string)text).ToLower();
            string pattern = ((string)expected).ToLower();

            // RegExp mode only builds a regex when the pattern has a '*'. For example, "ab*"
            // becomes "^ab.*$", so "ABC1", lowered to "abc1", matches. Without a '*' the text must
            // equal the pattern exactly.
            if (comparator == TextComparator.RegExp && !pattern.Contains("*")) comparator = TextComparator.Equals;

            switch (comparator)
            {
                case TextComparator.Equals: return value.Equals(pattern);
                case TextComparator.Contains: return value.Contains(pattern);
                case TextComparator.StartsWith: return value.StartsWith(pattern);
                case TextComparator.EndsWith: return value.EndsWith(pattern);
                case TextComparator.RegExp: return Regex.IsMatch(value, "^" + pattern.Replace("*", ".*") + "$");
            }
            return false;
        }
    }
}
