/*
 * Holds a line's color, width and dash style as a configurable, copyable drawing object that
 * raises property-change notifications and serializes its brush to XML as a string. Each setter
 * acts only when the value differs, so notifications fire only on real changes. Resource creation
 * gives a gray default when no color was ever set. Direct2D resource creation then turns the
 * current color into the render-target brush that DxBrush exposes.
 */
namespace EVDELIX.Drawing
{
    using EVDELIX.Common.ComponentModel;
    using EVDELIX.Util;
    using EVDELIX.Util.Extensions;
    using EVDELIX.Util.Serializer;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.CompilerServices;
    using System.Windows.Media;
    using System.Xml.Serialization;
    using NinjaTrader.Gui.Chart;
    using SDX = SharpDX;
    using SD = System.Drawing;


    public class LineSettings : ConfigurableCopyableDrawingObjectBase
    {
        private bool display;
        private float width;
        private LineDashStyle dashStyle;
        [Resource] private Brush color;

        public LineSettings() { }

        public LineSettings(LineSettings other) : base(other) { }

        public LineSettings(Brush color, float width, LineDashStyle dashStyle = LineDashStyle.Solid)
        {
            Color = color;
            Width = width;
            DashStyle = dashStyle;
        }

        public LineSettings(System.Windows.Media.Color color, float width, LineDashStyle dashStyle = LineDashStyle.Solid) : this(color.ToBrush(), width, dashStyle) { }

        /// <summary>
        /// The int is read as ARGB bytes from high to low, e.g. 0x80FF0000 gives alpha 128, red
        /// 255, green 0, blue 0.
        /// </summary>
        public LineSettings(int argb, float width, LineDashStyle dashStyle = LineDashStyle.Solid)
            : this(System.Windows.Media.Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb), width, dashStyle) { }

        /// <summary>
        /// Color is excluded from XML here and written through XmlColor instead.
        /// </summary>
        [NotifyParentProperty(true)]
        [XmlIgnore]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Display(Order = 1, Name = "Color")]
        public Brush Color
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.color; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // A null assignment is ignored, so Color cannot be cleared once set. An equal
                // brush skips both the store and the notification.
                if (value != null && !value.Equals(this.color))
                {
                    this.color = value.GetFrozenBrush();

                    OnPropertyChanged("Color");
                }
            }
        }

        /// <summary>
        /// Hidden from the property grid. It writes Color under the element name "Color" by
        /// converting it to and from a string with BrushSerializer.
        /// </summary>
        [Browsable(false)]
        [XmlElement("Color")]
        public string XmlColor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return BrushSerializer.ToString(Color); }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { Color = BrushSerializer.FromString(value); }
        }

        /// <summary>
        /// Range only annotates the 1 to 20 limit; the setter does not clamp, so any value reaches
        /// the field.
        /// </summary>
        [Range(1, 20)]
        [NotifyParentProperty(true)]
        [Display(Order = 2, Name = "Width")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public float Width
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.width; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value != this.width)
                {
                    this.width = value;

                    OnPropertyChanged("Width");
                }
            }
        }

        [NotifyParentProperty(true)]
        [Display(Order = 3, Name = "Dash style")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public LineDashStyle DashStyle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.dashStyle; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value != this.dashStyle)
                {
                    this.dashStyle = value;

                    OnPropertyChanged("DashStyle");
                }
            }
        }

        /// <summary>
        /// Assigned only in onCreateDxResources, so it stays null until Direct2D resources are
        /// created.
        /// </summary>
        [DxResource] internal SDX.Direct2D1.Brush DxBrush { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool onCopyFrom(object other)
        {
            LineSettings o;

            // When the base copy rejects the source, nothing is copied and false is returned.
            if (base.onCopyFrom(other) == false)
                return false;

            o = other as LineSettings;
            Color = o.Color;
            Width = o.Width;
            DashStyle = o.DashStyle;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onCreateResources()
        {
            base.onCreateResources();
            // Because the setter ignores null, this default applies only when no color was ever
            // assigned.
            if (Color == null)
                Color = Brushes.Gray;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onCreateDxResources(SDX.Direct2D1.RenderTarget target)
        {
            base.onCreateDxResources(target);

            // Color is dereferenced directly, so it must already hold a brush, as
            // onCreateResources guarantees when it has run first.
            DxBrush = this.Color.ToDxBrush(target);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override string onGetLabel()
        {
            // Gives the color text, then the dash style label, then the width.
            return string.Format("{0}, {1}, {2}", Color.ToString(), DashStyle.GetLabel(), Width);
        }
    }
}
