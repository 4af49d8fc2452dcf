/*
 * Keeps the traded volume at one price level of a volume profile, split into up to three optional
 * buckets: total, ask and bid. The parent's HasTotal, HasAsk and HasBid flags decide at
 * construction which buckets exist. A price is turned into ticks through the parent engine's
 * InstrumentPrice, and both constructors end in one private constructor. Every method that changes
 * the row locks on Parent.Sync, changes the buckets that exist, and, when something changed,
 * records the time and calls Parent.UpdateLastChangeTimestamp. The getters map a statistics data
 * type to one bucket's count or volume. Free releases the buckets and clears Parent, so no locking
 * method may be called after it.
 */
namespace EVDELIX.Common.Profile
{
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using EVDELIX.Common.Data;
    using EVDELIX.Common.Profile.Statistics;
    using EVDELIX.Core;
    using EVDELIX.Util.Extensions;

    /// <summary>
    /// With "nq", the debugger shows the string from the private DebuggerDisplay property without
    /// surrounding quotes.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    internal class VolumeProfileRow : BasicObjectBase
    {
        /// <summary>
        /// Price and Tick read it and fail once Free has cleared it.
        /// </summary>
        private PriceTickPair priceTick;

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public VolumeProfile Parent { get; private set; }

        /// <summary>
        /// The parent is used before the chained constructor runs, so a null parent throws here.
        /// The price is rounded to a tick by the engine's InstrumentPrice.ToTicks, and Price then
        /// reads back that tick's price rather than the raw argument.
        /// </summary>
        public VolumeProfileRow(VolumeProfile parent, double price) : this(parent, parent.Engine.InstrumentPrice.ToTicks(price)) { }

        /// <summary>
        /// PriceTickPair.CreateFromTick builds the pair from the tick and the parent's engine, so a
        /// row's price always comes from its tick.
        /// </summary>
        public VolumeProfileRow(VolumeProfile parent, int tick) : this(parent, PriceTickPair.CreateFromTick(tick, parent.Engine)) { }

        /// <summary>
        /// This is the only place that assigns non-null buckets, because the setters are private.
        /// The set of buckets is therefore fixed for the row's life, until Free nulls all of them.
        /// </summary>
        private VolumeProfileRow(VolumeProfile parent, PriceTickPair pair)
        {
            Parent = parent;
            priceTick = pair;
            // A bucket the parent does not track stays null, and every HasX check and getter
            // depends on that null.
            if (parent.HasTotal) Total = new VolumeCountValue();
            if (parent.HasAsk) Ask = new VolumeCountValue();
            if (parent.HasBid) Bid = new VolumeCountValue();
        }

        /// <summary>
        /// Gets the price.
        /// </summary>
        /// <value>The price.</value>
        public double Price
        {
            get { return priceTick.Price; }
        }

        /// <summary>
        /// Gets the tick.
        /// </summary>
        /// <value>The tick.</value>
        public int Tick
        {
            get { return priceTick.Tick; }
        }

        /// <summary>
        /// Gets or sets the last update time.
        /// </summary>
        /// <value>The last update time.</value>
        public DateTime LastUpdateTime { get; private set; }
        /// <summary>
        /// Gets the total.
        /// </summary>
        /// <value>The total.</value>
        public VolumeCountValue Total { get; private set; }
        /// <summary>
        /// Gets the bid.
        /// </summary>
        /// <value>The bid.</value>
        public VolumeCountValue Bid { get; private set; }

        /// <summary>
        /// Gets the ask.
        /// </summary>
        /// <value>The ask.</value>
        public VolumeCountValue Ask { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance has total.
        /// </summary>
        /// <value><c>true</c> if this instance has total; otherwise, <c>false</c>.</value>
        public bool HasTotal
        {
            // All three Has properties are plain null checks, so they return false after Free.
            get { return Total != null; }
        }
        /// <summary>
        /// Gets a value indicating whether this instance has ask.
        /// </summary>
        /// <value><c>true</c> if this instance has ask; otherwise, <c>false</c>.</value>
        public bool HasAsk
        {
            get { return Ask != null; }
        }
        /// <summary>
        /// Gets a value indicating whether this instance has bid.
        /// </summary>
        /// <value><c>true</c> if this instance has bid; otherwise, <c>false</c>.</value>
        public bool HasBid
        {
            get { return Bid != null; }
        }

        /// <summary>
        /// This property exists only for the DebuggerDisplay attribute. It reads Parent.Engine, so
        /// viewing a freed row in the debugger fails.
        /// </summary>
        private string DebuggerDisplay
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                // GetType().Name makes a subclass show its own type name. The price is formatted
                // by the parent's InstrumentPrice.
                string ret = String.Format("{0}  Price: {1}", GetType().Name,
                                           Parent.Engine.InstrumentPrice.FormatPrice(Price, true));

                // Each enabled bucket appends volume then count. For example, a total of 500
                // volume over 3 trades appends "  [T] 500 / 3".
                if (HasTotal)
                    ret += String.Format("  [T] {0} / {1}", Total.Volume, Total.Count);
                if (HasAsk)
                    ret += String.Format("  [A] {0} / {1}", Ask.Volume, Ask.Count);
                if (HasBid)
                    ret += String.Format("  [B] {0} / {1}", Bid.Volume, Bid.Count);

                return ret;
            }
        }

        /// <summary>
        /// Free hands the pair and the buckets to Disposer before dropping the references. After
        /// it, Price and Tick fail, and any method that locks on Parent.Sync throws because Parent
        /// is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal override void Free()
        {
            Disposer.FreeObject(priceTick);
            Disposer.FreeObject(Total);
            Disposer.FreeObject(Ask);
            Disposer.FreeObject(Bid);

            priceTick = null;
            Parent = null;

            Total = null;
            Bid = null;
            Ask = null;

            // base.Free runs last, once this row's own references are released.
            base.Free();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Clear()
        {
            // Clear locks the parent's Sync like every other mutator, so clears and updates on all
            // rows of one profile are serialized.
            lock (Parent.Sync)
            {
                bool hasChanged = false;

                // The non-short-circuit |= means every bucket is cleared even after one has
                // already reported a change. Unlike Add and Subtract, Clear leaves LastUpdateTime
                // untouched.
                if (HasBid) hasChanged |= Bid.Clear();
                if (HasAsk) hasChanged |= Ask.Clear();
                if (HasTotal) hasChanged |= Total.Clear();

                if (hasChanged)
                {
                    // The parent timestamp moves only if some bucket actually had data to clear.
                    Parent.UpdateLastChangeTimestamp();
                }
            }
        }

        /// <summary>
        /// Adds the specified volume.
        /// </summary>
        /// <param name="volume">The volume.</param>
        /// <param name="type">The type.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Add(long volume, BidAsk type = BidAsk.None)
        {
            // The time is the local DateTime.Now.
            Add(DateTime.Now, volume, type);
        }

        /// <summary>
        /// Adds the specified volume.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="volume">The volume.</param>
        /// <param name="type">The type.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Add(DateTime time, long volume, BidAsk type = BidAsk.None)
        {
            // Zero or negative volume is ignored entirely: no count is added and no timestamp is
            // recorded.
            if (volume <= 0)
                return;

            lock (Parent.Sync)
            {
                bool changed = false;
                long value = 0;
                int count = 0;

                // Total counts every trade whatever its side, while Ask and Bid only count trades
                // tagged with their side. For example, Add(5, BidAsk.Ask) on a row with total 10/2
                // and ask 4/1 gives total 15/3 and ask 9/2, with bid untouched.
                if (HasTotal)
                {
                    count = Total.Count + 1;
                    value = Total.Volume + volume;

                    Total.Count = count;
                    Total.Volume = value;
                    changed |= true;
                }

                // A trade with BidAsk.None only reaches Total. A row with no Total bucket
                // therefore ignores untagged trades and records no time.
                if ((type == BidAsk.Ask) && (HasAsk))
                {
                    count = Ask.Count + 1;
                    value = Ask.Volume + volume;

                    Ask.Count = count;
                    Ask.Volume = value;

                    changed |= true;
                }

                if ((type == BidAsk.Bid) && (HasBid))
                {
                    count = Bid.Count + 1;
                    value = Bid.Volume + volume;

                    Bid.Count = count;
                    Bid.Volume = value;

                    changed |= true;
                }

                if (changed)
                {
                    // The given time is stored without comparing it to the current value, so
                    // passing an earlier time moves LastUpdateTime backwards.
                    LastUpdateTime = time;

                    Parent.UpdateLastChangeTimestamp();
                }
            }
        }

        /// <summary>
        /// Subtracts the specified volume.
        /// </summary>
        /// <param name="volume">The volume.</param>
        /// <param name="type">The type.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Subtract(long volume, BidAsk type = BidAsk.None)
        {
            // Like the Add overload, this stamps the change with the local DateTime.Now.
            Subtract(DateTime.Now, volume, type);
        }

        /// <summary>
        /// Subtracts the specified volume.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="volume">The volume.</param>
        /// <param name="type">The type.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Subtract(DateTime time, long volume, BidAsk type = BidAsk.None)
        {
            // Each call removes exactly one from the count no matter how much volume is removed.
            // Volume and count are each clamped at zero separately.
            if (volume <= 0)
                return;

            lock (Parent.Sync)
            {
                bool changed = false;

                long value = 0;
                int count = 0;

                if (HasTotal)
                {
                    // For example, total 3 volume over 2 trades minus volume 5 gives 0 volume over
                    // 1 trade.
                    count = Math.Max(0, Total.Count - 1);
                    value = Math.Max(0, Total.Volume - volume);

                    // The change is detected before writing, so subtracting from a bucket already
                    // at 0/0 does not count as a change or move any timestamp.
                    changed |= Total.Count != count || Total.Volume != value;

                    Total.Count = count;
                    Total.Volume = value;
                }

                // As in Add, Ask and Bid only change when the type names their side, while Total
                // always changes.
                if ((type == BidAsk.Ask) && (HasAsk))
                {
                    count = Math.Max(0, Ask.Count - 1);
                    value = Math.Max(0, Ask.Volume - volume);

                    changed |= Ask.Count != count || Ask.Volume != value;

                    Ask.Count = count;
                    Ask.Volume = value;
                }

                if ((type == BidAsk.Bid) && (HasBid))
                {
                    count = Math.Max(0, Bid.Count - 1);
                    value = Math.Max(0, Bid.Volume - volume);

                    changed |= Bid.Count != count || Bid.Volume != value;

                    Bid.Count = count;
                    Bid.Volume = value;
                }

                if (changed)
                {

                    // LastUpdateTime is set only when some bucket's value really moved.
                    LastUpdateTime = time;
                    Parent.UpdateLastChangeTimestamp();
                }
            }
        }


        /// <summary>
        /// Adds the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Add(VolumeProfileRow other)
        {
            Add(DateTime.Now, other);
        }

        /// <summary>
        /// Adds the specified other.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="other">The other.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Add(DateTime time, VolumeProfileRow other)
        {
            // A null row is ignored. Only this row's Parent.Sync is held, and the other row's
            // buckets are read without taking its parent's lock.
            if (other == null) return;

            lock (Parent.Sync)
            {
                bool changed = false;

                long value = 0;
                int count = 0;

                // Buckets merge pair by pair, and only when both rows have that bucket. A bucket
                // that exists on just one side is skipped.
                if (HasTotal && other.HasTotal)
                {
                    count = Total.Count + other.Total.Count;
                    value = Total.Volume + other.Total.Volume;

                    Total.Count = count;
                    Total.Volume = value;

                    // This counts as a change even when the other bucket holds 0/0, so merging an
                    // empty row still updates the timestamps.
                    changed |= true;
                }

                if (HasAsk && other.HasAsk)
                {
                    count = Ask.Count + other.Ask.Count;
                    value = Ask.Volume + other.Ask.Volume;

                    Ask.Count = count;
                    Ask.Volume = value;

                    changed |= true;
                }

                if (HasBid && other.HasBid)
                {
                    count = Bid.Count + other.Bid.Count;
                    value = Bid.Volume + other.Bid.Volume;

                    Bid.Count = count;
                    Bid.Volume = value;

                    changed |= true;
                }

                if (changed)
                {
                    LastUpdateTime = time;
                    Parent.UpdateLastChangeTimestamp();
                }
            }
        }

        /// <summary>
        /// Subtract the specified other row.
        /// </summary>
        /// <param name="other">The other row.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Subtract(VolumeProfileRow other)
        {
            // The subtraction is stamped with the local DateTime.Now.
            Subtract(DateTime.Now, other);
        }

        /// <summary>
        /// Subtract the specified other row.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="other">The other row.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Subtract(DateTime time, VolumeProfileRow other)
        {
            // A null row is ignored. As in the merging Add, only buckets present in both rows take
            // part.
            if (other == null) return;

            lock (Parent.Sync)
            {
                bool changed = false;

                long value = 0;
                int count = 0;

                if (HasTotal && other.HasTotal)
                {
                    // Count and volume are clamped independently. For example, ask 4 volume over 2
                    // trades minus ask 6 volume over 1 trade leaves 0 volume over 1 trade.
                    count = Math.Max(0, Total.Count - other.Total.Count);
                    value = Math.Max(0, Total.Volume - other.Total.Volume);

                    // Comparing before assigning keeps a no-op subtraction, such as removing a 0/0
                    // row, from touching any timestamp.
                    changed |= Total.Count != count || Total.Volume != value;

                    Total.Count = count;
                    Total.Volume = value;
                }

                if (HasAsk && other.HasAsk)
                {
                    count = Math.Max(0, Ask.Count - other.Ask.Count);
                    value = Math.Max(0, Ask.Volume - other.Ask.Volume);

                    changed |= Ask.Count != count || Ask.Volume != value;

                    Ask.Count = count;
                    Ask.Volume = value;
                }

                if (HasBid && other.HasBid)
                {
                    count = Math.Max(0, Bid.Count - other.Bid.Count);
                    value = Math.Max(0, Bid.Volume - other.Bid.Volume);

                    changed |= Bid.Count != count || Bid.Volume != value;

                    Bid.Count = count;
                    Bid.Volume = value;
                }

                if (changed)
                {
                    LastUpdateTime = time;

                    Parent.UpdateLastChangeTimestamp();
                }
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="type">The data type.</param>
        /// <returns>the stored value.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public long GetValue(VolumeProfileStatisticsDataType type)
        {
            // GetValue returns counts widened to long, so one method serves both kinds of data. It
            // takes no lock, so a read during a concurrent Add can see a count and volume from
            // different moments.
            switch (type)
            {
                case VolumeProfileStatisticsDataType.TotalCount:
                    return ((HasTotal)
                                ? Total.Count
                                : 0);
                case VolumeProfileStatisticsDataType.TotalVolume:
                    return ((HasTotal)
                                ? Total.Volume
                                : 0);
                case VolumeProfileStatisticsDataType.BidVolume:
                    return ((HasBid)
                                ? Bid.Volume
                                : 0);
                case VolumeProfileStatisticsDataType.AskVolume:
                    return ((HasAsk)
                                ? Ask.Volume
                                : 0);
                case VolumeProfileStatisticsDataType.AskCount:
                    return ((HasAsk)
                                ? Ask.Count
                                : 0);
                case VolumeProfileStatisticsDataType.BidCount:
                    return ((HasBid)
                                ? Bid.Count
                                : 0);
                // Any other data type, and any bucket this row does not have, reads as 0.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Gets the count value.
        /// </summary>
        /// <param name="dataType">The data type.</param>
        /// <returns>The value stored.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetCountValue(VolumeProfileStatisticsDataType dataType)
        {
            // Both types for a side select that side's count, so GetCountValue(AskVolume) returns
            // Ask.Count, not Ask.Volume.
            if (dataType.IsIn(VolumeProfileStatisticsDataType.AskVolume, VolumeProfileStatisticsDataType.AskCount))
            {
                return ((HasAsk)
                            ? Ask.Count
                            : 0);
            }
            if (dataType.IsIn(VolumeProfileStatisticsDataType.BidVolume, VolumeProfileStatisticsDataType.BidCount))
            {
                return ((HasBid)
                            ? Bid.Count
                            : 0);
            }
            // Types outside the six named values fall through to 0.
            if (dataType.IsIn(VolumeProfileStatisticsDataType.TotalVolume, VolumeProfileStatisticsDataType.TotalCount))
            {
                return ((HasTotal)
                            ? Total.Count
                            : 0);
            }

            return 0;
        }

        /// <summary>
        /// Gets the volume value.
        /// </summary>
        /// <param name="dataType">The data type.</param>
        /// <returns>the stored value.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public long GetVolumeValue(VolumeProfileStatisticsDataType dataType)
        {
            // This mirrors GetCountValue: both types for a side select that side's volume, so
            // GetVolumeValue(AskCount) returns Ask.Volume.
            if (dataType.IsIn(VolumeProfileStatisticsDataType.AskVolume, VolumeProfileStatisticsDataType.AskCount))
            {
                return ((HasAsk)
                            ? Ask.Volume
                            : 0);
            }
            if (dataType.IsIn(VolumeProfileStatisticsDataType.BidVolume, VolumeProfileStatisticsDataType.BidCount))
            {
                return ((HasBid)
                            ? Bid.Volume
                            : 0);
            }
            if (dataType.IsIn(VolumeProfileStatisticsDataType.TotalVolume, VolumeProfileStatisticsDataType.TotalCount))
            {
                return ((HasTotal)
                            ? Total.Volume
                            : 0);
            }

            // An unmatched type returns 0, the same value as a bucket that is absent or empty.
            return 0;
        }
    }
}
