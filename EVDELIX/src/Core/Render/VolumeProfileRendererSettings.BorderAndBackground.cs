/*
 * Settings for the border and background of a volume profile, plus the outer settings class's
 * constructors, which assign default brushes to the level colors. Each setter returns early when
 * the value is unchanged and otherwise raises a change notification under the property's name. The
 * border line is stored as a new LineSettings built from the value passed in. The background brush
 * is frozen before it is stored and is serialized as a string. When device resources are created
 * it is converted into a Direct2D brush for the given render target.
 */
namespace EVDELIX.Core.Render
{
    #region namespaces

    using System.ComponentModel;
    using System.Xml.Serialization;
    using System.ComponentModel.DataAnnotations;
    using System.Windows.Media;

    using EVDELIX.Common.ComponentModel;
    using EVDELIX.Drawing;
    using EVDELIX.Util;
    using EVDELIX.Util.Extensions;
    using EVDELIX.Util.Serializer;

    using SharpDX.Direct2D1;

    using Brush = System.Windows.Media.Brush;

    #endregion

    public partial class VolumeProfileRendererSettings : ConfigurableCopyableDrawingObjectBase
    {
        [XmlType("BorderSettings")]
        public partial class BorderSettings : ConfigurableCopyableDrawingObjectBase
        {
            #region fields

            private bool show;

            [Resource]
            private LineSettings line;
            #endregion

            #region properties
            [XmlElement("Show")]
            [Display(Name = "Show border", Order = 1)]
            public bool Show
            {
                get { return this.show; }
                set
                {
                    // Unchanged values return here, so no change notification fires for them.
                    if (value == this.show)
                        return;

                    this.show = value;

                    this.OnPropertyChanged("Show");
                }
            }
            [Display(Name = "Border line", Order = 2)]
            [XmlElement("Line")]
            public LineSettings Line
            {
                get { return line; }
                set
                {
                    // A null value is ignored, so the current line stays as it is. The field
                    // receives a new LineSettings built from the value, not the caller's instance.
                    if (value == null || value.Equals(line))
                    {
                        return;
                    }

                    ChangeChildValue(ref line, new LineSettings(value), "Line");
                    OnPropertyChanged("Line");
                }
            }

            #endregion

            #region .ctor

            public BorderSettings()
            {
            }

            /// <summary>
            /// Nothing is copied here; all state comes from the base copy constructor.
            /// </summary>
            public BorderSettings(BorderSettings other)
                : base(other)
            {
            }
            #endregion
        }

        [XmlType("BackgroundSettings")]
        public class BackgroundSettings : ConfigurableCopyableDrawingObjectBase
        {
            private bool show;
            [Resource] private Brush color;

            [XmlElement("Show")]
            [Display(Name = "Show background", Order = 1)]
            public bool Show
            {
                get { return this.show; }
                set
                {
                    if (value == this.show)
                        return;

                    this.show = value;

                    OnPropertyChanged("Show");
                }
            }

            [XmlIgnore]
            [Display(Name = "Background color", Order = 2)]
            public Brush Color
            {
                get { return color; }
                set
                {
                    // A null value is ignored, so this setter can never clear the color. The
                    // comparison is made against the frozen brush already stored.
                    if (value == null || value.Equals(color))
                    {
                        return;
                    }

                    // The stored brush is the frozen one from GetFrozenBrush, not the caller's
                    // instance.
                    color = DrawingUtil.GetFrozenBrush(value);
                    OnPropertyChanged("Color");
                }
            }

            /// <summary>
            /// Color is excluded from XML, so the background color is serialized through this
            /// string. The setter writes the field directly, so it skips freezing, the null guard
            /// and the change notification.
            /// </summary>
            [XmlElement("Color")]
            [Browsable(false)]
            public string ColorXml
            {
                get { return BrushSerializer.ToString(color); }
                set { color = BrushSerializer.FromString(value); }
            }

            [DxResource]
            internal SharpDX.Direct2D1.Brush DxColor { get; private set; }

            public BackgroundSettings()
            {
            }

            public BackgroundSettings(BackgroundSettings other)
                : base(other)
            {
            }

            #region Resources handling
            
            protected override void onCreateResources()
            {
                base.onCreateResources();

                // Color can still be null here if it was never set or if ColorXml produced null. A
                // transparent default gives the Direct2D conversion in onCreateDxResources a brush
                // to work with.
                if (Color == null)
                {
                    Color = Brushes.Transparent;
                }
            }

            protected override void onCreateDxResources(RenderTarget target)
            {
                base.onCreateDxResources(target);

                // DxColor is tied to this render target and is rebuilt from Color each time device
                // resources are created.
                DxColor = Color.ToDxBrush(target);
            }
            #endregion

            #region Copy method

            /// <summary>
            /// If the base copy returns false, nothing is copied. Otherwise Show and Color are
            /// assigned through their setters, so the color is frozen again and notifications fire.
            /// </summary>
            protected override bool onCopyFrom(object other)
            {
                BackgroundSettings o = other as BackgroundSettings;

                if (!base.onCopyFrom(other))
                {
                    return false;
                }

                Show = o.Show;
                Color = o.Color;

                return true;
            }

            #endregion
        }

        #region .ctor

        /// <summary>
        /// Only this constructor assigns these default brushes. The copying constructor assigns
        /// none of them and relies on the base copy.
        /// </summary>
        public VolumeProfileRendererSettings()
        {
            ColorPoc = Brushes.DarkOrange;
            ColorMean = Brushes.Magenta;
            ColorVaMean = Brushes.Blue;
            ColorVa1Low = Brushes.Goldenrod;
            ColorVa1High = Brushes.Gold;
            ColorVa2Low = Brushes.DimGray;
            ColorVa2High = Brushes.IndianRed;
            ColorStandard = Brushes.LawnGreen;
            ColorVa1Inside = Brushes.ForestGreen;
        }

        public VolumeProfileRendererSettings(VolumeProfileRendererSettings other) : base(other) { }

        #endregion
    }

}
