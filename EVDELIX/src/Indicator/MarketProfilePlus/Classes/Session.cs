/*
 * Tracks one session, a time interval mapped onto a contiguous run of the engine's TPO slots, and
 * derives market-profile figures from it. SetTimes stores the interval and calls Rebuild. Rebuild
 * clears derived state, asks the engine for the start and end slot indexes, reloads the volume
 * profile from the slots' own profiles through Extract, and builds a map from each price tick to
 * the slot indexes covering it. AddTick feeds live ticks: it moves the end slot forward,
 * distributes the tick, updates the map and calls Recalculate. Recalculate derives open, close,
 * extremes, ranges, rotation factor, statistics and singles in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Common.Profile;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Common.Profile.Statistics.MaxSum;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Indicator.MarketProfilePlus.Core;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Indicator.MarketProfilePlus.Classes
{
    internal class Session : BasicObjectBase
    {
	    #region Private variables

        /// <summary>
        /// Supplies the slot list, bars, parameters and tick-to-price conversion; Free sets it to
        /// null.
        /// </summary>
        private MarketProfilePlusEngine engine;

        /// <summary>
        /// Total-data profile using volume-weighted TPO volume, with PocVa statistics attached in
        /// the constructor.
        /// </summary>
        private VolumeProfile     profile;

        /// <summary>
        /// Set by Recalculate and reset to null by Clear, so they are only meaningful while
        /// IsCalculated holds.
        /// </summary>
        private PriceTickPair open, close, low, high;
	    
        private LowHighRange initialBalance, openRange, range;

        private Boolean isCalculated;

        /// <summary>
        /// Maps a price tick to the indexes of the slots whose low-high range covers it. Example:
        /// slot 3 spanning ticks 100 to 102 adds 3 to the lists under keys 100, 101 and 102.
        /// </summary>
        private Dictionary<Int32, List<Int32>> tpoSlots;

        /// <summary>
        /// Tick runs covered by a single TPO, rebuilt from scratch by CalculateSingles.
        /// </summary>
        private List<LowHighRange> singles;

        /// <summary>
        /// Net count of higher and lower highs and lows between consecutive slots; see
        /// CalculateRotationFactor.
        /// </summary>
        private Int32 rotationFactor;

	    private DateTime startTime, endTime;

        /// <summary>
        /// Indexes into Engine.TpoSlots, both inclusive; -1 means not yet resolved for the current
        /// interval.
        /// </summary>
        private Int32 startTpoSlotIndex, endTpoSlotIndex;

        /// <summary>
        /// Only isDone is read in this class: once set, AddTick ignores further ticks.
        /// </summary>
        private Boolean isUnwrapped, isDone;
        
        #endregion

        public Session(MarketProfilePlusEngine engine, DateTime start, DateTime end)
        {
            this.engine = engine;
            // The indexes start at -1 so the session reads as invalid if SetTimes returns early on
            // end < start.
            this.startTpoSlotIndex = this.endTpoSlotIndex = -1;
            this.profile = new VolumeProfile(engine, VolumeProfileDataType.Total, VolumeType.VolumeWeightedTpo);
            this.profile.AddStatistics(new PocVaStatistics(this.profile, engine.Parameters.PocVaSettings), false);
            // The profile and map must exist before SetTimes, because it calls Rebuild, which
            // clears both.
            this.tpoSlots = new Dictionary<Int32, List<Int32>>();
            this.singles = new List<LowHighRange>();
            this.SetTimes(start, end);
        }

        #region Public properties

        internal MarketProfilePlusEngine Engine
        {
            get { return this.engine; }
        }

        /// <summary>
        /// Valid only when a profile exists and both indexes lie inside the engine's slot list with
        /// start &lt;= end. After Free the null profile makes this false before Engine is touched.
        /// </summary>
        public Boolean IsValid
        {
            get
            {
	            if (this.profile == null)
		            return false;
	            
	            if (this.StartTpoSlotIndex >= this.Engine.TpoSlots.Count)
		            return false;

	            if (this.EndTpoSlotIndex < 0)
		            return false;
	            
	            if (this.StartTpoSlotIndex < 0)
		            return false;
	            
	            if (this.EndTpoSlotIndex >= this.Engine.TpoSlots.Count)
		            return false;
	            
	            if (this.StartTpoSlotIndex > this.EndTpoSlotIndex)
		            return false;

	            return true;
			}
        }

        /// <summary>
        /// Combines validity with the flag set at the end of Recalculate and reset by Clear.
        /// </summary>
        public Boolean IsCalculated
        {
            get { return this.IsValid && this.isCalculated; }
        }

        public DateTime StartTime
        {
            get { return this.startTime; }
            private set { this.startTime = value; }
        }

        public DateTime EndTime
        {
            get { return this.endTime; }
            private set { this.endTime = value; }
        }

        public Int32 StartTpoSlotIndex
        {
            get { return this.startTpoSlotIndex; }
            private set { this.startTpoSlotIndex = value; }
        }

        public Int32 EndTpoSlotIndex
        {
            get { return this.endTpoSlotIndex; }
            private set { this.endTpoSlotIndex = value; }
        }

        /// <summary>
        /// Returns null rather than throwing when the index is -1 or past the slot list.
        /// </summary>
        public TpoSlot StartTpoSlot
        {
            get
            {
	            if (this.StartTpoSlotIndex >= 0 && this.StartTpoSlotIndex < this.Engine.TpoSlots.Count)
		            return this.Engine.TpoSlots[this.StartTpoSlotIndex];

	            return null;
			}
        }

        public TpoSlot EndTpoSlot
        {
            get
            {
	            if (this.EndTpoSlotIndex >= 0 && this.EndTpoSlotIndex < this.Engine.TpoSlots.Count)
		            return this.Engine.TpoSlots[this.EndTpoSlotIndex];

	            return null;
			}
        }

        /// <summary>
        /// Returns -1 when the start slot cannot be resolved.
        /// </summary>
        public Int32 StartBarIndex
        {
            get
            {
	            if (this.StartTpoSlot == null)
		            return -1;

	            return this.StartTpoSlot.StartBarIndex;
			}
        }

        public Int32 EndBarIndex
        {
            get
            {
	            if (this.EndTpoSlot == null)
		            return -1;

	            return this.EndTpoSlot.EndBarIndex;
			}
        }

        public PriceTickPair Open
        {
            get { return this.open; }
        }

        public PriceTickPair Close
        {
            get { return this.close; }
        }

        public PriceTickPair Low
        {
            get { return this.low; }
        }

        public PriceTickPair High
        {
            get { return this.high; }
        }

        public LowHighRange InitialBalance
        {
            get { return this.initialBalance; }
        }

        public LowHighRange OpenRange
        {
            get { return this.openRange; }
        }

        public LowHighRange Range
        {
            get { return this.range; }
        }

        public Boolean IsUnwrapped
        {
            get { return this.isUnwrapped; }
            set { this.isUnwrapped = value; }
        }

        public Boolean IsDone
        {
            get { return this.isDone; }
            set { this.isDone = value; }
        }

        public VolumeProfile Profile
        {
            get { return this.profile; }
        }

        public Dictionary<Int32, List<Int32>> TpoSlots
        {
            get { return this.tpoSlots; }
        }

        public List<LowHighRange> Singles
        {
            get { return this.singles; }
        }

        public Int32 RotationFactor
        {
            get { return this.rotationFactor; }
        }

        /// <summary>
        /// Returns 0 when the session is invalid or the profile has no valid MaxSum statistics;
        /// otherwise the largest total-volume value.
        /// </summary>
        public Int64 MaxVolume
        {
            get
            {
	            MaxSumStatistics maxSum;
	            
	            if (!this.IsValid)
		            return 0;

	            maxSum = (MaxSumStatistics) this.Profile.GetStatistics(VolumeProfileStatisticsType.MaxSum);

	            if (maxSum == null)
		            return 0;

	            if (!maxSum.IsValid)
		            return 0;
	            
	            return maxSum.Result.GetMaxValue(VolumeProfileStatisticsDataType.TotalVolume);
			}
        }

        /// <summary>
        /// Same guards as MaxVolume, but returns the summed total volume.
        /// </summary>
        public Int64 TotalVolume
        {
            get
            {
	            MaxSumStatistics maxSum;
	            
	            if (!this.IsValid)
		            return 0;

	            maxSum = (MaxSumStatistics) this.Profile.GetStatistics(VolumeProfileStatisticsType.MaxSum);

	            if (maxSum == null)
		            return 0;

	            if (!maxSum.IsValid)
		            return 0;
	            
	            return maxSum.Result.GetSumValue(VolumeProfileStatisticsDataType.TotalVolume);
			}
        }

        /// <summary>
        /// Inclusive slot count, e.g. start 4 and end 9 give 6; 0 when invalid.
        /// </summary>
        public Int32 Length
        {
            get
            {
	            if (!this.IsValid)
		            return 0;
	            
	            return this.EndTpoSlotIndex - this.StartTpoSlotIndex + 1;
			}
        }

	    #endregion

	    #region Public methods

	    /// <summary>
	    /// Releases the owned collections and the profile before the base cleanup, then drops all
	    /// references; the session must not be reused afterwards.
	    /// </summary>
	    internal override void Free()
	    {
			Disposer.FreeCollection(this.singles);
			Disposer.FreeDictionary(this.tpoSlots);
			Disposer.FreeObject(this.profile);
		    
		    base.Free();
		    
		    this.engine     = null;
		    this.profile    = null;
		    
		    this.open       = null;
		    this.close      = null;
		    this.low        = null;
		    this.high       = null;
		    this.initialBalance = null;
		    this.openRange      = null;
		    this.range          = null;
		    
		    this.tpoSlots   = null;
		    this.singles    = null;
	    }

	    /// <summary>
	    /// Resets derived values and empties the profile and map, but keeps the times and slot
	    /// indexes; singles are emptied separately by CalculateSingles.
	    /// </summary>
	    public void Clear()
        {
            this.initialBalance = null;
            this.openRange = null;
            this.open = null;
            this.close = null;
            this.high = null;
            this.low = null;
            this.range = null;

            this.Profile.Clear();
            this.TpoSlots.Clear();

            this.isCalculated = false;
        }

        /// <summary>
        /// An interval with end &lt; start is ignored, and the previous interval and data stay in
        /// place.
        /// </summary>
        public void SetTimes(DateTime start, DateTime end)
        {
	        if (end < start)
		        return;

	        this.StartTime = start;
	        // Resetting both indexes lets Rebuild resolve them afresh from the engine.
	        this.StartTpoSlotIndex = -1;

	        this.EndTime = end;
	        this.EndTpoSlotIndex = -1;

	        this.Rebuild();
		}

		/// <summary>
		/// Intraday sessions exclude the start and include the end; other periods include the start
		/// and exclude the end. With a 09:30 to 16:00 interval, 09:30 belongs only in the
		/// non-intraday case and 16:00 only in the intraday case.
		/// </summary>
		public Boolean ContainsTime(DateTime time)
		{
			if (this.Engine.Bars.Period.IsIntraday)
			{
				if (this.StartTime < time && time <= this.EndTime)
					return true;
			}
			else if (this.StartTime <= time && time < this.EndTime)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Ignores null ticks, invalid or finished sessions and a missing active slot.
		/// </summary>
		public void AddTick(Tick tick, TpoSlot activeTpoSlot)
		{
			if (tick == null)
				return;

			if (!this.IsValid)
				return;

			if (this.IsDone)
				return;

			if (activeTpoSlot == null)
				return;

			// The end index only moves forward, so a tick for an earlier slot does not shrink the
			// session.
			if (activeTpoSlot.TpoIndex > this.EndTpoSlotIndex)
				this.EndTpoSlotIndex = activeTpoSlot.TpoIndex;
			
			this.Profile.Distribute(tick);

			// Only the end slot's current low-high span is registered; AddUnique keeps each index
			// once per tick as the slot's range grows.
			var endTpoSlot = this.EndTpoSlot;
			// Register the ticks of the last TpoSlot in the TPO map.
			for (var tpoTick = endTpoSlot.Low.Tick; tpoTick <= endTpoSlot.High.Tick; tpoTick++) {
				if (!this.tpoSlots.ContainsKey(tpoTick))
					this.tpoSlots.Add(tpoTick, new List<Int32>());
				this.tpoSlots[tpoTick].AddUnique(endTpoSlot.TpoIndex);
			}

			// Every accepted tick triggers a full recalculation of the derived figures.
			this.Recalculate();
		}

		public void Rebuild()
		{
			Int32[] indexes;

			this.Clear();

			// The engine returns a start and end index pair; a null result leaves both at -1, so
			// the session stays invalid.
			indexes = (Int32[]) this.Engine.GetTpoSlotsInInterval(this.StartTime, this.EndTime);
			if (indexes == null)
				return;

			this.StartTpoSlotIndex = indexes[0];
			this.EndTpoSlotIndex = indexes[1];

			if (!this.IsValid)
				return;

			// ReloadData receives Extract as its source, which merges the profile of each slot in
			// the interval.
			this.Profile.ReloadData(this.Extract);

			// Build the list of TPOs
			for (var tpoIndex = this.StartTpoSlotIndex; tpoIndex <= this.EndTpoSlotIndex; tpoIndex++)
			{
				var tpoSlot = this.Engine.TpoSlots[tpoIndex];

				// Null or invalid slots are left out of the map and so count as uncovered in
				// CalculateSingles.
				if (tpoSlot == null || !tpoSlot.IsValid)
					continue;

				for (var tick = tpoSlot.Low.Tick; tick <= tpoSlot.High.Tick; tick++)
				{
					if (!this.tpoSlots.ContainsKey(tick))
						this.tpoSlots.Add(tick, new List<Int32>());

					// Ticks for added TpoSlots may overlap. Add TpoSlot only if it is not already on the list.
					if (!this.tpoSlots[tick].Contains(tpoSlot.TpoIndex))
						this.tpoSlots[tick].Add(tpoSlot.TpoIndex);
				}
			}
		}

		public void Recalculate()
		{
			// Read before the validity check; the getters return null instead of throwing when the
			// indexes are out of range.
			var startTpoSlot = this.StartTpoSlot;
			var endTpoSlot = this.EndTpoSlot;

			if (!this.IsValid)
				return;

			// New pairs are built from the start slot's open and the end slot's close.
			this.open = new PriceTickPair(startTpoSlot.Open.Price, startTpoSlot.Open.Tick);
			this.close = new PriceTickPair(endTpoSlot.Close.Price, endTpoSlot.Close.Tick);

			// Low/high are initialized to the first TpoSlot in the interval, so the loop
			// starts from startIndex + 1.
			var low = startTpoSlot.Low.Tick;
			// Example: slots spanning ticks 100 to 104, 98 to 103 and 101 to 106 give low 98 and
			// high 106.
			var high = startTpoSlot.High.Tick;

			// Process the remaining TpoSlots of the interval.
			for (var tpoIndex = this.StartTpoSlotIndex + 1; tpoIndex <= this.EndTpoSlotIndex; tpoIndex++)
			{
				var tpoSlot = this.Engine.TpoSlots[tpoIndex];

				if (tpoSlot == null)
					continue;

				if (tpoSlot.Low.Tick < low)
					low = tpoSlot.Low.Tick;

				if (tpoSlot.High.Tick > high)
					high = tpoSlot.High.Tick;
			}

			this.low  = PriceTickPair.CreateFromTick(low, this.Engine);
			this.high = PriceTickPair.CreateFromTick(high, this.Engine);

			// Order matters: the range needs low and high, the initial balance and open range
			// start from Open, and singles need the high and low ticks plus the map.
			this.CalculateRange();
			this.CalculateRotationFactor();
			this.CalculateInitialBalance();
			this.CalculateOpenRange();

			this.Profile.RecalculateAllStatistics(false);

			this.CalculateSingles();

			this.isCalculated = true;
		}

		public void CalculateRange()
        {
            if (!this.IsValid)
                return;

            this.range = new LowHighRange(this.Low.Price, this.High.Price);
        }

		/// <summary>
		/// Compares each slot with the one before it, scoring +1 for a higher high, 0 for an equal
		/// tick and -1 otherwise, and the same for lows. Example: previous high 105 and low 100,
		/// next high 107 and low 100 gives +1 + 0 = +1. A one-slot session yields 0. It relies on
		/// Recalculate having checked validity.
		/// </summary>
		public void CalculateRotationFactor()
		{
			Int32 i;
			PriceTickPair nextLow, nextHigh, prevLow, prevHigh;
			TpoSlot tpoSlot;

			this.rotationFactor = 0;

			i = this.StartTpoSlotIndex + 1;

			prevLow  = (PriceTickPair) this.Engine.TpoSlots[i - 1].Low;
			prevHigh = (PriceTickPair) this.Engine.TpoSlots[i - 1].High;

			for (; i <= this.EndTpoSlotIndex; i++)
			{
				tpoSlot = this.Engine.TpoSlots[i];

				nextLow  = (PriceTickPair) tpoSlot.Low;
				nextHigh = (PriceTickPair) tpoSlot.High;

				// Count the pairs of high/low
				this.rotationFactor += nextHigh > prevHigh ? 1 : (nextHigh.Tick == prevHigh.Tick ? 0 : -1);
				this.rotationFactor += nextLow > prevLow ? 1 : (nextLow.Tick == prevLow.Tick ? 0 : -1);

				prevLow = nextLow;
				prevHigh = nextHigh;
			}
		}

		/// <summary>
		/// Widens a range seeded with the open price over at most InitialBalanceLength slots from
		/// the start. A length of 0 leaves just the open price.
		/// </summary>
		public void CalculateInitialBalance()
        {
            Double[] range = null;

	        Int32 i, count;
            
            if (!this.IsValid)
                return;

			range = new Double[] {this.Open.Price, this.Open.Price};

			for (i = this.StartTpoSlotIndex, count = 0; i <= this.EndTpoSlotIndex; i++, count++)
			{
				if (count >= this.Engine.Parameters.InitialBalanceLength)
					break;

				range[0] = Math.Min(range[0], this.Engine.TpoSlots[i].Low.Price);
				range[1] = Math.Max(range[1], this.Engine.TpoSlots[i].High.Price);
			}

			this.initialBalance = new LowHighRange(range[0], range[1]);
		}
		
		/// <summary>
		/// Non-intraday periods, or a start bar outside the bar series, give a zero-width range at
		/// the open price.
		/// </summary>
		public void CalculateOpenRange()
		{
			Double[] range = null;
			Int32 barIndex;

			DateTime endTime;

			DateTime maximumEndTime;

			if (!this.IsValid)
                return;

			range = new Double[] {this.Open.Price, this.Open.Price};

			var bars = this.Engine.Bars;

			// For non-intraday periods the open range is the open price.
			if (!bars.Period.IsIntraday)
			{
				this.openRange = new LowHighRange(range[0], range[1]);
				return;
			}

			barIndex = this.StartBarIndex;
			if (barIndex < 0 || barIndex >= bars.Count)
			{
				this.openRange = new LowHighRange(range[0], range[1]);
				return;
			}

			// OpenRange end time is OpenRangeLength minutes after the StartTime.
			maximumEndTime = this.StartTime.AddMinutes(this.Engine.Parameters.OpenRangeLength);

			// OpenRange end time can't be after a real end of the time interval.
			if (maximumEndTime > this.EndTime)
				maximumEndTime = this.EndTime;

			// Include the bars of the session, which end no later than the OpenRange end time.
			endTime = bars.GetEndTime(barIndex);
			// A bar is included only if its end time is within the limit, which is the earlier of
			// StartTime plus OpenRangeLength minutes and EndTime. Example: start 09:30, length 30,
			// five-minute bars ending 09:35 to 10:00 are included and the 10:05 bar stops the
			// loop. Reaching EndBarIndex also stops it.
			while (endTime <= maximumEndTime)
			{
				range[0] = Math.Min(range[0], bars.GetLow(barIndex));
				range[1] = Math.Max(range[1], bars.GetHigh(barIndex));

				if (barIndex >= this.EndBarIndex)
					break;

				barIndex++;
				endTime = bars.GetEndTime(barIndex);
			}

            this.openRange = new LowHighRange(range[0], range[1]);
		}
		
		/// <summary>
		/// Scans ticks from high to low. A tick is single when exactly one slot covers it, or when
		/// none does if IncludeEmptyToSingles is set. Consecutive single ticks form a run, recorded
		/// only when a non-single tick closes it. Example: counts 1, 3, 1, 1, 2 at ticks 110 to 106
		/// record prices for ticks 107 to 108; tick 110 is the high and is skipped.
		/// </summary>
		public void CalculateSingles()
        {
		    Int32 start = -1, end = -1;
		    Boolean isInsideSingles = false;
		    Boolean isSingle;
		    Int32 currentTick;
		    Int32 numberOfTPOs;

		    this.singles.Clear();

		    if (!this.IsValid)
		        return;

            for (currentTick = this.high.Tick; currentTick >= this.low.Tick; currentTick--)
		    {
		        numberOfTPOs = this.tpoSlots.ContainsKey(currentTick) ? this.tpoSlots[currentTick].Count : 0;

		        if (this.engine.Parameters.IncludeEmptyToSingles)
		            isSingle = numberOfTPOs <= 1;
		        else
		            isSingle = numberOfTPOs == 1;

                if (!isSingle)
                {
                    if (isInsideSingles && start >= 0 && end >= 0)
                    {
                        // The run is collected downward, so end holds its lowest tick and start
                        // its highest.
                        this.Singles.Add(new LowHighRange(
                                this.engine.InstrumentPrice.ToPrice(end),
                                this.engine.InstrumentPrice.ToPrice(start)
                            )
                        );
                    }

                    isInsideSingles = false;
                    start = end = -1;
                    continue;
                }

                // Single ticks at the high or low of the session don't form a range.
                if (currentTick == this.high.Tick || currentTick == this.low.Tick)
                    continue;

                if (!isInsideSingles)
                {
                    isInsideSingles = true;
                    start = currentTick;
                }

                end = currentTick;
            }
		}
	    
	    #endregion

	    #region Private methods

        /// <summary>
        /// Callback for ReloadData that adds each slot profile in the inclusive index range into
        /// the target profile.
        /// </summary>
        private void Extract(VolumeProfile p)
        {
            for (var i = this.StartTpoSlotIndex; i <= this.EndTpoSlotIndex; i++)
	            p.AddProfile(this.Engine.TpoSlots[i].Profile);
        }

        #endregion
	}
}
