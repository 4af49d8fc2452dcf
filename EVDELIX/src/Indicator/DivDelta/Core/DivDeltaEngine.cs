namespace EVDELIX.Indicator.DivDelta.Core
{
#region Using declarations
using EVDELIX.Common;
using EVDELIX.Core;
using EVDELIX.Common.Data;
using EVDELIX.Common.Condition;
using EVDELIX.Core.Session;
using EVDELIX.Util.Extensions;
using EVDELIX.Indicator.DivDelta.Classes;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
#endregion

/*
  File:				DivDeltaEngine.cs
  Updated: 				Feb 5, 2018

  Describe: Indicator Engine Class implementation

 */
    internal class DivDeltaEngine : EngineBase<DivDeltaParameters>
    {
		// Supported DataSeriesTypes list with their preferences
        internal static DataSeriesType[] DivDeltaSupportedDataSeriesTypes = new DataSeriesType[] { DataSeriesType.BidVolume, DataSeriesType.AskVolume, DataSeriesType.TotalVolume, DataSeriesType.CumulativeVolume, DataSeriesType.Delta, DataSeriesType.CumulativeDelta };

		// Supported OHLCDataSeriesTypes list with their preferences
        internal static DataSeriesType[] DivDeltaSupportedOHLCDataSeriesTypes = new DataSeriesType[] { DataSeriesType.AskVolume, DataSeriesType.BidVolume, DataSeriesType.CumulativeDelta, DataSeriesType.CumulativeVolume, DataSeriesType.Delta, DataSeriesType.TotalVolume };

        private long lastDelta = 0;			//	last Delta calculated value
        private long delta = 0;				//	Buy volume - Sell volume
        private long totalVolume = 0;		//	Total volume (Buy volume + Sell volume)
        private long askVolume = 0;			//	Buy volume (volume traded at Ask price)
        private long bidVolume = 0;			//	Sell volume (volume traded at Bid price)
        private long cumulativeDelta = 0;	//	Total (cumlative) Delta
        private long cumulativeVolume = 0;	//	Total (cumlative) Volume

        /// <summary>
        /// Get a list of DataSeriesType supported by the Indicator
        /// See to enum DataSeriesType in order to get a complete item list
        /// </summary>
        /// <returns>A list of supported DataSeriesTypes</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override DataSeriesType[] onSupportedDataSeriesTypes()
        {
			// The six series the engine writes, in the order of the indicator's plots.
			return DivDeltaSupportedDataSeriesTypes;
        }
        
        /// <summary>
        /// Get a list of DataSeriesType supported by the Indicator
        /// See to enum DataSeriesType in order to get a complete item list
        /// </summary>
        /// <returns>A list of supported DataSeriesTypes</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override DataSeriesType[] onSupportedOHLCDataSeriesTypes()
        {
            // The delta and volume series written when values are saved must all appear in this
            // list.
            return DivDeltaSupportedOHLCDataSeriesTypes;
        }

        /// <summary>
        /// Gets a list of Products for License Checking
        /// </summary>
        /// <param name="source">Data source</param>
        /// <param name="parameters">Indicator parameters</param>
        /// <param name="licenseCheckProducts">New license check product</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DivDeltaEngine(NinjaScriptBaseSource source, DivDeltaParameters parameters, Product[] licenseCheckProducts = null) :
            base(source, parameters, licenseCheckProducts)
        {
        }

		/// <summary>
		/// Check the Engine run conditions (Historical/Real-time data, License, Installation limit, Replay)
		/// </summary>
		/// <returns>If current conditions are true or false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool onCheckRunConditions()
        {
            bool result = base.onCheckRunConditions();

            // Historical data is accepted only when its source is tick replay, because every trade
            // has to be classed as bid or ask. Any other historical source makes the run
            // conditions fail.
            if (Parameters.CanProcessHistoricalData && !Parameters.HistoricalDataSource.IsIn(HistoricalDataSource.TickReplay))
            {
				// The error is flagged so the engine refuses to run, instead of producing delta
				// values without bid and ask classification.
				SendError(string.Format("Indicator.Error.Historical.Replay.NotSupported", HistoricalDataSource.TickReplay.GetLabel()), NotificationCode.NoCode, true);
                result = false;
            }

            return result;
        }
		
		/// <summary>
		/// Gets called when the indicator is started.
		/// Use this method to perform initialization tasks.
		/// </summary>
        /// <returns>Return true if the start was completed without error</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool onStart()
        {
            bool runConditionsMet = base.onStart();
            if (runConditionsMet)
			{
				// Clear the Session variables
                ClearSession();
				
				// Enumerates alert objects and set the Engine reference
                foreach (DivDeltaAlert alert in Parameters.Alerts)
                {
                    // Each alert receives a reference to this engine when it starts, and the
                    // reference is released in the stop method.
                    alert.Engine = this;
                }

				// Return true when the method is called without errors
                return true;
            }
            else
			{
                return false;
            }
        }

		/// <summary>
		/// Performs calculations when the indicator's historical data and/or real-time session has ended.
		/// Use this method to free resources claimed by the indicator.
		/// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onStop()
        {
			// Clear indicator values and session
            ClearSession();
			
			// Enumerates alert objects release the Engine reference
            foreach (DivDeltaAlert alert in Parameters.Alerts)
            {
                // Engine references are released before the base stop runs.
                alert.Engine = null;
            }

			// Perform the default/paretnt onStop()
            base.onStop();
        }

		/// <summary>
		/// Gets called when the trading session ends (for futures indicators)
		/// </summary>
		/// <param name="tick">Current Tick that overlap the session end</param>
		/// <param name="sessionData">Sessin informations</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onNewSession(Tick tick, SessionTimes sessionData)
        {
            // The base session handling runs before the totals are cleared. Session values are
            // reset at every session boundary.
            base.onNewSession(tick, sessionData);

			// Clear indicator values and session
            ClearSession();
        }

		/// <summary>
		/// Gets called when a new bar is formed.
		/// </summary>
		/// <param name="tick">Current Tick that overlap the new bar</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onNewBar(Tick tick)
        {
            // Only bar values are cleared here. The session totals keep accumulating across bars.
            base.onNewBar(tick);

			// Clear Bar variables
            ClearBar();
        }

		/// <summary>
		/// Evaluation method for user code, returns true if the Indicator can process current incoming Tick
		/// </summary>
		/// <param name="tick">Process Tick information data</param>
		/// <param name="isInSession">Is in session</param>
		/// <returns>True if the Engine can process incoming Tick, otherwise false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool onCanProcessTick(Tick tick, bool isInSession)
        {
            // Only ticks marked as trades are counted. Anything else would add volume to the bar
            // and session totals.
            return base.onCanProcessTick(tick, isInSession) && tick.IsTick;
        }

		/// <summary>
		/// Evaluation method for user code, called on every Tick event after bar(s) close event
		/// </summary>
		/// <param name="tick">Process Tick information, data</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onProcessTick(Tick tick)
        {
            base.onProcessTick(tick);

            // Both the bar total and the session total grow by the same tick volume. They only
            // drift apart when a new bar resets the bar total.
            totalVolume += tick.Volume;
            cumulativeVolume += tick.Volume;

            // A tick is classed as bid first. If it is neither bid nor ask, it raises total volume
            // but leaves buy, sell and delta unchanged, so total volume can exceed ask plus bid.
            if (tick.TickPlacement.IsBid())
            {
                bidVolume += tick.Volume;
            }
            else if (tick.TickPlacement.IsAsk())
            {
                askVolume += tick.Volume;
            }
            
            // Delta is rebuilt from the bar's totals, not accumulated, so it is always ask volume
            // minus bid volume for the current bar. Ticks that are neither bid nor ask count only
            // toward total volume.
            delta = askVolume - bidVolume;
            
            // The running session total only ever sees the change in this bar's delta since the
            // previous tick. For example, with a session total of 100 and the bar's delta going
            // from 5 to 8, the total becomes 100 - 5 + 8 = 103. The bar's contribution is counted
            // once even though delta is recomputed on every tick.
            cumulativeDelta = cumulativeDelta - lastDelta + delta;
            // This must be stored after the session total is updated. It is reset to 0 with the
            // bar, so the first tick of a new bar adds its whole delta to the session total.
            lastDelta = delta;

            // All six series are written for the tick's bar on every tick, so the last tick of a
            // bar leaves its final values.
            SaveValues(tick.BarIndex);
        }

        /// <summary>
        /// Overridable method that evaluate alert conditions
        /// </summary>
        /// <param name="tick">Process Tick information data</param>
        /// <returns>True value when Engine alert conditions has been meet</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override AlertConditionBase[] onCheckForAlerts(Tick tick)
        {
            //  Return all alert (conditions groups) that are true
            return Parameters.Alerts.ToList().Where(alert => alert.Check(this)).ToArray();
        }
        
    	/// <summary>
    	/// Get the volumes base by TradePlacementMode Parameter
    	/// Override this method to set user choose for bid/ask volumes
    	/// </summary>
    	/// <param name="tick">Process Tick information data</param>
    	/// <returns>The tick volume basted by Engine Parameters</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override long GetTickVolume(Tick tick)
        {
			//	Return the tick volume regards the parameters setup
			return base.GetTickVolume(tick, ((DivDeltaParameters) Parameters).TradePlacementMode, ((DivDeltaParameters) Parameters).TradeFilter);
        }
        
    	/// <summary>
    	/// Get the tick placement base by TradePlacementMode Parameter
    	/// Override this method to set user choose for bid/ask volumes
    	/// </summary>
    	/// <param name="tick">Process Tick information data</param>
    	/// <returns>The tick placement basted by Engine Parameters</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override TickPlacement GetTickPlacement(Tick tick)
        {
			//	Return the tick placement regards the parameters setup
			return base.GetTickPlacement(tick, ((DivDeltaParameters) Parameters).TradePlacementMode);
        }

		/// <summary>
		/// Reset session variables
		/// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearSession()
        {
            cumulativeDelta = 0;
            cumulativeVolume = 0;

            // A new session also starts a fresh bar. Without this, the bar values and lastDelta
            // would carry into the new session and the first tick would subtract the old delta
            // from a session total that starts at zero.
            ClearBar();
        }
    	
		/// <summary>
		/// Reset bar variables
		/// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearBar()
        {
            askVolume = 0;
            bidVolume = 0;
            totalVolume = 0;
            delta = 0;
            // lastDelta must be reset together with delta. Otherwise the first tick of the next
            // bar would subtract the previous bar's delta from the session total.
            lastDelta = 0;
        }

		/// <summary>
		/// Save values in the indicator data series
		/// </summary>
		/// <param name="barIndex">Current Tick Bar Index</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveValues(int barIndex)
        {
            SetDsValueAt(DataSeriesType.AskVolume, barIndex, askVolume);
            SetDsValueAt(DataSeriesType.BidVolume, barIndex, bidVolume);
            SetDsValueAt(DataSeriesType.TotalVolume, barIndex, totalVolume);
            SetDsValueAt(DataSeriesType.CumulativeDelta, barIndex, cumulativeDelta);
            SetDsValueAt(DataSeriesType.CumulativeVolume, barIndex, cumulativeVolume);
            SetDsValueAt(DataSeriesType.Delta, barIndex, delta);
        }
    }
}
