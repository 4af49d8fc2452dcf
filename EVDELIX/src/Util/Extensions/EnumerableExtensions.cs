using System;
using System.Collections.Generic;
using System.Linq;

namespace EVDELIX.Util.Extensions
{
    /// <summary>
    /// Extension methods for IEnumerable objects
    /// </summary>
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Provides an enumerable sequence with the last N elements from a sequence,
        /// or all of its elements when the sequence is shorter than N
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> source, int takeCount = 1)
        {
            // The argument checks run only when enumeration starts, because this is an iterator
            // method.
            if (source == null)
                throw new ArgumentNullException("source");
            if (takeCount < 0)
                throw new ArgumentOutOfRangeException("takeCount", "The count may not be negative.");
            if (takeCount == 0)
                yield break;

            // A ring buffer of takeCount items keeps memory bounded no matter how long the source
            // is, and the source is enumerated once.
            T[] buffer = new T[takeCount];
            int count = 0;
            var n = 0;
            foreach (var item in source)
            {
                buffer[n] = item;
                // n always points at the oldest kept item, which is the next slot to overwrite.
                n = (n + 1) % takeCount;
                count++;
            }
            // For a short source the buffer was never wrapped, so items sit in order from index 0.
            // For example, 3 items with takeCount 5 gives takeCount 3 and n 0.
            if (count < takeCount)
            {
                takeCount = count;
                n = 0;
            }

            // We have to return the elements in the right order (from n to takeCount, then from 0 to n-1
            for (int i = 0; i < takeCount; i++)
                yield return buffer[(n + i) % takeCount];
        }

        /// <summary>
        /// Get the list of indexes for each of the values provided that appear in the sequence
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int[] GetIndexesOf<T>(this IEnumerable<T> source, params T[] values)
        {
            // A null or empty source or value list gives an empty array, not an array of -1
            // values.
            if (source == null || !source.Any() || values == null || !values.Any()) return new int[] { };

            // The source is copied once so that every lookup scans the same snapshot.
            var sourceArray = source.ToArray();
            var indexArray = new int[values.Length];

            for (int valIndex = 0; valIndex < indexArray.Length; valIndex++)
                indexArray[valIndex] = Array.IndexOf(sourceArray, values[valIndex]);

            return indexArray;
        }

        public static bool IsNullOrEmpty(this System.Collections.IEnumerable source)
        {
            return source == null || !source.GetEnumerator().MoveNext();
        }
    }
}
