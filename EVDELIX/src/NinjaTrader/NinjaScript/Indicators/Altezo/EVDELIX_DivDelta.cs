/*
 * Builds a NinjaTrader indicator in its own panel that plots bid, ask, total and cumulative volume
 * plus delta and cumulative delta, computed by a DivDeltaEngine and drawn by a DivDeltaRenderer.
 * The base class holds the parameters, engine, renderer parameters and renderer, and this class
 * supplies each one through its factory overrides. The engine and renderer parameters read
 * Parameters, and the renderer reads Engine and RendererParameters, so each factory depends on the
 * objects made by the ones before it. Every public setting is a pass-through to one of those two
 * parameter objects, and the data series properties read the engine's computed values.
 */
#region

using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Core;
using EVDELIX.Core.Indicator;
using EVDELIX.Core.Render;
using EVDELIX.Core.Session;
using EVDELIX.Indicator.DivDelta.Classes;
using EVDELIX.Indicator.DivDelta.Core;
using EVDELIX.Indicator.DivDelta.Render;
using EVDELIX.Util.Extensions;
using NinjaTrader.Gui;
using NinjaTrader.NinjaScript;

using Product = EVDELIX.Common.Product;
#endregion

namespace NinjaTrader.NinjaScript.Indicators.Altezo
{
    public class EVDELIX_DivDelta : MarketProfitPackIndicatorBase
    {
        #region Properties

        /// <summary>
        /// Narrows the base object to the type onCreateParameters returns; the explicit cast throws
        /// if the base holds any other type.
        /// </summary>
        internal DivDeltaParameters Parameters 
        { 
            get { return (DivDeltaParameters)base.Parameters; } 
        }

        internal DivDeltaEngine Engine
        {
            get { return (DivDeltaEngine)base.Engine; }
        }

        internal DivDeltaRendererParameters RendererParameters 
        {
            get { return (DivDeltaRendererParameters)base.RendererParameters; }
        }

        /// <summary>
        /// Declared with new because it hides the base member of the same name while returning the
        /// base instance cast to the concrete renderer.
        /// </summary>
        internal new DivDeltaRenderer Renderer 
        {
            get { return (DivDeltaRenderer)base.Renderer; }
        }

        /// <summary>
        /// Static, so the product code and its label can be read without an indicator instance.
        /// </summary>
        public static Product LicenseProductCode
        {
            get { return Product.DivDelta; }
        }

        public static string LicenseProductName
        {
            get { return LicenseProductCode.GetLabel(); }
        }

        #endregion

        #region Initialization

        public EVDELIX_DivDelta()
        {
        }

        /// <summary>
        /// The base defaults run first, so the two values set here override anything the base
        /// assigned.
        /// </summary>
        protected override void onStateSetDefaults()
        {
            base.onStateSetDefaults();
            IsOverlay = false;
            DisplayInDataBox = true;
        }

        /// <summary>
        /// Registers one plot for each of the six series the engine computes, after whatever plots
        /// the base creates.
        /// </summary>
        protected override void onCreateAllUsedDataSeries()
        {
            base.onCreateAllUsedDataSeries();

            AddNewPlot(DataSeriesType.BidVolume, "");
            AddNewPlot(DataSeriesType.AskVolume, "");
            AddNewPlot(DataSeriesType.TotalVolume, "");
            AddNewPlot(DataSeriesType.CumulativeVolume, "");

            AddNewPlot(DataSeriesType.Delta, "");
            AddNewPlot(DataSeriesType.CumulativeDelta, "");
        }

        internal override IEngineParameters onCreateParameters()
        {
            return new DivDeltaParameters();
        }

        internal override IEngine onCreateEngine()
        {
            // Reads Parameters, so it depends on onCreateParameters having already produced the
            // parameter object.
            return new DivDeltaEngine(Source, Parameters, null);
        }

        internal override IRendererParameters onCreateRendererParameters()
        {
            // Renderer parameters are built around the engine parameters rather than standing
            // alone.
            return new DivDeltaRendererParameters(Parameters);
        }

        internal override IRenderer onCreateRenderer()
        {
            // Needs both the engine and the renderer parameters, so it can only work after both
            // have been created.
            return new DivDeltaRenderer(Engine, RendererParameters);
        }

        #endregion

        #region Settings Properties

        /// <summary>
        /// Stored in Parameters rather than in the indicator, and serialized under the element name
        /// Session. RefreshProperties.All makes the property grid re-query every property when this
        /// changes.
        /// </summary>
        [XmlElement("Session"), VisualSettings(false), RefreshProperties(RefreshProperties.All)]
        [Display(Name = "Session", GroupName = "(1) Settings", Order = 1)]
        public SessionSettings SessionSettings
        {
            get { return Parameters.Session; }
            set { Parameters.Session = value; }
        }

        /// <summary>
        /// RefreshProperties.All makes the grid re-run onIsPropertyEnabled, which enables or
        /// disables SessionSettings.HighLowSessions depending on this mode.
        /// </summary>
        [Display(Name = "Trade placement mode", GroupName = "(1) Settings", Order = 2), RefreshProperties(RefreshProperties.All), VisualSettings(false)]
        public TradePlacementMode TradePlacementMode
        {
            get { return Parameters.TradePlacementMode; }
            set { Parameters.TradePlacementMode = value; }
        }

        [Display(Name = "Trade filter", GroupName = "(1) Settings", Order = 3), VisualSettings(false)]
        public ValueFilter TradeFilter
        {
            get { return Parameters.TradeFilter; }
            set { Parameters.TradeFilter = value; }
        }

        /// <summary>
        /// Unlike the settings above, this and the next flag go to RendererParameters, so they
        /// affect drawing rather than the engine's calculation.
        /// </summary>
        [Display(Name = "Reverse negative Delta", GroupName = "(1) Settings", Order = 4), VisualSettings]
        public bool ReverseNegativeDelta
        {
            get { return RendererParameters.ReverseNegativeDelta; }
            set { RendererParameters.ReverseNegativeDelta = value; }
        }

        [Display(Name = "Reverse Bid volume", GroupName = "(1) Settings", Order = 5), VisualSettings]
        public bool ReverseBidVolume
        {
            get { return RendererParameters.ReverseBidVolume; }
            set { RendererParameters.ReverseBidVolume = value; }
        }

        /// <summary>
        /// The Prompt segments, separated by bars, are the collection editor's texts for one item,
        /// many items with {0} as the count, an empty list, and editing one or several alerts.
        /// </summary>
        [Display(Name = "Alerts", Prompt = "1 alert|{0} alerts|Add alert..|Edit alert...|Edit alerts...", GroupName = "(1) Settings", Order = 7), PropertyEditor("NinjaTrader.Gui.Tools.CollectionEditor"), VisualSettings(false)]
        public List<DivDeltaAlert> Alerts
        {
            get { return Parameters.Alerts; }
            set { Parameters.Alerts = value; }
        }

        /// <summary>
        /// Order 900 places this setting after the others in its group.
        /// </summary>
        [Display(Name="Process historical data", GroupName = "(1) Settings", Order = 900), RefreshProperties(RefreshProperties.All), VisualSettings(false)]
        public bool ProcessHistoricalData 
        {
            get { return Parameters.ProcessHistoricalData; }
            set { Parameters.ProcessHistoricalData = value; }
        }

        /// <summary>
        /// Order 999 places it last in the Display group.
        /// </summary>
        [Display(Name = "Show sessions starts", GroupName = "(2) Display", Order = 999)]
        public bool ShowSessionsStarts
        {
            get { return RendererParameters.ShowSessionsStarts; }
            set { RendererParameters.ShowSessionsStarts = value; }
        }

        /// <summary>
        /// Reads the settings object from the renderer's per-series dictionary, but writes through
        /// SetDataSeriesSettings rather than assigning into that dictionary directly. The five
        /// properties below follow the same pattern for their series.
        /// </summary>
        [XmlElement("BidVolume"), VisualSettings]
        [Display(Name = "Bid volume", GroupName = "# Data series #", Order = 1)]
        public DataSeriesRendererSettings BidVolumeSettings
        {
            get { return RendererParameters.DataSeriesSettings[DataSeriesType.BidVolume]; }
            set { RendererParameters.SetDataSeriesSettings(DataSeriesType.BidVolume, value); }
        }

        [XmlElement("AskVolume"), VisualSettings]
        [Display(Name = "Ask volume", GroupName = "# Data series #", Order = 2)]
        public DataSeriesRendererSettings AskVolumeSettings
        {
            get { return RendererParameters.DataSeriesSettings[DataSeriesType.AskVolume]; }
            set { RendererParameters.SetDataSeriesSettings(DataSeriesType.AskVolume, value); }
        }

        [XmlElement("TotalVolume"), VisualSettings]
        [Display(Name = "Total volume", GroupName = "# Data series #", Order = 3)]
        public DataSeriesRendererSettings TotalVolumeSettings
        {
            get { return RendererParameters.DataSeriesSettings[DataSeriesType.TotalVolume]; }
            set { RendererParameters.SetDataSeriesSettings(DataSeriesType.TotalVolume, value); }
        }

        [XmlElement("CumulativeVolume"), VisualSettings]
        [Display(Name = "Cumulative volume", GroupName = "# Data series #", Order = 4)]
        public DataSeriesRendererSettings CumulativeVolumeSettings
        {
            get { return RendererParameters.DataSeriesSettings[DataSeriesType.CumulativeVolume]; }
            set { RendererParameters.SetDataSeriesSettings(DataSeriesType.CumulativeVolume, value); }
        }

        [XmlElement("Delta"), VisualSettings]
        [Display(Name = "Delta", GroupName = "# Data series #", Order = 5)]
        public DataSeriesRendererSettings DeltaSettings
        {
            get { return RendererParameters.DataSeriesSettings[DataSeriesType.Delta]; }
            set { RendererParameters.SetDataSeriesSettings(DataSeriesType.Delta, value); }
        }

        [XmlElement("CumulativeDelta"), VisualSettings]
        [Display(Name = "Cumulative delta", GroupName = "# Data series #", Order = 6)]
        public DataSeriesRendererSettings CumulativeDeltaSettings
        {
            get { return RendererParameters.DataSeriesSettings[DataSeriesType.CumulativeDelta]; }
            set { RendererParameters.SetDataSeriesSettings(DataSeriesType.CumulativeDelta, value); }
        }

        #endregion

        #region Data series properties

        /// <summary>
        /// Hidden from the grid and left out of saved XML because the value is computed, not
        /// configured. It hands out the Values list of the engine's BidVolume series, with null
        /// entries allowed. The properties below do the same for the other five series.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public List<double?> BidVolume 
        { 
            get { return Engine.DataSeries[DataSeriesType.BidVolume].Values; } 
        }

        [Browsable(false), XmlIgnore]
        public List<double?> AskVolume 
        { 
            get { return Engine.DataSeries[DataSeriesType.AskVolume].Values; }
        }

        [Browsable(false), XmlIgnore]
        public List<double?> TotalVolume 
        { 
            get { return Engine.DataSeries[DataSeriesType.TotalVolume].Values; } 
        }

        [Browsable(false), XmlIgnore]
        public List<double?> Delta 
        { 
            get { return Engine.DataSeries[DataSeriesType.Delta].Values; } 
        }

        [Browsable(false), XmlIgnore]
        public List<double?> CumulativeDelta 
        { 
            get { return Engine.DataSeries[DataSeriesType.CumulativeDelta].Values; } 
        }

        [Browsable(false), XmlIgnore]
        public List<double?> CumulativeVolume 
        { 
            get { return Engine.DataSeries[DataSeriesType.CumulativeVolume].Values; } 
        }

        #endregion

        #region Methods

        /// <summary>
        /// The grid calls this for each property path. HighLowSessions is disabled only in
        /// TicksCount mode: for example, with TradePlacementMode set to TicksCount the comparison
        /// is false, so the session option is greyed out. Every other path falls through to the
        /// base rule.
        /// </summary>
        protected override bool onIsPropertyEnabled(string property)
        {
            if (property == "SessionSettings.HighLowSessions")
                return TradePlacementMode != TradePlacementMode.TicksCount;

            return base.onIsPropertyEnabled(property);
        }

        #endregion
    }
}
