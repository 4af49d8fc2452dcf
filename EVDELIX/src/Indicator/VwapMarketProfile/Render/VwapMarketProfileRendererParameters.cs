/*
 * Holds the drawing settings for a VWAP market profile indicator and turns the two value-area fill
 * colours into Direct2D brushes. Setters return early on unchanged values, store frozen brushes
 * and raise change notifications. The two volume profile settings are stored as new copies that
 * carry this renderer's exclusion lists, statistics capability and the engine's POC/VA settings.
 * onCreateResources fills in defaults for anything still null. onCreateDxResources reads the fill
 * colours, so it needs them set before it runs, and onCreateDataSeriesSettings registers the style
 * of each plotted series.
 */
namespace EVDELIX.Indicator.VwapMarketProfile.Render {
    using System;
    using System.Windows.Media;
    using SharpDX.Direct2D1;
    using EVDELIX.Common;
    using EVDELIX.Common.ComponentModel;
    using EVDELIX.Core.Render;
    using EVDELIX.Drawing;
    using EVDELIX.Indicator.VwapMarketProfile.Core;
    using EVDELIX.Util.Extensions;
    
    using EVDELIX.Common.Profile.Statistics.PocVa;
    using EVDELIX.Util;
    
    using Brush = System.Windows.Media.Brush;
    using BrushDx = SharpDX.Direct2D1.Brush;
    
    internal class VwapMarketProfileRendererParameters : RendererParametersBase<VwapMarketProfileParameters, VwapMarketProfileEngine> {
        private bool fillVa1;
        private bool fillVa2;
        [Resource]
        private Brush colorFillVa1;
        [Resource]
        private Brush colorFillVa2;
        [Resource]
        private VolumeProfileRendererSettings vapSettings;
        [Resource]
        private VolumeProfileRendererSettings cumulativeProfileSettings;
        private BrushDx dxBrushFillVa1;
        private BrushDx dxBrushFillVa2;
        
        private readonly String[] vapSettingsExcluded;
        private readonly String[] cumulativeSettingsExcluded;
        /// <summary>
        /// Both capabilities are fixed in the constructor, and each settings setter stamps them
        /// onto every copy it stores.
        /// </summary>
        private readonly VolumeProfileRendererSettings.StatisticsCapability vapStatsCap;
        private readonly VolumeProfileRendererSettings.StatisticsCapability cumulativeStatsCap;
        private bool vapLastRight;
        
        public VwapMarketProfileRendererParameters(VwapMarketProfileParameters engineParameters) : base(engineParameters) {
            // The chained assignment gives the session profile and the cumulative profile the same
            // PocMeanVa capability.
            vapStatsCap = cumulativeStatsCap = VolumeProfileRendererSettings.StatisticsCapability.PocMeanVa;
        }

        public override bool SupportsVisualSettings => true;
        
        public bool FillVa1 {
            get => fillVa1;
            set {
                // Returning on an equal value keeps a redundant assignment from raising a change
                // notification.
                if (Equals(value, fillVa1)) {
                    return;
                }
                
                fillVa1 = value;
                OnPropertyChanged(nameof(FillVa1));
            }
        }

        public bool FillVa2 {
            get => fillVa2;
            set {
                if (Equals(value, fillVa2)) {
                    return;
                }

                fillVa2 = value;
                OnPropertyChanged(nameof(FillVa2));
            }
        }

        public bool VapLastRight {
            get => vapLastRight;
            set {
                if (Equals(value, vapLastRight)) {
                    return;
                }

                vapLastRight = value;
                OnPropertyChanged(nameof(VapLastRight));
            }
        }

        public Brush ColorFillVa1 {
            get => colorFillVa1;
            set {
                // A null value is ignored, so once a colour is set it cannot be cleared through
                // this setter. What is stored is the result of GetFrozenBrush, not necessarily the
                // caller's instance.
                if (value == null || Equals(value, colorFillVa1)) {
                    return;
                }

                colorFillVa1 = value.GetFrozenBrush();
                OnPropertyChanged(nameof(ColorFillVa1));
            }
        }

        public Brush ColorFillVa2 {
            get => colorFillVa2;
            set {
                // Same rule as ColorFillVa1: null is ignored and the frozen result is stored.
                if (value == null || Equals(value, colorFillVa2)) {
                    return;
                }

                colorFillVa2 = value.GetFrozenBrush();
                OnPropertyChanged(nameof(ColorFillVa2));
            }
        }

        public VolumeProfileRendererSettings VapSettings {
            get => vapSettings;
            set {
                // Equals compares against the stored copy, not against whatever object was last
                // passed in.
                if (value == null || Equals(value, vapSettings)) {
                    return;
                }

                // The incoming settings are not kept as given. A new VolumeProfileRendererSettings
                // built from them gets this renderer's exclusion list, statistics capability and
                // the engine's PocVaSettings, which is null when EngineParameters is null.
                // ChangeChildValue receives the field by reference together with the property
                // name.
                ChangeChildValue(ref vapSettings,
                    new VolumeProfileRendererSettings(value) {
                        ExcludedProperties = vapSettingsExcluded,
                        StatisticsCapabilities = vapStatsCap,
                        PocVaSettings = EngineParameters?.PocVaSettings,
                    }, nameof(VapSettings));
                OnPropertyChanged(nameof(VapSettings));
            }
        }

        public VolumeProfileRendererSettings CumulativeProfileSettings {
            get => cumulativeProfileSettings;
            set {
                if (value == null || Equals(value, cumulativeProfileSettings)) {
                    return;
                }

                // The cumulative copy works like VapSettings but takes the engine's
                // CumulativePocVaSettings and always sets UseChartMargin to true, whatever the
                // incoming value had.
                ChangeChildValue(ref cumulativeProfileSettings,
                    new VolumeProfileRendererSettings(value) {
                        ExcludedProperties = cumulativeSettingsExcluded,
                        StatisticsCapabilities = cumulativeStatsCap,
                        PocVaSettings = EngineParameters?.CumulativePocVaSettings,
                        UseChartMargin = true,
                    }, nameof(CumulativeProfileSettings));
                OnPropertyChanged(nameof(CumulativeProfileSettings));
            }
        }
        
        /// <summary>
        /// The private setters mean these brushes are assigned only inside this class, by
        /// onCreateDxResources.
        /// </summary>
        [DxResource]
        internal BrushDx DxBrushFillVa1 {
            get => dxBrushFillVa1;
            private set => dxBrushFillVa1 = value;
        }

        [DxResource]
        internal BrushDx DxBrushFillVa2 {
            get => dxBrushFillVa2;
            private set => dxBrushFillVa2 = value;
        }

        /// <summary>
        /// Each default is applied only when the value is still null, so values set before this
        /// runs are kept. The assignments go through the public setters, so defaults are frozen or
        /// copied and announced the same way as user changes.
        /// </summary>
        protected override void onCreateResources() {
            base.onCreateResources();

            if (ColorFillVa1 == null) {
                // The fill colours are made from PaleGoldenrod and LightBlue with an argument of
                // 80. The profile colours below pass transparency 60 by name.
                ColorFillVa1 = Brushes.PaleGoldenrod.GetFrozenBrush(80);
            }
            
            if (ColorFillVa2 == null) {
                ColorFillVa2 = Brushes.LightBlue.GetFrozenBrush(80);
            }

            if (VapSettings == null) {
                // The default session profile grows left to right, is drawn as bars with an edge
                // and is sized by bar count with a maximum of 10. Its value-area and standard
                // colours are green, blue and red.
                VapSettings = new VolumeProfileRendererSettings {
                    Direction = VolumeProfileDirection.LeftToRight,
                    DisplayMode = VolumeProfileDisplayMode.BarsWithEdge,
                    SizeMode = VolumeProfileSizeMode.BarsCount,
                    MaxSize = 10,
                    ColorVa1Inside = Brushes.Green.GetFrozenBrush(transparency: 60),
                    ColorVa2Inside = Brushes.Blue.GetFrozenBrush(transparency: 60),
                    ColorStandard = Brushes.Red.GetFrozenBrush(transparency: 60),
                };
            }

            if (CumulativeProfileSettings == null) {
                // The default cumulative profile grows right to left, is drawn as a hologram and
                // is sized in pixels up to 150, with a line width of 2. Passing through the setter
                // also turns on UseChartMargin.
                CumulativeProfileSettings = new VolumeProfileRendererSettings {
                    Direction = VolumeProfileDirection.RightToLeft,
                    DisplayMode = VolumeProfileDisplayMode.Hologram,
                    SizeMode = VolumeProfileSizeMode.Pixels,
                    MaxSize = 150,
                    ColorStandard = Brushes.Gray.GetFrozenBrush(transparency: 60),
                    LineWidth = 2,
                };
            }
        }

        /// <summary>
        /// ToDxBrush is called on both fill colours without a null check, so this relies on
        /// onCreateResources having already filled them in.
        /// </summary>
        protected override void onCreateDxResources(RenderTarget target) {
            base.onCreateDxResources(target);
            DxBrushFillVa1 = ColorFillVa1.ToDxBrush(target);
            DxBrushFillVa2 = ColorFillVa2.ToDxBrush(target);
        }
        
        /// <summary>
        /// Session open, low and high are drawn as gray squares of width 2, and the opening-range
        /// bounds as gray dots of width 1.
        /// </summary>
        protected override void onCreateDataSeriesSettings() {
            AddDataSeriesSettings(DataSeriesType.SessionOpen, Brushes.Gray, DataSeriesStyle.Square, LineDashStyle.Solid, 2);
            AddDataSeriesSettings(DataSeriesType.SessionLow, Brushes.Gray, DataSeriesStyle.Square, LineDashStyle.Solid, 2);
            AddDataSeriesSettings(DataSeriesType.SessionHigh, Brushes.Gray, DataSeriesStyle.Square, LineDashStyle.Solid, 2);
            AddDataSeriesSettings(DataSeriesType.OpenRangeLow, Brushes.Gray, DataSeriesStyle.Dot, LineDashStyle.Solid, 1);
            AddDataSeriesSettings(DataSeriesType.OpenRangeHigh, Brushes.Gray, DataSeriesStyle.Dot, LineDashStyle.Solid, 1);
            // POC, mean, VA mean and both value-area bounds are drawn as solid lines of width 2,
            // and only these series get the Smoothness capability.
            AddDataSeriesSettings(DataSeriesType.Poc, Brushes.Gold, DataSeriesStyle.Line, LineDashStyle.Solid, 2, DataSeriesRendererSettings.CapabilitiesEnum.Smoothness);
            AddDataSeriesSettings(DataSeriesType.Mean, Brushes.Goldenrod, DataSeriesStyle.Line, LineDashStyle.Solid, 2, DataSeriesRendererSettings.CapabilitiesEnum.Smoothness);
            AddDataSeriesSettings(DataSeriesType.VaMean, Brushes.Salmon, DataSeriesStyle.Line, LineDashStyle.Solid, 2, DataSeriesRendererSettings.CapabilitiesEnum.Smoothness);
            AddDataSeriesSettings(DataSeriesType.Va1Low, Brushes.DarkOrange, DataSeriesStyle.Line, LineDashStyle.Solid, 2, DataSeriesRendererSettings.CapabilitiesEnum.Smoothness);
            AddDataSeriesSettings(DataSeriesType.Va1High, Brushes.DarkOrange, DataSeriesStyle.Line, LineDashStyle.Solid, 2, DataSeriesRendererSettings.CapabilitiesEnum.Smoothness);
            AddDataSeriesSettings(DataSeriesType.Va2Low, Brushes.Brown, DataSeriesStyle.Line, LineDashStyle.Solid, 2, DataSeriesRendererSettings.CapabilitiesEnum.Smoothness);
            AddDataSeriesSettings(DataSeriesType.Va2High, Brushes.Brown, DataSeriesStyle.Line, LineDashStyle.Solid, 2, DataSeriesRendererSettings.CapabilitiesEnum.Smoothness);
            // The Last* series repeat the same statistics as width-1 dots, in colours close to
            // their line counterparts. The exception is the last VA1 bounds, which are red while
            // the VA1 lines are dark orange.
            AddDataSeriesSettings(DataSeriesType.LastPoc, Brushes.Gold, DataSeriesStyle.Dot, LineDashStyle.Solid, 1);
            AddDataSeriesSettings(DataSeriesType.LastMean, Brushes.DarkGoldenrod, DataSeriesStyle.Dot, LineDashStyle.Solid, 1);
            AddDataSeriesSettings(DataSeriesType.LastVaMean, Brushes.DarkSalmon, DataSeriesStyle.Dot, LineDashStyle.Solid, 1);
            AddDataSeriesSettings(DataSeriesType.LastVa1Low, Brushes.Red, DataSeriesStyle.Dot, LineDashStyle.Solid, 1);
            AddDataSeriesSettings(DataSeriesType.LastVa1High, Brushes.Red, DataSeriesStyle.Dot, LineDashStyle.Solid, 1);
            AddDataSeriesSettings(DataSeriesType.LastVa2Low, Brushes.Brown, DataSeriesStyle.Dot, LineDashStyle.Solid, 1);
            AddDataSeriesSettings(DataSeriesType.LastVa2High, Brushes.Brown, DataSeriesStyle.Dot, LineDashStyle.Solid, 1);
        }
    }
}
