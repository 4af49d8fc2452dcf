/*
 * Builds a market profile indicator on top of its base class and exposes its user settings to the
 * NinjaTrader property grid. The on-create overrides supply four objects: engine parameters, an
 * engine built from the chart source and those parameters, renderer parameters seeded from the
 * engine parameters, and a renderer fed by the engine and the renderer parameters. Each public
 * setting reads and writes straight through to one of the two parameter objects, so the class
 * declares no fields of its own. onIsPropertyVisible hides settings whose controlling switch makes
 * them irrelevant, and properties marked RefreshProperties.All make the grid re-check that
 * visibility when they change.
 */
using System.Windows.Media;
using System.Xml.Serialization;

using NinjaTrader.NinjaScript;
using NinjaTrader.Gui.Tools;

using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Core;
using EVDELIX.Core.Render;
using EVDELIX.Core.Session;
using EVDELIX.Drawing;
using EVDELIX.Gui.VisualSettings;
using EVDELIX.Indicator.MarketProfilePlus.Core;
using EVDELIX.Indicator.MarketProfilePlus.Render;
using EVDELIX.Util.Extensions;
using EVDELIX.Util.Serializer;
using EVDELIX.Core.Indicator;
using Display = System.ComponentModel.DataAnnotations.DisplayAttribute;
using Browsable = System.ComponentModel.BrowsableAttribute;
using RefreshProperties = System.ComponentModel.RefreshProperties;
using RefreshPropertiesAttribute = System.ComponentModel.RefreshPropertiesAttribute;

namespace NinjaTrader.NinjaScript.Indicators.Altezo
{
    /// <summary>
    /// The base class holds the parameter, engine and renderer objects; this subclass chooses their
    /// concrete types and maps each grid setting onto them.
    /// </summary>
    public class EVDELIX_MarketProfilePlus : MarketProfitPackIndicatorBase
    {
        /// <summary>
        /// The four typed accessors cast the base-class objects to the types the on-create
        /// overrides below return. If the base ever held a different type, each cast would throw
        /// InvalidCastException, so a new override must return the matching type.
        /// </summary>
        internal MarketProfilePlusParameters Parameters => (MarketProfilePlusParameters)base.Parameters;
        internal MarketProfilePlusEngine Engine => (MarketProfilePlusEngine)base.Engine;
        internal MarketProfilePlusRendererParameters RendererParameters => (MarketProfilePlusRendererParameters)base.RendererParameters;
        /// <summary>
        /// The renderer receives Engine and RendererParameters in its constructor, so it sees the
        /// same instances these accessors return.
        /// </summary>
        internal MarketProfilePlusRenderer Renderer => (MarketProfilePlusRenderer)base.Renderer;

        /// <summary>
        /// Static, so the product code and its display label can be read without creating an
        /// indicator instance.
        /// </summary>
        public static Product LicenseProductCode => Product.MarketProfilePlus;
        /// <summary>
        /// The label comes from the GetLabel extension on the same product value, so it stays in
        /// step with LicenseProductCode.
        /// </summary>
        public static string LicenseProductName => Product.MarketProfilePlus.GetLabel();

        /// <summary>
        /// The constructor does no work itself; the parameter, engine and renderer objects come
        /// from the on-create overrides below.
        /// </summary>
        public EVDELIX_MarketProfilePlus() {}

        /// <summary>
        /// Creates the engine parameters object that every calculation-side setting below writes
        /// into.
        /// </summary>
        internal override IEngineParameters onCreateParameters() => new MarketProfilePlusParameters();
        /// <summary>
        /// Reads the typed Parameters accessor, so it depends on onCreateParameters having already
        /// run; a null Parameters at that point would be passed on as null.
        /// </summary>
        internal override IEngine onCreateEngine() => new MarketProfilePlusEngine(Source, Parameters, null);

        /// <summary>
        /// The renderer parameters are built from the engine parameters, so the engine parameters
        /// must exist first.
        /// </summary>
        internal override IRendererParameters onCreateRendererParameters() => new MarketProfilePlusRendererParameters(Parameters);
        /// <summary>
        /// Reads both the Engine and RendererParameters accessors, so the engine and the renderer
        /// parameters must be created before the renderer.
        /// </summary>
        internal override IRenderer onCreateRenderer() => new MarketProfilePlusRenderer(Engine, RendererParameters);

        #region Inputs

        #region "(1) Settings"

        /// <summary>
        /// Changing the session re-queries the whole grid because of RefreshProperties.All, even
        /// though onIsPropertyVisible has no case that depends on it.
        /// </summary>
        [VisualSettings(false)]
        [RefreshProperties(RefreshProperties.All)]
        [Display(Name = "Session", GroupName = "(1) Settings", Order = 1)]
        public SessionSettings Session { get => Parameters.Session; set => Parameters.Session = value; }

        /// <summary>
        /// Stored as the raw string in AutoSplitTimesString; any parsing or validation happens on
        /// the parameters object, not here.
        /// </summary>
        [Display(Name = "Auto split times", GroupName = "(1) Settings", Order = 2)]
        public string AutoSplitTimes { get => Parameters.AutoSplitTimesString; set => Parameters.AutoSplitTimesString = value; }

        /// <summary>
        /// Forwarded unchanged to the engine parameters; this property applies no range check, so
        /// zero or negative values reach the parameters object as given.
        /// </summary>
        [VisualSettings(false)]
        [Display(Name = "Price per level multiplicator", GroupName = "(1) Settings", Order = 3)]
        public int PricePerLevelMultiplicator { get => Parameters.PricePerLevelMultiplicator; set => Parameters.PricePerLevelMultiplicator = value; }


        /// <summary>
        /// Drives the visibility of HistoricalDataSource, so RefreshProperties.All makes the grid
        /// show or hide that field as soon as this changes.
        /// </summary>
        [VisualSettings(false)]
        [RefreshProperties(RefreshProperties.All)]
        [Display(Name = "Process historical data", GroupName = "(1) Settings", Order = 900)]
        public bool ProcessHistoricalData { get => Parameters.ProcessHistoricalData; set => Parameters.ProcessHistoricalData = value; }


        /// <summary>
        /// An Order of 901 keeps this right after ProcessHistoricalData and after all lower-ordered
        /// settings in the group. It is visible only while ProcessHistoricalData is true.
        /// </summary>
        [VisualSettings(false)]
        [Display(Name = "Historical data source", GroupName = "(1) Settings", Order = 901)]
        public HistoricalDataSource HistoricalDataSource { get => Parameters.HistoricalDataSource; set => Parameters.HistoricalDataSource = value; }

        #endregion

        #region "(2) Display"
        /// <summary>
        /// Saved under the XML element name OverlayMode rather than ShowBars, so templates that are
        /// already saved load through that element name; changing it would leave them unmatched.
        /// When true, ShowSessionLines is hidden.
        /// </summary>
        [VisualSettings]
        [XmlElement("OverlayMode")]
        [Display(Name = "Show bars (overlay)", GroupName = "(2) Display", Order = 1)]
        public bool ShowBars { get => RendererParameters.ShowBars; set => RendererParameters.ShowBars = value; }


        /// <summary>
        /// A renderer-only switch; the engine parameters are not touched by it.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Show cumulative session", GroupName = "(2) Display", Order = 2)]
        public bool ShowCumulativeSession { get => RendererParameters.ShowCumulativeSession; set => RendererParameters.ShowCumulativeSession = value; }


        /// <summary>
        /// Selects how POC and value area lines are drawn. The statistics themselves are configured
        /// separately through PocVaSettings on the engine parameters.
        /// </summary>
        [VisualSettings]
        [Display(Name = "POC/VA/VA mean display mode", GroupName = "(2) Display", Order = 3)]
        public PocVaMode PocVaMode { get => RendererParameters.PocVaMode; set => RendererParameters.PocVaMode = value; }


        /// <summary>
        /// Order 900 places this after the other display settings. It is shown only while ShowBars
        /// is false.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Show session lines", GroupName = "(2) Display", Order = 900)]
        public bool ShowSessionLines { get => RendererParameters.ShowSessionLines; set => RendererParameters.ShowSessionLines = value; }


        #endregion

        #region "Volume profile"
        /// <summary>
        /// Setting this to Disabled hides ProportionalVolumeProfileSize and VolumeProfileSettings;
        /// RefreshProperties.All updates the grid immediately.
        /// </summary>
        [VisualSettings]
        [RefreshProperties(RefreshProperties.All)]
        [Display(Name = "Volume profile mode", GroupName = "Volume profile", Order = 1)]
        public VolumeProfileMode VolumeProfileMode { get => RendererParameters.VolumeProfileMode; set => RendererParameters.VolumeProfileMode = value; }


        /// <summary>
        /// Visible only while VolumeProfileMode is not Disabled.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Proportional volume profile size", GroupName = "Volume profile", Order = 2)]
        public bool ProportionalVolumeProfileSize { get => RendererParameters.ProportionalVolumeProfileSize; set => RendererParameters.ProportionalVolumeProfileSize = value; }


        /// <summary>
        /// Although grouped under Volume profile, this writes to the engine parameters rather than
        /// the renderer parameters, and it stays visible in every mode.
        /// </summary>
        [VisualSettings(false)]
        [Display(Name = "POC/Mean/VA settings", GroupName = "Volume profile", Order = 3)]
        public PocVaStatisticsSettings PocVaSettings { get => Parameters.PocVaSettings; set => Parameters.PocVaSettings = value; }


        /// <summary>
        /// Visible only while VolumeProfileMode is not Disabled.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Volume profile settings", GroupName = "Volume profile", Order = 4)]
        public VolumeProfileRendererSettings VolumeProfileSettings { get => RendererParameters.VolumeProfileSettings; set => RendererParameters.VolumeProfileSettings = value; }

        #endregion

        #region "TPO profile"

        /// <summary>
        /// Goes to the engine parameters, unlike the other TPO display settings in this group, and
        /// stays visible even when TpoProfileMode is Disabled.
        /// </summary>
        [VisualSettings(false)]
        [Display(Name = "TPO length", GroupName = "TPO profile", Order = 1)]
        public int TpoLength { get => Parameters.TpoLength; set => Parameters.TpoLength = value; }


        /// <summary>
        /// Gates the six TPO options below, and also gates the open and close letter and color
        /// fields, so it forces a full grid refresh when changed.
        /// </summary>
        [VisualSettings]
        [RefreshProperties(RefreshProperties.All)]
        [Display(Name = "TPO profile mode", GroupName = "TPO profile", Order = 2)]
        public TpoProfileMode TpoProfileMode { get => RendererParameters.TpoProfileMode; set => RendererParameters.TpoProfileMode = value; }


        /// <summary>
        /// Hidden when TpoProfileMode is Disabled.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Can show letters", GroupName = "TPO profile", Order = 3)]
        public bool CanShowLetters { get => RendererParameters.CanShowLetters; set => RendererParameters.CanShowLetters = value; }


        /// <summary>
        /// Hidden when TpoProfileMode is Disabled.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Letters by time", GroupName = "TPO profile", Order = 4)]
        public bool TpoLettersByTime { get => RendererParameters.TpoLettersByTime; set => RendererParameters.TpoLettersByTime = value; }


        /// <summary>
        /// Controls the visibility of OpenLetter and OpenColor, and is itself hidden when
        /// TpoProfileMode is Disabled.
        /// </summary>
        [VisualSettings]
        [RefreshProperties(RefreshProperties.All)]
        [Display(Name = "Show open letter", GroupName = "TPO profile", Order = 5)]
        public bool ShowOpenLetter { get => RendererParameters.ShowOpenLetter; set => RendererParameters.ShowOpenLetter = value; }


        /// <summary>
        /// Shown only when the TPO profile is enabled and ShowOpenLetter is true.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Open letter", GroupName = "TPO profile", Order = 6)]
        public char OpenLetter { get => RendererParameters.OpenLetter; set => RendererParameters.OpenLetter = value; }

        /// <summary>
        /// XmlIgnore keeps the Brush out of XML serialization; the value is saved through the
        /// string twin OpenColor_Xml below instead.
        /// </summary>
        [XmlIgnore]
        [VisualSettings]
        [Display(Name = "Open color", GroupName = "TPO profile", Order = 7)]
        public Brush OpenColor { get => RendererParameters.OpenColor; set => RendererParameters.OpenColor = value; }
        /// <summary>
        /// Hidden from the grid with Browsable(false) but saved under the element name OpenColor.
        /// Reading converts the brush with BrushSerializer.ToString, and writing parses the string
        /// back and casts the result to Brush.
        /// </summary>
        [XmlElement("OpenColor"), Browsable(false)]
        public string OpenColor_Xml { get => BrushSerializer.ToString(OpenColor); set => OpenColor = (Brush)BrushSerializer.FromString(value); }


        /// <summary>
        /// Mirrors ShowOpenLetter: it controls the visibility of CloseLetter and CloseColor and
        /// needs the TPO profile enabled to be shown.
        /// </summary>
        [VisualSettings]
        [RefreshProperties(RefreshProperties.All)]
        [Display(Name = "Show close letter", GroupName = "TPO profile", Order = 8)]
        public bool ShowCloseLetter { get => RendererParameters.ShowCloseLetter; set => RendererParameters.ShowCloseLetter = value; }


        /// <summary>
        /// Shown only when the TPO profile is enabled and ShowCloseLetter is true.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Close letter", GroupName = "TPO profile", Order = 9)]
        public char CloseLetter { get => RendererParameters.CloseLetter; set => RendererParameters.CloseLetter = value; }

        /// <summary>
        /// Excluded from XML, like OpenColor; CloseColor_Xml carries the saved value.
        /// </summary>
        [XmlIgnore]
        [VisualSettings]
        [Display(Name = "Close color", GroupName = "TPO profile", Order = 10)]
        public Brush CloseColor { get => RendererParameters.CloseColor; set => RendererParameters.CloseColor = value; }
        /// <summary>
        /// Saved under the element name CloseColor and round-tripped through BrushSerializer in
        /// both directions.
        /// </summary>
        [Browsable(false), XmlElement("CloseColor")]
        public string CloseColor_Xml { get => BrushSerializer.ToString(CloseColor); set => CloseColor = (Brush)BrushSerializer.FromString(value); }


        /// <summary>
        /// Hidden when TpoProfileMode is Disabled.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Space between TPOs", GroupName = "TPO profile", Order = 11)]
        public bool ShowSpaceBetweenTpos { get => RendererParameters.ShowSpaceBetweenTpos; set => RendererParameters.ShowSpaceBetweenTpos = value; }


        /// <summary>
        /// Hidden when TpoProfileMode is Disabled.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Highlight TPO open price", GroupName = "TPO profile", Order = 12)]
        public bool HighlightTpoOpenPrice { get => RendererParameters.HighlightTpoOpenPrice; set => RendererParameters.HighlightTpoOpenPrice = value; }


        /// <summary>
        /// Unlike the TPO options above it, this has no case in onIsPropertyVisible, so its
        /// visibility falls to the base class.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Highlight last price", GroupName = "TPO profile", Order = 13)]
        public bool HighlightLastPrice { get => RendererParameters.HighlightLastPrice; set => RendererParameters.HighlightLastPrice = value; }

        #endregion

        #region "Data box"

        /// <summary>
        /// Controls the visibility of the three data box style settings below.
        /// </summary>
        [VisualSettings]
        [RefreshProperties(RefreshProperties.All)]
        [Display(Name = "Show data box", GroupName = "Data box", Order = 1)]
        public bool ShowDataBox { get => RendererParameters.ShowDataBox; set => RendererParameters.ShowDataBox = value; }


        /// <summary>
        /// Saved as a string through DataBoxBackColor_Xml, since the Brush itself is ignored by XML
        /// serialization.
        /// </summary>
        [VisualSettings]
        [XmlIgnore]
        [Display(Name = "Background color", GroupName = "Data box", Order = 2)]
        public Brush DataBoxBackColor { get => RendererParameters.DataBoxBackColor; set => RendererParameters.DataBoxBackColor = value; }
        /// <summary>
        /// Same pattern as the other color twins: it is hidden from the grid and converted with
        /// BrushSerializer on get and set.
        /// </summary>
        [Browsable(false), XmlElement("DataBoxBackColor")]
        public string DataBoxBackColor_Xml { get => BrushSerializer.ToString(DataBoxBackColor); set => DataBoxBackColor = (Brush)BrushSerializer.FromString(value); }



        /// <summary>
        /// Shown only while ShowDataBox is true; its saved form is DataBoxTextColor_Xml.
        /// </summary>
        [VisualSettings]
        [XmlIgnore]
        [Display(Name = "Text color", GroupName = "Data box", Order = 3)]
        public Brush DataBoxTextColor { get => RendererParameters.DataBoxTextColor; set => RendererParameters.DataBoxTextColor = value; }
        /// <summary>
        /// Round-trips the text color brush through BrushSerializer under the element name
        /// DataBoxTextColor.
        /// </summary>
        [Browsable(false), XmlElement("DataBoxTextColor")]
        public string DataBoxTextColor_Xml { get => BrushSerializer.ToString(DataBoxTextColor); set => DataBoxTextColor = (Brush)BrushSerializer.FromString(value); }


        /// <summary>
        /// The font is excluded from XML, and the VisualSettings attribute marks it with the Font
        /// extended type.
        /// </summary>
        [VisualSettings(ExtendedType = VisualSettingsExtendedType.Font)]
        [Display(Name = "Text font", GroupName = "Data box", Order = 4)]
        [XmlIgnore]
        public SimpleFont DataBoxFont { get => RendererParameters.DataBoxFont; set => RendererParameters.DataBoxFont = value; }
        /// <summary>
        /// Saves the font as a string using SimpleFontSerializer; unlike the brush twins, the
        /// setter needs no cast.
        /// </summary>
        [Browsable(false), XmlElement("DataBoxFont")]
        public string DataBoxFont_Xml { get => SimpleFontSerializer.ToString(DataBoxFont); set => DataBoxFont = SimpleFontSerializer.FromString(value); }
        #endregion

        #region "Singles"

        /// <summary>
        /// The public name differs from the backing member IncludeEmptyToSingles, and the value
        /// goes to the engine parameters rather than the renderer.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Include empty levels to singles", GroupName = "Singles", Order = 1)]
        public bool SinglesIncludeEmpty { get => Parameters.IncludeEmptyToSingles; set => Parameters.IncludeEmptyToSingles = value; }


        /// <summary>
        /// Disabled hides SinglesLine, and together with the virgin-line switches it also hides
        /// VirginLineSingles.
        /// </summary>
        [VisualSettings]
        [RefreshProperties(RefreshProperties.All)]
        [Display(Name = "Singles mode", GroupName = "Singles", Order = 2)]
        public SinglesMode SinglesMode { get => RendererParameters.SinglesMode; set => RendererParameters.SinglesMode = value; }


        /// <summary>
        /// Maps to LineSingles on the renderer parameters and is visible only while SinglesMode is
        /// not Disabled.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Singles line", GroupName = "Singles", Order = 3)]
        public LineSettings SinglesLine { get => RendererParameters.LineSingles; set => RendererParameters.LineSingles = value; }
        #endregion

        #region "Colored strip"

        /// <summary>
        /// Sent to the engine parameters and always visible, whatever ColoredStripMode is set to.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Initial balance length (TPO)", GroupName = "Colored strip", Order = 1)]
        public int InitialBalanceLength { get => Parameters.InitialBalanceLength; set => Parameters.InitialBalanceLength = value; }


        /// <summary>
        /// Sent to the engine parameters and always visible.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Open range length", GroupName = "Colored strip", Order = 2)]
        public int OpenRangeLength { get => Parameters.OpenRangeLength; set => Parameters.OpenRangeLength = value; }


        /// <summary>
        /// Disabled hides ColoredStripWidth. Only IbAndOr or Both reveal ColoredIbStripSettings.
        /// </summary>
        [VisualSettings]
        [RefreshProperties(RefreshProperties.All)]
        [Display(Name = "Mode", GroupName = "Colored strip", Order = 3)]
        public ColoredStripMode ColoredStripMode { get => RendererParameters.ColoredStripMode; set => RendererParameters.ColoredStripMode = value; }


        /// <summary>
        /// Forwarded without a range check and hidden when ColoredStripMode is Disabled.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Width", GroupName = "Colored strip", Order = 4)]
        public int ColoredStripWidth { get => RendererParameters.ColoredStripWidth; set => RendererParameters.ColoredStripWidth = value; }


        /// <summary>
        /// Shown only for the IbAndOr and Both strip modes.
        /// </summary>
        [VisualSettings]
        [Display(Name = "IB strip settings", GroupName = "Colored strip", Order = 5)]
        public ColoredIbStripSettings ColoredIbStripSettings { get => RendererParameters.ColoredIbStripSettings; set => RendererParameters.ColoredIbStripSettings = value; }

        #endregion

        #region "Virgin lines"
        /// <summary>
        /// Master switch: while it is false, every per-line toggle and every line style below is
        /// hidden.
        /// </summary>
        [VisualSettings]
        [RefreshProperties(RefreshProperties.All)]
        [Display(Name = "Show virgin lines", GroupName = "Virgin lines", Order = 1)]
        public bool ShowVirginLines { get => RendererParameters.ShowVirginLines; set => RendererParameters.ShowVirginLines = value; }


        /// <summary>
        /// TopSpace is set on each Show virgin toggle, visually separating the toggle and line
        /// pairs. This toggle is shown only while ShowVirginLines is true.
        /// </summary>
        [VisualSettings(TopSpace = true)]
        [RefreshProperties(RefreshProperties.All)]
        [Display(Name = "Show virgin POC", GroupName = "Virgin lines", Order = 2)]
        public bool ShowVirginPoc { get => RendererParameters.ShowVirginPoc; set => RendererParameters.ShowVirginPoc = value; }


        /// <summary>
        /// Backed by LineVirginPoc. It needs both ShowVirginLines and ShowVirginPoc to be visible.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Virgin POC line", GroupName = "Virgin lines", Order = 3)]
        public LineSettings VirginLinePoc { get => RendererParameters.LineVirginPoc; set => RendererParameters.LineVirginPoc = value; }


        /// <summary>
        /// Shown only while ShowVirginLines is true; it controls VirginLineVa1.
        /// </summary>
        [VisualSettings(TopSpace = true)]
        [RefreshProperties(RefreshProperties.All)]
        [Display(Name = "Show virgin VA#1", GroupName = "Virgin lines", Order = 4)]
        public bool ShowVirginVa1 { get => RendererParameters.ShowVirginVa1; set => RendererParameters.ShowVirginVa1 = value; }


        /// <summary>
        /// Visible only when ShowVirginLines and ShowVirginVa1 are both true.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Virgin VA#1 line", GroupName = "Virgin lines", Order = 5)]
        public LineSettings VirginLineVa1 { get => RendererParameters.LineVirginVa1; set => RendererParameters.LineVirginVa1 = value; }


        /// <summary>
        /// Shown only while ShowVirginLines is true; it controls VirginLineVa2.
        /// </summary>
        [VisualSettings(TopSpace = true)]
        [RefreshProperties(RefreshProperties.All)]
        [Display(Name = "Show virgin VA#2", GroupName = "Virgin lines", Order = 6)]
        public bool ShowVirginVa2 { get => RendererParameters.ShowVirginVa2; set => RendererParameters.ShowVirginVa2 = value; }


        /// <summary>
        /// Visible only when ShowVirginLines and ShowVirginVa2 are both true.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Virgin VA#2 line", GroupName = "Virgin lines", Order = 7)]
        public LineSettings VirginLineVa2 { get => RendererParameters.LineVirginVa2; set => RendererParameters.LineVirginVa2 = value; }


        /// <summary>
        /// Shown only while ShowVirginLines is true; it controls VirginLineVaMean.
        /// </summary>
        [VisualSettings(TopSpace = true)]
        [RefreshProperties(RefreshProperties.All)]
        [Display(Name = "Show virgin VA mean", GroupName = "Virgin lines", Order = 8)]
        public bool ShowVirginVaMean { get => RendererParameters.ShowVirginVaMean; set => RendererParameters.ShowVirginVaMean = value; }


        /// <summary>
        /// Visible only when ShowVirginLines and ShowVirginVaMean are both true.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Virgin VA mean line", GroupName = "Virgin lines", Order = 9)]
        public LineSettings VirginLineVaMean { get => RendererParameters.LineVirginVaMean; set => RendererParameters.LineVirginVaMean = value; }


        /// <summary>
        /// Shown only while ShowVirginLines is true; it controls VirginLineMean.
        /// </summary>
        [VisualSettings(TopSpace = true)]
        [RefreshProperties(RefreshProperties.All)]
        [Display(Name = "Show virgin mean", GroupName = "Virgin lines", Order = 10)]
        public bool ShowVirginMean { get => RendererParameters.ShowVirginMean; set => RendererParameters.ShowVirginMean = value; }


        /// <summary>
        /// Visible only when ShowVirginLines and ShowVirginMean are both true.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Virgin mean line", GroupName = "Virgin lines", Order = 11)]
        public LineSettings VirginLineMean { get => RendererParameters.LineVirginMean; set => RendererParameters.LineVirginMean = value; }


        /// <summary>
        /// Shown only while ShowVirginLines is true. Its line style also depends on SinglesMode.
        /// </summary>
        [VisualSettings(TopSpace = true)]
        [RefreshProperties(RefreshProperties.All)]
        [Display(Name = "Show virgin singles", GroupName = "Virgin lines", Order = 12)]
        public bool ShowVirginSingles { get => RendererParameters.ShowVirginSingles; set => RendererParameters.ShowVirginSingles = value; }


        /// <summary>
        /// The only virgin line with a third condition: it is hidden unless SinglesMode is also
        /// enabled.
        /// </summary>
        [VisualSettings]
        [Display(Name = "Virgin singles line", GroupName = "Virgin lines", Order = 13)]
        public LineSettings VirginLineSingles { get => RendererParameters.LineVirginSingles; set => RendererParameters.LineVirginSingles = value; }

        #endregion
        #endregion

        #region Properties

        /// <summary>
        /// Returns whether the grid should show a setting, given the property's name. The cases
        /// match with nameof, so renaming a property keeps the string in step, and any name without
        /// a case falls through to the base class.
        /// </summary>
        protected override bool onIsPropertyVisible(string property)
        {
            // Each case reads the current values of the controlling properties, so the result is
            // only as fresh as the last grid refresh those properties trigger.
            switch (property)
            {
                case nameof(HistoricalDataSource):
                    return ProcessHistoricalData;

                case nameof(ShowSessionLines):
                    return !ShowBars;

                case nameof(ProportionalVolumeProfileSize):
                case nameof(VolumeProfileSettings):
                    return VolumeProfileMode != VolumeProfileMode.Disabled;

                case nameof(CanShowLetters):
                case nameof(TpoLettersByTime):
                case nameof(ShowOpenLetter):
                case nameof(ShowCloseLetter):
                case nameof(ShowSpaceBetweenTpos):
                case nameof(HighlightTpoOpenPrice):
                    return TpoProfileMode != TpoProfileMode.Disabled;

                // Both conditions apply. For example, with TpoProfileMode Disabled, OpenLetter and
                // OpenColor stay hidden even if ShowOpenLetter is true.
                case nameof(OpenLetter):
                case nameof(OpenColor):
                    return TpoProfileMode != TpoProfileMode.Disabled && ShowOpenLetter;

                case nameof(CloseLetter):
                case nameof(CloseColor):
                    return TpoProfileMode != TpoProfileMode.Disabled && ShowCloseLetter;

                case nameof(DataBoxBackColor):
                case nameof(DataBoxTextColor):
                case nameof(DataBoxFont):
                    return ShowDataBox;

                case nameof(SinglesLine):
                    return SinglesMode != SinglesMode.Disabled;

                case nameof(ColoredStripWidth):
                    return ColoredStripMode != ColoredStripMode.Disabled;

                // IsIn receives IbAndOr and Both, so the Disabled mode and any other strip mode
                // hide the IB settings.
                case nameof(ColoredIbStripSettings):
                    return ColoredStripMode.IsIn(ColoredStripMode.IbAndOr,
                                                 ColoredStripMode.Both);

                case nameof(ShowVirginPoc):
                case nameof(ShowVirginVa1):
                case nameof(ShowVirginVa2):
                case nameof(ShowVirginVaMean):
                case nameof(ShowVirginMean):
                case nameof(ShowVirginSingles):
                    return ShowVirginLines;

                case nameof(VirginLinePoc):
                    return ShowVirginLines && ShowVirginPoc;

                case nameof(VirginLineVa1):
                    return ShowVirginLines && ShowVirginVa1;

                case nameof(VirginLineVa2):
                    return ShowVirginLines && ShowVirginVa2;

                case nameof(VirginLineVaMean):
                    return ShowVirginLines && ShowVirginVaMean;

                case nameof(VirginLineMean):
                    return ShowVirginLines && ShowVirginMean;

                // Example: with ShowVirginLines and ShowVirginSingles both true but SinglesMode
                // Disabled, the line style is still hidden.
                case nameof(VirginLineSingles):
                    return ShowVirginLines && ShowVirginSingles && SinglesMode != SinglesMode.Disabled;

                // Covers properties with no rule here, such as Session, AutoSplitTimes, TpoLength
                // and HighlightLastPrice.
                default:
                    return base.onIsPropertyVisible(property);
            }
        }

        #endregion
    }
}
