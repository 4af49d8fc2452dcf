/*
 * Holds the display settings for the market profile renderer: scalar toggles and modes, child
 * settings objects, WPF brushes, and the Direct2D and DirectWrite objects built from them. Scalar
 * setters do nothing when the value is unchanged; otherwise they store it and raise a
 * property-changed notification. Reference-type setters ignore null or the same instance, and
 * store a copy or a frozen brush rather than the caller's object. onCreateResources fills each
 * setting that is still null with a default, and onCreateDxResources turns the brushes and the
 * font into render-target objects without null checks, so it depends on those defaults already
 * being set.
 */
#pragma warning disable CS0108

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Core.Render;
using EVDELIX.Drawing;
using EVDELIX.Indicator.MarketProfilePlus.Core;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using NinjaTrader.Gui.Tools;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;

namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
    /// <summary>
    /// Contains all renderer parameters.
    /// </summary>
    internal class MarketProfilePlusRendererParameters : RendererParametersBase<MarketProfilePlusParameters, MarketProfilePlusEngine>
    {
        private readonly string[] volumeProfileSettingsExcluded;

        #region Fields

        /// <summary>
        /// Backing fields for the scalar settings. Each is written only by its property setter in
        /// this class, so every change goes through the unchanged-value check and the notification.
        /// </summary>
        private int dateTimeDisplayOffset;
        private int coloredStripWidth;
        private bool canShowLetters;
        private bool showDataBox;
        private bool showCumulativeSession;
        private bool showSessionLines;
        private bool showVirginLines;
        /// <summary>
        /// Backs the ShowOpenLetter property, not a property named after the field.
        /// </summary>
        private bool showSessionOpenLetter;
        /// <summary>
        /// Backs ShowCloseLetter, which is singular although the field name is plural.
        /// </summary>
        private bool showCloseLetters;
        private char openLetter;
        private char closeLetter;
        private bool highlightTpoOpenPrice;
        private bool highlightLastPrice;
        private bool proportionalVolumeProfileSize;
        private bool tpoLettersByTime;
        private bool showSpaceBetweenTpos;
        private SinglesMode singlesMode;
        private VolumeProfileMode volumeProfileMode;
        private TpoProfileMode tpoProfileMode;
        private ColoredStripMode coloredStripMode;
        private PocVaMode pocVaMode;
        private bool showVirginPoc;
        private bool showVirginVa1;
        private bool showVirginVa2;
        private bool showVirginVaMean;
        private bool showVirginMean;
        private bool showVirginSingles;
        private bool extendLines;

        // Child parameters
        [Resource] private SimpleFont dataBoxFont;
        /// <summary>
        /// Child settings and brushes marked [Resource]. Their setters keep a copy made from the
        /// incoming object, so later edits to the caller's instance do not reach these fields.
        /// </summary>
        [Resource] private ColoredIbStripSettings coloredIbStripSettings;
        [Resource] private ColoredVaStripSettings coloredVaStripSettings;
        [Resource] private Brush textColor;
        [Resource] private Brush openColor;
        [Resource] private Brush closeColor;
        [Resource] private Brush lastPriceHighlightColor;
        /// <summary>
        /// Always holds a copy built by the VolumeProfileSettings setter, with its size mode,
        /// POC/VA settings and statistics capability set by this class.
        /// </summary>
        [Resource] private VolumeProfileRendererSettings volumeProfileSettings;
        [Resource] private LineSettings lineSingles;

        [Resource] private Brush dataBoxBackColor;
        [Resource] private Brush dataBoxTextColor;

        [Resource] private LineSettings lineVirginPoc;
        [Resource] private LineSettings lineVirginMean;
        [Resource] private LineSettings lineVirginVaMean;
        [Resource] private LineSettings lineVirginVa1;
        [Resource] private LineSettings lineVirginVa2;
        [Resource] private LineSettings lineVirginSingles;

        #endregion

        /// <summary>
        /// Passes the engine parameters to the base class; the VolumeProfileSettings setter later
        /// reads them through EngineParameters.
        /// </summary>
        public MarketProfilePlusRendererParameters(MarketProfilePlusParameters parameters) : base(parameters) { }

        /// <summary>
        /// Returns true unconditionally, so this renderer always reports support for visual
        /// settings.
        /// </summary>
        public override bool SupportsVisualSettings => true;

        #region Indicator parameters

        /// <summary>
        /// Typical scalar setter: an equal value returns early, so assigning the current value
        /// raises no notification. For example, setting true twice notifies only once.
        /// </summary>
        public bool CanShowLetters { get => canShowLetters; set { if (value == canShowLetters) { return; } canShowLetters = value; OnPropertyChanged(nameof(CanShowLetters)); } }

        public char OpenLetter { get => openLetter; set { if (value == openLetter) { return; } openLetter = value; OnPropertyChanged(nameof(OpenLetter)); } }

        public char CloseLetter { get => closeLetter; set { if (value == closeLetter) { return; } closeLetter = value; OnPropertyChanged(nameof(CloseLetter)); } }

        public bool HighlightTpoOpenPrice { get => highlightTpoOpenPrice; set { if (value == highlightTpoOpenPrice) { return; } highlightTpoOpenPrice = value; OnPropertyChanged(nameof(HighlightTpoOpenPrice)); } }

        public ColoredStripMode ColoredStripMode { get => coloredStripMode; set { if (value == coloredStripMode) { return; } coloredStripMode = value; OnPropertyChanged(nameof(ColoredStripMode)); } }

        /// <summary>
        /// The attribute declares a range of 0 to 30. The setter itself stores any value it is
        /// given.
        /// </summary>
        [Range(0, 30)] public int ColoredStripWidth { get => coloredStripWidth; set { if (value == coloredStripWidth) { return; } coloredStripWidth = value; OnPropertyChanged(nameof(ColoredStripWidth)); } }

        /// <summary>
        /// Null and the current instance are ignored. Any other instance, even one with equal
        /// contents, is copied through the ColoredIbStripSettings copy constructor and stored with
        /// ChangeChildValue. A notification is raised for that name as well.
        /// </summary>
        public ColoredIbStripSettings ColoredIbStripSettings { get => coloredIbStripSettings; set { if(value == null || ReferenceEquals(value, coloredIbStripSettings)) { return; } ChangeChildValue(ref coloredIbStripSettings, new ColoredIbStripSettings(value), nameof(ColoredIbStripSettings)); OnPropertyChanged(nameof(ColoredIbStripSettings)); } }

        /// <summary>
        /// Same copy-and-notify pattern as ColoredIbStripSettings, using the VA strip settings copy
        /// constructor.
        /// </summary>
        public ColoredVaStripSettings ColoredVaStripSettings { get => coloredVaStripSettings; set { if(value == null || ReferenceEquals(value, coloredVaStripSettings)) { return; } ChangeChildValue(ref coloredVaStripSettings, new ColoredVaStripSettings(value), nameof(ColoredVaStripSettings)); OnPropertyChanged(nameof(ColoredVaStripSettings)); } }

        public bool HighlightLastPrice { get => highlightLastPrice; set { if (value == highlightLastPrice) { return; } highlightLastPrice = value; OnPropertyChanged(nameof(HighlightLastPrice)); } }

        public bool ShowSessionLines { get => showSessionLines; set { if (value == showSessionLines) { return; } showSessionLines = value; OnPropertyChanged(nameof(ShowSessionLines)); } }

        public bool ShowVirginLines { get => showVirginLines; set { if (value == showVirginLines) { return; } showVirginLines = value; OnPropertyChanged(nameof(ShowVirginLines)); } }

        /// <summary>
        /// The property name differs from its backing field showSessionOpenLetter, so search by
        /// field when tracing uses.
        /// </summary>
        public bool ShowOpenLetter { get => showSessionOpenLetter; set { if (value == showSessionOpenLetter) { return; } showSessionOpenLetter = value; OnPropertyChanged(nameof(ShowOpenLetter)); } }

        public bool ShowCloseLetter { get => showCloseLetters; set { if (value == showCloseLetters) { return; } showCloseLetters = value; OnPropertyChanged(nameof(ShowCloseLetter)); } }

        public bool ShowSpaceBetweenTpos { get => showSpaceBetweenTpos; set { if (value == showSpaceBetweenTpos) { return; } showSpaceBetweenTpos = value; OnPropertyChanged(nameof(ShowSpaceBetweenTpos)); } }

        public bool ProportionalVolumeProfileSize { get => proportionalVolumeProfileSize; set { if (value == proportionalVolumeProfileSize) { return; } proportionalVolumeProfileSize = value; OnPropertyChanged(nameof(ProportionalVolumeProfileSize)); } }

        /// <summary>
        /// The declared range is -24 to 24. As with ColoredStripWidth, the setter does not clamp
        /// the value.
        /// </summary>
        [Range(-24, 24)] public int DateTimeDisplayOffset { get => dateTimeDisplayOffset; set { if (value == dateTimeDisplayOffset) { return; } dateTimeDisplayOffset = value; OnPropertyChanged(nameof(DateTimeDisplayOffset)); } }

        public bool ShowDataBox { get => showDataBox; set { if (value == showDataBox) { return; } showDataBox = value; OnPropertyChanged(nameof(ShowDataBox)); } }

        public bool ShowCumulativeSession { get => showCumulativeSession; set { if (value == showCumulativeSession) { return; } showCumulativeSession = value; OnPropertyChanged(nameof(ShowCumulativeSession)); } }

        public bool TpoLettersByTime { get => tpoLettersByTime; set { if (value == tpoLettersByTime) { return; } tpoLettersByTime = value; OnPropertyChanged(nameof(TpoLettersByTime)); } }

        public SinglesMode SinglesMode { get => singlesMode; set { if (value == singlesMode) { return; } singlesMode = value; OnPropertyChanged(nameof(SinglesMode)); } }

        /// <summary>
        /// Specifies the VP rendering mode.
        /// </summary>
        public VolumeProfileMode VolumeProfileMode { get => volumeProfileMode; set { if (value == volumeProfileMode) { return; } volumeProfileMode = value; OnPropertyChanged(nameof(VolumeProfileMode)); } }

        /// <summary>
        /// Specifies the TPO rendering mode.
        /// </summary>
        public TpoProfileMode TpoProfileMode { get => tpoProfileMode; set { if (value == tpoProfileMode) { return; } tpoProfileMode = value; OnPropertyChanged(nameof(TpoProfileMode)); } }

        /// <summary>
        /// Stored as is. The volume profile's own POC/VA settings come from EngineParameters, not
        /// from this mode.
        /// </summary>
        public PocVaMode PocVaMode { get => pocVaMode; set { if (value == pocVaMode) { return; } pocVaMode = value; OnPropertyChanged(nameof(PocVaMode)); } }

        #region Line parameters

        /// <summary>
        /// The stored copy overrides four values whatever the caller passed. SizeMode becomes
        /// Pixels, and PocVaSettings is taken from EngineParameters at the moment of assignment.
        /// StatisticsCapabilities becomes PocMeanVa, and ExcludedProperties is replaced. Example:
        /// assigning settings with a different SizeMode still yields a stored copy in Pixels mode.
        /// </summary>
        [NotifyParentProperty(true)] public VolumeProfileRendererSettings VolumeProfileSettings { get => volumeProfileSettings; set { if (value == null || ReferenceEquals(value, volumeProfileSettings)) { return; } ChangeChildValue(ref volumeProfileSettings, new VolumeProfileRendererSettings(value) { ExcludedProperties = volumeProfileSettingsExcluded, SizeMode = VolumeProfileSizeMode.Pixels, PocVaSettings = EngineParameters.PocVaSettings, StatisticsCapabilities = VolumeProfileRendererSettings.StatisticsCapability.PocMeanVa }, nameof(VolumeProfileSettings)); OnPropertyChanged(nameof(VolumeProfileSettings)); } }

        /// <summary>
        /// Copied through the LineSettings copy constructor. LineVirginSingles takes its default
        /// color from this line, so it must be set first.
        /// </summary>
        [NotifyParentProperty(true)] public LineSettings LineSingles { get => lineSingles; set { if (value == null || ReferenceEquals(value, lineSingles)) return; ChangeChildValue(ref lineSingles, new LineSettings(value), nameof(LineSingles)); OnPropertyChanged(nameof(LineSingles)); } }

        /// <summary>
        /// Specifies the text color.
        /// </summary>
        [NotifyParentProperty(true)] public Brush TextColor { get => textColor; set { if (value == null || ReferenceEquals(value, textColor)) { return; } textColor = value.GetFrozenBrush(); OnPropertyChanged(nameof(TextColor)); } }

        /// <summary>
        /// Specifies the color of the TPO letter that is displayed when the session's open price is within that TPO.
        /// </summary>
        [NotifyParentProperty(true)] public Brush OpenColor { get => openColor; set { if (value == null || ReferenceEquals(value, openColor)) { return; } openColor = value.GetFrozenBrush(); OnPropertyChanged(nameof(OpenColor)); } }

        /// <summary>
        /// Specifies the color of the TPO letter that is displayed when the session's close price is within that TPO.
        /// </summary>
        [NotifyParentProperty(true)] public Brush CloseColor { get => closeColor; set { if (value == null || ReferenceEquals(value, closeColor)) { return; } closeColor = value.GetFrozenBrush(); OnPropertyChanged(nameof(CloseColor)); } }

        /// <summary>
        /// Specifies the background color of the TPO that contains the last price.
        /// </summary>
        [NotifyParentProperty(true)] public Brush LastPriceHighlightColor { get => lastPriceHighlightColor; set { if (value == null || ReferenceEquals(value, lastPriceHighlightColor)) { return; } lastPriceHighlightColor = value.GetFrozenBrush(); OnPropertyChanged(nameof(LastPriceHighlightColor)); } }

        /// <summary>
        /// Stores value.GetFrozenBrush() instead of the given brush. onCreateDxResources builds
        /// both the data box background and the inverted line brush from this value.
        /// </summary>
        [NotifyParentProperty(true)] public Brush DataBoxBackColor { get => dataBoxBackColor; set { if (value == null || ReferenceEquals(value, dataBoxBackColor)) { return; } dataBoxBackColor = value.GetFrozenBrush(); OnPropertyChanged(nameof(DataBoxBackColor)); } }
        /// <summary>
        /// Same frozen-brush pattern, used for the text drawn inside the data box.
        /// </summary>
        [NotifyParentProperty(true)] public Brush DataBoxTextColor { get => dataBoxTextColor; set { if (value == null || ReferenceEquals(value, dataBoxTextColor)) { return; } dataBoxTextColor = value.GetFrozenBrush(); OnPropertyChanged(nameof(DataBoxTextColor)); } }
        /// <summary>
        /// Rebuilt as a new SimpleFont from Family, Size, Bold and Italic only. It goes through no
        /// ChangeChildValue call, and any other state of the passed font is not carried over.
        /// </summary>
        [NotifyParentProperty(true)] public SimpleFont DataBoxFont { get => dataBoxFont; set { if (value == null || ReferenceEquals(value, dataBoxFont)) { return; } dataBoxFont = new SimpleFont { Family = value.Family, Size = value.Size, Bold = value.Bold, Italic = value.Italic }; OnPropertyChanged(nameof(DataBoxFont)); } }
        #endregion

        #region Virgins

        /// <summary>
        /// Per-statistic toggles for virgin lines. Each uses the same early-return setter as the
        /// other scalar flags.
        /// </summary>
        public bool ShowVirginPoc { get => showVirginPoc; set { if (value == showVirginPoc) { return; } showVirginPoc = value; OnPropertyChanged(nameof(ShowVirginPoc)); } }
        public bool ShowVirginVa1 { get => showVirginVa1; set { if (value == showVirginVa1) { return; } showVirginVa1 = value; OnPropertyChanged(nameof(ShowVirginVa1)); } }
        public bool ShowVirginVa2 { get => showVirginVa2; set { if (value == showVirginVa2) { return; } showVirginVa2 = value; OnPropertyChanged(nameof(ShowVirginVa2)); } }
        public bool ShowVirginVaMean { get => showVirginVaMean; set { if (value == showVirginVaMean) { return; } showVirginVaMean = value; OnPropertyChanged(nameof(ShowVirginVaMean)); } }
        public bool ShowVirginMean { get => showVirginMean; set { if (value == showVirginMean) { return; } showVirginMean = value; OnPropertyChanged(nameof(ShowVirginMean)); } }
        /// <summary>
        /// With this set, a virgin line nothing reached runs to the panel's right edge; otherwise it
        /// stops at the left edge of the last session.
        /// </summary>
        public bool ExtendLines { get => extendLines; set { if (value == extendLines) { return; } extendLines = value; OnPropertyChanged(nameof(ExtendLines)); } }
        /// <summary>
        /// Virgin singles use LineVirginSingles, whose default color comes from LineSingles.
        /// </summary>
        public bool ShowVirginSingles { get => showVirginSingles; set { if (value == showVirginSingles) { return; } showVirginSingles = value; OnPropertyChanged(nameof(ShowVirginSingles)); } }

        /// <summary>
        /// Each virgin line setter copies through the LineSettings copy constructor. Their defaults
        /// in onCreateResources use the volume profile colors and a 1-pixel dashed style.
        /// </summary>
        [NotifyParentProperty(true)] public LineSettings LineVirginPoc { get => lineVirginPoc; set { if (value == null || ReferenceEquals(value, lineVirginPoc)) { return; } ChangeChildValue(ref lineVirginPoc, new LineSettings(value), nameof(LineVirginPoc)); OnPropertyChanged(nameof(LineVirginPoc)); } }
        [NotifyParentProperty(true)] public LineSettings LineVirginMean { get => lineVirginMean; set { if (value == null || ReferenceEquals(value, lineVirginMean)) { return; } ChangeChildValue(ref lineVirginMean, new LineSettings(value), nameof(LineVirginMean)); OnPropertyChanged(nameof(LineVirginMean)); } }
        [NotifyParentProperty(true)] public LineSettings LineVirginVaMean { get => lineVirginVaMean; set { if (value == null || ReferenceEquals(value, lineVirginVaMean)) { return; } ChangeChildValue(ref lineVirginVaMean, new LineSettings(value), nameof(LineVirginVaMean)); OnPropertyChanged(nameof(LineVirginVaMean)); } }
        [NotifyParentProperty(true)] public LineSettings LineVirginVa1 { get => lineVirginVa1; set { if (value == null || ReferenceEquals(value, lineVirginVa1)) { return; } ChangeChildValue(ref lineVirginVa1, new LineSettings(value), nameof(LineVirginVa1)); OnPropertyChanged(nameof(LineVirginVa1)); } }
        [NotifyParentProperty(true)] public LineSettings LineVirginVa2 { get => lineVirginVa2; set { if (value == null || ReferenceEquals(value, lineVirginVa2)) { return; } ChangeChildValue(ref lineVirginVa2, new LineSettings(value), nameof(LineVirginVa2)); OnPropertyChanged(nameof(LineVirginVa2)); } }
        [NotifyParentProperty(true)] public LineSettings LineVirginSingles { get => lineVirginSingles; set { if (value == null || ReferenceEquals(value, lineVirginSingles)) { return; } ChangeChildValue(ref lineVirginSingles, new LineSettings(value), nameof(LineVirginSingles)); OnPropertyChanged(nameof(LineVirginSingles)); } }

        #endregion

        #endregion

        #region Resources

        #region Non-Dx Resources

        /// <summary>
        /// Set only by onCreateResources, and only while still null, to twelve brushes.
        /// DxBrushTpoList is built from it in the same order.
        /// </summary>
        [Resource] public List<Brush> TpoColors { get; private set; }

        #endregion Non-Dx Resources

        #region Dx Resources

        /// <summary>
        /// Rebuilt on every onCreateDxResources call, one entry per TpoColors brush. Index i here
        /// matches TpoColors[i], and the counts stay equal.
        /// </summary>
        [DxResource] internal List<SharpDX.Direct2D1.Brush> DxBrushTpoList { get; private set; }

        /// <summary>
        /// The Dx brushes below are created for the render target passed to onCreateDxResources,
        /// each from the WPF brush of the matching property.
        /// </summary>
        [DxResource] internal SharpDX.Direct2D1.Brush DxBrushText { get; private set; }

        [DxResource] internal SharpDX.Direct2D1.Brush DxBrushOpen { get; private set; }
        [DxResource] internal SharpDX.Direct2D1.Brush DxBrushClose { get; private set; }
        [DxResource] internal SharpDX.Direct2D1.Brush DxBrushLastPriceHighlight { get; private set; }

        [DxResource] internal SharpDX.Direct2D1.Brush DxBrushDataBoxText { get; private set; }
        [DxResource] internal SharpDX.Direct2D1.Brush DxBrushDataBoxBack { get; private set; }
        /// <summary>
        /// Not backed by its own setting. It is the inverse of DataBoxBackColor, so the data box
        /// lines follow the background color.
        /// </summary>
        [DxResource] internal SharpDX.Direct2D1.Brush DxBrushDataBoxLines { get; private set; }
        /// <summary>
        /// Built from DataBoxFont alone; unlike the brushes, it does not use the render target.
        /// </summary>
        [DxResource] internal TextFormat DxFontDataBox { get; private set; }

        #endregion

        #endregion

        #region Overrides

        /// <summary>
        /// Frees the three child settings objects through Disposer and clears their fields and the
        /// font before the base cleanup. Because these getters then return null, a later
        /// onCreateResources rebuilds their defaults.
        /// </summary>
        internal override void Free()
        {
            Disposer.FreeObject(volumeProfileSettings);
            Disposer.FreeObject(coloredIbStripSettings);
            Disposer.FreeObject(coloredVaStripSettings);
            dataBoxFont = null;
            volumeProfileSettings = null;
            coloredIbStripSettings = null;
            coloredVaStripSettings = null;
            base.Free();
        }

        /// <summary>
        /// Base defaults run first, so setting ShowBars to false here overrides whatever value the
        /// base assigns.
        /// </summary>
        protected override void onDefaultValues()
        {
            base.onDefaultValues();
            ShowBars = false;
        }

        /// <summary>
        /// Base resources are created first. Every default below is assigned through its property
        /// setter, so each one is copied or frozen like a user value. Settings that are already
        /// non-null, such as those restored by the user, are left untouched.
        /// </summary>
        protected override void onCreateResources()
        {
            base.onCreateResources();

            // Goes through the DataBoxFont setter, which stores a fresh SimpleFont copy of this
            // Verdana 9 font.
            if (DataBoxFont == null) DataBoxFont = new SimpleFont("Verdana", 9);
            if (LineSingles == null) LineSingles = new LineSettings(Brushes.DimGray, 1f, LineDashStyle.Solid);

            // The default profile is 150 wide at most, with a line width of 2. The setter then
            // forces the size mode, POC/VA settings and capability onto its copy.
            if (VolumeProfileSettings == null)
            {
                VolumeProfileSettings = new VolumeProfileRendererSettings
                {
                    LineWidth        = 2, SizeMode = VolumeProfileSizeMode.Pixels, MaxSize = 150,
                    ColorPoc         = Brushes.Green,
                    ColorMean        = Brushes.Lime,
                    ColorVaMean      = Brushes.YellowGreen,
                    ColorVa1High     = Brushes.HotPink,
                    ColorVa1Low      = Brushes.HotPink,
                    ColorVa2High     = Brushes.Chocolate,
                    ColorVa2Low      = Brushes.Chocolate,
                };
            }

            // Defaults for the letter, open, close, data box and last-price colors. Each is frozen
            // by its setter, which onCreateDxResources then reads without null checks.
            if (TextColor == null)               TextColor  = Brushes.Gray;
            if (OpenColor == null)               OpenColor  = Brushes.RosyBrown;
            if (CloseColor == null)              CloseColor = Brushes.Brown;
            if (DataBoxBackColor == null)        DataBoxBackColor = Brushes.LightBlue.GetFrozenBrush(20);
            if (DataBoxTextColor == null)        DataBoxTextColor = Brushes.Black;
            if (LastPriceHighlightColor == null) LastPriceHighlightColor = Brushes.Yellow;

            // Twelve TPO colors are created only when none exist, so a restored list keeps its own
            // length and order.
            if (TpoColors == null)
            {
                TpoColors = new List<Brush>()
                {
                    Brushes.DarkBlue     , Brushes.DarkRed      , Brushes.DarkGreen,
                    Brushes.Brown        , Brushes.DarkGray     , Brushes.Green    ,
                    Brushes.DeepPink     , Brushes.Purple       , Brushes.Red      ,
                    Brushes.DarkOliveGreen, Brushes.Blue        , Brushes.DarkViolet,
                };
            }

            // These defaults read the volume profile colors, so they depend on
            // VolumeProfileSettings being set above. Both VA lines take the Low color of their
            // band. For example, LineVirginVa1 becomes HotPink, dashed, 1 pixel wide.
            if (LineVirginPoc == null)     LineVirginPoc       = new LineSettings(VolumeProfileSettings.ColorPoc    , 1f, LineDashStyle.Dash);
            if (LineVirginMean == null)    LineVirginMean      = new LineSettings(VolumeProfileSettings.ColorMean   , 1f, LineDashStyle.Dash);
            if (LineVirginVaMean == null)  LineVirginVaMean    = new LineSettings(VolumeProfileSettings.ColorVaMean , 1f, LineDashStyle.Dash);
            if (LineVirginVa1 == null)     LineVirginVa1       = new LineSettings(VolumeProfileSettings.ColorVa1Low , 1f, LineDashStyle.Dash);
            if (LineVirginVa2 == null)     LineVirginVa2       = new LineSettings(VolumeProfileSettings.ColorVa2Low , 1f, LineDashStyle.Dash);
            // Takes its color from LineSingles, set earlier in this method, so the virgin singles
            // line matches the singles color by default.
            if (LineVirginSingles == null) LineVirginSingles   = new LineSettings(LineSingles.Color       , 1f, LineDashStyle.Dash);

            // Strip settings default through their parameterless constructors and then are copied
            // by their setters.
            if (ColoredIbStripSettings == null) ColoredIbStripSettings = new ColoredIbStripSettings();
            if (ColoredVaStripSettings == null) ColoredVaStripSettings = new ColoredVaStripSettings();
        }

        /// <summary>
        /// Converts each brush setting into a Direct2D brush for the given target. It reads
        /// TextColor, OpenColor, CloseColor, LastPriceHighlightColor, DataBoxBackColor,
        /// DataBoxTextColor, TpoColors and DataBoxFont without null checks, so onCreateResources
        /// must have filled them.
        /// </summary>
        protected override void onCreateDxResources(RenderTarget target)
        {
            base.onCreateDxResources(target);
            DxBrushText         = TextColor.ToDxBrush(target);
            DxBrushOpen         = OpenColor.ToDxBrush(target);
            DxBrushClose        = CloseColor.ToDxBrush(target);
            DxBrushLastPriceHighlight = LastPriceHighlightColor.ToDxBrush(target);
            // The line brush is the inverse of the background color, not a separate setting.
            DxBrushDataBoxLines = DataBoxBackColor.Inverse().ToDxBrush(target);
            DxBrushDataBoxText  = DataBoxTextColor.ToDxBrush(target);
            DxBrushDataBoxBack  = DataBoxBackColor.ToDxBrush(target);

            // A new list replaces the previous one on each call and is filled by iterating
            // TpoColors, which keeps the indexes aligned.
            DxBrushTpoList      = new List<SharpDX.Direct2D1.Brush>();
            foreach (var color in TpoColors)
            {
                DxBrushTpoList.Add(color.ToDxBrush(target));
            }

            // The data box text format comes from the copied DataBoxFont and does not use the
            // target.
            DxFontDataBox = DataBoxFont.ToDirectWriteTextFormat();
        }

        #endregion
    }
}
