using System;
using System.Collections.Generic;
using System.Linq;

using EVDELIX.Core;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Common.Profile
{
    /// <summary>
    /// A list of values sorted by price, keyed in ticks of the <see cref="Engine"/>'s instrument.
    /// </summary>
    internal class SortedPricesList<TValue> : CopyableObjectBase, ISortedPricesList<TValue>, IEnumerable<TValue>
    {
        #region Fields and Properties

        protected SortedList<int, TValue> prices = new SortedList<int, TValue>();

        public IEngine Engine { get; private set; }

        /// <summary>
        /// This returns a snapshot copy, so later changes to the profile are not reflected in it.
        /// </summary>
        public int[] Keys => prices.Keys.ToArray();
        /// <summary>
        /// Each call converts every key to a price and allocates a new array.
        /// </summary>
        public double[] KeysPrices => prices.Keys.Select(x => Engine.InstrumentPrice.ToPrice(x)).ToArray();  // NO PERF
        public TValue[] Values => prices.Values.ToArray();

        /// <summary>
        /// The amount of prices blocks contained in this profile.
        /// </summary>
        public int Count => prices.Count;

        /// <summary>
        /// How many ticks this <see cref="SortedPricesList{TValue}"/> spans across.
        /// </summary>
        public int Size => Count == 0 ? 0 : (HighestKey - LowestKey) + 1;

        /// <summary>
        /// The highest value contained in this <see cref="SortedPricesList{TValue}"/>.
        /// </summary>
        public TValue HighestValue => prices.Count == 0 ? default : prices.Values[prices.Count - 1];

        /// <summary>
        /// The lowest value contained in this <see cref="SortedPricesList{TValue}"/>.
        /// </summary>
        public TValue LowestValue => prices.Count == 0 ? default : prices.Values[0];

        /// <summary>
        /// The highest price key contained in this <see cref="SortedPricesList{TValue}"/>.
        /// </summary>
        public double HighestPrice =>
            prices.Count == 0 ?
            throw new InvalidOperationException("Unable to find a price because there are no prices") :
            Engine.InstrumentPrice.ToPrice(HighestKey);

        /// <summary>
        /// The lowest price key contained in this <see cref="SortedPricesList{TValue}"/>.
        /// </summary>
        public double LowestPrice =>
            prices.Count == 0 ?
            throw new InvalidOperationException("Unable to find a price because there are no prices") :
            Engine.InstrumentPrice.ToPrice(LowestKey);

        /// <summary>
        /// The highest tick key contained in this <see cref="SortedPricesList{TValue}"/>.
        /// </summary>
        public int HighestKey =>
            prices.Count == 0 ?
            throw new InvalidOperationException("Unable to find a tick because there are no ticks") :
            prices.Keys[prices.Count - 1];

        /// <summary>
        /// The lowest tick key contained in this <see cref="SortedPricesList{TValue}"/>.
        /// </summary>
        public int LowestKey =>
            prices.Count == 0 ?
            throw new InvalidOperationException("Unable to find a tick because there are no ticks") :
            prices.Keys[0];

        /// <summary>
        /// The price is converted to whole ticks, so two prices that map to the same tick read and
        /// write the same block.
        /// </summary>
        public TValue this[double price]
        {
            get => this[Engine.InstrumentPrice.ToTicks(price)];
            set => this[Engine.InstrumentPrice.ToTicks(price)] = value;
        }

        public TValue this[int tick]
        {
            // A missing tick reads as default rather than throwing, so a stored default value
            // cannot be told apart from an absent one. Use TryGetValue when that matters.
            get => prices.ContainsKey(tick) ? prices[tick] : default;
            // Assigning adds the tick if it is absent and overwrites it otherwise, unlike Add,
            // which throws on a duplicate.
            set => prices.AddOrUpdate(tick, value);
        }

        #endregion

        public SortedPricesList(IEngine engine = null) { Engine = engine; }

        public SortedPricesList(SortedPricesList<TValue> other) : base(other) { }

        internal override void Free()
        {
            // The blocks are released before the fields are nulled. After Free, any member that
            // touches prices or Engine throws.
            Disposer.FreeDictionary(prices, null, null);

            Engine = null;
            prices = null;
            base.Free();
        }

        protected override bool onCopyFrom(object other)
        {
            if (!base.onCopyFrom(other))
                return false;

            var p = other as SortedPricesList<TValue>;

            // The current blocks are cleared before the new list replaces them.
            Clear();

            // The copy uses the same engine, so prices convert to the same ticks as in the source.
            Engine = p.Engine;

            // A new SortedList is built from the other list's entries, so adding or removing keys
            // here does not affect the source. Reference-type values are still shared by both
            // lists.
            prices = new SortedList<int, TValue>(p.prices);

            return true;
        }

        #region Methods

        #region CreateIterator(price) / GetHigher(iterator) / GetLower(iterator)

        /// <summary>
        /// Returns an iterator starting at the given parameter.
        /// Returns null in the case of an empty profile.
        /// </summary>
        /// <param name="price">The price to search</param>
        public ProfileIterator<TValue> CreateIterator(double price) =>
            CreateIterator(Engine.InstrumentPrice.ToTicks(price));

        /// <summary>
        /// Returns an iterator starting at the given parameter.
        /// Returns null in the case of an empty profile.
        /// </summary>
        /// <param name="tick">The price in ticks to search</param>
        public ProfileIterator<TValue> CreateIterator(int tick)
        {
            if (Count == 0) return null;

            // IndexOf on the key list finds exact matches only. A tick between stored keys gives
            // an invalid iterator (index -1) that still remembers the tick, so Get/Has Higher and
            // Lower can search outward from it.
            int index = prices.Keys.IndexOf(tick);

            //If the price IS contained
            if (index >= 0 && index < Count)
                return new ProfileIterator<TValue>(index, prices.Keys[index], prices.Values[index]);

            //If the price is NOT contained
            return new ProfileIterator<TValue>(-1, tick, default);
        }

        /// <summary>
        /// Creates an iterator that starts at the lowest point
        /// where it would make sense to iterate from.
        /// </summary>
        public ProfileIterator<TValue> CreateStartLowIterator()
        {
            if (Count == 0) return null;
            // The iterator is placed one tick below the lowest key with index -1, so it is
            // invalid. The first GetHigher call then lands on the lowest stored block instead of
            // skipping it.
            return new ProfileIterator<TValue>(-1, prices.Keys[0] - 1, default);
        }

        /// <summary>
        /// Creates an iterator that starts at the highest point
        /// where it would make sense to iterate from.
        /// </summary>
        public ProfileIterator<TValue> CreateStartHighIterator()
        {
            if (Count == 0) return null;
            // This is the same idea for the top. The iterator sits one tick above the highest key,
            // so the first GetLower call returns the highest stored block.
            return new ProfileIterator<TValue>(-1, prices.Keys[prices.Count - 1] + 1, default);
        }

        /// <summary>
        /// Creates an iterator that starts at the lowest point
        /// where a value is contained in this profile.
        /// </summary>
        public ProfileIterator<TValue> CreateLowestIterator()
        {
            if (Count == 0) return null;
            return new ProfileIterator<TValue>(0, prices.Keys[0], prices.Values[0]);
        }

        /// <summary>
        /// Creates an iterator that starts at the highest point
        /// where a value is contained in this profile.
        /// </summary>
        public ProfileIterator<TValue> CreateHighestIterator()
        {
            // When the list is empty this is -1, but the count check below returns before the
            // index is used.
            int index = prices.Count - 1;
            if (Count == 0) return null;
            return new ProfileIterator<TValue>(index, prices.Keys[index], prices.Values[index]);
        }

        /// <summary>
        /// Indicates whether this profile can move up in price.
        /// </summary>
        /// <param name="current">The current iterator.</param>
        public bool HasHigher(ProfileIterator<TValue> current)
        {
            if (current == null) return false;
            // An invalid iterator sits between stored keys, so its next index is found by
            // searching for the first key above its tick rather than stepping from its index. For
            // example, with keys 10, 12 and 15 and an iterator at tick 11, this gives index 1
            // (tick 12).
            var value = current.IsValid ? (current.Index + 1) : IndexOfFirstHigherKey(current.Tick);
            return value >= 0 && value < Count;
        }

        /// <summary>
        /// Indicates whether this profile can move up in price on the next tick.
        /// </summary>
        /// <param name="current">The current iterator.</param>
        public bool HasNextHigher(ProfileIterator<TValue> current)
        {
            if (current == null) return false;
            var value = current.IsValid ? (current.Index + 1) : IndexOfFirstHigherKey(current.Tick);
            // This is true only when the next stored key is exactly one tick above the iterator.
            // With keys 10 and 12, stepping up from 10 fails because 11 is missing, even though
            // HasHigher would succeed.
            return value >= 0 && value < Count && prices.Keys[value] == current.Tick + 1;
        }

        /// <summary>
        /// Indicates whether this profile can move down in price.
        /// </summary>
        /// <param name="current">The current iterator.</param>
        public bool HasLower(ProfileIterator<TValue> current)
        {
            if (current == null) return false;
            // An invalid iterator finds its lower neighbour by searching from the top for the
            // first key below its tick. A valid one just steps back one index.
            var value = current.IsValid ? (current.Index - 1) : IndexOfFirstLowerKey(current.Tick);
            return value >= 0 && value < Count;
        }

        /// <summary>
        /// Indicates whether this profile can move down in price on the next tick.
        /// </summary>
        /// <param name="current">The current iterator.</param>
        public bool HasNextLower(ProfileIterator<TValue> current)
        {
            if (current == null) return false;
            var value = current.IsValid ? (current.Index - 1) : IndexOfFirstLowerKey(current.Tick);
            // This mirrors HasNextHigher going down. The key below must be exactly one tick under
            // the iterator's tick, so a gap in the stored ticks ends a run of adjacent blocks.
            return value >= 0 && value < Count && prices.Keys[value] == current.Tick - 1;
        }

        /// <summary>
        /// Attempts to retrieve the next price going upwards.
        /// </summary>
        /// <param name="current">The current iterator.</param>
        /// <returns>An iterator if a higher price is found, otherwise <see langword="null"/>.</returns>
        public ProfileIterator<TValue> GetHigher(ProfileIterator<TValue> current)
        {
            if (current == null) return null;
            // A valid iterator's index is trusted as-is. If blocks are added or removed after the
            // iterator was made, the index may point at a different tick than the one it holds.
            var index = current.IsValid ? (current.Index + 1) : IndexOfFirstHigherKey(current.Tick);
            if (index >= 0 && index < prices.Count)
                return new ProfileIterator<TValue>(index, prices.Keys[index], prices.Values[index]);
            return null;
        }

        /// <summary>
        /// Attempts to retrieve the next price going downwards.
        /// </summary>
        /// <param name="current">The current iterator.</param>
        /// <returns>An iterator if a lower price is found, otherwise <see langword="null"/>.</returns>
        public ProfileIterator<TValue> GetLower(ProfileIterator<TValue> current)
        {
            if (current == null) return null;
            var index = current.IsValid ? (current.Index - 1) : IndexOfFirstLowerKey(current.Tick);
            if (index >= 0 && index < prices.Count)
                return new ProfileIterator<TValue>(index, prices.Keys[index], prices.Values[index]);
            return null;
        }

        #endregion

        #region Add(price, value) /Remove(price)

        /// <summary>
        /// Removes all price blocks contained in this profile.
        /// </summary>
        public void Clear() => prices.Clear();

        /// <summary>
        /// Adds a new price block to this profile with a value.
        /// If the price already exists an exception is thrown.
        /// </summary>
        /// <param name="price">The price to add.</param>
        /// <param name="value">The initial value of the price block.</param>
        public void Add(double price, TValue value) => Add(Engine.InstrumentPrice.ToTicks(price), value);

        /// <summary>
        /// Adds a new price block to this profile with a value.
        /// If the price already exists an exception is thrown.
        /// </summary>
        /// <param name="tick">The tick of the price to add.</param>
        /// <param name="value">The initial value of the price block.</param>
        public void Add(int tick, TValue value) => prices.Add(tick, value);

        /// <summary>
        /// Attempts to add a new price block to this profile with a value.
        /// Nothing is added and returns false if the price already exists.
        /// </summary>
        /// <param name="price">The price to add.</param>
        /// <param name="value">The initial value of the price block.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public bool TryAdd(double price, TValue value) => TryAdd(Engine.InstrumentPrice.ToTicks(price), value);

        /// <summary>
        /// Attempts to add a new price block to this profile with a value.
        /// Nothing is added and returns false if the price already exists.
        /// </summary>
        /// <param name="tick">The tick of the price to add.</param>
        /// <param name="value">The initial value of the price block.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public bool TryAdd(int tick, TValue value)
        {
            // The key is added only when its lookup fails, so an existing block is never
            // overwritten.
            if (prices.IndexOfKey(tick) < 0)
            {
                prices.Add(tick, value);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the block at the given price from this profile.
        /// If the price doesn't exist nothing happens.
        /// </summary>
        /// <param name="price">The price to remove.</param>
        /// <returns>True if anything was removed, otherwise false.</returns>
        public bool Remove(double price) => Remove(Engine.InstrumentPrice.ToTicks(price));

        /// <summary>
        /// Removes the block at the given tick from this profile.
        /// If the price doesn't exist nothing happens.
        /// </summary>
        /// <param name="tick">The tick of the price to remove.</param>
        /// <returns>True if anything was removed, otherwise false.</returns>
        public bool Remove(int tick) => prices.Remove(tick);

        /// <summary>
        /// Removes the block of the given value from this profile.
        /// If the price doesn't exist nothing happens.
        /// </summary>
        /// <param name="value">The value to remove, which is contained within the block.</param>
        /// <returns>True if anything was removed, otherwise false.</returns>
        public bool Remove(TValue value)
        {
            // Only the first block with an equal value, in ascending price order, is removed.
            var index = prices.IndexOfValue(value);
            if (index < 0) return false;
            prices.RemoveAt(index);
            return true;
        }

        /// <summary>
        /// Attempts to remove the price block at the given index.
        /// Nothing is removed if the index is out of bounds.
        /// </summary>
        /// <param name="index">The index of the block to remove.</param>
        public bool RemoveAt(int index)
        {
            if (index < 0 ||
                index >= prices.Count)
                return false;

            prices.RemoveAt(index);
            return true;
        }

        /// <summary>
        /// Attempts to remove the price block at the given price and return it's value.
        /// </summary>
        /// <param name="price">The block to remove.</param>
        /// <param name="value">The value of the block removed.</param>
        public bool TryRemove(double price, out TValue value) => TryRemove(Engine.InstrumentPrice.ToTicks(price), out value);

        /// <summary>
        /// Attempts to remove the price block at the given tick and return it's value.
        /// </summary>
        /// <param name="tick">The tick to remove.</param>
        /// <param name="value">The value of the block removed.</param>
        public bool TryRemove(int tick, out TValue value)
        {
            var index = prices.IndexOfKey(tick);

            // The value is read before RemoveAt, because the index no longer refers to it once the
            // block is removed.
            if (index >= 0)
            {
                value = prices.Values[index];
                prices.RemoveAt(index);
                return true;
            }

            value = default;
            return false;
        }

        /// <summary>
        /// Removes all price blocks that match the given condition.
        /// </summary>
        /// <param name="predicate">The condition for removal.</param>
        public void RemoveWhere(Func<TValue, bool> predicate)
        {
            // The loop walks from the end so that RemoveAt does not shift indexes that are still
            // to be checked.
            for (var i = prices.Count - 1; i >= 0; i--)
                if (predicate(prices.Values[i]))
                    prices.RemoveAt(i);
        }

        /// <summary>
        /// Gets or adds the value at the specified price.
        /// </summary>
        public TValue GetOrAdd(double price, TValue value) => GetOrAdd(Engine.InstrumentPrice.ToTicks(price), value);

        /// <summary>
        /// Gets or adds the value at the specified tick.
        /// </summary>
        public TValue GetOrAdd(int tick, TValue value)
        {
            // An existing block wins: the value passed in is ignored when the tick is already
            // present.
            if (!prices.ContainsKey(tick))
                prices.Add(tick, value);

            return prices[tick];
        }

        /// <summary>
        /// Attempts to find and return the value at the specified price.
        /// </summary>
        public bool TryGetValue(double price, out TValue value) => TryGetValue(Engine.InstrumentPrice.ToTicks(price), out value);

        /// <summary>
        /// Attempts to find and return the value at the specified tick.
        /// </summary>
        public bool TryGetValue(int tick, out TValue value) => prices.TryGetValue(tick, out value);

        #endregion

        #region Remove(low) / Remove(high) / RemoveOutsideOfRange(low, high)

        public void RemoveBelow(double price) => RemoveBelow(Engine.InstrumentPrice.ToTicks(price));

        /// <summary>
        /// This drops every key strictly below the tick and keeps the tick itself. An empty list,
        /// or one whose lowest key is already at or above the tick, is left unchanged.
        /// </summary>
        public void RemoveBelow(int tick)
        {
            while (prices.Count > 0 && prices.Keys[0] < tick) prices.RemoveAt(0);
        }

        public void RemoveAbove(double price) => RemoveAbove(Engine.InstrumentPrice.ToTicks(price));

        public void RemoveAbove(int tick)
        {
            // Keys are sorted, so removal stops at the first key at or below the tick. Only the
            // top tail is touched, and the tick itself is kept.
            for (var i = prices.Count - 1; i >= 0 && prices.Keys[i] > tick; i--)
                prices.RemoveAt(i);
        }

        public void RemoveOutsideOfRange(double low, double high)
        {
            // Both bounds are inclusive: blocks at exactly low and high survive. If low is above
            // high, every block is removed.
            RemoveBelow(low);
            RemoveAbove(high);
        }

        public void RemoveOutsideOfRange(int low, int high)
        {
            // This is the tick version of the range trim, with the same inclusive bounds.
            RemoveBelow(low);
            RemoveAbove(high);
        }
        #endregion

        #region ContainsKey(price) / ContainsKey(tick) / IndexOfKey(price) / IndexOfKey(tick)

        /// <summary>
        /// Determines whether or not the given price is contained within this profile.
        /// </summary>
        /// <param name="price">The price to search for.</param>
        internal bool ContainsKey(double price) => ContainsKey(Engine.InstrumentPrice.ToTicks(price));

        /// <summary>
        /// Determines whether or not the given tick is contained within this profile.
        /// </summary>
        /// <param name="tick">The tick to search for.</param>
        internal bool ContainsKey(int tick) => prices.IndexOfKey(tick) >= 0;

        /// <summary>
        /// Gets the index of a specified price within this profile.
        /// If the specified price is not contained within this profile,
        /// -1 is returned.
        /// </summary>
        /// <param name="price">The price to search for.</param>
        internal int IndexOfKey(double price) => IndexOfKey(Engine.InstrumentPrice.ToTicks(price));

        /// <summary>
        /// Gets the index of a specified tick within this profile.
        /// If the specified tick is not contained within this profile,
        /// -1 is returned.
        /// </summary>
        /// <param name="tick">The tick to search for.</param>
        internal int IndexOfKey(int tick) => prices.IndexOfKey(tick);

        /// <summary>
        /// Gets the index of a first price that is higher
        /// than the specified price within this profile.
        /// If no higher price is contained within this profile,
        /// -1 is returned.
        /// </summary>
        /// <param name="tick">The price to search for.</param>
        internal int IndexOfFirstHigherKey(int tick)
        {
            // This is a linear scan from the lowest key. It returns the first key strictly greater
            // than the tick, or -1 when none is higher.
            for (var i = 0; i < prices.Keys.Count; i++)
            {
                //Start with lowest
                if (prices.Keys[i] > tick)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Gets the index of a first price that is lower
        /// than the specified price within this profile.
        /// If no lower price is contained within this profile,
        /// -1 is returned.
        /// </summary>
        /// <param name="tick">The price to search for.</param>
        internal int IndexOfFirstLowerKey(int tick)
        {
            //Start with highest
            for (var i = prices.Keys.Count - 1; i >= 0; i--)
            {
                //Lowest last
                if (prices.Keys[i] < tick)
                    return i;
            }

            // -1 means no stored key is strictly lower than the tick, which includes the empty
            // case.
            return -1;
        }

        /// <summary>
        /// Gets the price at the specified index.
        /// </summary>
        internal double GetPriceAt(int index) => index < 0 || index >= prices.Count ? default : Engine.InstrumentPrice.ToPrice(prices.Keys[index]);

        #endregion

        #region ContainsValue(value) / IndexOfValue(value) / GetValue(index)

        /// <summary>
        /// Determines whether or not the specified value
        /// is contained within a price block of this profile.
        /// </summary>
        /// <param name="value">The value to search for.</param>
        internal bool ContainsValue(TValue value) => prices.ContainsValue(value);

        /// <summary>
        /// Gets the index of the price block that contains
        /// the given value.
        /// </summary>
        /// <param name="value">The value to search for.</param>
        internal int IndexOfValue(TValue value) => prices.IndexOfValue(value);

        /// <summary>
        /// Gets the value at the specified index of this profile.
        /// </summary>
        /// <param name="index">The index to search.</param>
        internal TValue GetValueAt(int index) => index < 0 || index >= prices.Count ? default : prices.Values[index];

        #endregion

        /// <summary>
        /// Values are enumerated in ascending tick order.
        /// </summary>
        public IEnumerator<TValue> GetEnumerator() => prices.Values.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => prices.Values.GetEnumerator();

        #endregion
    }
}
