/*
 * Wraps a base indicator class by supplying four factories and a set of grid properties that read
 * and write straight through to the objects those factories build. The engine is built from the
 * typed Parameters, the renderer parameters from Parameters, and the renderer from Engine and
 * RendererParameters. Each factory therefore reads, through a casting property, what an earlier
 * factory produced, so the base class has to call them in that order. onIsPropertyVisible hides
 * dependent settings in the property grid until the calculation mode or display toggle they belong
 * to is active.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using EVDELIX.Common.ComponentModel;
#endregion

// This namespace holds Indicators in this folder and is required. Do not change it. 
namespace NinjaTrader.NinjaScript.Indicators.Altezo
{
    /// <summary>
    /// Market Profit Pack - Large Bar display indicator
    /// </summary>
    public class EVDELIX_LargeBar : EVDELIX.Core.Indicator.MarketProfitPackIndicatorBase
    {
        #region	parameters

        /// <summary>
        /// This property hides the base member with new and casts the stored object to the concrete
        /// type. The cast succeeds because onCreateParameters returns a LargeBarParameters. If the
        /// base held any other type, the cast would throw InvalidCastException. The three
        /// properties below follow the same pattern.
        /// </summary>
        internal new EVDELIX.Indicator.LargeBar.Core.LargeBarParameters Parameters { get { return (EVDELIX.Indicator.LargeBar.Core.LargeBarParameters)base.Parameters; } }

        internal new EVDELIX.Indicator.LargeBar.Core.LargeBarEngine Engine { get { return (EVDELIX.Indicator.LargeBar.Core.LargeBarEngine)base.Engine; } }

        internal new EVDELIX.Indicator.LargeBar.Render.LargeBarRendererParameters RendererParameters { get { return (EVDELIX.Indicator.LargeBar.Render.LargeBarRendererParameters)base.RendererParameters; } }

        internal new EVDELIX.Indicator.LargeBar.Render.LargeBarRenderer Renderer { get { return (EVDELIX.Indicator.LargeBar.Render.LargeBarRenderer)base.Renderer; } }

        #endregion parameters

        #region constructors

        public EVDELIX_LargeBar()
        {
        }

        #endregion

        #region events

        internal override EVDELIX.Core.IEngineParameters onCreateParameters()
        {
            return new EVDELIX.Indicator.LargeBar.Core.LargeBarParameters();
        }

        internal override EVDELIX.Core.IEngine onCreateEngine()
        {
            // Source comes from the base class. Parameters is read through the casting property
            // above, so the parameters object must already exist when this runs.
            return new EVDELIX.Indicator.LargeBar.Core.LargeBarEngine(Source, Parameters, null);
        }

        internal override EVDELIX.Core.Render.IRendererParameters onCreateRendererParameters()
        {
            // The renderer parameters are built from the engine parameters, so they are created
            // after onCreateParameters has run.
            return new EVDELIX.Indicator.LargeBar.Render.LargeBarRendererParameters(Parameters);
        }

        internal override EVDELIX.Core.Render.IRenderer onCreateRenderer()
        {
            // Engine and RendererParameters are both read through their casts here, so this
            // factory depends on both earlier factories having already run.
            return new EVDELIX.Indicator.LargeBar.Render.LargeBarRenderer(Engine, RendererParameters);
        }

        #endregion

        #region	properties

        /// <summary>
        /// The explicit XmlElement name keeps the saved element called Session, even though the
        /// property is named SessionSettings.
        /// </summary>
        [Display(GroupName = "(1) Settings", Name = "Session", Order = 1)]
        [VisualSettings(false), RefreshProperties(RefreshProperties.Repaint)]
        [XmlElement("Session")]
        public EVDELIX.Core.Session.SessionSettings SessionSettings { get { return Parameters.Session; } set { Parameters.Session = value; } }

        /// <summary>
        /// RefreshProperties.All makes the grid re-query visibility after this changes.
        /// onIsPropertyVisible uses this value to decide whether PercentSize and AverageRangeDays
        /// are shown.
        /// </summary>
        [Display(GroupName = "(1) Settings", Name = "Calculation mode", Order = 2)]
        [VisualSettings(false), RefreshProperties(RefreshProperties.All)]
        public EVDELIX.Indicator.LargeBar.Classes.LargeBarCalculationMode CalculationMode { get { return Parameters.CalculationMode; } set { Parameters.CalculationMode = value; } }

        [Display(GroupName = "(1) Settings", Name = "Bars back #", Order = 3)]
        [VisualSettings(false)]
        public int BarsBackCount { get { return Parameters.BarsBackCount; } set { Parameters.BarsBackCount = value; } }

        [Display(GroupName = "(1) Settings", Name = "Size (%)", Order = 4)]
        [VisualSettings(false)]
        public double PercentSize { get { return Parameters.PercentSize; } set { Parameters.PercentSize = value; } }

        [Display(GroupName = "(1) Settings", Name = "Fibo levels", Order = 5)]
        [VisualSettings]
        public string FiboLevels { get { return Parameters.FiboLevels; } set { Parameters.FiboLevels = value; } }

        [Display(GroupName = "(1) Settings", Name = "Process historical data", Order = 900)]
        [VisualSettings(false), RefreshProperties(RefreshProperties.All)]
        public bool ProcessHistoricalData { get { return Parameters.ProcessHistoricalData; } set { Parameters.ProcessHistoricalData = value; } }

        /// <summary>
        /// Toggling this changes whether LineRange is visible, through onIsPropertyVisible.
        /// ShowFibo and ShowPipsCount play the same role for their own line and color settings.
        /// </summary>
        [Display(GroupName = "(2) Display", Name = "Show range", Order = 1)]
        [VisualSettings, RefreshProperties(RefreshProperties.Repaint)]
        public bool ShowRange { get { return RendererParameters.ShowRange; } set { RendererParameters.ShowRange = value; } }

        [Display(GroupName = "(2) Display", Name = "Range line", Order = 2)]
        [VisualSettings]
        public EVDELIX.Drawing.LineSettings LineRange { get { return RendererParameters.LineRange; } set { RendererParameters.LineRange = value; } }

        [Display(GroupName = "(2) Display", Name = "Show fibo", Order = 3)]
        [VisualSettings, RefreshProperties(RefreshProperties.Repaint)]
        public bool ShowFibo { get { return RendererParameters.ShowFibo; } set { RendererParameters.ShowFibo = value; } }

        [Display(GroupName = "(2) Display", Name = "Fibo line", Order = 4)]
        [VisualSettings]
        public EVDELIX.Drawing.LineSettings LineFibo { get { return RendererParameters.LineFibo; } set { RendererParameters.LineFibo = value; } }

        [Display(GroupName = "(2) Display", Name = "Show pips #", Order = 5)]
        [VisualSettings(), RefreshProperties(RefreshProperties.All)]
        public bool ShowPipsCount { get { return RendererParameters.ShowPipsCount; } set { RendererParameters.ShowPipsCount = value; } }

        /// <summary>
        /// The brush itself is kept out of XML. It is saved and restored through the hidden string
        /// property that follows.
        /// </summary>
        [Display(GroupName = "(2) Display", Name = "Pips background color", Order = 6)]
        [VisualSettings]
        [XmlIgnore]
        public System.Windows.Media.Brush ColorPipsBack { get { return RendererParameters.ColorPipsBack; } set { RendererParameters.ColorPipsBack = value; } }
        /// <summary>
        /// Browsable(false) keeps this out of the grid. On save, the brush is turned into a string
        /// with BrushSerializer. On load, the string goes back through FromString and into the
        /// ColorPipsBack setter, which writes it into RendererParameters.
        /// </summary>
        [Browsable(false)]
        [XmlElement("ColorPipsBack")]
        public string XmlColorPipsBack { get { return EVDELIX.Util.Serializer.BrushSerializer.ToString(ColorPipsBack); } set { ColorPipsBack = EVDELIX.Util.Serializer.BrushSerializer.FromString(value); } }

        [Display(GroupName = "(2) Display", Name = "Pips text color", Order = 6)]
        [VisualSettings]
        [XmlIgnore]
        public System.Windows.Media.Brush ColorPipsText { get { return RendererParameters.ColorPipsText; } set { RendererParameters.ColorPipsText = value; } }
        /// <summary>
        /// This is the same hidden string round trip as XmlColorPipsBack, applied to the pips text
        /// brush.
        /// </summary>
        [Browsable(false)]
        [XmlElement("ColorPipsText")]
        public string XmlColorPipsText { get { return EVDELIX.Util.Serializer.BrushSerializer.ToString(ColorPipsText); } set { ColorPipsText = EVDELIX.Util.Serializer.BrushSerializer.FromString(value); } }

        [Display(GroupName = "(2) Display", Name = "Show sessions starts", Order = 999)]
        public bool ShowSessionsStarts { get { return RendererParameters.ShowSessionsStarts; } set { RendererParameters.ShowSessionsStarts = value; } }

        #endregion properties

        #region IIndicatorProperties

        /// <summary>
        /// Returns whether a named property appears in the grid. Names in the switch get a rule
        /// here, and every other name falls through to the base class. For example, with any
        /// CalculationMode other than AverageRange, PercentSize and AverageRangeDays both return
        /// false and are hidden.
        /// </summary>
        protected override bool onIsPropertyVisible(string property)
        {
            switch (property)
            {
                case "PercentSize":
                    return CalculationMode == EVDELIX.Indicator.LargeBar.Classes.LargeBarCalculationMode.AverageRange;
                case "AverageRangeDays":
                    return CalculationMode == EVDELIX.Indicator.LargeBar.Classes.LargeBarCalculationMode.AverageRange;
                // Each remaining display setting is visible only while its matching Show toggle is
                // true. Both pips colors depend on the single ShowPipsCount flag.
                case "LineRange":
                    return ShowRange;
                case "LineFibo":
                    return ShowFibo;
                case "ColorPipsBack":
                    return ShowPipsCount;
                case "ColorPipsText":
                    return ShowPipsCount;
            }

            // Any property without a rule above is left to the base class to decide.
            return base.onIsPropertyVisible(property);
        }

        #endregion
    }
}
