/*
 * Wraps a platform script object, either an indicator or a market analyzer column, and turns its
 * platform callbacks into ticks for the engine that object owns. OnStateChange keeps the lifecycle
 * flags that gate every feed method. OnBarUpdate replays historical data from the primary bars or
 * from a secondary unit series. OnMarketData forwards bid/ask and last trades, and OnMarketDepth
 * forwards order book changes. TryCreateUnitBarsDataSeries picks or requests the unit series
 * before data loads, OnStateChange binds unitBars to it at DataLoaded, and
 * TryReleaseUnitBarsDataSeries undoes that. Engine and Parameters are resolved from the wrapped
 * object on each access, so both are null for a source that is neither kind.
 */
namespace EVDELIX.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using NinjaTrader.NinjaScript;
    using NinjaTrader.Cbi;
    using NinjaTrader.Data;
    using EVDELIX.Common;
    using EVDELIX.Common.Data;
    using static EVDELIX.Common.Features;
    using EVDELIX.Core.MarketAnalyzer;
    using EVDELIX.Core.Indicator;
    using EVDELIX.Core.Render;
    using EVDELIX.Util;
    using EVDELIX.Util.Extensions;

    /// <summary>
    /// Represents a source object wrapper that wraps a NinjaScript object
    /// so that it can be used widely for accessing NinjaScript objects anywhere (e.g. market analyzer column).
    /// </summary>
    internal class NinjaScriptBaseSource : BasicObjectBase, IDataSeriesProvider, IRenderable
    {
        #region global variables
        #region local
        /// <summary>
        /// Set once in the constructor and never replaced; the pass-through properties below read
        /// live values from it on each access.
        /// </summary>
        private NinjaScriptBase              sourceObject = null;
        /// <summary>
        /// Type tests made once in the constructor; they decide which of Indicator,
        /// MarketAnalyzerColumn, Engine and Parameters return non-null.
        /// </summary>
        private bool                         isIndicator = false;
        private bool                         isMarketAnalyzerColumn = false;
        /// <summary>
        /// Stays -1 when the source does not implement IInternalIdProvider.
        /// </summary>
        private long                         internalId = -1;
        /// <summary>
        /// True only when the source is one of the two supported base types; the feed methods
        /// return early otherwise.
        /// </summary>
        private bool                         isValid = false;
        /// <summary>
        /// Maps a DataSeriesType to an int plot index; DataSeriesPlotIndex returns this same
        /// instance, so all callers share one dictionary.
        /// </summary>
        private Dictionary<DataSeriesType, int> dataSeriesPlotIndex = new Dictionary<DataSeriesType, int>();
        /// <summary>
        /// Lifecycle flags written only through OnStateChange: loaded at DataLoaded, processed at
        /// Realtime, terminated at Terminated, and all three cleared at SetDefaults.
        /// </summary>
        private bool                         isDataLoaded = false;
        private bool                         isDataProcessed = false;
        private bool                         isTerminated = false;
        #endregion
        #region private
        /// <summary>
        /// Reads a property of the source object by name through Binding and falls back to a fixed
        /// string when it is null; the cast throws if the property holds a non-string.
        /// </summary>
        internal string                      LogSource
        {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return (string)(EVDELIX.Common.Binding.GetProperty(this.SourceObject, GetString(176926)) ?? GetString(7146)); }
        }

        /// <summary>
        /// Resolved on every access rather than cached, so it reflects whatever engine the wrapped
        /// object holds at that moment; null for an invalid source.
        /// </summary>
        internal IEngine                     Engine
        { 
			[MethodImpl(MethodImplOptions.NoInlining)] 
			get 
			{ 
				if (this.IsIndicator) 
				{ 
					return (IEngine)this.Indicator.Engine; 
				}
				else if (this.IsMarketAnalyzerColumn) 
				{ 
					return (IEngine)this.MarketAnalyzerColumn.Engine; 
				}
				else 
				{ 
					return null; 
				} 
			} 
        }

        /// <summary>
        /// Resolved the same way as Engine; its flags (historical data source, realtime and depth
        /// support) gate the feed methods below.
        /// </summary>
        internal IEngineParameters           Parameters
        { 
			[MethodImpl(MethodImplOptions.NoInlining)] 
			get 
			{ 
				if (this.IsIndicator) 
				{ 
					return (IEngineParameters)this.Indicator.Parameters; 
				}
				else if (this.IsMarketAnalyzerColumn) 
				{ 
					return (IEngineParameters)this.MarketAnalyzerColumn.Parameters; 
				}
				else 
				{ 
					return null; 
				} 
			} 
        }

        internal bool                        IsDataLoaded
        { 
			[MethodImpl(MethodImplOptions.NoInlining)] 
			get { return this.isDataLoaded; } 
			[MethodImpl(MethodImplOptions.NoInlining)] 
			private set { this.isDataLoaded = value; } 
        }

        internal bool                        IsDataProcessed
        { 
			[MethodImpl(MethodImplOptions.NoInlining)] 
			get { return this.isDataProcessed; } 
			[MethodImpl(MethodImplOptions.NoInlining)] 
			private set { this.isDataProcessed = value; } 
        }

        internal bool                        IsTerminated
        { 
			[MethodImpl(MethodImplOptions.NoInlining)] 
			get { return this.isTerminated; } 
			[MethodImpl(MethodImplOptions.NoInlining)] 
			private set { this.isTerminated = value; } 
        }
        #region TryCreateUnitBarsDataSeries
        /// <summary>
        /// Bars read by OnBarUpdate in unit-bar mode: an EngineBars over the secondary series, or
        /// the engine's own bars when the unit series is the primary one or absent.
        /// </summary>
        private EngineBars                   unitBars = null;
        /// <summary>
        /// -1 means no unit series, 0 means the primary series already has the unit period, and a
        /// larger value is a secondary series.
        /// </summary>
        private int                          unitBarsDataSeriesIndex = -1;
        /// <summary>
        /// True only when TryCreateUnitBarsDataSeries requested the series itself, so only then
        /// does TryReleaseUnitBarsDataSeries dispose it.
        /// </summary>
        private bool                         unitBarsCreated = false;
        #endregion
        #region TryCreateUnitTicksDataSeries
        /// <summary>
        /// Cursor over the engine's main bars that incoming unit ticks are assigned to; it starts
        /// at -1, so the first unit tick opens bar 0.
        /// </summary>
        private int                          currentMainBarIndex = -1;
        private EVDELIX.Common.Data.Tick     currentMainBar = null;
        #endregion
        private MarketDepth<MarketDepthRow>                 marketDepth = null;
        #endregion
        #endregion

        #region properties
        public NinjaScriptBase SourceObject
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.sourceObject; }
        }

        public long InternalId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.internalId; }
        }

        public bool IsValid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.isValid; }
        }

        public bool IsIndicator
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.isIndicator; }
        }

        public bool IsMarketAnalyzerColumn
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.isMarketAnalyzerColumn; }
        }

        /// <summary>
        /// Null unless the constructor classified the source as an indicator, even if the object
        /// would cast.
        /// </summary>
        public MarketProfitPackIndicatorBase Indicator
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (!this.IsIndicator)
                {
                    return null;
                }
                return this.SourceObject as MarketProfitPackIndicatorBase;
            }
        }

        public MarketProfitPackMarketAnalyzerColumnBase MarketAnalyzerColumn
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (!this.IsMarketAnalyzerColumn)
                {
                    return null;
                }
                return this.SourceObject as MarketProfitPackMarketAnalyzerColumnBase;
            }
        }

        public Calculate Calculate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.SourceObject.Calculate; }
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.SourceObject.Name; }
        }

        public Bars Bars
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.SourceObject.Bars; }
        }

        public BarsPeriod BarsPeriod
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.SourceObject.BarsPeriod; }
        }

        public BarsPeriod[] BarsPeriods
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.SourceObject.BarsPeriods; }
        }

        public Bars[] BarsArray
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.SourceObject.BarsArray; }
        }

        public int[] CurrentBars
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.SourceObject.CurrentBars; }
        }

        public Series<double>[] Values
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.SourceObject.Values; }
        }

        public Instrument Instrument
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.SourceObject.Instrument; }
        }

        /// <summary>
        /// Falls back to a fixed string when no instrument is attached, instead of dereferencing a
        /// null Instrument.
        /// </summary>
        public string InstrumentName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (this.Instrument == null)
                {
                    return GetString(7146);
                }
                return this.Instrument.FullName;
            }
        }

        public string Workspace
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (string)NTUtil.GetActiveWorkspaceName(); }
        }

        /// <summary>
        /// Relies on the platform's State order, where DataLoaded, Historical and Transition come
        /// before Realtime. Since IsDataLoaded is required, this is true from DataLoaded through
        /// Transition, and it overlaps HasHistoricalDataLoaded at Transition.
        /// </summary>
        public bool IsProcessingHistoricalData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.IsDataLoaded && this.SourceObject.State <= State.Transition; }
        }

        public bool HasHistoricalDataLoaded
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.IsDataLoaded && this.SourceObject.State.IsIn(State.Transition, State.Realtime); }
        }

        /// <summary>
        /// Unlike the two properties above, this does not require IsDataLoaded.
        /// </summary>
        public bool IsProcessingRealtimeData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.SourceObject.State == State.Realtime; }
        }

        /// <summary>
        /// Becomes true at DataLoaded and false again after Terminated or a new SetDefaults pass.
        /// </summary>
        public bool CanProcessData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.IsDataLoaded && !this.IsTerminated; }
        }

        /// <summary>
        /// Returns the field itself, so changes made by one caller are seen by every holder of this
        /// wrapper.
        /// </summary>
        public Dictionary<DataSeriesType, int> DataSeriesPlotIndex
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.dataSeriesPlotIndex; }
        }
        #endregion

        #region .ctor
        /// <summary>
        /// The explicit cast throws for an object that is not a script, but a script of any other
        /// type still constructs with IsValid false. Callers must check IsValid before relying on
        /// Engine or Parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NinjaScriptBaseSource(object source)
        {
            this.sourceObject = (NinjaScriptBase)source;
            this.isIndicator = source is MarketProfitPackIndicatorBase;
            this.isMarketAnalyzerColumn = source is MarketProfitPackMarketAnalyzerColumnBase;
            this.internalId = source is IInternalIdProvider provider ? provider.InternalId : -1;
            this.isValid = this.isIndicator || this.isMarketAnalyzerColumn;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        ~NinjaScriptBaseSource() { }
        #endregion

        #region util method
        /// <summary>
        /// Returns false for an index outside IsTickReplays or an entry without a value, e.g.
        /// IsTickReplay(-1).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsTickReplay(int barsIndex = 0)
        {
            if (barsIndex >= 0 && barsIndex < this.SourceObject.IsTickReplays.Length)
            {
                bool? ret = this.SourceObject.IsTickReplays[barsIndex];
                if (ret.HasValue) return ret.Value;
            }
            return false;
        }
        #endregion

        #region public method
        /// <summary>
        /// Market analyzer columns are left untouched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Refresh()
        {
            if (this.IsIndicator)
            {
                this.Indicator.ForceRefresh();
            }
        }
        #endregion

        #region internal method
        /// <summary>
        /// The DataLoaded branch reads unitBarsDataSeriesIndex, so TryCreateUnitBarsDataSeries has
        /// to run before DataLoaded for unit-bar mode to take effect. Otherwise the index is still
        /// -1 and the engine's own bars are used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnStateChange(State state)
        {
            switch (state)
            {
                case State.SetDefaults:
                    // Clearing all flags lets a wrapper go through a fresh lifecycle.
                    this.IsDataLoaded = false;
                    this.IsDataProcessed = false;
                    this.IsTerminated = false;
                    break;
                case State.DataLoaded:
                    if (this.IsIndicator)
                    {
                        // Index 0 goes to the else branch. When the chart's own series already has
                        // the unit period, e.g. a one-minute chart with one-minute unit data, the
                        // engine's primary bars are reused instead of wrapping series 0 again.
                        if (this.unitBarsDataSeriesIndex > 0)
                        {
                            this.unitBars = new EngineBars(this.Engine, this.unitBarsDataSeriesIndex);
                            Logger.Instance.Log(this.LogSource, GetString(176976) + this.BarsArray[this.unitBarsDataSeriesIndex].Count + GetString(176988) + this.BarsArray[this.unitBarsDataSeriesIndex].FromDate);
                        }
                        else
                        {
                            this.unitBars = this.Engine.Bars;
                            Logger.Instance.Log(this.LogSource, GetString(176976) + this.BarsArray[0].Count + GetString(177038) + this.BarsArray[0].FromDate);
                        }
                        // Drops any main-bar cursor from an earlier load so that OnBarUpdate
                        // restarts at main bar -1.
                        Disposer.FreeObject<EVDELIX.Common.Data.Tick>(this.currentMainBar, null);
                        this.currentMainBarIndex = -1;
                        this.currentMainBar = null;
                    }
                    // Set after unitBars is ready, because CanProcessData and every feed method
                    // test this flag.
                    this.IsDataLoaded = true;
                    break;
                case State.Realtime:
                    // Historical replay is over, so the cached main bar is freed;
                    // currentMainBarIndex keeps its value.
                    if (this.IsIndicator)
                    {
                        Disposer.FreeObject<EVDELIX.Common.Data.Tick>(this.currentMainBar, null);
                        this.currentMainBar = null;
                    }
                    // Marks that historical processing has finished.
                    this.IsDataProcessed = true;
                    break;
                case State.Terminated:
                    this.IsTerminated = true;
                    break;
            }
        }

        /// <summary>
        /// Ignores updates without a connection; otherwise it logs the connection name with the
        /// previous and new connection and price status.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnConnectionStatusUpdate(ConnectionStatusEventArgs connectionStatusUpdate)
        {
            if (connectionStatusUpdate.Connection == null) return;
            Logger.Instance.DebugAndPrint(LogSource, string.Format(GetString(177088), connectionStatusUpdate.Connection.Options.Name, connectionStatusUpdate.PreviousStatus, connectionStatusUpdate.Status, connectionStatusUpdate.PreviousPriceStatus, connectionStatusUpdate.PriceStatus), FeatureDetail.Connection, PrintTo.OutputTab1, false);
        }

        /// <summary>
        /// Historical-only feed. Each guard returns silently, so nothing reaches the engine outside
        /// State.Historical, before the first bar, before DataLoaded, after termination, or when
        /// historical data is disabled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnBarUpdate()
        {
            if (!this.IsValid) return;
            if (this.SourceObject.CurrentBar < 0) return;
            if (this.Engine == null) return;
            if (!((IValid)this.Engine).IsValid) return;
            if (!this.CanProcessData) return;
            if (this.Parameters.CanProcessHistoricalData == false) return;
            if (!this.IsProcessingHistoricalData) return;
            if (this.SourceObject.State != State.Historical) return;
            // no need to process bar updates, OnMarketData() will do it
            if (this.IsTickReplay(0) && this.Parameters.HistoricalDataSource == HistoricalDataSource.TickReplay) return;

            // Exceptions are logged and swallowed so that one failing bar does not stop later
            // updates.
            try
            {
                // IndicatorBars mode forwards whole primary bars and ignores updates from any
                // secondary series.
                if (this.Parameters.HistoricalDataSource == HistoricalDataSource.IndicatorBars)
                {
                    if (this.SourceObject.BarsInProgress != 0) return;

                    // Without tick replay, each primary bar update forwards the bar at CurrentBar.
                    if (!this.IsTickReplay(0))
                    {
                        this.Engine.ProcessNewTick(this.Engine.Bars.GetBar(this.SourceObject.CurrentBar, null, false));
                    }
                    else if (this.SourceObject.IsFirstTickOfBar && this.SourceObject.CurrentBar > 0)
                    {
                        // With tick replay, the bar is fetched with index -1 and forwarded only on
                        // the first tick of each bar after bar 0. This sends one bar per bar
                        // rather than one per replayed tick.
                        this.Engine.ProcessNewTick(this.Engine.Bars.GetBar(-1, null, false));
                    }
                    return;
                }

                // In unit-bar mode only updates of the unit series are used; with no unit series
                // there is nothing to replay.
                if (this.unitBarsDataSeriesIndex < 0) return;
                if (this.SourceObject.BarsInProgress != this.unitBarsDataSeriesIndex) return;

                int unitBarIndex = this.CurrentBars[this.unitBarsDataSeriesIndex];
                // The tick is built with the current main-bar index. If the check below finds the
                // main bar closed, UpdateBarIndex corrects that index after the cursor advances.
                EVDELIX.Common.Data.Tick tick = this.unitBars.GetBar(unitBarIndex, this.currentMainBarIndex, true);

                // A null currentMainBar, as after DataLoaded, counts as closed, so the first unit
                // tick moves the cursor from -1 to 0.
                bool barClosed = this.currentMainBar == null;
                if (!barClosed)
                {
                    // Intraday main bars compare timestamps. With main bar 0 stamped 09:35, unit
                    // ticks stamped 09:31 through 09:35 stay on bar 0, and the one stamped 09:36
                    // advances to bar 1. Non-intraday main bars compare trading days instead.
                    if (this.Engine.Bars.Period.IsIntraday)
                    {
                        barClosed = tick.Time > this.currentMainBar.Time;
                    }
                    else
                    {
                        barClosed = tick.TradingDay > this.currentMainBar.TradingDay;
                    }
                }

                if (barClosed)
                {
                    this.currentMainBarIndex++;
                    // Unit data beyond the engine's last main bar is dropped. The cursor has
                    // already moved, so later unit ticks keep being dropped unless LastBarIndex
                    // grows.
                    if (this.currentMainBarIndex > this.Engine.Bars.LastBarIndex) return;

                    this.currentMainBar = this.Engine.Bars.GetBar(this.currentMainBarIndex, null, false);
                    tick.UpdateBarIndex(this.currentMainBarIndex);
                }

                // A tick whose tick time is later than the timestamp of the unit bar being
                // processed is not forwarded.
                if (tick.GetTickTime() > this.SourceObject.Times[this.unitBarsDataSeriesIndex][0]) return;

                this.Engine.ProcessNewTick(tick);
            }
            catch (Exception exc) { Logger.Instance.Error(LogSource, exc); }
        }

        /// <summary>
        /// Tick-level feed for historical tick replay and for realtime; it works only with
        /// Calculate.OnEachTick and events of the primary series.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnMarketData(MarketDataEventArgs marketDataUpdate)
        {
            if (!this.IsValid) return;
            if (!this.CanProcessData) return;
            if (this.Parameters == null) return;
            if (this.Engine == null) return;
            if (!((IValid)this.Engine).IsValid) return;
            if (this.Calculate != Calculate.OnEachTick) return;
            if (this.SourceObject.BarsInProgress > 0) return;
            // When Bars is null the CurrentBar check is skipped.
            if (this.Bars != null && this.SourceObject.CurrentBar < 0) return;
            if (this.IsProcessingHistoricalData && this.Parameters.CanProcessHistoricalData == false) return;
            if (this.IsProcessingRealtimeData && this.Parameters.SupportsRealtimeData == false) return;
            // During historical processing with tick replay on, ticks pass only when the
            // historical source is TickReplay. This is the counterpart of the early return in
            // OnBarUpdate, so each tick is fed by one path.
            if (this.IsProcessingHistoricalData && this.IsTickReplay(0) && this.Parameters.HistoricalDataSource != HistoricalDataSource.TickReplay) return;
            // Indicator sources drop ticks stamped after the end time of the engine's bars; column
            // sources skip this check.
            if (!this.IsMarketAnalyzerColumn && marketDataUpdate.Time > this.Engine.Bars.GetEndTime(null)) return;

            try
            {
                EVDELIX.Common.Data.ITick tick = null;

                // A reset becomes a BidAskTick carrying double.MinValue for both bid and ask
                // instead of quotes.
                if (marketDataUpdate.IsReset)
                {
                    tick = new BidAskTick(marketDataUpdate.Time, double.MinValue, double.MinValue);
                }
                else if (marketDataUpdate.MarketDataType.IsIn(MarketDataType.Bid, MarketDataType.Ask))
                {
                    tick = new BidAskTick(marketDataUpdate.Time, marketDataUpdate.Bid, marketDataUpdate.Ask);
                }
                else if (marketDataUpdate.MarketDataType == MarketDataType.Last)
                {
                    // Realtime ticks go to the engine's last bar. Historical ones use
                    // CurrentBars[0] of the source wrapper the engine reports through
                    // ISourceProvider, which need not be this object.
                    var barIndex = this.IsProcessingRealtimeData ? this.Engine.Bars.LastBarIndex : ((NinjaScriptBaseSource)((ISourceProvider)this.Engine).Source).CurrentBars[0];
                    // IsOpenTick is true when the tick's bar index is past the engine's
                    // CurrentBarIndex, e.g. 42 against 41.
                    tick = new EVDELIX.Common.Data.Tick(EVDELIX.Common.Data.TickType.Tick, barIndex) 
                    {
                        IsHistorical = !this.IsProcessingRealtimeData,
                        IsOpenTick = (barIndex > this.Engine.CurrentBarIndex),
                        IsDailyBar = false,
                        Time = marketDataUpdate.Time,
                        Price = marketDataUpdate.Price,
                        Volume = marketDataUpdate.Volume,
                        Bid = marketDataUpdate.Bid,
                        Ask = marketDataUpdate.Ask,
                    };
                }

                // Other market data types leave tick null and are dropped.
                if (tick != null)
                {
                    this.Engine.ProcessNewTick(tick);
                }
            }
            catch (Exception exc) { Logger.Instance.Error(LogSource, exc); }
        }

        /// <summary>
        /// Event-handler shaped adapter that forwards to OnMarketDepth.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMarketDepthUpdateHandler(object sender, MarketDepthEventArgs marketDepthUpdate) { this.OnMarketDepth(marketDepthUpdate); }
        /// <summary>
        /// Realtime-only order book feed. It needs both SupportsMarketDepthData and
        /// SupportsRealtimeData, and returns while the engine's own source wrapper is still
        /// processing historical data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnMarketDepth(MarketDepthEventArgs marketDepthUpdate)
        {
            if (!this.IsValid) return;
            if (this.CanProcessData == false) return;
            if (this.Parameters == null) return;
            if (this.Engine == null) return;
            if (!((IValid)this.Engine).IsValid) return;
            if (this.SourceObject.BarsInProgress > 0) return;
            if (this.Calculate != Calculate.OnEachTick) return;
            if (this.Bars != null && this.SourceObject.CurrentBar < 0) return;
            if (this.Parameters.SupportsMarketDepthData == false) return;
            if (this.Parameters.SupportsRealtimeData == false) return;
            if (((NinjaScriptBaseSource)((ISourceProvider)this.Engine).Source).IsProcessingHistoricalData) return;

            try
            {
                // Add maps to Insert and Remove to Remove; any other operation stays Update.
                var domOperation = OrderBookTick.DomOperation.Update;
                if (marketDepthUpdate.Operation == Operation.Remove) { domOperation = OrderBookTick.DomOperation.Remove; }
                else if (marketDepthUpdate.Operation == Operation.Add) { domOperation = OrderBookTick.DomOperation.Insert; }

                var domBidAsk = EVDELIX.Common.Data.BidAsk.None;
                // A reset overrides the operation and clears the side. A non-reset update that is
                // neither Ask nor Bid keeps side None.
                if (marketDepthUpdate.IsReset) { domOperation = OrderBookTick.DomOperation.Reset; domBidAsk = EVDELIX.Common.Data.BidAsk.None; }
                else if (marketDepthUpdate.MarketDataType == MarketDataType.Ask) { domBidAsk = EVDELIX.Common.Data.BidAsk.Ask; }
                else if (marketDepthUpdate.MarketDataType == MarketDataType.Bid) { domBidAsk = EVDELIX.Common.Data.BidAsk.Bid; }

                this.Engine.ProcessNewTick(new OrderBookTick(marketDepthUpdate.Time, domOperation, domBidAsk, marketDepthUpdate.Price, marketDepthUpdate.Volume));
            }
            catch (Exception exc) { Logger.Instance.Error(LogSource, exc); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void RegisterMarketDepth()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void UnregisterMarketDepth()
        {
        }

        /// <summary>
        /// Decides which series feeds unit-bar replay. It leaves the index at -1 for IndicatorBars
        /// or TickReplay sources, when historical data is disabled, or when the primary period is
        /// not time-based.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void TryCreateUnitBarsDataSeries()
        {
            string debugSource;
            Period unitBarsPeriod;

            if (!this.IsValid) return;

            this.unitBarsDataSeriesIndex = -1;

            if (this.Parameters.CanProcessHistoricalData == false) return;
            if (this.Parameters.HistoricalDataSource.IsIn(HistoricalDataSource.IndicatorBars, HistoricalDataSource.TickReplay)) return;
            if (!this.SourceObject.BarsPeriod.ToEvdelixPeriod().IsTime) return;

            debugSource = GetString(177218);
            // One minute is the default. OneDayData on an intraday chart, e.g. a 5-minute chart,
            // also falls back to one minute.
            unitBarsPeriod = Period.OneMinutePeriod;

            if (this.Parameters.HistoricalDataSource == HistoricalDataSource.OneHourData)
            {
                debugSource = GetString(177236);
                unitBarsPeriod = Period.OneHourPeriod;
            }
            else if (this.Parameters.HistoricalDataSource == HistoricalDataSource.OneDayData && !this.SourceObject.BarsPeriod.ToEvdelixPeriod().IsIntraday)
            {
                debugSource = GetString(177250);
                unitBarsPeriod = Period.OneDayPeriod;
            }

            // An existing series with the unit period is reused without being marked as owned, so
            // TryReleaseUnitBarsDataSeries will not dispose it.
            for (int barsIndex = 0; barsIndex < this.BarsArray.Length; barsIndex++)
            {
                if (this.BarsArray[barsIndex].BarsPeriod.ToEvdelixPeriod().Equals(unitBarsPeriod))
                {
                    this.unitBarsDataSeriesIndex = barsIndex;

                    Logger.Instance.Debug(this.LogSource, debugSource + GetString(177262) + barsIndex, FeatureDetail.None);
                    return;
                }
            }

            // With no match, the index becomes BarsArray.Length, the slot just past the current
            // series, e.g. 2 when series 0 and 1 exist. A method named by string is then invoked
            // on the source object through Binding with the unit period's bar type and value.
            this.unitBarsDataSeriesIndex = this.BarsArray.Length;

            Logger.Instance.Debug(this.LogSource, debugSource + GetString(177298) + this.unitBarsDataSeriesIndex, FeatureDetail.None);

            EVDELIX.Common.Binding.InvokeMethod(this.SourceObject, GetString(177362), new System.Type[] { typeof(NinjaTrader.Data.BarsPeriodType), typeof(int) }, new object[] { unitBarsPeriod.ToNTBarsPeriod().BarsPeriodType, unitBarsPeriod.Value });

            // Marks the series as owned by this wrapper.
            this.unitBarsCreated = true;
        }

        /// <summary>
        /// Disposes the unit series only when this wrapper requested it, its index is above 0 and
        /// inside BarsArray, and the entry is not null. The fields are reset in every case past the
        /// IsValid check, so a later DataLoaded falls back to the engine's bars.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void TryReleaseUnitBarsDataSeries()
        {
            if (!this.IsValid) return;

            if (this.unitBarsCreated)
            if (this.unitBarsDataSeriesIndex > 0)
            if (this.BarsArray != null)
            if (this.BarsArray.Length > this.unitBarsDataSeriesIndex)
            if (this.BarsArray[this.unitBarsDataSeriesIndex] != null)
            {
                this.BarsArray[this.unitBarsDataSeriesIndex].Dispose();
            }

            this.unitBarsDataSeriesIndex = -1;
            this.unitBarsCreated = false;
            this.unitBars = null;
        }
        #endregion

        #region strings
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetString(int id)
        {
            return "";
        }
        #endregion
    }
}
