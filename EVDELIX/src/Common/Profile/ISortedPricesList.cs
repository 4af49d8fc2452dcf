/*
 * Contract for a collection of values indexed by price. Each entry can be reached either by a
 * double price or by an int tick key, and Keys, KeysPrices and Values are exposed as arrays.
 * Highest and lowest price, key and value are available directly. Iterators start from a price, a
 * tick or either end, and callers walk up or down with the HasHigher/GetHigher and
 * HasLower/GetLower pairs. Entries can be removed by key, value, index, predicate or price bound.
 */
using System;
using System.Collections.Generic;

namespace EVDELIX.Common.Profile
{
    internal interface ISortedPricesList<TValue> : IEnumerable<TValue>
    {
        int Count { get; }
        int Size { get; }

        int[] Keys { get; }
        double[] KeysPrices { get; }

        TValue[] Values { get; }

        double HighestPrice { get; }
        double LowestPrice { get; }

        int HighestKey { get; }
        int LowestKey { get; }

        TValue HighestValue { get; }
        TValue LowestValue { get; }

        /// <summary>
        /// The two indexers differ only by argument type: a double is taken as a price and an int
        /// as a tick. By C# overload rules, list[5] binds to the tick indexer and list[5.0] to the
        /// price one.
        /// </summary>
        TValue this[double price] { get; set; }
        TValue this[int tick] { get; set; }

        ProfileIterator<TValue> CreateIterator(double price);
        ProfileIterator<TValue> CreateIterator(int tick);
        ProfileIterator<TValue> CreateStartLowIterator();
        ProfileIterator<TValue> CreateStartHighIterator();
        ProfileIterator<TValue> CreateLowestIterator();
        ProfileIterator<TValue> CreateHighestIterator();

        bool HasHigher(ProfileIterator<TValue> current);
        bool HasNextHigher(ProfileIterator<TValue> current);

        bool HasLower(ProfileIterator<TValue> current);
        bool HasNextLower(ProfileIterator<TValue> current);

        ProfileIterator<TValue> GetHigher(ProfileIterator<TValue> current);
        ProfileIterator<TValue> GetLower(ProfileIterator<TValue> current);

        /// <summary>
        /// Every keyed operation from here down has a price (double) overload and a tick (int)
        /// overload, resolved the same way as the indexers.
        /// </summary>
        TValue GetOrAdd(double price, TValue value);
        TValue GetOrAdd(int tick, TValue value);

        bool TryGetValue(double price, out TValue value);
        bool TryGetValue(int tick, out TValue value);

        void Clear();

        void Add(double price, TValue value);
        void Add(int tick, TValue value);

        bool TryAdd(double price, TValue value);
        bool TryAdd(int tick, TValue value);

        bool Remove(double price);
        bool Remove(int tick);
        bool Remove(TValue value);
        bool RemoveAt(int index);

        bool TryRemove(double price, out TValue value);
        bool TryRemove(int tick, out TValue value);

        void RemoveWhere(Func<TValue, bool> predicate);

        /// <summary>
        /// RemoveBelow, RemoveAbove and RemoveOutsideOfRange trim by bound, in either key form.
        /// </summary>
        void RemoveBelow(double price);
        void RemoveBelow(int tick);

        void RemoveAbove(double price);
        void RemoveAbove(int tick);

        void RemoveOutsideOfRange(double low, double high);
        void RemoveOutsideOfRange(int low, int high);
    }
}
