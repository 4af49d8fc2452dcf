/*
 * Collects trade data per bar and the largest trade volume per session for the order-flow markers
 * indicator. When a session starts, a new MarkersSessionValues is appended, and the last entry in
 * the list is the current session. Each new bar inside the session gets a TradesBar, stored by bar
 * index. Each later non-zero-volume tick goes to that bar with the configured minimum and maximum
 * trade filters. RecalculateSessionValues rebuilds each session's MaxTradeVolume from the stored
 * bars, limited to the time range when one is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVDELIX.Indicator.OrderFlowMarkers.Classes;
using EVDELIX.Common;
using EVDELIX.Util.Extensions;
using EVDELIX.Common.Data;
using EVDELIX.Core.Session;
using NinjaTrader.NinjaScript.Indicators.Altezo;

namespace EVDELIX.Indicator.OrderFlowMarkers.Core
{
    internal class OrderFlowMarkersEngine : EVDELIX.Core.EngineBase<OrderFlowMarkersParameters>
    {
        // Calculated values per session
        private List<MarkersSessionValues> sessionValues;

        // Values per bars
        private Dictionary<int, TradesBar> tradesBars; // Bar index, TradesBar
        /// <summary>
        /// The bar that receives ticks. It is set only by onNewBar for bars inside the session and
        /// is cleared by Free.
        /// </summary>
        private TradesBar currentTradesBar;

        #region Properites

        public Dictionary<int, TradesBar>
         TradesBars => tradesBars;
        public List<MarkersSessionValues>
         SessionValues => sessionValues;

        /// <summary>
        /// Returns -1 both when the list is null and when it is empty, so CurrentSessionValues is
        /// null until the first session starts.
        /// </summary>
        public int CurrentSessionValuesIndex => sessionValues == null ? -1 : sessionValues.Count - 1;
        public MarkersSessionValues CurrentSessionValues => sessionValues == null || CurrentSessionValuesIndex < 0 ? null : sessionValues[CurrentSessionValuesIndex];

        #endregion Properites

        #region Mehtods

        #region Core

        #region Settup

        public OrderFlowMarkersEngine(EVDELIX.Core.NinjaScriptBaseSource source, OrderFlowMarkersParameters parameters, Product[] licenseCheckProducts = null)
            : base(source, parameters, licenseCheckProducts)
        {
        }

        protected override bool onStart()
        {
            if (!base.onStart())
                return false;
            // Both collections exist only between a successful onStart and Free, which is why
            // onIsValid also checks that tradesBars is not null.
            sessionValues = new List<MarkersSessionValues>();
            tradesBars = new Dictionary<int, TradesBar>();
            return true;
        }

        internal override void Free()
        {
            EVDELIX.Common.Disposer.FreeCollection(sessionValues);
            EVDELIX.Common.Disposer.FreeDictionary(tradesBars);

            sessionValues = null;
            tradesBars = null;

            currentTradesBar = null;

            base.Free();
        }

        protected override void onPropertyChangedHandler(string propertyName) { base.onPropertyChangedHandler(propertyName); }

        protected override bool onIsValid()
        {
            return  base.onIsValid() && tradesBars != null;
        }

        #endregion Settup

        #region State Change

        protected override void onStateRealtime()
        {
            base.onStateRealtime();

            var source = Source.SourceObject as EVDELIX_OrderFlowMarkers;

            // Switching to realtime rebuilds the session maxima so the time range is applied to
            // every bar gathered so far.
            if (source.UseTimeRange)
                RecalculateSessionValues();
        }

        #endregion State Change

        #region BarsUpdate

        protected override bool onCanProcessTick(Tick tick, bool isInSession) { return base.onCanProcessTick(tick, isInSession) && tick.IsTick; }
        protected override void onSessionStart(Tick tick, SessionTimes sessionData)
        {
            base.onSessionStart(tick, sessionData);

            // Appending keeps the current session as the last entry, which is the entry
            // CurrentSessionValuesIndex points to.
            sessionValues.Add(new MarkersSessionValues());
        }
        protected override void onNewBar(Tick tick)
        {
            if (IsBarInSession)
                currentTradesBar = new TradesBar(this, tick); // create TrdsBar item for current Bar index
            else
                return;

            // Dictionary.Add throws if the same bar index is added twice.
            tradesBars.Add(tick.BarIndex, currentTradesBar);
        }

        protected override void onProcessTick(Tick tick)
        {
            base.onProcessTick(tick);

            // Zero-volume ticks are dropped before they reach the trade filters.
            if (tick.Volume == 0)
                return;

            if (currentTradesBar == null)
                return;

            // The maximal-trade limit is passed only in CustomValue mode. In any other mode, -1 is
            // passed instead.
            currentTradesBar.ProcessTick(tick, Parameters.MinimalTrade, Parameters.MaximalTradeMode == FilterTradeMode.CustomValue ? Parameters.MaximalTrade : -1);
        }

        protected override long GetTickVolume(Tick tick) => base.GetTickVolume(tick, Parameters.TradePlacementMode, null);

        protected override TickPlacement GetTickPlacement(Tick tick) => base.GetTickPlacement(tick, Parameters.TradePlacementMode);

        #endregion BarsUpdate

        #endregion Core

        public void RecalculateSessionValues()
        {
            MarkersSessionValues calculatedValues = null;
            EVDELIX_OrderFlowMarkers source = Source.SourceObject as EVDELIX_OrderFlowMarkers;

            foreach (var barItem in TradesBars)
            {
                // A session's max is zeroed when its first bar is reached, so each session's bars
                // must come one after another in enumeration. A session whose bars all fall
                // outside the range keeps a max of 0.
                if (calculatedValues != barItem.Value.SessionValues)
                {
                    calculatedValues = barItem.Value.SessionValues;
                    calculatedValues.MaxTradeVolume = 0; // Clear values
                }

                // Both bounds are inclusive, so a bar whose converted time equals the end time
                // still counts.
                if (source.UseTimeRange && (barItem.Value.Time.ToTime() < source.StartTime.ToTime() || barItem.Value.Time.ToTime() > source.EndTime.ToTime()))
                    continue;

                // Example: in-range bars with maxima 12, 40 and 25 leave the session's
                // MaxTradeVolume at 40.
                calculatedValues.MaxTradeVolume = Math.Max(calculatedValues.MaxTradeVolume, barItem.Value.MaxTradeVolumeInBar);
            }
        }

        #endregion Mehtods
    }
}
