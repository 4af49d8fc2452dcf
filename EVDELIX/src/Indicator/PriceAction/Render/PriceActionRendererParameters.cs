/*
 * Holds the renderer-side display settings for the price action indicator: on/off switches,
 * brushes, line styles and transparencies for gaps, initial balance, pivots and the volume
 * profile. Each setter returns early on an unchanged value and otherwise raises a change
 * notification under the property's name. Brush setters also ignore null and store what
 * GetFrozenBrush returns, while settings-object setters pass a newly constructed copy to
 * ChangeChildValue. onCreateResources fills in defaults for any brush or settings object still
 * null, and onCreateDxResources turns the brushes into Direct2D brushes for a render target.
 * Registering with an engine subscribes to its IB level changes and rebuilds a per-level
 * visibility map, which unregistering detaches.
 */
using System.Collections.Generic;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Drawing;
using System.ComponentModel.DataAnnotations;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using EVDELIX.Core.Render;
using EVDELIX.Indicator.PriceAction.Core;
using SharpDX.Direct2D1;
using SwC = System.Windows.Controls;
using SwM = System.Windows.Media;

namespace EVDELIX.Indicator.PriceAction.Render
{
    internal partial class PriceActionRendererParameters : RendererParametersBase<PriceActionParameters, PriceActionEngine>
    {
        /// <summary>
        /// The value is constant and does not depend on any setting or on the engine.
        /// </summary>
        public override bool SupportsVisualSettings
        {
            get { return true; }
        }

        /// <summary>
        /// Set in VolumeProfileSettings; every applied settings
        /// copy gets this same array, so these five properties stay hidden from the user and keep
        /// the values fixed in onCreateResources.
        /// </summary>
        private readonly string[] volumeProfileExcluded = new[] { "Direction", "DisplayMode", "SizeMode", "MaxSize", "LineWidth" };
        /// <summary>
        /// Assigned to every VolumeProfileRendererSettings copy made in the VolumeProfileSettings
        /// setter, together with volumeProfileExcluded.
        /// </summary>
        private readonly VolumeProfileRendererSettings.StatisticsCapability volumeProfileStatsCap = VolumeProfileRendererSettings.StatisticsCapability.NotAll;
        /// <summary>
        /// Maps each IB level key from the engine parameters to a visibility flag. It is refilled
        /// by onIbLevelsChangedEventHandler and handed out by IbLevelsVisibility as the live
        /// instance, not a copy.
        /// </summary>
        private Dictionary<int, bool> ibVisibility;

        /// <summary>
        /// Chains to the main constructor with null engine parameters, so the VolumeProfileSettings
        /// setter and the engine register, unregister and IB handlers all have to cope with a
        /// missing EngineParameters.
        /// </summary>
        public PriceActionRendererParameters()
            : this((PriceActionParameters)null)
        {
        }

        public PriceActionRendererParameters(PriceActionParameters engineParameters) : base(engineParameters)
        {
            // Created here so the visibility map is never null, even when no engine ever
            // registers.
            ibVisibility = new Dictionary<int, bool>();
        }

        #region Main

        private bool showGap;
        public bool ShowGap
        {
            get { return showGap; }
            set
            {
                // The early return means repeating a value raises no notification: setting ShowGap
                // to true twice raises one change, not two. The same pattern holds for every
                // property below.
                if (value == ShowGap)
                    return;

                showGap = value;
                OnPropertyChanged("ShowGap");
            }
        }

        private bool showIb;
        public bool ShowIb
        {
            get { return showIb; }
            set
            {
                if (value == ShowIb)
                    return;

                showIb = value;
                OnPropertyChanged("ShowIb");
            }
        }

        private bool showPivot;
        public bool ShowPivot
        {
            get { return showPivot; }
            set
            {
                if (value == ShowPivot)
                    return;

                showPivot = value;
                OnPropertyChanged("ShowPivot");
            }
        }

        private bool showVolumeProfile;
        public bool ShowVolumeProfile
        {
            get { return showVolumeProfile; }
            set
            {
                if (value == ShowVolumeProfile)
                    return;

                showVolumeProfile = value;
                OnPropertyChanged("ShowVolumeProfile");
            }
        }

        #endregion

        #region Gaps

        private bool gapEndWithSession;
        public bool GapEndWithSession
        {
            get { return gapEndWithSession; }
            set
            {
                if (value == GapEndWithSession)
                    return;

                gapEndWithSession = value;
                OnPropertyChanged("GapEndWithSession");
            }
        }

        private bool gapDrawLines;
        public bool GapDrawLines
        {
            get { return gapDrawLines; }
            set
            {
                if (value == GapDrawLines)
                    return;

                gapDrawLines = value;
                OnPropertyChanged("GapDrawLines");
            }
        }

        private bool gapDrawArrows;
        public bool GapDrawArrows
        {
            get { return gapDrawArrows; }
            set
            {
                if (value == GapDrawArrows)
                    return;

                gapDrawArrows = value;
                OnPropertyChanged("GapDrawArrows");
            }
        }

        private bool gapFillArea;
        public bool GapFillArea
        {
            get { return gapFillArea; }
            set
            {
                if (value == GapFillArea)
                    return;

                gapFillArea = value;
                OnPropertyChanged("GapFillArea");
            }
        }

        [Resource]
        private SwM.Brush colorGapFillUp;
        /// <summary>
        /// A null value is ignored rather than stored, so once a brush is set it cannot be cleared
        /// through this property. An equal brush is ignored too.
        /// </summary>
        public SwM.Brush ColorGapFillUp
        {
            get { return colorGapFillUp; }
            set
            {
                // Because null never reaches the field, the null test in onCreateResources only
                // fires before the first assignment.
                if (value == null || value.Equals(colorGapFillUp))
                    return;

                colorGapFillUp = value.GetFrozenBrush();
                OnPropertyChanged("ColorGapFillUp");
            }
        }

        [Resource]
        private SwM.Brush colorGapFillDown;
        public SwM.Brush ColorGapFillDown
        {
            get { return colorGapFillDown; }
            set
            {
                if (value == null || value.Equals(colorGapFillDown))
                    return;

                colorGapFillDown = value.GetFrozenBrush();
                OnPropertyChanged("ColorGapFillDown");
            }
        }

        [Resource]
        private LineSettings lineGap;
        public LineSettings LineGap
        {
            get { return lineGap; }
            set
            {
                if (value == null || value.Equals(lineGap))
                    return;

                // The field gets a new LineSettings built from value rather than the caller's
                // instance, and the notification is raised after ChangeChildValue has replaced the
                // field.
                ChangeChildValue(ref lineGap, new LineSettings(value), "LineGap");
                OnPropertyChanged("LineGap");
            }
        }

        private bool gapShowPartials;
        public bool GapShowPartials
        {
            get { return gapShowPartials; }
            set
            {
                if (value == GapShowPartials)
                    return;

                gapShowPartials = value;
                OnPropertyChanged("GapShowPartials");
            }
        }

        private int gapTransparency;
        /// <summary>
        /// The range is only declared by the attribute. The setter itself does not clamp, so 150
        /// would be stored as is and passed on to ToDxBrush for the full gap fills.
        /// </summary>
        [Range(0, 100)]
        public int GapTransparency
        {
            get { return gapTransparency; }
            set
            {
                if (value == GapTransparency)
                    return;

                gapTransparency = value;
                OnPropertyChanged("GapTransparency");
            }
        }

        private int gapTransparencyPartial;
        /// <summary>
        /// Used in place of GapTransparency for the partial gap brushes, so partial and full fills
        /// can differ from the same colors.
        /// </summary>
        [Range(0, 100)]
        public int GapTransparencyPartial
        {
            get { return gapTransparencyPartial; }
            set
            {
                if (value == GapTransparencyPartial)
                    return;

                gapTransparencyPartial = value;
                OnPropertyChanged("GapTransparencyPartial");
            }
        }

        #endregion

        #region Initial Balance

        private bool ibUseFullChartWidth;
        public bool IbUseFullChartWidth
        {
            get { return ibUseFullChartWidth; }
            set
            {
                if (value == IbUseFullChartWidth)
                    return;

                ibUseFullChartWidth = value;
                OnPropertyChanged("IbUseFullChartWidth");
            }
        }

        private bool ibDrawRange;
        public bool IbDrawRange
        {
            get { return ibDrawRange; }
            set
            {
                if (value == IbDrawRange)
                    return;

                ibDrawRange = value;
                OnPropertyChanged("IbDrawRange");
            }
        }

        private bool ibDrawFromSessionStart;
        public bool IbDrawFromSessionStart
        {
            get { return ibDrawFromSessionStart; }
            set
            {
                if (value == IbDrawFromSessionStart)
                    return;

                ibDrawFromSessionStart = value;
                OnPropertyChanged("IbDrawFromSessionStart");
            }
        }

        private bool ibDrawUntilNextIbDone;
        public bool IbDrawUntilNextIbDone
        {
            get { return ibDrawUntilNextIbDone; }
            set
            {
                if (value == IbDrawUntilNextIbDone)
                    return;

                ibDrawUntilNextIbDone = value;
                OnPropertyChanged("IbDrawUntilNextIbDone");
            }
        }

        private bool ibDrawCalcLines;
        public bool IbDrawCalculationLines
        {
            get { return ibDrawCalcLines; }
            set
            {
                if (value == IbDrawCalculationLines)
                    return;

                ibDrawCalcLines = value;
                OnPropertyChanged("IbDrawCalculationLines");
            }
        }

        [Resource]
        private SwM.Brush colorIbLine;
        /// <summary>
        /// Converted in onCreateDxResources with a transparency argument of 0, unlike the gap
        /// brushes, which take their values from the transparency properties.
        /// </summary>
        public SwM.Brush ColorIbLine
        {
            get { return colorIbLine; }
            set
            {
                if (value == null || value.Equals(colorIbLine))
                    return;

                colorIbLine = value.GetFrozenBrush();
                OnPropertyChanged("ColorIbLine");
            }
        }

        private int ibLineWidth;
        /// <summary>
        /// As with the transparencies, the 1 to 10 range is declared but not enforced by the
        /// setter.
        /// </summary>
        [Range(1, 10)]
        public int IbLineWidth
        {
            get { return ibLineWidth; }
            set
            {
                if (value == IbLineWidth)
                    return;

                ibLineWidth = value;
                OnPropertyChanged("IbLineWidth");
            }
        }

        #endregion

        #region Pivot

        private bool pivotEndWithSession;
        public bool PivotEndWithSession
        {
            get { return pivotEndWithSession; }
            set
            {
                if (value == PivotEndWithSession)
                    return;

                pivotEndWithSession = value;
                OnPropertyChanged("PivotEndWithSession");
            }
        }

        private bool pivotWatchLow;
        public bool PivotWatchLow
        {
            get { return pivotWatchLow; }
            set
            {
                if (value == PivotWatchLow)
                    return;

                pivotWatchLow = value;
                OnPropertyChanged("PivotWatchLow");
            }
        }

        private bool pivotWatchHigh;
        public bool PivotWatchHigh
        {
            get { return pivotWatchHigh; }
            set
            {
                if (value == PivotWatchHigh)
                    return;

                pivotWatchHigh = value;
                OnPropertyChanged("PivotWatchHigh");
            }
        }

        private bool pivotDrawArrows;
        public bool PivotDrawArrows
        {
            get { return pivotDrawArrows; }
            set
            {
                if (value == PivotDrawArrows)
                    return;

                pivotDrawArrows = value;
                OnPropertyChanged("PivotDrawArrows");
            }
        }

        private bool pivotDrawHelpLines;
        public bool PivotDrawHelpLines
        {
            get { return pivotDrawHelpLines; }
            set
            {
                if (value == PivotDrawHelpLines)
                    return;

                pivotDrawHelpLines = value;
                OnPropertyChanged("PivotDrawHelpLines");
            }
        }

        [Resource]
        private LineSettings linePivotLow;
        /// <summary>
        /// Like LineGap, the setter stores a copy built from value, and null or equal values leave
        /// the current settings untouched.
        /// </summary>
        public LineSettings LinePivotLow
        {
            get { return linePivotLow; }
            set
            {
                if (value == null || value.Equals(linePivotLow))
                    return;

                ChangeChildValue(ref linePivotLow, new LineSettings(value), "LinePivotLow");
                OnPropertyChanged("LinePivotLow");
            }
        }

        [Resource]
        private LineSettings linePivotHigh;
        public LineSettings LinePivotHigh
        {
            get { return linePivotHigh; }
            set
            {
                if (value == null || value.Equals(linePivotHigh))
                    return;

                ChangeChildValue(ref linePivotHigh, new LineSettings(value), "LinePivotHigh");
                OnPropertyChanged("LinePivotHigh");
            }
        }

        #endregion

        #region Volume Profile

        [Resource]
        private VolumeProfileRendererSettings volumeProfileSettings;
        /// <summary>
        /// The stored object is never the caller's instance. It is a copy that always carries the
        /// excluded property list, the statistics capability, the engine's PocVaSettings and
        /// UseChartMargin set to true, whatever the incoming object held.
        /// </summary>
        public VolumeProfileRendererSettings VolumeProfileSettings
        {
            get { return volumeProfileSettings; }
            set
            {
                if (value == null || value.Equals(volumeProfileSettings))
                    return;

                VolumeProfileRendererSettings settings = new VolumeProfileRendererSettings(value);
                settings.ExcludedProperties = volumeProfileExcluded;
                settings.StatisticsCapabilities = volumeProfileStatsCap;
                // PocVaSettings is read only when this setter runs, and it is null when the
                // parameters were built without engine parameters.
                settings.PocVaSettings = EngineParameters == null ? null : EngineParameters.PocVaSettings;
                settings.UseChartMargin = true;

                ChangeChildValue(ref volumeProfileSettings, settings, "VolumeProfileSettings");
                OnPropertyChanged("VolumeProfileSettings");
            }
        }

        #endregion

        /// <summary>
        /// There is no setter, so callers see one fixed dictionary instance and can change its
        /// entries directly. Every IB level change clears it, though, and resets all levels to
        /// visible.
        /// </summary>
        public Dictionary<int, bool> IbLevelsVisibility
        {
            get { return ibVisibility; }
        }

        #region Dx Cache

        /// <summary>
        /// These brushes are assigned only in onCreateDxResources and stay null until it has run
        /// for a target.
        /// </summary>
        [DxResource]
        internal Brush DxBrushIbLine { get; private set; }

        [DxResource]
        internal Brush DxBrushGapFillUp { get; private set; }

        [DxResource]
        internal Brush DxBrushGapFillDown { get; private set; }

        /// <summary>
        /// Built from the same color as DxBrushGapFillUp, but with GapTransparencyPartial as its
        /// transparency.
        /// </summary>
        [DxResource]
        internal Brush DxBrushGapFillUpPartial { get; private set; }

        [DxResource]
        internal Brush DxBrushGapFillDownPartial { get; private set; }

        #endregion

        /// <summary>
        /// The base runs first, then defaults are applied only where a field is still null, so
        /// values already set are kept. Defaults go through the public setters, so they get the
        /// same freezing, copying and change notifications as user edits.
        /// </summary>
        protected override void onCreateResources()
        {
            base.onCreateResources();

            // rendering
            if (colorGapFillUp == null)
                ColorGapFillUp = SwM.Brushes.LightGreen.GetFrozenBrush();

            if (colorGapFillDown == null)
                ColorGapFillDown = SwM.Brushes.LightSalmon.GetFrozenBrush();

            if (colorIbLine == null)
                ColorIbLine = SwM.Brushes.DarkGray.GetFrozenBrush();

            if (lineGap == null)
                LineGap = new LineSettings(SwM.Brushes.Green.GetFrozenBrush(), 1, LineDashStyle.Dash);

            if (linePivotLow == null)
                LinePivotLow = new LineSettings(SwM.Brushes.Red.GetFrozenBrush(), 2, LineDashStyle.Solid);

            if (linePivotHigh == null)
                LinePivotHigh = new LineSettings(SwM.Brushes.SkyBlue.GetFrozenBrush(), 2, LineDashStyle.Solid);

            if (volumeProfileSettings == null)
            {
                // Assigned through the VolumeProfileSettings setter, so the stored object is a
                // copy of vpS with the fixed extras attached, not vpS itself.
                VolumeProfileRendererSettings vpS = new VolumeProfileRendererSettings();
                vpS.Direction = VolumeProfileDirection.RightToLeft;
                vpS.DisplayMode = VolumeProfileDisplayMode.Hologram;
                vpS.SizeMode = VolumeProfileSizeMode.Pixels;
                vpS.MaxSize = 150;
                vpS.LineWidth = 2;

                VolumeProfileSettings = vpS;
            }
        }

        /// <summary>
        /// The three WPF brushes are dereferenced with no null check, so they must already be set,
        /// as onCreateResources ensures. Each gap color yields two Direct2D brushes. For example,
        /// with GapTransparency 30 and GapTransparencyPartial 70, ColorGapFillUp is converted once
        /// with 30 for DxBrushGapFillUp and once with 70 for DxBrushGapFillUpPartial, and the down
        /// brushes follow the same pairing.
        /// </summary>
        protected override void onCreateDxResources(RenderTarget target)
        {
            base.onCreateDxResources(target);

            DxBrushIbLine = ColorIbLine.ToDxBrush(target, 0);

            DxBrushGapFillUp = ColorGapFillUp.ToDxBrush(target, GapTransparency);
            DxBrushGapFillUpPartial = ColorGapFillUp.ToDxBrush(target, GapTransparencyPartial);

            DxBrushGapFillDown = ColorGapFillDown.ToDxBrush(target, GapTransparency);
            DxBrushGapFillDownPartial = ColorGapFillDown.ToDxBrush(target, GapTransparencyPartial);
        }

        /// <summary>
        /// Without engine parameters there is nothing to subscribe to, and the visibility map stays
        /// as it is.
        /// </summary>
        protected override void onEngineRegister()
        {
            if (EngineParameters == null)
                return;

            EngineParameters.IbLevelsChanged += onIbLevelsChangedEventHandler;

            // Called once right after subscribing, so the map reflects the current levels
            // immediately instead of staying empty until the first change event.
            onIbLevelsChangedEventHandler();
        }

        /// <summary>
        /// Removes the same method-group handler that onEngineRegister added, so the engine
        /// parameters stop calling into this object.
        /// </summary>
        protected override void onEngineUnregister()
        {
            if (EngineParameters == null)
                return;

            EngineParameters.IbLevelsChanged -= onIbLevelsChangedEventHandler;
        }

        #region Event Handler

        /// <summary>
        /// Rebuilds the visibility map from scratch. For example, if the keys are 1, 2 and 3, the
        /// map ends up as 1, 2 and 3 all set to true, whatever flags were there before.
        /// </summary>
        private void onIbLevelsChangedEventHandler()
        {
            if (EngineParameters == null)
                return;

            // Clearing first keeps keys from an earlier run from colliding with Add. A key
            // repeated within IbLevelsKeys itself would still make Add throw ArgumentException.
            ibVisibility.Clear();

            foreach (var ibLevelKey in EngineParameters.IbLevelsKeys)
                ibVisibility.Add(ibLevelKey, true);
        }

        #endregion
    }
}
