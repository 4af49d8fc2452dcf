#region Using declarations
#if NT8
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Xml.Serialization;
using EVDELIX.Common;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Util.Serializer;
using EVDELIX.Core;
using EVDELIX.Core.Indicator;
using EVDELIX.Core.Render;
using EVDELIX.Core.Session;
using EVDELIX.Indicator.PriceAction.Classes;
using EVDELIX.Indicator.PriceAction.Core;
using EVDELIX.Indicator.PriceAction.Render;
using EVDELIX.Util.Extensions;
#endif
using System.Windows.Media;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Drawing;
#endregion

// This namespace holds Indicators in this folder and is required. Do not change it.
namespace NinjaTrader.NinjaScript.Indicators.Altezo
{
    public class EVDELIX_PriceAction : MarketProfitPackIndicatorBase
    {
        internal PriceActionParameters Parameters => (PriceActionParameters)base.Parameters;
        internal PriceActionEngine Engine => (PriceActionEngine)base.Engine;
        internal PriceActionRendererParameters RendererParameters => (PriceActionRendererParameters)base.RendererParameters;
        internal PriceActionRenderer Renderer => (PriceActionRenderer)base.Renderer;

        public static Product LicenseProductCode => Product.PriceAction;
        public static string LicenseProductName => Product.PriceAction.GetLabel();


        public EVDELIX_PriceAction() { }

        #region Create parameters and renderer class instances
        internal override IEngineParameters onCreateParameters()
        {
            return new PriceActionParameters();
        }

        internal override IEngine onCreateEngine()
        {
            return new PriceActionEngine(Source, Parameters, null);
        }

        internal override IRendererParameters onCreateRendererParameters()
        {
            return new PriceActionRendererParameters(Parameters);
        }

        internal override IRenderer onCreateRenderer()
        {
            return new PriceActionRenderer(Engine, RendererParameters);
        }
        #endregion

        #region Indicator parameter settings
        [Display(Name = "Session", GroupName = "(1) Settings", Order = 1)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [VisualSettings(hideInChart: false)]
        public SessionSettings Session { get => Parameters.Session; set => Parameters.Session = value; }

        [Display(Name = "Calculate gap", GroupName = "(1) Settings", Order = 2)]
        [RefreshProperties(RefreshProperties.All)]
        [VisualSettings(hideInChart: false)]
        public bool CalculateGap { get => Parameters.CalculateGap; set => Parameters.CalculateGap = value; }

        [Display(Name = "Calculate pivot H/L", GroupName = "(1) Settings", Order = 3)]
        [RefreshProperties(RefreshProperties.All)]
        [VisualSettings(hideInChart: false)]
        public bool CalculatePivot { get => Parameters.CalculatePivot; set => Parameters.CalculatePivot = value; }


        [Display(Name = "Calculate IB", GroupName = "(1) Settings", Order = 4)]
        [RefreshProperties(RefreshProperties.All)]
        [VisualSettings(hideInChart: false)]
        public bool CalculateIb { get => Parameters.CalculateIb; set => Parameters.CalculateIb = value; }


        [Display(Name = "Calculate volume profile", GroupName = "(1) Settings", Order = 5)]
        [RefreshProperties(RefreshProperties.All)]
        [VisualSettings(hideInChart: false)]
        public bool CalculateVolumeProfile { get => Parameters.CalculateVolumeProfile; set => Parameters.CalculateVolumeProfile = value; }


        [Display(Name = "Price per level multiplicator", GroupName = "(1) Settings", Order = 899)]
        [Range(1, int.MaxValue)]
        [VisualSettings(hideInChart: false)]
        public int PricePerLevelMultiplicator { get => Parameters.PricePerLevelMultiplicator; set => Parameters.PricePerLevelMultiplicator = value; }


        [Display(Name = "Process historical data", GroupName = "(1) Settings", Order = 900)]
        [RefreshProperties(RefreshProperties.All)]
        [VisualSettings(hideInChart: false)]
        public bool ProcessHistoricalData { get => Parameters.ProcessHistoricalData; set => Parameters.ProcessHistoricalData = value; }


        [Display(Name = "Historical data source", GroupName = "(1) Settings", Order = 901)]
        [VisualSettings(hideInChart: false)]
        public HistoricalDataSource HistoricalDataSource { get => Parameters.HistoricalDataSource; set => Parameters.HistoricalDataSource = value; }

        #endregion

        #region Drawing visibility

        [Display(Name = "Show gap", GroupName = "(2) Display", Order = 1)]
        [VisualSettings]
        public bool ShowGap { get => RendererParameters.ShowGap; set => RendererParameters.ShowGap = value; }


        [Display(Name = "Show pivot H/L", GroupName = "(2) Display", Order = 2)]
        [VisualSettings]
        public bool ShowPivot { get => RendererParameters.ShowPivot; set => RendererParameters.ShowPivot = value; }


        [Display(Name = "Show IB", GroupName = "(2) Display", Order = 3)]
        [VisualSettings]
        public bool ShowIb { get => RendererParameters.ShowIb; set => RendererParameters.ShowIb = value; }


        [Display(Name = "Show volume profile", GroupName = "(2) Display", Order = 4)]
        [VisualSettings]
        public bool ShowVolumeProfile { get => RendererParameters.ShowVolumeProfile; set => RendererParameters.ShowVolumeProfile = value; }


        [Display(Name = "Show sessions starts", GroupName = "(2) Display", Order = 999)]
        [VisualSettings]
        public bool ShowSessionsStarts { get => RendererParameters.ShowSessionsStarts; set => RendererParameters.ShowSessionsStarts = value; }
        #endregion

        #region Gap

        [Display(Name = "Ignore session", GroupName = "(3) Gap", Order = 1)]
        [VisualSettings]
        public bool GapIgnoreSession { get => Parameters.GapIgnoreSession; set => Parameters.GapIgnoreSession = value; }

        [Display(Name = "Preserve partial", GroupName = "(3) Gap", Order = 2)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [VisualSettings]
        public bool GapPreservePartial { get => Parameters.GapPreservePartial; set => Parameters.GapPreservePartial = value; }


        [Display(Name = "Minimal pips #", GroupName = "(3) Gap", Order = 3)]
        [VisualSettings(hideInChart: false)]
        public int GapMinPipsCount { get => Parameters.GapMinPipsCount; set => Parameters.GapMinPipsCount = value; }


        [Display(Name = "End with session", GroupName = "(3) Gap", Order = 4)]
        [VisualSettings]
        public bool GapEndWithSession { get => RendererParameters.GapEndWithSession; set => RendererParameters.GapEndWithSession = value; }


        [Display(Name = "Draw edge lines", GroupName = "(3) Gap", Order = 5)]
        [VisualSettings]
        [RefreshProperties(RefreshProperties.All)]
        public bool GapDrawLines { get => RendererParameters.GapDrawLines; set => RendererParameters.GapDrawLines = value; }


        [Display(Name = "Edge line", GroupName = "(3) Gap", Order = 6)]
        [VisualSettings]
        public LineSettings GapLine { get => RendererParameters.LineGap; set => RendererParameters.LineGap = value; }


        [Display(Name = "Draw arrows", GroupName = "(3) Gap", Order = 7)]
        [VisualSettings]
        public bool GapDrawArrows { get => RendererParameters.GapDrawArrows; set => RendererParameters.GapDrawArrows = value; }


        [Display(Name = "Fill gap area", GroupName = "(3) Gap", Order = 8)]
        [VisualSettings]
        [RefreshProperties(RefreshProperties.All)]
        public bool GapFillArea { get => RendererParameters.GapFillArea; set => RendererParameters.GapFillArea = value; }


        [Display(Name = "Fill color down", GroupName = "(3) Gap", Order = 9)]
        [VisualSettings]
        [XmlIgnore]
        public Brush GapFillColorDown { get => RendererParameters.ColorGapFillDown; set => RendererParameters.ColorGapFillDown = value; }

        [XmlElement("GapFillColorDown")]
        [Browsable(false)]
        public string XmlGapFillColorDown { get => BrushSerializer.ToString(GapFillColorDown); set => GapFillColorDown = BrushSerializer.FromString(value); }


        [Display(Name = "Fill color up", GroupName = "(3) Gap", Order = 10)]
        [VisualSettings]
        [XmlIgnore]
        public Brush GapFillColorUp { get => RendererParameters.ColorGapFillUp; set => RendererParameters.ColorGapFillUp = value; }

        [Browsable(false)]
        [XmlElement("GapFillColorUp")]
        public string XmlGapFillColorUp { get => BrushSerializer.ToString(GapFillColorUp); set => GapFillColorUp = BrushSerializer.FromString(value); }

        [Display(Name = "Gap transparency (%)", GroupName = "(3) Gap", Order = 11)]
        [VisualSettings]
        public int GapTransparency { get => RendererParameters.GapTransparency; set => RendererParameters.GapTransparency = value; }


        [Display(Name = "Partial gap transparency (%)", GroupName = "(3) Gap", Order = 12)]
        [VisualSettings]
        public int GapTransparencyPartial { get => RendererParameters.GapTransparencyPartial; set => RendererParameters.GapTransparencyPartial = value; }

        #endregion

        #region Pivot H/L
        [Display(Name = "Ignore session", GroupName = "(4) Pivot H/L", Order = 1)]
        [VisualSettings]
        public bool PivotIgnoreSession { get => Parameters.PivotIgnoreSession; set => Parameters.PivotIgnoreSession = value; }


        [Display(Name = "End with session", GroupName = "(4) Pivot H/L", Order = 2)]
        [VisualSettings]
        public bool PivotEndWithSession { get => RendererParameters.PivotEndWithSession; set => RendererParameters.PivotEndWithSession = value; }


        [Display(Name = "Watch low", GroupName = "(4) Pivot H/L", Order = 3)]
        [VisualSettings]
        [RefreshProperties(RefreshProperties.All)]
        public bool PivotWatchLow { get => RendererParameters.PivotWatchLow; set => RendererParameters.PivotWatchLow = value; }


        [Display(Name = "Low line", GroupName = "(4) Pivot H/L", Order = 4)]
        [VisualSettings]
        public LineSettings PivotLowLine { get => RendererParameters.LinePivotLow; set => RendererParameters.LinePivotLow = value; }


        [Display(Name = "Watch high", GroupName = "(4) Pivot H/L", Order = 5)]
        [VisualSettings]
        [RefreshProperties(RefreshProperties.All)]
        public bool PivotWatchHigh { get => RendererParameters.PivotWatchHigh; set => RendererParameters.PivotWatchHigh = value; }


        [Display(Name = "High line", GroupName = "(4) Pivot H/L", Order = 6)]
        [VisualSettings]
        public LineSettings PivotHighLine { get => RendererParameters.LinePivotHigh; set => RendererParameters.LinePivotHigh = value; }

        [Display(Name = "Draw arrows", GroupName = "(4) Pivot H/L", Order = 7)]
        [VisualSettings]
        public bool PivotDrawArrows { get => RendererParameters.PivotDrawArrows; set => RendererParameters.PivotDrawArrows = value; }


        [Display(Name = "Draw help lines", GroupName = "(4) Pivot H/L", Order = 8)]
        [VisualSettings]
        public bool PivotDrawHelpLines { get => RendererParameters.PivotDrawHelpLines; set => RendererParameters.PivotDrawHelpLines = value; }
        #endregion

        #region Initial balance

        [Display(Name = "Mode", GroupName = "(5) Initial balance", Order = 1)]
        [RefreshProperties(RefreshProperties.All)]
        [VisualSettings(hideInChart: false)]
        public IbMode IbMode { get => Parameters.IbMode; set => Parameters.IbMode = value; }


        [Display(Name = "Levels", GroupName = "(5) Initial balance", Order = 2)]
        [VisualSettings(hideInChart: false)]
        public string IbLevels { get => Parameters.IbLevels; set => Parameters.IbLevels = value; }


        [Display(Name = "Custom start time", GroupName = "(5) Initial balance", Order = 3)]
        [RefreshProperties(RefreshProperties.All)]
        [VisualSettings(hideInChart: false)]
        public bool IbCustomStartTime { get => Parameters.IbCustomStartTime; set => Parameters.IbCustomStartTime = value; }


        [Display(Name = "Start day", GroupName = "(5) Initial balance", Order = 4)]
        [VisualSettings(hideInChart: false)]
        public int IbStartDay { get => Parameters.IbStartDay; set => Parameters.IbStartDay = value; }


        [Display(Name = "Start time", GroupName = "(5) Initial balance", Order = 5)]
        [VisualSettings(hideInChart: false)]
        [XmlIgnore]
        public TimeSpan IbStartTime { get => Parameters.IbStartTime; set => Parameters.IbStartTime = value; }

        [XmlElement("IbStartTime")]
        [Browsable(false)]
        public string XmlIbStartTime { get => TimeSpanSerializer.ToString(IbStartTime); set => IbStartTime = TimeSpanSerializer.FromString(value); }


        [Display(Name = "End day", GroupName = "(5) Initial balance", Order = 6)]
        [VisualSettings(hideInChart: false)]
        public int IbEndDay { get => Parameters.IbEndDay; set => Parameters.IbEndDay = value; }


        [Display(Name = "End time", GroupName = "(5) Initial balance", Order = 7)]
        [VisualSettings(hideInChart: false)]
        [XmlIgnore]
        public TimeSpan IbEndTime { get => Parameters.IbEndTime; set => Parameters.IbEndTime = value; }

        [XmlElement("IbEndTime")]
        [Browsable(false)]
        public string XmlIbEndTime { get => TimeSpanSerializer.ToString(IbEndTime); set => IbEndTime = TimeSpanSerializer.FromString(value); }


        [Display(Name = "Calculate from first bar", GroupName = "(5) Initial balance", Order = 8)]
        [VisualSettings(hideInChart: false)]
        public bool IbCalculateFromFirstBar { get => Parameters.IbCalculateFromFirstBar; set => Parameters.IbCalculateFromFirstBar = value; }
        #endregion

        #region Appearance
        [Display(Name = "Line width", GroupName = "(5) Initial balance", Order = 9)]
        [VisualSettings]
        public int IbLineWidth { get => RendererParameters.IbLineWidth; set => RendererParameters.IbLineWidth = value; }


        [Display(Name = "Ib line color", GroupName = "(5) Initial balance", Order = 10)]
        [VisualSettings]
        [XmlIgnore]
        public Brush IbLineColor { get => RendererParameters.ColorIbLine; set => RendererParameters.ColorIbLine = value; }

        [XmlElement("IbLineColor")]
        [Browsable(false)]
        public string XmlIbLineColor { get => BrushSerializer.ToString(IbLineColor); set => IbLineColor = BrushSerializer.FromString(value); }


        [Display(Name = "Draw from session start", GroupName = "(5) Initial balance", Order = 11)]
        [VisualSettings]
        public bool IbDrawFromSessionStart { get => RendererParameters.IbDrawFromSessionStart; set => RendererParameters.IbDrawFromSessionStart = value; }


        [Display(Name = "Draw until next IB done", GroupName = "(5) Initial balance", Order = 12)]
        [VisualSettings]
        public bool IbDrawUntilNextFiboDone { get => RendererParameters.IbDrawUntilNextIbDone; set => RendererParameters.IbDrawUntilNextIbDone = value; }


        [Display(Name = "Draw range", GroupName = "(5) Initial balance", Order = 13)]
        [VisualSettings]
        public bool IbDrawRange { get => RendererParameters.IbDrawRange; set => RendererParameters.IbDrawRange = value; }


        [Display(Name = "Draw calculation lines", GroupName = "(5) Initial balance", Order = 14)]
        [VisualSettings]
        public bool IbDrawCalculationLines { get => RendererParameters.IbDrawCalculationLines; set => RendererParameters.IbDrawCalculationLines = value; }


        #endregion

        #region Volume profile

        [Display(Name = "POC/Mean/VA settings", GroupName = "(6) Volume profile", Order = 1)]
        [VisualSettings]
        public PocVaStatisticsSettings PocVaSettings { get => Parameters.PocVaSettings; set => Parameters.PocVaSettings = value; }


        [Display(Name = "Display settings", GroupName = "(6) Volume profile", Order = 2)]
        [VisualSettings]
        public VolumeProfileRendererSettings VolumeProfileSettings { get => RendererParameters.VolumeProfileSettings; set => RendererParameters.VolumeProfileSettings = value; }

        #endregion

        #region onIsPropertyVisible
        protected override bool onIsPropertyVisible(string property)
        {
            switch (ComputeStringHash(property))
            {
                case 230922209:
                case 513585652:
                case 2406847775:
                case 3400453102:
                case 3657989240: return CalculatePivot && ShowPivot;

                case 1172976255:
                case 2210175936: return CalculatePivot;

                case 1462831985: return CalculatePivot && ShowPivot && PivotWatchHigh;

                case 4231195189: return CalculatePivot && ShowPivot && PivotWatchLow;

                case 278442322:
                case 2516104624:
                case 2725518192:
                case 3641581063: return CalculateGap;

                case 1290888240:
                case 1337936473:
                case 1923243175:
                case 3168517235:
                case 3332618020: return CalculateGap && ShowGap;

                case 966653321:
                case 3396383388: return CalculateGap && ShowGap && GapFillArea;

                case 2741689286: return CalculateGap && ShowGap && GapPreservePartial;

                case 4237023853: return CalculateGap && ShowGap && GapDrawLines;

                case 919043223:
                case 1197753225:
                case 1873427675:
                case 3196288462:
                case 3540744441:
                case 3786605433:
                case 3820005426: return CalculateIb;

                case 868676852:
                case 1140409063:
                case 1270061660:
                case 1805888588:
                case 2705978433:
                case 4188489079: return CalculateIb && ShowIb;

                case 1372247960:
                case 2725943499: return CalculateIb && IbCustomStartTime;

                case 1599050541:
                case 1856255737:
                case 1995786275: return CalculateVolumeProfile;

                case 2772354670: return ProcessHistoricalData;

                default: return base.onIsPropertyVisible(property);
            }
        }

        protected override bool onIsPropertyEnabled(string property)
        {
            switch (ComputeStringHash(property))
            {
                case 1197753225:
                case 3820005426: return CalculateIb && IbMode == IbMode.Custom;

                case 1372247960: return CalculateIb && IbMode != IbMode.Custom && Session.GetMaxDaysCount() > 1;

                case 2725943499: return CalculateIb && IbMode != IbMode.Custom && IbCustomStartTime && Session.Type != SessionType.Day;

                case 1873427675: return CalculateIb && Session.GetMaxDaysCount() > 1;
                default: return base.onIsPropertyEnabled(property);
            }
        }

        private static uint ComputeStringHash(string text)
        {
            uint hash = 2166136261u;
            if (text != null)
            {
                foreach (char c in text)
                    hash = (c ^ hash) * 16777619u;
            }
            return hash;
        }
        #endregion
    }
}
