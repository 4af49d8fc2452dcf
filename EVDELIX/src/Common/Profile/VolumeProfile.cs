/*
 * Keeps a volume-at-price histogram for a span of bars, with one row per integer price tick, and
 * keeps a set of statistics computed from those rows. The span can be set by bar indices or by
 * times, and each setter derives the other pair from the engine's bars and then reloads the data.
 * Every mutation takes the Sync monitor, passes the work to a protected on* hook, and stamps
 * LastChangeTimestamp. Bulk operations switch CanProcessChanges off and back on, and that
 * false-to-true switch forces a single statistics recalculation. A recalculation that runs to the
 * end raises Recalculated outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EVDELIX.Common.Data;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Core;

namespace EVDELIX.Common.Profile
{
    /// <summary>
    /// Signature for the Recalculated event; the argument is the profile whose statistics were just
    /// recalculated.
    /// </summary>
    internal delegate void VolumeProfileRecalculatedEventHandler(VolumeProfile volumeProfile);

    /// <summary>
    /// The rows are kept by the SortedPricesList base and keyed by integer tick. The on* methods
    /// are virtual hooks that subclasses override to change how volume is stored, cleared or
    /// reloaded.
    /// </summary>
    internal class VolumeProfile : SortedPricesList<VolumeProfileRow>, IBarProfile, IDistributable
    {
        #region Variables

        /// <summary>
        /// Monitor that guards rows, range fields and statistics. Monitor locks are re-entrant, so
        /// the nested Enter calls in GetOrAdd, Clear and UpdateLastChangeTimestamp do not deadlock
        /// when an outer method already holds it.
        /// </summary>
        private readonly object                    sync;
        /// <summary>
        /// Set only by the time-based constructor; it makes Distribute check tick times against
        /// startTime and endTime.
        /// </summary>
        private          bool                      createdByTime;
        /// <summary>
        /// Chooses the interval form used by ContainsTime and Distribute: (start, end] when true,
        /// [start, end) when false.
        /// </summary>
        private          bool                      includeEndTime;
        private          bool                      canProcessChanges;
        private          bool                      canCalculateStatistics;
        private          int                       startBarIndex;
        private          DateTime                  startTime;
        private          int                       endBarIndex;
        private          DateTime                  endTime;
        /// <summary>
        /// When true, the end of the range follows Engine.Bars.LastBarIndex, as read through
        /// CurrentEndBarIndex and CurrentEndTime.
        /// </summary>
        private          bool                      isLive;
        private          bool                      updateEndWithData;
        private          List<IVolumeProfileStatistics> statistics;
        /// <summary>
        /// Holds DateTime.Now.Ticks (100-nanosecond units, local time) from the most recent change,
        /// so callers can detect that the profile was modified.
        /// </summary>
        private          long                      lastChangeTimestamp;
        private          bool                      updateEndWithNewData;
        private          bool                      isRecalculating;
        private          VolumeType                volumeType;
        private          VolumeProfileDataType     dataType;
        internal         object                    Sync                   { get { return sync;                   } }
        internal         long                      LastChangeTimestamp    { get { return lastChangeTimestamp;    } private set { lastChangeTimestamp = value;     } }
        internal         bool                      UpdateEndWithNewData   { get { return updateEndWithNewData;   } set         { updateEndWithNewData = value;    } }

        internal bool CanCalculateStatistics
        {
            get { return canCalculateStatistics; }
            set
            {
                // Only a change of value has an effect. Switching from off to on forces a full
                // recalculation, so statistics catch up on changes made while they were disabled.
                if (value != canCalculateStatistics)
                {
                    canCalculateStatistics = value;

                    if (canCalculateStatistics) { RecalculateAllStatistics(true); }
                }
            }
        }

        internal bool CanProcessChanges
        {
            get { return canProcessChanges; }
            set
            {
                if (value != canProcessChanges)
                {
                    // Only the false-to-true change recalculates. Bulk operations use this to run
                    // one forced recalculation after all of their rows are applied, instead of one
                    // per row.
                    bool recalculateStatistics = !canProcessChanges && value;

                    canProcessChanges = value;

                    if (recalculateStatistics) { RecalculateAllStatistics(true); }
                }
            }
        }

        internal bool IsRecalculating { get { return isRecalculating; } private set { isRecalculating = value; } }

        public bool HasTotal { get { return DataType.HasFlag(VolumeProfileDataType.Total); } }

        public bool HasAsk { get { return DataType.HasFlag(VolumeProfileDataType.Ask); } }

        public bool HasBid { get { return DataType.HasFlag(VolumeProfileDataType.Bid); } }

        /// <summary>
        /// When live, the range is open-ended and ends at the engine's newest bar; otherwise it
        /// ends at the stored EndBarIndex.
        /// </summary>
        public int CurrentEndBarIndex { get { return IsLive ? Engine.Bars.LastBarIndex : EndBarIndex; } }

        public DateTime CurrentEndTime { get { return IsLive ? GetTimeFromBarIndex(CurrentEndBarIndex, false) : EndTime; } }

        public List<IVolumeProfileStatistics> Statistics { get { return statistics; } }

        public VolumeProfileStatisticsType[] SupportedStatistics 
        { 
            get 
            {
                // Also covers the profile after Free, which sets the list to null.
                if (Statistics == null || Statistics.Count == 0) 
                { 
                    return new VolumeProfileStatisticsType[0];
                }

                return Statistics.Select(x => x.Type).ToArray(); 
            } 
        }

        #endregion

        #region Properties

        public VolumeType VolumeType
        {
            get { return volumeType; }
            private set { volumeType = value; }
        }

        public VolumeProfileDataType DataType
        {
            get { return dataType; }
            private set { dataType = value; }
        }

        public int StartBarIndex
        {
            get { return startBarIndex; }
            set
            {
                // The start time is re-derived from the bar's start so both forms stay consistent.
                // Then the rows are cleared and rebuilt by ReloadData.
                if (value != startBarIndex)
                {
                    startBarIndex = value;

                    startTime = GetTimeFromBarIndex(startBarIndex, true);

                    ReloadData();
                }
            }
        }

        public int EndBarIndex
        {
            get { return endBarIndex; }
            set
            {
                if (value != endBarIndex)
                {
                    endBarIndex = value;

                    // Setting an explicit end bar also turns off live mode, so the range stops
                    // following the newest bar.
                    endTime = GetTimeFromBarIndex(endBarIndex, false);

                    isLive = false;

                    ReloadData();
                }
            }
        }

        public DateTime StartTime
        {
            get { return startTime; }
            set
            {
                if (value != startTime)
                {
                    startTime = value;

                    // The bar index is looked up from the time, with the 1 ms start offset and the
                    // clamp to 0 from GetBarIndexFromTime.
                    startBarIndex = GetBarIndexFromTime(startTime, true);

                    ReloadData();
                }
            }
        }

        public DateTime EndTime
        {
            get { return endTime; }
            set
            {
                if (value != endTime)
                {
                    endTime = value;

                    endBarIndex = GetBarIndexFromTime(endTime, false);

                    ReloadData();
                }
            }
        }

        public bool IsLive
        {
            get { return isLive; }
            set
            {
                if (value != isLive)
                {
                    isLive = value;

                    ReloadData();
                }
            }
        }

        #endregion

        #region Events

        public event VolumeProfileRecalculatedEventHandler Recalculated;

        #endregion

        #region Constructors

        /// <summary>
        /// Base setup shared by the other constructors. endBarIndex starts at -1, so no bar is
        /// contained until an end is set. Every profile starts with one MaxSum statistic over the
        /// given data type.
        /// </summary>
        public VolumeProfile(IEngine engine, VolumeProfileDataType dataType, VolumeType volumeType) : base(engine)
        {
            sync                   = new object();
            this.dataType          = dataType;
            this.volumeType        = volumeType;
            endBarIndex            = -1;
            canProcessChanges      = true;
            canCalculateStatistics = true;
            statistics             = new List<IVolumeProfileStatistics>();

            AddStatistics(new Statistics.MaxSum.MaxSumStatistics(this, null, dataType));
        }

        public VolumeProfile(IEngine engine, int startBarIndex, int endBarIndex, VolumeProfileDataType dataType, VolumeType volumeType)
            : this(engine, dataType, volumeType)
        {
            // The fields are assigned directly, bypassing the property setters, so construction
            // does not trigger ReloadData.
            this.startBarIndex = startBarIndex;
            this.endBarIndex   = endBarIndex;
            startTime          = GetTimeFromBarIndex(startBarIndex, true);
            endTime            = GetTimeFromBarIndex(endBarIndex, false);
        }

        public VolumeProfile(IEngine engine, DateTime startTime, DateTime endTime, bool includeEndTime, VolumeProfileDataType dataType, VolumeType volumeType)
            : this(engine, dataType, volumeType)
        {
            // The times are stored as given, and the bar indices are only derived from them.
            // Distribute then judges tick membership by these times rather than by bar index.
            createdByTime       = true;
            this.includeEndTime = includeEndTime;
            this.startTime      = startTime;
            this.endTime        = endTime;
            startBarIndex       = GetBarIndexFromTime(startTime, true);
            endBarIndex         = GetBarIndexFromTime(endTime, false);
        }

        #endregion

        #region Methods

        internal override void Free()
        {
            // After this Statistics is null, so SupportedStatistics returns an empty array.
            Disposer.FreeCollection(statistics, null);
            statistics = null;

            base.Free();
        }

        protected int GetBarIndexFromTime(DateTime time, bool start)
        {
            // For a start time, the lookup moves forward by 1 ms, so a time on a bar boundary is
            // looked up just after the boundary. A negative result from the engine becomes bar 0.
            var barIndex = Engine.Bars.GetBarIndexFromTime(time.AddMilliseconds(start ? 1 : 0));

            return Math.Max(0, barIndex);
        }

        protected DateTime GetTimeFromBarIndex(int barIndex, bool start)
        {
            return start ? Engine.Bars.GetStartTime(barIndex) : Engine.Bars.GetEndTime(barIndex);
        }

        public bool ContainsTime(DateTime time)
        {
            // With includeEndTime the interval is (StartTime, CurrentEndTime]; otherwise it is
            // [StartTime, CurrentEndTime). With StartTime 10:00, CurrentEndTime 11:00 and
            // includeEndTime false, 10:00 is inside and 11:00 is not.
            if (includeEndTime)
            {
                if (time > StartTime) { return time <= CurrentEndTime; }

                return false;
            }

            if (time >= StartTime) { return time < CurrentEndTime; }

            return false;
        }

        public bool ContainsBar(int barIndex)
        {
            return
                barIndex >= StartBarIndex && 
                barIndex <= CurrentEndBarIndex;
        }

        public void UpdateStartBarIndex(int barIndex)
        {
            // Only the index changes: the time is not re-derived and the data is not reloaded.
            // Negative indices and indices at or past Bars.Count are ignored.
            if (barIndex <  0                ) { return;                   }
            if (barIndex <  Engine.Bars.Count) { startBarIndex = barIndex; }
        }

        public void UpdateEndBarIndex(int barIndex)
        {
            if (barIndex < 0                ) { return;                 }
            if (barIndex < Engine.Bars.Count) { endBarIndex = barIndex; }
        }

        public void FinishProfile()
        {
            object lockobj  = Sync;
            bool   lockHeld = false;

            try
            {
                Monitor.Enter(lockobj, ref lockHeld);

                // The field is set directly instead of through the property, so the setter's own
                // recalculation does not run. The explicit forced call below is the only one.
                canCalculateStatistics = true;

                RecalculateAllStatistics(true);
            }
            finally
            {
                if (lockHeld) { Monitor.Exit(lockobj); }
            }
        }

        public void FinishProfile(DateTime time)
        {
            // A time before the start is ignored. The end fields are written directly, so
            // finishing does not clear or reload the accumulated rows.
            if (time < StartTime) { return; }

            isLive      = false;
            endTime     = time;
            endBarIndex = GetBarIndexFromTime(time, false);

            FinishProfile();
        }

        public void FinishProfile(int barIndex)
        {
            if (barIndex < StartBarIndex) { return; }

            isLive      = false;
            endBarIndex = barIndex; 
            endTime     = GetTimeFromBarIndex(endBarIndex, false);

            FinishProfile();
        }

        public void Clear()
        {
            object lockobj  = Sync;
            bool   lockHeld = false;

            try
            {
                Monitor.Enter(lockobj, ref lockHeld);

                // Frees the base price rows. The onClear hook then lets subclasses reset their own
                // state, and each statistic is reset so it matches the empty histogram.
                Disposer.FreeDictionary<int, VolumeProfileRow>(prices, null, null);

                onClear();

                foreach (var stat in Statistics) { stat.Clear(); }

                UpdateLastChangeTimestamp();
            }
            finally
            {
                if (lockHeld) { Monitor.Exit(lockobj); }
            }
        }

        /// <summary>
        /// The price is converted to its integer tick with the instrument's tick conversion, so
        /// prices in the same tick share one row.
        /// </summary>
        public void AddVolume(double price, long volume) { AddVolume(Engine.InstrumentPrice.ToTicks(price), volume); }

        public void AddVolume(int tick, long volume)
        {
            object lockobj  = Sync;
            bool   lockHeld = false;

            try
            {
                Monitor.Enter(lockobj, ref lockHeld);

                // The default hook adds to the tick's row with no bid/ask side and creates the row
                // if it is missing.
                onAddVolume(tick, volume);

                UpdateLastChangeTimestamp();
            }
            finally
            {
                if (lockHeld) { Monitor.Exit(lockobj); }
            }
        }

        public void SubtractVolume(double price, long volume) { SubtractVolume(Engine.InstrumentPrice.ToTicks(price), volume); }

        public void SubtractVolume(int tick, long volume)
        {
            object lockobj  = Sync;
            bool   lockHeld = false;

            try
            {
                Monitor.Enter(lockobj, ref lockHeld);

                // The default hook ignores ticks that have no row, so subtracting never creates
                // rows.
                onSubtractVolume(tick, volume);

                UpdateLastChangeTimestamp();
            }
            finally
            {
                if (lockHeld) { Monitor.Exit(lockobj); }
            }
        }

        public void AddRow(VolumeProfileRow row)
        {
            if (row == null) { return; }

            object lockobj  = Sync;
            bool   lockHeld = false;

            try
            {
                Monitor.Enter(lockobj, ref lockHeld);

                onAddRow(row);

                UpdateLastChangeTimestamp();
            }
            finally
            {
                if (lockHeld) { Monitor.Exit(lockobj); }
            }
        }

        public void SubtractRow(VolumeProfileRow row)
        {
            if (row == null) { return; }

            object lockobj  = Sync;
            bool   lockHeld = false;

            try
            {
                Monitor.Enter(lockobj, ref lockHeld);

                onSubtractRow(row);

                UpdateLastChangeTimestamp();
            }
            finally
            {
                if (lockHeld) { Monitor.Exit(lockobj); }
            }
        }

        public void AddProfile(VolumeProfile other)
        {
            if (other == null) { return; }

            object lockobj  = Sync;
            bool   lockHeld = false;

            try
            {
                Monitor.Enter(lockobj, ref lockHeld);

                // Recalculation is held off while the other profile's rows are merged. Setting the
                // flag back to true below runs one forced recalculation.
                CanProcessChanges = false;

                onAddProfile(other);

                UpdateLastChangeTimestamp();

                CanProcessChanges = true;
            }
            finally
            {
                if (lockHeld) { Monitor.Exit(lockobj); }
            }
        }

        public void SubtractProfile(VolumeProfile other)
        {
            if (other == null) { return; }

            object lockobj  = Sync;
            bool   lockHeld = false;

            try
            {
                Monitor.Enter(lockobj, ref lockHeld);

                CanProcessChanges = false;

                onSubtractProfile(other);

                UpdateLastChangeTimestamp();

                CanProcessChanges = true;
            }
            finally
            {
                if (lockHeld) { Monitor.Exit(lockobj); }
            }
        }

        public void AddProfile<TOther>(SortedPricesList<TOther> other, Func<TOther, VolumeProfileRow> convertFunc)
        {
            if (other == null || convertFunc == null) { return; }

            // Each source row is mapped through convertFunc and merged under one lock and one
            // recalculation. A convertFunc that returns null reaches onAddRow, which reads
            // row.Tick.
            lock (Sync)
            {
                CanProcessChanges = false;

                foreach (var row in other) { onAddRow(convertFunc(row)); }

                UpdateLastChangeTimestamp();

                CanProcessChanges = true;
            }
        }

        public void SubtractProfile<TOther>(SortedPricesList<TOther> other, Func<TOther, VolumeProfileRow> convertFunc)
        {
            if (other == null || convertFunc == null) { return; }

            lock (Sync)
            {
                CanProcessChanges = false;

                foreach (var row in other) { onSubtractRow(convertFunc(row)); }

                UpdateLastChangeTimestamp();

                CanProcessChanges = true;
            }
        }

        public void Distribute(Tick tick)
        {
            if (tick == null) { return; }

            object lockobj  = Sync;
            bool   lockHeld = false;

            try
            {
                Monitor.Enter(lockobj, ref lockHeld);

                CanProcessChanges = false;

                // A time-built profile extends its end bar only for ticks inside its time window.
                // An endTime of DateTime.MinValue means no end is set, so every tick counts. Only
                // the index moves here; endTime stays as set.
                if (createdByTime)
                {
                    bool inRange;

                    if      (endTime == DateTime.MinValue) { inRange = true;                                                }
                    else if (includeEndTime              ) { inRange = tick.Time >  startTime && tick.Time <= endTime; }
                    else                                   { inRange = tick.Time >= startTime && tick.Time <  endTime; }

                    if (inRange && tick.BarIndex > endBarIndex) { UpdateEndBarIndex(tick.BarIndex); }
                }
                else if (UpdateEndWithNewData)
                {
                    if (tick.BarIndex > endBarIndex)
                    {
                        endBarIndex = tick.BarIndex;
                        endTime     = GetTimeFromBarIndex(endBarIndex, false);
                    }
                }

                // The tick's volume is added regardless of the range check above; the check only
                // decides whether the end moves.
                onDistribute(tick);

                UpdateLastChangeTimestamp();

                CanProcessChanges = true;
            }
            finally
            {
                if (lockHeld) { Monitor.Exit(lockobj); }
            }
        }

        public void RecalculateAllStatistics(bool force = false)
        {
            // Recalculation is skipped while disabled, while another recalculation is running, or
            // while a bulk change holds CanProcessChanges off. The recalculation is not queued for
            // later; the next enabling switch forces one.
            if (!CanCalculateStatistics) { return; }

            lock (Sync)
            {
                if (IsRecalculating)   { return; }
                if (!CanProcessChanges) { return; }

                IsRecalculating = true;

                // Each statistic decides through CanRecalculate whether this request, forced or
                // not, applies to it.
                foreach (var stats in Statistics) { if (stats.CanRecalculate(force)) { stats.Recalculate(force); } }

                IsRecalculating = false;
            }

            // Raised after the lock is released, so handlers can read the profile without running
            // inside its monitor. It is not raised on any of the early returns above.
            callRecalculatedEvent();
        }

        public void ReloadData(Action<VolumeProfile> reloadAction = null)
        {
            lock (Sync)
            {
                // Clear and reload run under one lock, so readers never see the data half rebuilt.
                // When no action is given, the onReloadData hook does the reload, and it does
                // nothing by default.
                Clear();

                if (reloadAction != null) { reloadAction(this); } else { onReloadData(); }
            }
        }

        internal void UpdateLastChangeTimestamp()
        {
            object lockobj  = Sync;
            bool   lockHeld = false;

            try
            {
                Monitor.Enter(lockobj, ref lockHeld);

                LastChangeTimestamp = DateTime.Now.Ticks;
            }
            finally
            {
                if (lockHeld) { Monitor.Exit(lockobj); }
            }
        }

        protected virtual void onClear() { }

        protected virtual void onReloadData() { }

        /// <summary>
        /// Volume added here has no bid/ask side, unlike single trades in onDistribute.
        /// </summary>
        protected virtual void onAddVolume(int tick, long volume) { GetOrAdd(tick).Add(volume, BidAsk.None); }

        protected virtual void onSubtractVolume(int tick, long volume)
        {
            VolumeProfileRow item = this[tick];

            if (item == null) { return; }

            item.Subtract(volume, BidAsk.None);
        }

        protected virtual void onAddProfile(VolumeProfile other) 
        {
            // Rows are matched by tick key. Each tick of the other profile is created here if
            // missing and then has the other row's values added.
            int[] _keys = other.Keys;
            int   i;
            int   tick;

            for (i = 0; i < _keys.Length; i++) { tick = _keys[i]; GetOrAdd(tick).Add(other[tick]); }
        }

        protected virtual void onSubtractProfile(VolumeProfile other)
        {
            int[]             _keys = other.Keys;
            int               i;
            int               tick;
            VolumeProfileRow item;

            // Unlike onSubtractRow, ticks with no row here are skipped and never created.
            for (i = 0; i < _keys.Length; i++) { tick = _keys[i]; item = this[tick]; if (item == null) { continue; } item.Subtract(other[tick]); }
        }

        protected virtual void onAddRow(VolumeProfileRow row) { GetOrAdd(row.Tick).Add(row); }

        /// <summary>
        /// Uses GetOrAdd, so subtracting a row at an unknown tick first creates an empty row and
        /// then subtracts from it.
        /// </summary>
        protected virtual void onSubtractRow(VolumeProfileRow row) { GetOrAdd(row.Tick).Subtract(row); }

        protected virtual void onDistribute(Tick tick)
        {
            int    closeTick;
            int    low;
            int    high;
            int    ticksCount;
            int    i;
            double avgLiquidity;
            long   accum;
            long   expected;
            long   liquidity;

            // A bar tick has only OHLC data, so its volume is placed by rule. Single trades go
            // straight to their price with the side taken from the tick placement.
            if (tick.IsBar)
            {
                closeTick = Engine.InstrumentPrice.ToTicks(tick.Close);

                // For VolumeType.Count, the whole bar volume goes to the close price's row.
                if (VolumeType == VolumeType.Count)
                {
                    GetOrAdd(closeTick).Add(tick.Time, tick.Volume, BidAsk.None);

                    return;
                }

                low          = Engine.InstrumentPrice.ToTicks(tick.Low );
                high         = Engine.InstrumentPrice.ToTicks(tick.High);
                ticksCount   = Engine.InstrumentPrice.TicksCount(tick.Low, tick.High);
                // The volume is spread evenly from low to high, using a cumulative rounded target
                // so the parts add back to the total. Example: volume 10 over 3 ticks gives avg
                // 3.333 and targets 3, 7 and 10, so the rows get 3, 4 and 3.
                avgLiquidity = (double)tick.Volume / (double)ticksCount;
                accum        = 0;

                for (i = low; i <= high; i++)
                {
                    // Math.Round with no mode rounds halves to even, so a target of 2.5 becomes 2.
                    expected  = (long)Math.Round((i - low + 1) * avgLiquidity, 0);
                    liquidity = expected - accum;
                    accum    += liquidity;

                    GetOrAdd(i).Add(tick.Time, liquidity, BidAsk.None);
                }

                // If the loop placed less than the bar's volume, the shortfall is added to the
                // middle tick. (low + high) / 2 uses integer division, so it rounds down for an
                // even span.
                if (accum >= tick.Volume) { return; }

                GetOrAdd((low + high) / 2).Add(tick.Volume - accum, BidAsk.None);
            }
            else if (tick.IsTick)
            {
                GetOrAdd(tick.Price).Add(tick.Time, tick.Volume, tick.TickPlacement.GetBidAsk());
            }
        }

        /// <summary>
        /// A fresh row is built on each call and passed to the base GetOrAdd with the price as key.
        /// </summary>
        private VolumeProfileRow GetOrAdd(double price)
        {
            object lockobj  = Sync;
            bool   lockHeld = false;

            try
            {
                Monitor.Enter(lockobj, ref lockHeld);

                return GetOrAdd(price, new VolumeProfileRow(this, price));
            }
            finally
            {
                if (lockHeld) { Monitor.Exit(lockobj); }
            }
        }

        private VolumeProfileRow GetOrAdd(int tick)
        {
            object lockobj  = Sync;
            bool   lockHeld = false;

            try
            {
                Monitor.Enter(lockobj, ref lockHeld);

                // Same as the double overload, but keyed by integer tick.
                return GetOrAdd(tick, new VolumeProfileRow(this, tick));
            }
            finally
            {
                if (lockHeld) { Monitor.Exit(lockobj); }
            }
        }

        public bool SupportsStatistics(VolumeProfileStatisticsType type) { return GetStatistics(type) != null; }

        public IVolumeProfileStatistics GetStatistics(VolumeProfileStatisticsType type)
        {
            IVolumeProfileStatistics result = null;

            // Returns the first statistic whose type matches. AddStatistics keeps at most one per
            // type.
            foreach (var stat in Statistics) { if (stat.Type != type) { continue; } result = stat; break; }

            return result;
        }

        public bool AddStatistics(IVolumeProfileStatistics statistics, bool reset = false)
        {
            if (statistics == null) { return false; }

            // Without reset, a second statistic of the same type is refused and false is returned.
            // With reset, the existing one is removed and replaced. The parameter hides the field
            // of the same name, so the list is reached through the property.
            if (!reset && SupportsStatistics(statistics.Type)) { return false; }

            RemoveStatistics(statistics.Type);

            Statistics.Add(statistics); return true;
        }

        public bool RemoveStatistics(VolumeProfileStatisticsType type)
        {
            var stats = GetStatistics(type);

            if (stats == null) { return false; }

            return Statistics.Remove(stats);
        }

        private void callRecalculatedEvent()
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot cause a null invocation.
            var events = Recalculated; if (events == null) { return; }

            events(this);
        }

        #endregion
    }
}
