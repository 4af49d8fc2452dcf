/*
 * Holds the display settings of the volume profiles renderer: visibility flags, a hotkey string, a
 * snap-edge brush and one settings object for each profile kind (manual, periodical, cumulative).
 * Each public setter raises OnPropertyChanged only when the new value differs from the stored one.
 * The three profile settings setters do not keep the object they are given. They build a new one
 * from it and stamp it with kind-specific excluded properties, statistics capabilities, PocVa
 * settings taken from EngineParameters, and a chart-margin flag. onCreateResources fills any
 * still-null setting with a default, onCreateDxResources turns the WPF brush into a Direct2D
 * brush, and Free disposes and clears the three settings objects before the base cleanup.
 */
using System.Runtime.CompilerServices;
using System.Windows.Media;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Core.Render;
using EVDELIX.Drawing;
using EVDELIX.Indicator.VolumeProfiles.Core;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using SharpDX.Direct2D1;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;

namespace EVDELIX.Indicator.VolumeProfiles.Render
{
    internal partial class VolumeProfilesRendererParameters : RendererParametersBase<VolumeProfilesParameters, VolumeProfilesEngine>
    {
        /// <summary>
        /// Backing field for ColorManualProfileSnapEdge; it holds the frozen brush produced by the
        /// setter and gets a default in onCreateResources while it is still null.
        /// </summary>
        [Resource]
        private Brush colorManualProfileSnapEdge;

        /// <summary>
        /// Backing field for ManualProfileDisplaySettings; it holds the object built inside the
        /// setter, not the caller's instance, and Free disposes it and sets it to null.
        /// </summary>
        [Resource]
        private VolumeProfileRendererSettings manualProfileSettings;

        /// <summary>
        /// Backing field for PeriodicalProfileDisplaySettings, built and cleared the same way as
        /// the manual one.
        /// </summary>
        [Resource]
        private VolumeProfileRendererSettings periodicalProfileSettings;

        /// <summary>
        /// Backing field for CumulativeProfileDisplaySettings, built and cleared the same way as
        /// the manual one.
        /// </summary>
        [Resource]
        private VolumeProfileRendererSettings cumulativeProfileSettings;

        /// <summary>
        /// Direct2D form of ColorManualProfileSnapEdge; it is assigned only in onCreateDxResources,
        /// once for each render target passed there.
        /// </summary>
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxBrushManualProfileEdge { get; private set; }

        /// <summary>
        /// Names assigned as ExcludedProperties on manual settings; periodical adds
        /// OutlierTrimPercent to the same three names, and cumulative adds BarsCount and SlotsInBar
        /// instead.
        /// </summary>
        private readonly string[] manualProfileExcluded = new [] {"AdjustmentPrecision", "Precision", "ActualDataRange"};

        private readonly string[] periodicalProfileExcluded = new [] {"AdjustmentPrecision", "Precision", "ActualDataRange", "OutlierTrimPercent"};

        private readonly string[] cumulativeProfileExcluded = new [] {"AdjustmentPrecision", "Precision", "ActualDataRange", "BarsCount", "SlotsInBar"};

        /// <summary>
        /// Manual and periodical settings get every statistics capability; cumulative settings get
        /// only PocMeanVa and VolumeNodes.
        /// </summary>
        private readonly VolumeProfileRendererSettings.StatisticsCapability manualProfileStatsCap = VolumeProfileRendererSettings.StatisticsCapability.All;
        private readonly VolumeProfileRendererSettings.StatisticsCapability periodicProfileStatsCap = VolumeProfileRendererSettings.StatisticsCapability.All;

        private readonly VolumeProfileRendererSettings.StatisticsCapability cumulativeProfileStatsCap = VolumeProfileRendererSettings.StatisticsCapability.PocMeanVa | VolumeProfileRendererSettings.StatisticsCapability.VolumeNodes;

        /// <summary>
        /// The flags below start as false and the hotkey starts as null until they are set through
        /// their properties.
        /// </summary>
        private bool showManualProfiles;
        private bool showCumulativeProfile;
        private bool showPeriodicalProfiles;
        private bool periodicalProfileProportionalSize;
        private bool periodicalProfileStickLastOnLeft;
        private bool showNoVolumeMarks;
        private bool showVolumeMismatchMarks;
        private bool showWarnings;
        private string manualAddProfileHotKey;

        /// <summary>
        /// Overrides the base class answer so that this renderer always reports support for visual
        /// settings.
        /// </summary>
        public override bool SupportsVisualSettings
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return true; }
        }

        /// <summary>
        /// Like every public setter here, assigning the value already stored does nothing; only a
        /// real change updates the field and raises OnPropertyChanged. String != compares contents,
        /// so an equal but separate string is ignored too.
        /// </summary>
        public string ManualAddProfileHotKey
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return manualAddProfileHotKey; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value != manualAddProfileHotKey)
                {
                    manualAddProfileHotKey = value;
                    OnPropertyChanged(nameof(ManualAddProfileHotKey));
                }
            }
        }

        public bool ShowNoVolumeMarks
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return showNoVolumeMarks; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value != showNoVolumeMarks)
                {
                    showNoVolumeMarks = value;
                    OnPropertyChanged(nameof(ShowNoVolumeMarks));
                }
            }
        }

        public bool ShowVolumeMismatchMarks
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return showVolumeMismatchMarks; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value != showVolumeMismatchMarks)
                {
                    showVolumeMismatchMarks = value;
                    OnPropertyChanged(nameof(ShowVolumeMismatchMarks));
                }
            }
        }

        public bool ShowWarnings
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return showWarnings; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value != showWarnings)
                {
                    showWarnings = value;
                    OnPropertyChanged(nameof(ShowWarnings));
                }
            }
        }

        public bool ShowPeriodicalProfiles
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return showPeriodicalProfiles; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value != showPeriodicalProfiles)
                {
                    showPeriodicalProfiles = value;
                    OnPropertyChanged(nameof(ShowPeriodicalProfiles));
                }
            }
        }

        public bool ShowCumulativeProfile
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return showCumulativeProfile; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value != showCumulativeProfile)
                {
                    showCumulativeProfile = value;
                    OnPropertyChanged(nameof(ShowCumulativeProfile));
                }
            }
        }

        public bool ShowManualProfiles
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return showManualProfiles; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value != showManualProfiles)
                {
                    showManualProfiles = value;
                    OnPropertyChanged(nameof(ShowManualProfiles));
                }
            }
        }
                        
        public bool PeriodicalProfileProportionalSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return periodicalProfileProportionalSize; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value != periodicalProfileProportionalSize)
                {
                    periodicalProfileProportionalSize = value;
                    OnPropertyChanged(nameof(PeriodicalProfileProportionalSize));
                }
            }
        }                
        
        public bool PeriodicalProfileStickLastOnLeft
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return periodicalProfileStickLastOnLeft; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value != periodicalProfileStickLastOnLeft)
                {
                    periodicalProfileStickLastOnLeft = value;
                    OnPropertyChanged(nameof(PeriodicalProfileStickLastOnLeft));
                }
            }
        }
                        
        /// <summary>
        /// The setter ignores null, so the brush cannot be cleared through this property. The
        /// stored brush is the frozen result of DrawingUtil.GetFrozenBrush and may be a different
        /// instance from the one passed in. DxBrushManualProfileEdge is not rebuilt here, only in
        /// onCreateDxResources.
        /// </summary>
        public Brush ColorManualProfileSnapEdge
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return colorManualProfileSnapEdge; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // On the first assignment the field is still null, so value.Equals(null) is false
                // and the brush is stored.
                if (value != null && !value.Equals(colorManualProfileSnapEdge))
                {
                    colorManualProfileSnapEdge = DrawingUtil.GetFrozenBrush(value);
                    OnPropertyChanged(nameof(ColorManualProfileSnapEdge));
                }
             }
        }
                        
        /// <summary>
        /// Same flow as the other two settings properties: null and equal values are ignored, and a
        /// new settings object with manual-specific fields replaces the stored one.
        /// </summary>
        public VolumeProfileRendererSettings ManualProfileDisplaySettings
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return manualProfileSettings; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // A null value is ignored, so the settings can only be cleared through Free.
                if (value != null && !value.Equals(manualProfileSettings))
                {
                    // Builds a new object from value and then overwrites four fields. Whatever the
                    // caller put in ExcludedProperties, StatisticsCapabilities, PocVaSettings or
                    // UseChartMargin is replaced. EngineParameters is dereferenced here, so it
                    // must be available before this setter runs, including the default assignment
                    // in onCreateResources.
                    var val = new VolumeProfileRendererSettings(value)
                    {
                        ExcludedProperties = manualProfileExcluded,

                        StatisticsCapabilities = manualProfileStatsCap,

                        PocVaSettings = EngineParameters.ManualProfilePocVaSettings,
                        UseChartMargin = false
                    };
                    // Stores the new object in the backing field through ChangeChildValue, passing
                    // the property name. OnPropertyChanged is then raised on this object as well.
                    this.ChangeChildValue(ref manualProfileSettings, val, nameof(ManualProfileDisplaySettings));
                    OnPropertyChanged(nameof(ManualProfileDisplaySettings));
                }
            }
        }                       
        
        /// <summary>
        /// Periodical profiles get the periodical exclusions, every statistics capability, the
        /// engine's periodical PocVa settings and no chart margin.
        /// </summary>
        public VolumeProfileRendererSettings PeriodicalProfileDisplaySettings
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return periodicalProfileSettings; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value != null && !value.Equals(periodicalProfileSettings))
                {
                    var val = new VolumeProfileRendererSettings(value)
                    {
                        ExcludedProperties = periodicalProfileExcluded,

                        StatisticsCapabilities = periodicProfileStatsCap,

                        PocVaSettings = EngineParameters.PeriodicalProfilePocVaSettings,
                        UseChartMargin = false
                    };
                    this.ChangeChildValue(ref periodicalProfileSettings, val, nameof(PeriodicalProfileDisplaySettings));
                    OnPropertyChanged(nameof(PeriodicalProfileDisplaySettings));
                }
            }
        }                        
        
        /// <summary>
        /// Cumulative settings differ from the other two kinds: UseChartMargin is true and
        /// statistics are limited to the cumulative capability set.
        /// </summary>
        public VolumeProfileRendererSettings CumulativeProfileDisplaySettings
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return cumulativeProfileSettings; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value != null && !value.Equals(cumulativeProfileSettings))
                {
                    var val = new VolumeProfileRendererSettings(value)
                    {
                        ExcludedProperties = cumulativeProfileExcluded,

                        StatisticsCapabilities = cumulativeProfileStatsCap,

                        PocVaSettings = EngineParameters.CumulativeProfilePocVaSettings,
                        UseChartMargin = true
                    };
                    this.ChangeChildValue(ref cumulativeProfileSettings, val, nameof(CumulativeProfileDisplaySettings));
                    OnPropertyChanged(nameof(CumulativeProfileDisplaySettings));
                }
            }
        }

        /// <summary>
        /// The parameterless constructor chains to the main one with null engine parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public VolumeProfilesRendererParameters()
            : this(null)
        {
        }

        /// <summary>
        /// Passes the engine parameters to the base class, which the settings setters later read
        /// through EngineParameters.
        /// </summary>
        public VolumeProfilesRendererParameters(VolumeProfilesParameters engineParameters) : base(engineParameters) { }

        /// <summary>
        /// Unlike the public properties, these two auto-properties raise no change notification
        /// when set.
        /// </summary>
        internal bool ShowDevelopingProfile { get; set; }

        internal bool ShowProfileToolbar { get; set; }

        /// <summary>
        /// Runs the base resource setup first and then fills only the settings that are still null,
        /// so values already loaded are kept. The defaults are assigned through the public setters,
        /// so they are frozen or stamped with kind-specific fields like any other value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onCreateResources()
        {
            base.onCreateResources();

            // The light green brush is frozen here with 15 as its second argument, and the setter
            // passes it through GetFrozenBrush a second time.
            if (ColorManualProfileSnapEdge == null)
                ColorManualProfileSnapEdge = DrawingUtil.GetFrozenBrush(Brushes.LightGreen, 15);

            if (ManualProfileDisplaySettings == null)
            {
                // Default manual profile: drawn left to right as a filled hologram and sized in
                // percent up to 15, with a gray background, visible buttons and no border. The
                // setter then adds manual exclusions, every statistics capability and the engine's
                // manual PocVa settings.
                ManualProfileDisplaySettings = new VolumeProfileRendererSettings
                {
                    Direction = VolumeProfileDirection.LeftToRight,
                    DisplayMode = VolumeProfileDisplayMode.FilledHologram,
                    SizeMode = VolumeProfileSizeMode.Percent,
                    MaxSize = 15,
                    Background = new VolumeProfileRendererSettings.BackgroundSettings
                    {
                        Show = true,
                        Color = DrawingUtil.GetFrozenBrush(Brushes.Gray, 90)
                    },
                    Border = new VolumeProfileRendererSettings.BorderSettings
                    {
                        Show = false
                    },
                    Buttons = new VolumeProfileRendererSettings.ButtonsSettings
                    {
                        Show = true,
                        AutoHide = false
                    },
                    BarCenterOffset = 1,
                    NakedLinesDisplayMode = NakedLinesDisplayMode.UntilTraded,
                    NakedLinesDisplay = PocVaStatisticsMode.Poc | PocVaStatisticsMode.Va1,
                };
            }

            // The periodical default sizes profiles by bar count, with 15 as MaxSize, and sets no
            // background, border or buttons.
            if (PeriodicalProfileDisplaySettings == null)
            {
                PeriodicalProfileDisplaySettings = new VolumeProfileRendererSettings
                {
                    Direction = VolumeProfileDirection.LeftToRight,
                    DisplayMode = VolumeProfileDisplayMode.FilledHologram,
                    SizeMode = VolumeProfileSizeMode.BarsCount,
                    MaxSize = 15,
                    BarCenterOffset = 1,
                    NakedLinesDisplayMode = NakedLinesDisplayMode.UntilTraded,
                    NakedLinesDisplay = PocVaStatisticsMode.Poc | PocVaStatisticsMode.Va1,
                };
            }

            // The cumulative default is drawn right to left as an unfilled hologram, with 150 as
            // MaxSize in pixels and a line width of 2. The setter then sets UseChartMargin to
            // true.
            if (CumulativeProfileDisplaySettings == null)
            {
                CumulativeProfileDisplaySettings = new VolumeProfileRendererSettings
                {
                    Direction = VolumeProfileDirection.RightToLeft,
                    DisplayMode = VolumeProfileDisplayMode.Hologram,
                    SizeMode = VolumeProfileSizeMode.Pixels,
                    MaxSize = 150,
                    LineWidth = 2,
                };
            }
        }

        /// <summary>
        /// Runs the base Direct2D setup and then converts the snap-edge brush for this target. The
        /// conversion reads ColorManualProfileSnapEdge, so it depends on onCreateResources having
        /// given that brush a value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onCreateDxResources(RenderTarget target)
        {
            base.onCreateDxResources(target);

            DxBrushManualProfileEdge = ColorManualProfileSnapEdge.ToDxBrush(target);
        }

        /// <summary>
        /// Disposes the three settings objects and sets their fields to null before the base
        /// cleanup. Afterwards the settings getters return null, and a later onCreateResources call
        /// would rebuild the defaults.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void Free()
        {
            Disposer.FreeObject(manualProfileSettings, null);
            Disposer.FreeObject(periodicalProfileSettings, null);
            Disposer.FreeObject(cumulativeProfileSettings, null);
            manualProfileSettings = null;
            periodicalProfileSettings = null;
            cumulativeProfileSettings = null;
            base.Free();
        }
    }
}
