/*
 * Holds the shared settings of an engine: historical-data options, session settings and a chart
 * label. Each property setter raises a change notification only when the value actually differs.
 * The constructor applies defaults before a subclass hook adds its own. Assigning a non-null
 * engine stores it and runs the register hook, while assigning null runs the unregister hook for
 * the stored engine. Changing the session or the label template rebuilds the chart label, sending
 * the template through the ChartLabelChanged handler when one is attached.
 */
namespace EVDELIX.Core
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using EVDELIX.Common;
    using static EVDELIX.Common.Features;
    using EVDELIX.Core.Session;
    using EVDELIX.Util.Extensions;

    using NinjaTrader.NinjaScript;

    /// <summary>
    /// Receives the current label template and returns the text to use as the chart label.
    /// </summary>
    internal delegate string ChartLabelChangeHandler(string template);

    internal abstract class EngineParametersBase<TEngine> : ObjectBase, IEngineParameters, IProductProvider, ISessionProvider, IChartLabelProvider
        where TEngine : class, IEngine
    {
        #region Engine

        private TEngine engine = null;

        /// <summary>
        /// A null value unregisters whatever engine is currently stored. A non-null value is stored
        /// and the register hook runs.
        /// </summary>
        public TEngine Engine { get { return this.engine; } set { if (value == null) { EngineUnregister(this.engine); } else EngineRegister(value); } }

        #endregion

        #region Historical data options

        public virtual Boolean SupportsHistoricalData { get { return true; } }

        public virtual Boolean SupportsRealtimeData { get { return true; } }

        public virtual Boolean SupportsMarketDepthData { get { return false; } }

        public virtual Boolean CheckForSupportedPeriodTypes { get { return true; } }

        public virtual Boolean CheckForSessions { get { return true; } }

        /// <summary>
        /// Both conditions must hold, so a subclass that returns false from SupportsHistoricalData
        /// disables processing even when ProcessHistoricalData is true.
        /// </summary>
        public virtual Boolean CanProcessHistoricalData { get { return this.SupportsHistoricalData && this.ProcessHistoricalData; } }

        #endregion

        #region Product

        public Product ProductCode { get; private set; }

        public String ProductName { get { return this.ProductCode.GetLabel(); } }

        public virtual String ProductVersion { get { return Common.Version.ProductVersion; } }

        #endregion

        #region Historical data [properties]

        public Boolean ProcessHistoricalData
        {
            get { return this.processHistoricalData; }
            set { if (value != this.processHistoricalData) { this.processHistoricalData = value; this.OnPropertyChanged("ProcessHistoricalData"); } }
        }
        Boolean processHistoricalData = false;

        public HistoricalDataSource HistoricalDataSource
        {
            get { return this.historicalDataSource; }
            set { if (value != this.historicalDataSource) { this.historicalDataSource = value; this.OnPropertyChanged("HistoricalDataSource"); } }
        }
        HistoricalDataSource historicalDataSource = HistoricalDataSource.IndicatorBars;

        public Boolean LoadOnlyLastSession
        {
            get { return this.loadOnlyLastSession; }
            set { if (value != this.loadOnlyLastSession) { this.loadOnlyLastSession = value; this.OnPropertyChanged("LoadOnlyLastSession"); } }
        }
        Boolean loadOnlyLastSession = false;

        #endregion

        #region Session [properties]

        public SessionSettings Session
        {
            get { return this.session; }
            // Null and equal values are ignored. Otherwise a new SessionSettings built from the
            // value is stored through ChangeChildValue, not the caller's instance, and the chart
            // label is rebuilt.
            set { if (value != null && !value.Equals(this.session)) { this.ChangeChildValue(ref this.session, new SessionSettings(value), "Session"); this.OnPropertyChanged("Session"); this.CreateChartLabel(); } }
        }
        SessionSettings session;

        #endregion

        #region ChartLabel [properties]

        public event ChartLabelChangeHandler ChartLabelChanged;

        public String ChartLabelTemplate
        {
            get { return this.chartLabelTemplate; }
            set { if (value != this.chartLabelTemplate) { this.chartLabelTemplate = value; this.OnPropertyChanged("ChartLabelTemplate"); this.CreateChartLabel(); } }
        }
        String chartLabelTemplate = null;

        /// <summary>
        /// The attribute declares the valid range 1 to 10000 for validation, but the auto-property
        /// setter itself accepts any value.
        /// </summary>
        [Range(1, 10000)]
        public Int32 PricePerLevelMultiplicator { get; set; }

        public String ChartLabel { get; private set; }

        #endregion

        protected EngineParametersBase(Product productCode)
        {
            this.ProductCode = productCode;
            this.DefaultValues();
        }

        #region Free

        internal override void Free()
        {
            // The session is freed and cleared before the base class releases its own resources.
            Disposer.FreeObject(this.session, null);
            this.session = null;
            base.Free();
        }

        #endregion

        #region Engine [methods]

        protected virtual void onDefaultValues()
        { }

        protected virtual void onEngineRegister()
        { }

        protected virtual void onEngineUnregister()
        { }

        #endregion

        #region ChartLabel [methods]

        protected void CreateChartLabel()
        {
            // Without a subscriber the raw template is used, including null. With several
            // subscribers, C# multicast delegates return the result of the last one invoked.
            this.ChartLabel = (this.ChartLabelChanged != null) ? this.ChartLabelChanged(this.ChartLabelTemplate) : this.ChartLabelTemplate;
        }

        #endregion

        #region Default values

        private void DefaultValues()
        {
            // This runs inside the constructor, so no ChartLabelChanged handler is attached yet,
            // and the template is still null. The rebuilt chart label therefore starts as null.
            this.Session = new SessionSettings(SessionType.Day, 1);
            this.LoadOnlyLastSession = false;
            this.PricePerLevelMultiplicator = 1;
            // The hook runs last so a subclass can override these defaults. Because it is called
            // from the base constructor, it executes before the subclass constructor body.
            this.onDefaultValues();
        }


        #endregion

        #region Private [methods]

        private void EngineRegister(TEngine engine)
        { this._WriteDebugAndPrint("{ ", FeatureDetail.EnterExit, PrintTo.OutputTab1); if (engine != null) { this.engine = engine; this.onEngineRegister(); } this._WriteDebugAndPrint("} ", FeatureDetail.EnterExit, PrintTo.OutputTab1); }

        /// <summary>
        /// The unregister hook runs while the engine reference is still set, so the hook can still
        /// reach the engine before it is cleared.
        /// </summary>
        private void EngineUnregister(TEngine engine)
        { this._WriteDebugAndPrint("{ ", FeatureDetail.EnterExit, PrintTo.OutputTab1); if (engine != null) { this.onEngineUnregister(); this.engine = null; } this._WriteDebugAndPrint("} ", FeatureDetail.EnterExit, PrintTo.OutputTab1); }

        #endregion
    }
}
