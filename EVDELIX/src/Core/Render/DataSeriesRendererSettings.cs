/*
 * Holds the drawing options for one data series: visibility, standard and negative colors, OHLC
 * candles, series and dash style, width, smoothing and value mode. Each setter returns early when
 * the value is unchanged, and raises a property change only on a real change. Brushes are kept out
 * of XML directly and travel as strings through proxy properties. Resource creation gives both
 * colors a gray default when unset, and the Direct2D step converts them into SharpDX brushes for a
 * given render target.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows.Media;
using System.Xml.Serialization;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Drawing;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using EVDELIX.Util.Serializer;

namespace EVDELIX.Core.Render
{
    public class DataSeriesRendererSettings : ConfigurableCopyableDrawingObjectBase
    {
        /// <summary>
        /// Each flag sits four bits above the previous one, so flags combine by OR, for example
        /// ColorsSelection | ValueMode gives 1 + 4096 = 4097.
        /// </summary>
        [Flags]
        public enum CapabilitiesEnum
        {
            None = 0,
            ColorsSelection = 1 << 0,
            OHLCCandle = 1 << 4,
            Smoothness = 1 << 8,
            ValueMode = 1 << 12
        }

        /// <summary>
        /// Normal has value 0, so a newly constructed instance starts in Normal mode until a setter
        /// or copy changes it.
        /// </summary>
        public enum ValueModeEnum
        {
            Normal,
            Negative,
            Positive,
            Reversed
        }

        private CapabilitiesEnum capabilities;
        private bool usePositiveNegativeColors;
        private bool display;
        private LineDashStyle dashStyle;
        private bool showOHLCCandles;
        private DataSeriesStyle style;
        private float width;
        private bool isSmooth;
        private ValueModeEnum valueMode;

        /// <summary>
        /// Both brushes stay null until a setter assigns them or onCreateResources fills in the
        /// gray default.
        /// </summary>
        [Resource] private Brush colorStandard;
        [Resource] private Brush colorNegative;

        /// <summary>
        /// Being internal, this is skipped by XmlSerializer and the property grid, so it survives
        /// only through onCopyFrom and direct assignment.
        /// </summary>
        internal CapabilitiesEnum Capabilities
        {
            get { return capabilities; }
            set
            {
                if (value == capabilities)
                    return;
                capabilities = value;
                OnPropertyChanged(nameof(Capabilities));
            }
        }

        [Display(Name = "Display", Order = 1)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public bool Display
        {
            get { return display; }
            set
            {
                if (value == display)
                    return;
                display = value;
                OnPropertyChanged(nameof(Display));
            }
        }

        [Display(Name = "Color", Order = 2)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [XmlIgnore]
        public Brush ColorStandard
        {
            get { return colorStandard; }
            set
            {
                // Null is ignored here, so once a color is set it cannot be cleared back to null
                // through this setter. The stored value is the result of GetFrozenBrush, not the
                // caller's instance.
                if (value == null || value.Equals(colorStandard))
                    return;
                colorStandard = value.GetFrozenBrush();
                OnPropertyChanged(nameof(ColorStandard));
            }
        }

        /// <summary>
        /// Serialization runs through the ColorStandard setter, so a string that BrushSerializer
        /// turns into null leaves the current color unchanged.
        /// </summary>
        [XmlElement("ColorStandard")]
        [Browsable(false)]
        public string XmlColorStandard
        {
            get { return BrushSerializer.ToString(ColorStandard); }
            set { ColorStandard = BrushSerializer.FromString(value); }
        }

        [Display(Name = "Use +/- colors", Order = 3)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public bool UsePositiveNegativeColors
        {
            get { return usePositiveNegativeColors; }
            set
            {
                if (value == usePositiveNegativeColors)
                    return;
                usePositiveNegativeColors = value;
                OnPropertyChanged(nameof(UsePositiveNegativeColors));
            }
        }

        [Display(Name = "Negative color", Order = 4)]
        [XmlIgnore]
        public Brush ColorNegative
        {
            get { return colorNegative; }
            set
            {
                // Same rule as ColorStandard: null is ignored and equal brushes raise no
                // notification.
                if (value == null || value.Equals(colorNegative))
                    return;
                colorNegative = value.GetFrozenBrush();
                OnPropertyChanged(nameof(ColorNegative));
            }
        }

        /// <summary>
        /// XML proxy for ColorNegative, with the same null handling on read as XmlColorStandard.
        /// </summary>
        [Browsable(false)]
        [XmlElement("ColorNegative")]
        public string XmlColorNegative
        {
            get { return BrushSerializer.ToString(ColorNegative); }
            set { ColorNegative = BrushSerializer.FromString(value); }
        }

        [Display(Name = "Show OHLC candles", Order = 5)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public bool ShowOHLCCandles
        {
            get { return showOHLCCandles; }
            set
            {
                if (value == showOHLCCandles)
                    return;
                showOHLCCandles = value;
                OnPropertyChanged(nameof(ShowOHLCCandles));
            }
        }

        [Display(Name = "Series style", Order = 6)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public DataSeriesStyle Style
        {
            get { return style; }
            set
            {
                if (value == style)
                    return;
                style = value;
                OnPropertyChanged(nameof(Style));
            }
        }

        [Display(Name = "Dash style", Order = 7)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public LineDashStyle DashStyle
        {
            get { return dashStyle; }
            set
            {
                if (value == dashStyle)
                    return;
                dashStyle = value;
                OnPropertyChanged(nameof(DashStyle));
            }
        }

        /// <summary>
        /// The setter stores any float, so the 1 to 50 bound is only metadata here and values
        /// outside it pass through unchanged.
        /// </summary>
        [Display(Name = "Width", Order = 8)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Range(1d, 50d)]
        public float Width
        {
            get { return width; }
            set
            {
                if (value == width)
                    return;
                width = value;
                OnPropertyChanged(nameof(Width));
            }
        }

        [Display(Name = "Smooth value", Order = 9)]
        public bool IsSmooth
        {
            get { return isSmooth; }
            set
            {
                if (value == isSmooth)
                    return;
                isSmooth = value;
                OnPropertyChanged(nameof(IsSmooth));
            }
        }

        [Display(Name = "Value mode", Order = 10)]
        public ValueModeEnum ValueMode
        {
            get { return valueMode; }
            set
            {
                if (value == valueMode)
                    return;
                valueMode = value;
                OnPropertyChanged(nameof(ValueMode));
            }
        }

        /// <summary>
        /// Assigned only in onCreateDxResources, so it is null until that has run for a render
        /// target.
        /// </summary>
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxBrushStandard { get; private set; }

        [DxResource]
        internal SharpDX.Direct2D1.Brush DxBrushNegative { get; private set; }

        /// <summary>
        /// Copying goes through the public setters, so each differing value raises its own
        /// notification and brushes are frozen again. A null brush in the source leaves this
        /// instance's brush as it was.
        /// </summary>
        protected override bool onCopyFrom(object other)
        {
            DataSeriesRendererSettings dsrs;

            // When the base copy refuses, nothing here is touched and false is passed back to the
            // caller.
            if (!base.onCopyFrom(other))
                return false;
            dsrs = other as DataSeriesRendererSettings;
            Capabilities = dsrs.Capabilities;
            Display = dsrs.Display;
            UsePositiveNegativeColors = dsrs.UsePositiveNegativeColors;
            DashStyle = dsrs.DashStyle;
            ShowOHLCCandles = dsrs.ShowOHLCCandles;
            Style = dsrs.Style;
            Width = dsrs.Width;
            IsSmooth = dsrs.IsSmooth;
            ValueMode = dsrs.ValueMode;
            ColorStandard = dsrs.ColorStandard;
            ColorNegative = dsrs.ColorNegative;
            return true;
        }

        /// <summary>
        /// Only unset colors get the gray default, so colors already set or loaded from XML are
        /// kept.
        /// </summary>
        protected override void onCreateResources()
        {
            base.onCreateResources();
            if (ColorStandard == null)
                ColorStandard = Brushes.Gray;
            if (ColorNegative == null)
                ColorNegative = Brushes.Gray;
        }

        /// <summary>
        /// Both SharpDX brushes are built against this particular target, and they depend on the
        /// colors being non-null, which onCreateResources provides.
        /// </summary>
        protected override void onCreateDxResources(SharpDX.Direct2D1.RenderTarget target)
        {
            base.onCreateDxResources(target);
            DxBrushStandard = ColorStandard.ToDxBrush(target);
            DxBrushNegative = ColorNegative.ToDxBrush(target);
        }

        public DataSeriesRendererSettings() { }

        /// <summary>
        /// Only the base constructor receives the other instance, and this body copies no fields of
        /// its own.
        /// </summary>
        public DataSeriesRendererSettings(DataSeriesRendererSettings other) : base(other) { }
    }
}
