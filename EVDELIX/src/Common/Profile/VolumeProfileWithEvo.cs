using System;
using System.Collections.Generic;
using System.Linq;
using EVDELIX.Core;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Common.Profile.Statistics.PocVa;

namespace EVDELIX.Common.Profile
{
    /// <summary>
    /// Provides support for volume weighted TPO profile requests with EVO values
    /// </summary>
    internal class VolumeProfileWithEvo : VolumeProfile
    {
        /// <summary>
        /// List of EVO values for each bar within the request range
        /// </summary>
        private List<EvoValue> evoValues;
        /// <summary>
        /// Internal value
        /// </summary>
        private bool smoothEvoValues = true;

        /// <summary>
        /// Gets or sets whether or not EVO values are smoothed.
        /// When smoothed, the high and low values are the exact interpolated values.
        /// When unsmoothed, the high and low values are rounded to the nearest tick of the bar instrument
        /// </summary>
        public bool SmoothEvoValues
        {
            get { return smoothEvoValues; }
            set { smoothEvoValues = value; }
        }

        /// <summary>
        /// Gets the EVO values for each bar
        /// </summary>
        /// <value>
        /// Generic List of EVO values
        /// </value>
        public List<EvoValue> EvoValues
        {
            get { return evoValues; }
        }

        /// <summary>
        /// Gets the <seealso cref="EvoValue.Poc"/> of the <seealso cref="EvoValue"/> associated with the last bar in the request
        /// </summary>
        /// <value>
        /// The current poc.
        /// </value>
        public double? CurrentPoc
        {
            get
            {
                // Last throws on an empty list, so this needs at least one bar processed; a
                // trailing null slot returns null even if earlier bars have values.
                var lastEvo = evoValues.Last();
                if (lastEvo == null || lastEvo.Poc == null)
                    return null;
                // Smoothed returns the stored value unchanged; otherwise it is rounded to the
                // instrument tick size, and the stored value is left as it is.
                if (SmoothEvoValues)
                    return lastEvo.Poc.Value;
                return Engine.InstrumentPrice.RoundToInstrumentTickSize(lastEvo.Poc.Value);
            }
        }

        /// <summary>
        /// Gets the <seealso cref="EvoValue.Mean"/> of the <seealso cref="EvoValue"/> associated with the last bar in the request
        /// </summary>
        /// <value>
        /// The current mean.
        /// </value>
        public double? CurrentMean
        {
            get
            {
                var lastEvo = evoValues.Last();
                if (lastEvo == null || lastEvo.Mean == null)
                    return null;
                if (SmoothEvoValues)
                    return lastEvo.Mean.Value;
                return Engine.InstrumentPrice.RoundToInstrumentTickSize(lastEvo.Mean.Value);
            }
        }

        /// <summary>
        /// Gets the <seealso cref="EvoValue.VaMean"/> of the <seealso cref="EvoValue"/> associated with the last bar in the request
        /// </summary>
        /// <value>
        /// The current VA mean.
        /// </value>
        public double? CurrentVaMean
        {
            get
            {
                var lastEvo = evoValues.Last();
                if (lastEvo == null || lastEvo.VaMean == null)
                    return null;
                if (SmoothEvoValues)
                    return lastEvo.VaMean.Value;
                return Engine.InstrumentPrice.RoundToInstrumentTickSize(lastEvo.VaMean.Value);
            }
        }

        /// <summary>
        /// Gets the <seealso cref="EvoValue.Va1"/> of the <seealso cref="EvoValue"/> associated with the last bar in the request
        /// </summary>
        /// <value>
        /// The current value area high and low (1 standard deviation).
        /// </value>
        public LowHighRange CurrentVa1
        {
            get
            {
                var lastEvo = evoValues.Last();
                if (lastEvo == null || lastEvo.Va1 == null)
                    return null;
                if (SmoothEvoValues)
                    return lastEvo.Va1;
                return new LowHighRange(Engine.InstrumentPrice.RoundToInstrumentTickSize(lastEvo.Va1.Low),
                    Engine.InstrumentPrice.RoundToInstrumentTickSize(lastEvo.Va1.High));
            }
        }

        /// <summary>
        /// Gets the <seealso cref="EvoValue.Va2"/> of the <seealso cref="EvoValue"/> associated with the last bar in the request
        /// </summary>
        /// <value>
        /// The current value area high and low (2 standard deviations).
        /// </value>
        public LowHighRange CurrentVa2
        {
            get
            {
                var lastEvo = evoValues.Last();
                if (lastEvo == null || lastEvo.Va2 == null)
                    return null;
                if (SmoothEvoValues)
                    return lastEvo.Va2;
                return new LowHighRange(Engine.InstrumentPrice.RoundToInstrumentTickSize(lastEvo.Va2.Low),
                    Engine.InstrumentPrice.RoundToInstrumentTickSize(lastEvo.Va2.High));
            }
        }

        /// <summary>
        /// Creates a new instance of <seealso cref="VolumeProfileWithEvo"/>
        /// </summary>
        /// <param name="engine">Engine reference</param>
        /// <param name="startTime">Time of the first bar in the request</param>
        /// <param name="endTime">Time of the last bar in the request</param>
        /// <param name="includeEndTime">True if the time of the last bar is to be included false otherwise.</param>
        /// <param name="dataType">Type of volume (buy,sell, or total)</param>
        public VolumeProfileWithEvo(IEngineWithBarProfiles<VolumeProfile> engine, DateTime startTime, DateTime endTime,
            bool includeEndTime = true,
            VolumeProfileDataType dataType = VolumeProfileDataType.Total)
            : base(engine, startTime, endTime, includeEndTime, dataType, global::VolumeType.VolumeWeightedTpo)
        {
            evoValues = new List<EvoValue>();
        }

        /// <summary>
        /// Creates a new instance of <seealso cref="VolumeProfileWithEvo" />
        /// </summary>
        /// <param name="engine">Engine reference</param>
        /// <param name="startBarIndex">Index of the first bar in the request</param>
        /// <param name="endBarIndex">Index of the last bar in the request</param>
        /// <param name="dataType">Type of volume (buy,sell, or total)</param>
        public VolumeProfileWithEvo(IEngineWithBarProfiles<VolumeProfile> engine, int startBarIndex, int endBarIndex, VolumeProfileDataType dataType = VolumeProfileDataType.Total)
            : base(engine, startBarIndex, endBarIndex, dataType, global::VolumeType.VolumeWeightedTpo)
        {
            evoValues = new List<EvoValue>();
        }

        /// <summary>
        /// Frees up the resources that are in use by this instance
        /// </summary>
        internal override void Free()
        {
            // Releases the entries and then drops the list, so no member that reads evoValues may
            // be used after Free.
            Disposer.FreeCollection<EvoValue>(evoValues, null);
            evoValues = null;
            base.Free();
        }

        /// <summary>
        /// Called when the profile is cleared. Clear all internal values
        /// </summary>
        protected override void onClear()
        {
            base.onClear();
            // Frees the entries and leaves the list itself in place, so later ticks can still add
            // to the same instance.
            Disposer.FreeCollection<EvoValue>(evoValues, null);
        }

        /// <summary>
        /// Called when ticks need to be distributed
        /// </summary>
        /// <param name="tick">Tick that needs to be distributed to the expanding EVO bar</param>
        protected override void onDistribute(EVDELIX.Common.Data.Tick tick)
        {
            // Ticks past the requested end bar are dropped for historical requests; a live profile
            // keeps accepting them and grows its EVO list beyond the original range.
            if (tick.BarIndex > EndBarIndex)
            {
                if (IsLive == false)
                    return;
            }
            // The tick must be distributed before the EVO values are recalculated, otherwise the
            // recalculation would miss this tick.
            base.onDistribute(tick);
            CalculateEvoValues(tick.BarIndex);
        }

        /// <summary>
        /// Returns if the specified index has an <seealso cref="EvoValue"/>
        /// </summary>
        /// <param name="index">Zero based index (not bar index)</param>
        private bool HasEvoValue(int index)
        {
            // Guards against both out of range slots and padding slots that never received
            // statistics.
            return index >= 0 && index < evoValues.Count && evoValues[index] != null;
        }

        /// <summary>
        /// Converts a bar index on the underlying bar axis to an index into <seealso cref="EvoValues"/>
        /// </summary>
        /// <param name="barIndex">Index of the bar.</param>
        /// <returns>
        /// Zero based index, negative if <paramref name="barIndex"/> is less than <seealso cref="VolumeProfile.StartBarIndex"/>
        /// </returns>
        private int GetIndexFromBarIndex(int barIndex)
        {
            // The result is negative for bars before the start, and HasEvoValue rejects it.
            return barIndex - StartBarIndex;
        }

        /// <summary>
        /// Converts a zero based <seealso cref="EvoValues"/> index to a bar index
        /// </summary>
        /// <param name="index">The index.</param>
        private int GetBarIndexFromIndex(int index)
        {
            return StartBarIndex + index;
        }

        /// <summary>
        /// Returns an <seealso cref="EvoValue"/> for the specified bar index or null if none exists
        /// </summary>
        /// <param name="barIndex">Index of the bar.</param>
        public EvoValue GetEvoValue(int barIndex)
        {
            var index = GetIndexFromBarIndex(barIndex);
            if (HasEvoValue(index) == false)
                return null;
            return evoValues[index];
        }

        /// <summary>
        /// Returns the Point of Control price of the <seealso cref="EvoValue"/> at the specified bar index or null if there is no
        /// <seealso cref="EvoValue"/> at the specified bar index
        /// </summary>
        /// <param name="barIndex">Bar index to retrieve the Point of Control price for.</param>
        public double? GetEvoPoc(int barIndex)
        {
            var index = GetIndexFromBarIndex(barIndex);
            if (HasEvoValue(index) == false)
                return null;
            return evoValues[index].Poc;
        }

        /// <summary>
        /// Returns the Mean price of the <seealso cref="EvoValue"/> at the specified bar index or null if there is no
        /// <seealso cref="EvoValue"/> at the specified bar index
        /// </summary>
        /// <param name="barIndex">Bar index to retrieve the Mean price for.</param>
        public double? GetEvoMean(int barIndex)
        {
            var index = GetIndexFromBarIndex(barIndex);
            if (HasEvoValue(index) == false)
                return null;
            return evoValues[index].Mean;
        }

        /// <summary>
        /// Returns the <seealso cref="EvoValue.VaMean"/> of the <seealso cref="EvoValue" /> at the specified bar index or null if there is no
        /// <seealso cref="EvoValue" /> at the specified bar index
        /// </summary>
        /// <param name="barIndex">Bar index to retrieve the value area mean for.</param>
        public double? GetEvoVaMean(int barIndex)
        {
            var index = GetIndexFromBarIndex(barIndex);
            if (HasEvoValue(index) == false)
                return null;
            return evoValues[index].VaMean;
        }

        /// <summary>
        /// Returns the <seealso cref="EvoValue.Va1"/> of the <seealso cref="EvoValue"/> at the specified bar index or null if there is no
        /// <seealso cref="EvoValue"/> at the specified bar index
        /// </summary>
        /// <param name="barIndex">Bar index to retrieve the value area high/low (1 standard deviation) for.</param>
        public LowHighRange GetEvoVa1(int barIndex)
        {
            var index = GetIndexFromBarIndex(barIndex);
            if (HasEvoValue(index) == false)
                return null;
            return evoValues[index].Va1;
        }

        /// <summary>
        /// Returns the <seealso cref="EvoValue.Va2" /> of the <seealso cref="EvoValue" /> at the specified bar index or null if there is no
        /// <seealso cref="EvoValue" /> at the specified bar index
        /// </summary>
        /// <param name="barIndex">Bar index to retrieve the value area high/low (2 standard deviations) for.</param>
        public LowHighRange GetEvoVa2(int barIndex)
        {
            var index = GetIndexFromBarIndex(barIndex);
            if (HasEvoValue(index) == false)
                return null;
            return evoValues[index].Va2;
        }

        /// <summary>
        /// Called when data needs to be reloaded.
        /// </summary>
        protected override void onReloadData()
        {
            base.onReloadData();

            // Nothing is rebuilt until both ends of the range resolve to a real time and a non
            // negative bar index.
            if (StartTime == DateTime.MinValue)
                return;
            if (CurrentEndTime == DateTime.MinValue)
                return;
            if (StartBarIndex < 0)
                return;
            if (CurrentEndBarIndex < 0)
                return;

            // Rebuilds the profile bar by bar so every bar gets its own EVO entry; loading the
            // whole range at once would leave only one cumulative result.
            for (int i = StartBarIndex; i <= CurrentEndBarIndex; ++i)
                AddBarProfile(i);
        }

        /// <summary>
        /// Adds the profile for the specified bar.
        /// </summary>
        /// <param name="barIndex">Bar index.</param>
        public void AddBarProfile(int barIndex)
        {
            // The engine is expected to expose per bar profiles; BarProfiles is read through this
            // cast without a null check.
            var engine = Engine as IEngineWithBarProfiles<VolumeProfile>;
            if (barIndex < 0)
                return;
            // Bar indexes outside the engine's bar profile list, or bars without a profile, are
            // skipped and add no EVO entry.
            if (barIndex >= engine.BarProfiles.Count)
                return;
            VolumeProfile barProfile = engine.BarProfiles[barIndex];
            if (barProfile == null)
                return;
            // Merge first, then calculate, so the EVO entry for this bar includes its own volume.
            AddProfile(barProfile);
            CalculateEvoValues(barIndex);
        }

        /// <summary>
        /// Calculates the EVO values for the specified bar index.
        /// </summary>
        /// <param name="barIndex">Index of the bar to calculate EVO values for.</param>
        private void CalculateEvoValues(int barIndex)
        {
            // Slot position is the bar's offset from StartBarIndex, so a bar two past the start
            // lands at slot 2; bars before the start have no slot and are ignored.
            var index = barIndex - StartBarIndex;
            if (index < 0)
                return;
            // Pads the list with nulls up to this slot so bars that never produced valid
            // statistics keep their position, and GetEvoValue returns null for them rather than
            // shifting later values.
            while (evoValues.Count <= index)
                evoValues.Add(null);
            // The statistics cover everything added to this profile so far, not just this bar, so
            // each slot records the cumulative state as of this bar; calling this out of bar order
            // would store values accumulated from later bars.
            var pvStats = (PocVaStatistics)GetStatistics(VolumeProfileStatisticsType.PocMeanVa);
            if (pvStats == null)
                return;
            // When statistics are missing or invalid, the slot stays null, or keeps whatever an
            // earlier call for the same bar stored.
            if (pvStats.IsValid == false)
                return;
            // Repeated ticks on the same bar reuse one EvoValue and overwrite its fields, so the
            // slot always holds the latest values for that bar.
            if (evoValues[index] == null)
                evoValues[index] = new EvoValue();
            var evo = evoValues[index];
            evo.Poc = pvStats.Result.Poc;
            evo.Mean = pvStats.Result.Mean;
            evo.VaMean = pvStats.Result.VaMean;
            // Value areas are stored through CreateFrom rather than held as the statistics result
            // objects themselves.
            evo.Va1 = LowHighRange.CreateFrom(pvStats.Result.Va1);
            evo.Va2 = LowHighRange.CreateFrom(pvStats.Result.Va2);
        }
    }
}
