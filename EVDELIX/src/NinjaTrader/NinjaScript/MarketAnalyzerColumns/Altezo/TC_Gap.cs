/*
 * Turns gap events from a price-action engine into a per-instrument Yes/No market analyzer value:
 * whether a gap has just opened, whether the previous bar closed inside the tracked gap, or
 * whether it closed on the far side. GapOpened and GapEnded only record a pending gap in newOpened
 * and newGap. At the start of each bar, OnNewBar uses that pending gap, tests the previous bar
 * against the active gap's range, and picks the next gap to track. After data processing,
 * onSetCurrentValue publishes the flag chosen by ValueType.
 */
namespace NinjaTrader.NinjaScript.MarketAnalyzerColumns.Altezo
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using EVDELIX.Core;
    using EVDELIX.Core.MarketAnalyzer;
    using EVDELIX.Indicator.Core.Events;
    using EVDELIX.Indicator.PriceAction.Core;
    using EVDELIX.Indicator.PriceAction.Events;
    using EVDELIX.Indicator.PriceAction.Classes;
    using EVDELIX.Common;
    using EVDELIX.Common.Data;
    using EVDELIX.Common.ComponentModel;
    using EVDELIX.Util.Extensions;

    /// <summary>
    /// Gap state
    /// </summary>
    public class TC_Gap : MarketProfitPackMarketAnalyzerColumnBase
    {
        #region Enums

        /// <summary>
        /// Column value type
        /// </summary>
        [TypeConverter("EVDELIX.Util.Converter.EnumDataConverter")]
        public enum ColumnValueType
        {
            [Data("Opened")]
            IsOpened,

            [Data("Closed inside")]
            IsClosedInside,

            [Data("Closed opposite")]
            IsClosedOpposite
        }

        #endregion

        #region Variables

        /// <summary>
        /// Parent gaps that a bar has already closed inside; FindLastGap skips them until the
        /// engine marks them Done.
        /// </summary>
        private List<Gap> closedInsideGaps = new List<Gap>();
        /// <summary>
        /// Per-bar result flags, rebuilt in OnNewBar and read by onSetCurrentValue.
        /// </summary>
        private bool opened;
        private Gap activeGap;
        private bool closedInside;
        private bool closedOpposite;
        private bool newOpened;
        /// <summary>
        /// Pending state set by the gap events and consumed, then reset, at the next OnNewBar.
        /// </summary>
        private Gap newGap;
        /// <summary>
        /// Low and high edges of activeGap; freed through Disposer whenever the active gap changes.
        /// </summary>
        private LowHighRange gapRange;

        private ColumnValueType valueType;
        private bool closeOut;
        private bool typeFiltering;
        private Direction gapType;
        private bool isRealtime;

        #endregion

        #region Properties

        /// <summary>
        /// EngineParameters
        /// </summary>
        internal new PriceActionParameters Parameters { get { return (PriceActionParameters)base.Parameters; } }
        
        /// <summary>
        /// Engine
        /// </summary>
        internal new PriceActionEngine Engine { get { return (PriceActionEngine)base.Engine; } }

        /// <summary>
        /// Value type
        /// </summary>
        [CustomCopy(true)]
        [Display(GroupName = "(1) Settings", Name = "Value type", Order = 1)]
        [RefreshProperties(RefreshProperties.All)]
        public ColumnValueType ValueType
        {
            get { return this.valueType; }
            set { this.valueType = value; }
        }

        /// <summary>
        /// CloseOut
        /// </summary>
        [DynamicProperty]
        [CustomCopy(true)]
        [Display(GroupName = "(1) Settings", Name = "Close out", Order = 2)]
        public bool CloseOut
        {
            get { return this.closeOut; }
            set { this.closeOut = value; }
        }

        /// <summary>
        /// Selected the type of gap
        /// </summary>
        [CustomCopy(true)]
        [Display(GroupName = "(1) Settings", Name = "Type filtering", Order = 3)]
        [RefreshProperties(RefreshProperties.All)]
        public bool TypeFiltering
        {
            get { return this.typeFiltering; }
            set { this.typeFiltering = value; }
        }

        /// <summary>
        /// Gap type
        /// </summary>
        [DynamicProperty]
        [CustomCopy(true)]
        [Display(GroupName = "(1) Settings", Name = "Gap type", Order = 4)]
        public Direction GapType
        {
            get { return this.gapType; }
            set { this.gapType = value; }
        }

        /// <summary>
        /// Gap minimum pips count
        /// </summary>
        [ObjectProperty]
        [CustomCopy(true)]
        [Display(GroupName = "(1) Settings", Name = "Gap min pips#", Order = 5)]
        public int MinPipsCount
        {
            // Stored in the engine parameters, not in a field, so the value goes straight to the
            // engine's gap detection.
            get { return this.Parameters.GapMinPipsCount; }
            set { this.Parameters.GapMinPipsCount = value; }
        }

        /// <summary>
        /// Realtime ranges
        /// </summary>
        [CustomCopy(true)]
        [Display(GroupName = "(1) Settings", Name = "Realtime", Order = 900)]
        public bool IsRealtime
        {
            get { return this.isRealtime; }
            set { this.isRealtime = value; }
        }

        /// <summary>
        /// License product
        /// </summary>
        public static Product LicenseProductCode { get { return Product.TraderCop; } }

        /// <summary>
        /// License product name
        /// </summary>
        public static string LicenseProductName { get { return Product.TraderCop.GetLabel(); } }

        #endregion

        #region Public Methods

        #endregion

        #region Protected Methods

        internal override IEngineParameters onCreateParameters()
        {
            // Turns on gap calculation only, with IB, volume profile and pivot calculation
            // switched off, and reads history from the indicator's bars.
            return new PriceActionParameters
            {
                HistoricalDataSource = HistoricalDataSource.IndicatorBars,
                CalculateIb = false,
                CalculateVolumeProfile = false,
                CalculatePivot = false,
                CalculateGap = true,
                GapPreservePartial = true,
                GapIgnoreSession = true
            };
        }

        internal override IEngine onCreateEngine()
        {
            // Builds the engine over Source with these parameters, tied to the TraderCop product.
            return new PriceActionEngine(Source, Parameters, new Product[] { Product.TraderCop });
        }

        //> Set your default value here
        protected override void onSetDefaultValues()
        {
            base.onSetDefaultValues();

            // Before any result is computed, the column shows 0, which reads as No.
            defaultCalculated = true;
            defaultValue = (double)0;

            IsDataSeriesRequired = true;
            IsTickReplay = false;
            ValueType = ColumnValueType.IsOpened;
            CloseOut = false;
            IsRealtime = false;
        }

        //> This method is used to clear all variables
        protected override void onClear()
        {
            base.onClear();

            // Resets the flags, the active gap and the pending event state so a reload starts with
            // no tracked gap.
            opened = false;
            activeGap = null;
            closedInside = false;
            closedOpposite = false;
            newOpened = false;
            newGap = null;
            gapRange = null;
        }

        //> This method is used to register for events on the Engine
        protected override void onRegisterEngine()
        {
            base.onRegisterEngine();

            // These three handlers share the fields above: the two gap handlers set pending state,
            // and OnNewBar consumes it.
            Engine.NewBar += new EngineNewBarEventHandler(OnNewBar);
            Engine.GapOpened += new GapOpenEventHandler(OnGapOpened);
            Engine.GapEnded += new GapEndEventHandler(OnGapEnded);
        }

        //> This method is used to unregister the events on the Engine
        protected override void onUnregisterEngine()
        {
            // Handlers are removed before the base teardown, mirroring the order used when
            // registering.
            Engine.NewBar -= new EngineNewBarEventHandler(OnNewBar);
            Engine.GapOpened -= new GapOpenEventHandler(OnGapOpened);
            Engine.GapEnded -= new GapEndEventHandler(OnGapEnded);

            base.onUnregisterEngine();
        }

        //> Fires a new engine bar event
        private void OnNewBar(EngineNewBarEventArgs args)
        {
            bool crossed;
            double close;

            // Opened is true only on the bar right after a GapOpened event. If no event came since
            // the last bar, the flag drops back to false.
            opened = newOpened;
            closedInside = false;
            closedOpposite = false;

            // With fewer than three bars, nothing is evaluated and any pending gap is thrown away.
            if (Engine.Bars.Count < 3)
            {
                newGap = null;
                newOpened = false;
                return;
            }

            // Index -1 is the bar that just completed; all tests below use its close, low and
            // high.
            close = Engine.Bars.GetClose(-1);

            // With CloseOut, Opened instead means the close is still beyond the gap in its
            // direction. For example, for a Down gap with a range of 100 to 102, a close of 99
            // gives true and a close of 101 gives false.
            if (CloseOut)
            {
                opened = false;

                if (activeGap != null && gapRange != null)
                {
                    if (activeGap.Type == Direction.Down)
                        opened = close < gapRange.Low;
                    else if (activeGap.Type == Direction.Up)
                        opened = close > gapRange.High;
                }
            }

            crossed = false;

            // Crossed means the bar traded through the whole gap: for an Up gap its low reached
            // the low edge, and for a Down gap its high reached the high edge.
            if (activeGap != null && gapRange != null)
            {
                if (activeGap.Type == Direction.Up)
                    crossed = Engine.Bars[-1].Low <= gapRange.Low;
                else if (activeGap.Type == Direction.Down)
                    crossed = Engine.Bars[-1].High >= gapRange.High;

                // For example, for an Up gap with a range of 100 to 102, a bar with low 100.5 and
                // close 101 closes inside. If the low was 99.8, the gap is crossed, so it does not
                // count as closed inside.
                closedInside = !crossed && (close > gapRange.Low && close < gapRange.High);

                if (activeGap.Type == Direction.Down)
                    closedOpposite = close > gapRange.High;
                else if (activeGap.Type == Direction.Up)
                    closedOpposite = close < gapRange.Low;

                // Marks the column as having a real result once a gap has been evaluated.
                calculated = true;
            }

            if (closedInside)
                closedInsideGaps.Add(activeGap);

            // Picks a new gap to track when a gap just opened, when the tracked gap was closed
            // inside, closed opposite or crossed, when none is tracked, or when the engine
            // finished it. A new gap takes priority over searching the engine's active gaps.
            if (newOpened || closedInside || closedOpposite || crossed || activeGap == null || (activeGap.LastChild ?? activeGap).Done)
            {
                activeGap = (newOpened ? newGap : FindLastGap());
                Disposer.FreeObject<LowHighRange>(gapRange, null);

                if (activeGap != null)
                    gapRange = new LowHighRange(activeGap.LowEdge, activeGap.HighEdge);
            }

            // Once the engine finishes a gap, it is dropped from the exclusion list, so the list
            // only holds gaps still active.
            closedInsideGaps.RemoveAll(x => (x.LastChild ?? x).Done);

            newGap = null;
            newOpened = false;
        }

        //> Fires after data processing
        protected override void onAfterDataProcessing()
        {
            base.onAfterDataProcessing();

            UpdateResult();
        }
        
        //> Fires on current value set
        protected override void onSetCurrentValue()
        {
            // In realtime without CloseOut, the pending gap is shown on the forming bar at once
            // instead of waiting for the next OnNewBar. The range is rebuilt only when the gap
            // actually changes.
            if (IsRealtime && !CloseOut)
            {
                opened = newOpened;

                if (newGap != null && newGap != activeGap)
                {
                    Disposer.FreeObject<LowHighRange>(gapRange, null);
                    gapRange = new LowHighRange(newGap.LowEdge, newGap.HighEdge);
                }

                activeGap = newGap;

                if (activeGap == null)
                    gapRange = null;
            }

            // The bool is written as the column value, and onColumnGetValueText shows it as Yes or
            // No.
            if (ValueType == ColumnValueType.IsOpened)
                SetCurrentValue(opened, false);
            else if (ValueType == ColumnValueType.IsClosedInside)
                SetCurrentValue(closedInside, false);
            else if (ValueType == ColumnValueType.IsClosedOpposite)
                SetCurrentValue(closedOpposite, false);
        }

        /// <summary>
        /// Finds the last active gap
        /// </summary>
        private Gap FindLastGap()
        {
            List<Gap> gaps;

            // Children are mapped to their parent and duplicates removed, so each gap counts once.
            // Sorting by StartBar in descending order puts the most recently started gap first.
            gaps = Engine.ActiveGaps.Where(IsCandidateGap).Select(x => (Gap)(x.Parent ?? x)).Distinct().ToList();
            gaps.Sort((x, y) => (y.StartBar.CompareTo(x.StartBar)));

            // No candidate gap means nothing is tracked, and the OnNewBar tests are skipped.
            if (gaps == null || gaps.Count <= 0)
                return null;
            
            return gaps[0];
        }
        
        /// <summary>
        /// Fires when gap opens
        /// </summary>
        private void OnGapOpened(GapEventArgs args)
        {
            // Null event args reset the column through Clear.
            if (args == null)
            {
                Clear();
                return;
            }

            // With TypeFiltering on, gaps of the other direction never become pending.
            if (TypeFiltering && args.Type != GapType)
                return;
            
            newOpened = true;
            newGap = (Gap)args.Gap;
        }

        /// <summary>
        /// Fires when gap closes
        /// </summary>
        private void OnGapEnded(GapEventArgs args)
        {
            if (args == null)
            {
                Clear();
                return;
            }

            if (TypeFiltering && args.Type != GapType)
                return;

            // Ending clears the pending gap, so a gap that opens and ends before the next bar is
            // never reported as opened.
            newOpened = false;
            newGap = null;
        }

        #region User Value Description

        protected override string onColumnGetValueText()
        {
            // All three value types are booleans, so they share the Yes/No format.
            switch ((ColumnValueType)ValueType)
            {
                case ColumnValueType.IsOpened:
                case ColumnValueType.IsClosedInside:
                case ColumnValueType.IsClosedOpposite:

                    return FormatValue(FormatType.YesNo);

                default:

                    return "";
            }
        }

        protected override bool onIsPropertyVisible(string property)
        {
            switch (property)
            {
                // GapType only matters, and is only shown, when TypeFiltering is on.
                // RefreshProperties on TypeFiltering makes the grid ask again when it changes.
                case "GapType":

                    return TypeFiltering;

                // CloseOut only changes the Opened value, so it is hidden for the other value
                // types.
                case "CloseOut":

                    return ValueType == ColumnValueType.IsOpened;

                default:

                    return base.onIsPropertyVisible(property);
            }
        }

        private bool IsCandidateGap(Gap x)
        {
            // Checks the parent, so a child gap is judged by the gap it belongs to, the same way
            // as in FindLastGap.
            Gap gap = (Gap)(x.Parent ?? x);

            if (TypeFiltering && gap.Type != GapType)
                return false;

            return !closedInsideGaps.Contains(gap);
        }

        #endregion

        #endregion
    }
}
