/*
 * Supplies small string helpers, mostly on object receivers that are cast to string first:
 * case-insensitive membership tests, an empty check and a string.Format shorthand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EVDELIX.Util.Extensions
{
    internal static class StringExtensions
    {
        public static bool IsIn(this object str, IEnumerable<string> values)
        {
            string text = (string)str;
            // Lowercasing both sides makes "ABC" match "abc". An empty list returns false without
            // ever touching text.
            return values.Any(x => x.ToLower() == text.ToLower());
        }

        public static bool IsIn(this object str, params string[] values)
        {
            string text = (string)str;
            return values.Any(x => x.ToLower() == text.ToLower());
        }

        public static bool IsEmpty(this object text)
        {
            return ((string)text).Length == 0;
        }

        public static string ToFormat(this string format, params object[] args) => string.Format(format, args);
    }
}
