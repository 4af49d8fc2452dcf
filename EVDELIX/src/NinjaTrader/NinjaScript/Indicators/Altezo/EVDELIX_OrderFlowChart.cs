/*
 * Exposes an order-flow chart as a NinjaTrader indicator by supplying typed parameter, engine and
 * renderer objects to MarketProfitPackIndicatorBase and forwarding user-editable properties to
 * them. The four onCreate overrides build those objects, and the typed accessors cast the stored
 * base instances back. The engine receives the computation parameters, and the renderer receives
 * the engine plus rendering parameters built from those same computation parameters. The Settings
 * group and the imbalance and alert properties write into the computation parameters, while the
 * display properties write into the rendering parameters. Brushes and fonts are saved through
 * hidden string twins, and onIsPropertyVisible hides two properties depending on other settings.
 */
#region Using declarations

using EVDELIX.Core;
using EVDELIX.Core.Indicator;
using EVDELIX.Core.Render;
using EVDELIX.Indicator.OrderFlowChart.Core;
using EVDELIX.Indicator.OrderFlowChart.Patterns;
using EVDELIX.Indicator.OrderFlowChart.Patterns.UnfinishedBusiness;
using EVDELIX.Indicator.OrderFlowChart.Render;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using EVDELIX.Util.Serializer;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Tools;
using System;
using System.Linq;
using EVDELIX.Gui;
using EVDELIX.Gui.VisualSettings;
using EVDELIX.Drawing;
using System.Windows.Media;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Core.Session;
using ValueType = EVDELIX.Indicator.OrderFlowChart.Render.ValueType;

#endregion Using declarations

namespace NinjaTrader.NinjaScript.Indicators.Altezo
{
    /// <summary>
    /// Holds no order-flow calculation or drawing itself: it only creates the engine and renderer
    /// pieces and maps the indicator's public properties onto their parameter objects.
    /// </summary>
    public class EVDELIX_OrderFlowChart : MarketProfitPackIndicatorBase
    {
        #region Fields

        private float  originalBarDistance;
        private double originalBarWidth;
        private int    originalBarMarginWidth;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Each accessor casts whatever the base currently stores to the order-flow type. It yields
        /// null while the base value is null, and throws InvalidCastException if the base holds an
        /// object of another type.
        /// </summary>
        internal new OrderFlowChartParameters        Parameters      { get { return (OrderFlowChartParameters)base.Parameters; } }
        internal new OrderFlowChartEngine            Engine          { get { return (OrderFlowChartEngine)base.Engine; } }

        /// <summary>
        /// Same casting pattern for the rendering side. Display properties below read and write
        /// through these two accessors, so they work only once the renderer parameters exist.
        /// </summary>
        internal new OrderFlowChartRendererParameters RendererParameters { get { return (OrderFlowChartRendererParameters)base.RendererParameters; } }
        internal new OrderFlowChartRenderer          Renderer        { get { return (OrderFlowChartRenderer)base.Renderer; } }

        /// <summary>
        /// Static so the product code and its label can be read without an indicator instance.
        /// LicenseProductName derives from this value via GetLabel, so changing the code changes
        /// both.
        /// </summary>
        public static Product LicenseProductCode { get { return Product.OrderFlowChart; } }

        public static string LicenseProductName { get { return LicenseProductCode.GetLabel(); } }

        #endregion Properties

        #region Constructors

        public EVDELIX_OrderFlowChart() : base()
        {

        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Creates the computation-parameter object that Parameters casts back to, and that the
        /// Settings, imbalance and alert properties forward to.
        /// </summary>
        internal override IEngineParameters onCreateParameters()
        {
            return new OrderFlowChartParameters();
        }

        /// <summary>
        /// Reads the typed Parameters, so the object from onCreateParameters must already be held
        /// by the base when this runs. The third constructor argument is passed as null.
        /// </summary>
        internal override IEngine onCreateEngine()
        {
            return new OrderFlowChartEngine(Source, Parameters, null);
        }

        /// <summary>
        /// Receives the computation parameters instance, so the rendering parameters are created
        /// from the same object the engine uses.
        /// </summary>
        internal override IRendererParameters onCreateRendererParameters()
        {
            return new OrderFlowChartRendererParameters(Parameters);
        }

        /// <summary>
        /// Needs both the engine and the rendering parameters, so it can only produce a usable
        /// renderer after onCreateEngine and onCreateRendererParameters have supplied theirs.
        /// </summary>
        internal override IRenderer onCreateRenderer()
        {
            return new OrderFlowChartRenderer(Engine, RendererParameters);
        }

        /// <summary>
        /// Defers entirely to the base handling of the data-loaded state.
        /// </summary>
        protected override void onStateDataLoaded()
        {
            base.onStateDataLoaded();
        }

        /// <summary>
        /// Defers entirely to the base handling of the terminated state.
        /// </summary>
        protected override void onStateTerminated()
        {
            base.onStateTerminated();
        }

        /// <summary>
        /// Static, so it acts on PatternFactory without any indicator instance. UnregisterIndicator
        /// is the counterpart that calls UnregisterAllPatterns.
        /// </summary>
        public static void RegisterIndicator()
        {
            PatternFactory.RegisterAllPatterns();
        }

        public static void UnregisterIndicator()
        {
            PatternFactory.UnregisterAllPatterns();
        }

        #endregion Methods

        #region Indicator properties

        #region Settings properties

        /// <summary>
        /// Settings-group properties forward to the computation parameters rather than to the
        /// rendering parameters used by most later groups.
        /// </summary>
        [Display(GroupName = "(1) Settings", Name = "Session", Order = 1)]
        [VisualSettings(false)]
        public SessionSettings Session { get { return Parameters.Session; } set { Parameters.Session = value; } }

        /// <summary>
        /// The Range attribute lets the property grid reject values below 1. The setter itself
        /// performs no check, so code that assigns directly bypasses that bound.
        /// </summary>
        [Display(GroupName = "(1) Settings", Name = "Price per level multiplicator", Order = 2)]
        [Range(1, int.MaxValue)]
        [VisualSettings(false)]
        public int PricePerLevelMultiplicator { get { return Parameters.PricePerLevelMultiplicator; } set { Parameters.PricePerLevelMultiplicator = value; } }

        [Display(GroupName = "(1) Settings", Name = "Trade placement mode", Order = 3)]
        [VisualSettings(false)]
        public TradePlacementMode TradePlacementMode { get { return Parameters.TradePlacementMode; } set { Parameters.TradePlacementMode = value; } }

        [Display(GroupName = "(1) Settings", Name = "Volume divider", Order = 4)]
        [VisualSettings(false)]
        public int VolumeDivider { get { return Parameters.VolumeDivider; } set { Parameters.VolumeDivider = value; } }

        /// <summary>
        /// Order 900 keeps this entry after the other Settings items, which use orders 1 to 4.
        /// </summary>
        [Display(GroupName = "(1) Settings", Name = "Process historical data", Order = 900)]
        [VisualSettings(false)]
        public bool ProcessHistoricalData { get { return Parameters.ProcessHistoricalData; } set { Parameters.ProcessHistoricalData = value; } }

        #endregion

        #region Bar profile properties

        [Display(GroupName = "Bar profile", Name = "Show bar profile", Order = 1)]
        [VisualSettings()]
        public bool ShowProfile { get { return RendererParameters.ShowProfile; } set { RendererParameters.ShowProfile = value; } }

        [Display(GroupName = "Bar profile", Name = "Profile type", Order = 2)]
        [VisualSettings()]
        public ProfileType ProfileType { get { return RendererParameters.ProfileType; } set { RendererParameters.ProfileType = value; } }

        [Display(GroupName = "Bar profile", Name = "Proportional size type", Order = 3)]
        [VisualSettings()]
        [DynamicProperty]
        public ProportionalSizeType ProportionalType { get { return RendererParameters.ProportionalSizeType; } set { RendererParameters.ProportionalSizeType = value; } }

        /// <summary>
        /// RefreshProperties.All makes the property grid re-query visibility after a change. That
        /// is what lets onIsPropertyVisible show or hide ImbalanceRatio as this value flips.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        [Display(GroupName = "Bar profile", Name = "Show profile as block", Order = 4)]
        [VisualSettings()]
        public bool ShowProfileAsBlock { get { return RendererParameters.ShowProfileAsBlock; } set { RendererParameters.ShowProfileAsBlock = value; } }

        /// <summary>
        /// Excluded from XML because a Brush is not written directly. XmlProfileColor persists it
        /// as a string instead.
        /// </summary>
        [XmlIgnore]
        [Display(GroupName = "Bar profile", Name = "Color", Order = 5)]
        [VisualSettings()]
        public Brush ProfileColor { get { return RendererParameters.ProfileColor; } set { RendererParameters.ProfileColor = value; } }

        /// <summary>
        /// Hidden from the grid and saved under the element name ProfileColor. Saving converts the
        /// current brush with BrushSerializer; loading converts the string back and assigns through
        /// ProfileColor, so the rendering parameters remain the only store of the value.
        /// </summary>
        [XmlElement("ProfileColor")]
        [Browsable(false)]
        public string XmlProfileColor { get { return BrushSerializer.ToString(ProfileColor); } set { ProfileColor = (Brush)BrushSerializer.FromString(value); } }

        #endregion

        #region OrderFlow properties

        [Display(GroupName = "Order Flow values", Name = "Show values", Order = 1)]
        [VisualSettings()]
        public bool ShowValues { get { return RendererParameters.ShowValues; } set { RendererParameters.ShowValues = value; } }

        /// <summary>
        /// ValueType here is the alias from the using block for the renderer's type, not
        /// System.ValueType.
        /// </summary>
        [Display(GroupName = "Order Flow values", Name = "Displayed values", Order = 2)]
        [VisualSettings()]
        public ValueType ValueType { get { return RendererParameters.ValueType; } set { RendererParameters.ValueType = value; } }

        [Display(GroupName = "Order Flow values", Name = "Hide narrow rows", Order = 3)]
        [VisualSettings()]
        public bool HideNarrowRows { get { return RendererParameters.HideNarrowRows; } set { RendererParameters.HideNarrowRows = value; } }

        /// <summary>
        /// Fonts follow the same split as brushes: this property is excluded from XML, and
        /// XmlBaseValueFont carries it as text.
        /// </summary>
        [Display(GroupName = "Order Flow values", Name = "Base value font", Order = 4)]
        [VisualSettings(VisualSettingsExtendedType.Font)]
        [XmlIgnore]
        public SimpleFont BaseValueFont { get { return RendererParameters.BaseValueFont; } set { RendererParameters.BaseValueFont = value; } }

        /// <summary>
        /// Uses SimpleFontSerializer for both directions. The element name BaseValueFont is what
        /// saved settings are matched against on load.
        /// </summary>
        [Browsable(false)]
        [XmlElement("BaseValueFont")]
        public string XmlBaseValueFont { get { return SimpleFontSerializer.ToString(BaseValueFont); } set { BaseValueFont = (SimpleFont)SimpleFontSerializer.FromString(value); } }

        [Display(GroupName = "Order Flow values", Name = "Base value color", Order = 5)]
        [VisualSettings()]
        [XmlIgnore]
        public Brush BaseValueColor { get { return RendererParameters.BaseValueColor; } set { RendererParameters.BaseValueColor = value; } }

        [Browsable(false)]
        [XmlElement("BaseValueColor")]
        public string XmlBaseValueColor { get { return BrushSerializer.ToString(BaseValueColor); } set { BaseValueColor = (Brush)BrushSerializer.FromString(value); } }

        /// <summary>
        /// Another brush with a hidden string twin.
        /// </summary>
        [Display(GroupName = "Order Flow values", Name = "Bid | Ask separator color", Order = 6)]
        [VisualSettings()]
        [XmlIgnore]
        public Brush  BidAskSeparatorColor { get { return RendererParameters.BidAskSeparatorColor; } set { RendererParameters.BidAskSeparatorColor = value; } }

        [XmlElement("BidAskSeparatorColor")]
        [Browsable(false)]
        public string XmlBidAskSeparatorColor { get { return BrushSerializer.ToString(BidAskSeparatorColor); } set { BidAskSeparatorColor = (Brush)BrushSerializer.FromString(value); } }

        /// <summary>
        /// Shown read-only in the property grid. onIsPropertyVisible also hides it whenever
        /// PanelPosition is None.
        /// </summary>
        [Display(GroupName = "Order Flow values", Name = "Coloring scheme", Order = 7)]
        [VisualSettings(VisualSettingsExtendedType.ColorScheme)]
        [global::System.ComponentModel.ReadOnly(true)]
        public string ColoringSchemeName { get { return RendererParameters.ColoringSchemeName; } set { RendererParameters.ColoringSchemeName = value; } }

        /// <summary>
        /// Although grouped with the display values, this and the following imbalance and alert
        /// properties write into the computation parameters, not the rendering parameters.
        /// </summary>
        [Display(GroupName = "Order Flow values", Name = "Show imbalance", Order = 8)]
        [VisualSettings()]
        public bool ShowImbalance { get { return Parameters.ShowImbalance; } set { Parameters.ShowImbalance = value; } }

        [Display(GroupName = "Order Flow values", Name = "Imbalance filter", Order = 9)]
        [VisualSettings()]
        public int ImbalanceFilter { get { return Parameters.ImbalanceFilter; } set { Parameters.ImbalanceFilter = value; } }

        [Display(GroupName = "Order Flow values", Name = "Imbalance ratio", Order = 10)]
        [VisualSettings()]
        public double ImbalanceRatio { get { return Parameters.ImbalanceRatio; } set { Parameters.ImbalanceRatio = value; } }

        /// <summary>
        /// NotifyParentProperty and RefreshProperties.Repaint ask the property grid to redraw after
        /// a change to this value.
        /// </summary>
        [Display(GroupName = "Order Flow values", Name = "Imbalance filter for alert ", Order = 11)]
        [VisualSettings()]
        [NotifyParentProperty(true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public int AlertImbalanceFilter { get { return Parameters.AlertImbalanceFilter; } set { Parameters.AlertImbalanceFilter = value; } }

        [Display(GroupName = "Order Flow values", Name = "Ask imbalance alert", Order = 12)]
        [VisualSettings()]
        [NotifyParentProperty(true)]
        public bool AlertAskImbalance { get { return Parameters.AlertAskImbalance; } set { Parameters.AlertAskImbalance = value; } }

        /// <summary>
        /// The file picker's filter limits browsing to .wav, .mp3 and .ogg files. The chosen path
        /// is stored as given.
        /// </summary>
        [Display(GroupName = "Order Flow values", Name = "Ask imbalance sound file", Order = 13)]
        [NotifyParentProperty(true)]
        [VisualSettings(VisualSettingsExtendedType.Filename)]
        [PropertyEditor("NinjaTrader.Gui.Tools.FilePathPicker", Filter = "Sound files (*.wav; *.mp3; *.ogg)|*.wav;*.mp3;*.ogg")]
        public string AlertAskImbalanceSoundFile { get { return Parameters.AlertAskImbalanceSoundFile; } set { Parameters.AlertAskImbalanceSoundFile = value; } }

        [Display(GroupName = "Order Flow values", Name = "Bid imbalance alert", Order = 14)]
        [VisualSettings()]
        [NotifyParentProperty(true)]
        public bool AlertBidImbalance { get { return Parameters.AlertBidImbalance; } set { Parameters.AlertBidImbalance = value; } }

        /// <summary>
        /// Same picker and filter as the ask-side sound file, stored separately for bid imbalances.
        /// </summary>
        [Display(GroupName = "Order Flow values", Name = "Bid imbalance sound file", Order = 15)]
        [NotifyParentProperty(true)]
        [VisualSettings(VisualSettingsExtendedType.Filename)]
        [PropertyEditor("NinjaTrader.Gui.Tools.FilePathPicker", Filter = "Sound files (*.wav; *.mp3; *.ogg)|*.wav;*.mp3;*.ogg")]
        public string AlertBidImbalanceSoundFile { get { return Parameters.AlertBidImbalanceSoundFile; } set { Parameters.AlertBidImbalanceSoundFile = value; } }

        #endregion

        #region OrderFlow settings properties

        /// <summary>
        /// The remaining display settings forward to the rendering parameters.
        /// </summary>
        [Display(GroupName = "Order Flow settings", Name = "Show delta", Order = 2)]
        [VisualSettings()]
        public bool ShowDelta { get { return RendererParameters.ShowDelta; } set { RendererParameters.ShowDelta = value; } }

        /// <summary>
        /// Excluded from XML; XmlDeltaFont persists it as a string.
        /// </summary>
        [Display(GroupName = "Order Flow settings", Name = "Delta font", Order = 3)]
        [VisualSettings(VisualSettingsExtendedType.Font)]
        [XmlIgnore]
        public SimpleFont DeltaFont { get { return RendererParameters.DeltaFont; } set { RendererParameters.DeltaFont = value; } }

        [Browsable(false)]
        [XmlElement("DeltaFont")]
        public string XmlDeltaFont { get { return SimpleFontSerializer.ToString(DeltaFont); } set { DeltaFont = (SimpleFont)SimpleFontSerializer.FromString(value); } }

        /// <summary>
        /// Positive and negative delta each have their own brush and their own hidden string twin.
        /// </summary>
        [Display(GroupName = "Order Flow settings", Name = "Delta positive", Order = 4)]
        [VisualSettings()]
        [XmlIgnore]
        public Brush DeltaPositiveColor { get { return RendererParameters.DeltaPositiveColor; } set { RendererParameters.DeltaPositiveColor = value; } }

        [XmlElement("DeltaPositiveColor")]
        [Browsable(false)]
        public string XmlDeltaPositiveColor { get { return BrushSerializer.ToString(DeltaPositiveColor); } set { DeltaPositiveColor = (Brush)BrushSerializer.FromString(value); } }

        [Display(GroupName = "Order Flow settings", Name = "Delta negative", Order = 5)]
        [VisualSettings()]
        [XmlIgnore]
        public Brush DeltaNegativeColor { get { return RendererParameters.DeltaNegativeColor; } set { RendererParameters.DeltaNegativeColor = value; } }

        [XmlElement("DeltaNegativeColor")]
        [Browsable(false)]
        public string XmlDeltaNegativeColor { get { return BrushSerializer.ToString(DeltaNegativeColor); } set { DeltaNegativeColor = (Brush)BrushSerializer.FromString(value); } }

        [Display(GroupName = "Order Flow settings", Name = "Bar width", Order = 6)]
        [VisualSettings()]
        public int BarWidth { get { return RendererParameters.BarWidth; } set { RendererParameters.BarWidth = value; } }

        [Display(GroupName = "Order Flow settings", Name = "Numbers bar width", Order = 7)]
        [VisualSettings()]
        public int NumbersBarWidth { get { return RendererParameters.NumbersBarWidth; } set { RendererParameters.NumbersBarWidth = value; } }

        [Display(GroupName = "Order Flow settings", Name = "Show POC", Order = 8)]
        [VisualSettings()]
        public bool ShowPOC { get { return RendererParameters.ShowPOC; } set { RendererParameters.ShowPOC = value; } }

        [Display(GroupName = "Order Flow settings", Name = "POC", Order = 9)]
        [VisualSettings()]
        public LineSettings POCStyle { get { return RendererParameters.POCStyle; } set { RendererParameters.POCStyle = value; } }

        [Display(GroupName = "Order Flow settings", Name = "Show patterns", Order = 10)]
        [VisualSettings()]
        public bool ShowPatterns { get { return RendererParameters.ShowPatterns; } set { RendererParameters.ShowPatterns = value; } }

        /// <summary>
        /// RefreshProperties.All re-queries visibility when this changes, so choosing None
        /// immediately hides ColoringSchemeName.
        /// </summary>
        [Display(GroupName = "Order Flow settings", Name = "Panel position", Order = 11)]
        [RefreshProperties(RefreshProperties.All)]
        [VisualSettings()]
        public PanelPosition PanelPosition { get { return RendererParameters.PanelPosition; } set { RendererParameters.PanelPosition = value; } }

        /// <summary>
        /// The public name ShowGraduatedSessionVolumeProfile maps to ShowGraduatedSessionVolume on
        /// the rendering parameters.
        /// </summary>
        [Display(GroupName = "Order Flow settings", Name = "Show graduated session volume profile", Order = 12)]
        [VisualSettings()]
        [DynamicProperty]
        public bool ShowGraduatedSessionVolumeProfile { get { return RendererParameters.ShowGraduatedSessionVolume; } set { RendererParameters.ShowGraduatedSessionVolume = value; } }

        [Display(GroupName = "Order Flow settings", Name = "Values table", Order = 13)]
        [VisualSettings()]
        public OrderFlowTableValues OrderFlowTableValues { get { return RendererParameters.OrderFlowTableValues; } set { RendererParameters.OrderFlowTableValues = value; } }

        #endregion

        #region OrderFlow patterns properties

        /// <summary>
        /// XmlElement saves this object under PatternAbsorbtion. Renaming that element would stop
        /// previously saved settings from mapping back onto the property.
        /// </summary>
        [Display(GroupName = "Order Flow patterns", Name = "Absorbtion", Order = 1)]
        [VisualSettings(TabName = "Patterns")]
        [XmlElement("PatternAbsorbtion")]
        public PatternAbsorbtionParameters PatternAbsorbtionParameters { get { return RendererParameters.PatternAbsorbtionParameters; } set { RendererParameters.PatternAbsorbtionParameters = value; } }

        /// <summary>
        /// Saved under PatternUnfinishedBusiness and placed with the absorbtion settings on the
        /// Patterns tab.
        /// </summary>
        [Display(GroupName = "Order Flow patterns", Name = "Unfinished business", Order = 2)]
        [VisualSettings(TabName = "Patterns")]
        [XmlElement("PatternUnfinishedBusiness")]
        public PatternUnfinishedBusinessParameters PatternUnfinishedBusinessParameters { get { return RendererParameters.PatternUnfinishedBusinessParameters; } set { RendererParameters.PatternUnfinishedBusinessParameters = value; } }

        #endregion

        #region Off panel properties filtering

        /// <summary>
        /// Two properties depend on others. ImbalanceRatio is visible only while ShowProfileAsBlock
        /// is false, and ColoringSchemeName only while PanelPosition is not None. For example, with
        /// ShowProfileAsBlock true, the call for ImbalanceRatio returns false.
        /// </summary>
        protected override bool onIsPropertyVisible(string property)
        {
            switch (property)
            {
                case nameof(ImbalanceRatio):
                    return ShowProfileAsBlock == false;
                case nameof(ColoringSchemeName):
                    return PanelPosition != PanelPosition.None;
            }

            // Every property name not matched above falls through to the base visibility rule.
            return base.onIsPropertyVisible(property);
        }

        #endregion

        #endregion
    }
}
