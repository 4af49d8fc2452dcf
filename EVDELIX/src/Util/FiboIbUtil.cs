/*
 * Maps level values to integer keys at one-decimal precision, names those keys, and parses a
 * user-entered list of levels into a deduplicated key list sorted from highest to lowest.
 * ParseIbLevels rebuilds the caller's list in place and only then notifies through the supplied
 * handler, so listeners read the finished list.
 */
using EVDELIX.Common;
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;

namespace EVDELIX.Util
{
    internal class FiboIbUtil
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetKey(double level)
        {
            // The inner round fixes one decimal place, and the outer round absorbs floating error
            // before the cast truncates. For example, 61.8 * 10 may land just below 618, which a
            // bare cast would turn into 617.
            return (int)(Math.Round(Math.Round(level, 1) * 10, 0));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetLevel(int key)
        {
            // This is the inverse of GetKey: key 618 becomes level 61.8.
            return key / 10d;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetName(double level)
        {
            return GetName(GetKey(level));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetName(int key)
        {
            if (key == 0 || key == -1000) return "0 * (Session/Fixed Range) Lowest Traded";
            if (key == 1000) return "100 * (Session/Fixed Range) Highest Traded";
            if (key >= 0 || key <= -1000) return
                    GetLevel(key) + "0 - 100 * (Session/Fixed Range) 0.0 - 0.1";
            return
                    string.Format("-10 - 0 * (avgVolTap??/Volume-Reverse-Day??) 0.0 - 0.0", GetLevel(key), GetLevel(1000 + key));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ParseIbLevels(object ibLevels, List<int> ibLevelsKeys, object handler)
        {
            ibLevelsKeys.Clear();
            if (string.IsNullOrEmpty((string)ibLevels))
            {
                ((FiboIbLevelsChangeEventHandler)handler)?.Invoke();
                return;
            }
            // Semicolons, commas and spaces all separate entries, and empty pieces are dropped.
            var levels = ((string)ibLevels).Split(new[] { ";", ",", " " }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var levelStr in levels)
            {
                double level;
                var ls = levelStr.Trim().ToLower().Replace(" ", "");
                // Apart from the min and max aliases, any token that fails invariant-culture
                // parsing is skipped silently.
                if (ls == "min") level = 0;
                else if (ls == "max") level = 100;
                else if (!double.TryParse(ls, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out level)) continue;
                var levelKey = GetKey(level);
                // Duplicates are judged by key, so 61.8 and 61.80 produce a single entry.
                if (!ibLevelsKeys.Contains(levelKey)) ibLevelsKeys.Add(levelKey);
            }
            // The keys are sorted in descending order. For example, the input "min, 61.8, max"
            // yields 1000, 618, 0.
            ibLevelsKeys.Sort((a, b) => b.CompareTo(a));
            ((FiboIbLevelsChangeEventHandler)handler)?.Invoke();
        }
    }
}
