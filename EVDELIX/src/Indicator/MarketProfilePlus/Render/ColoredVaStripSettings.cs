/*
 * Holds four colours for a value-area strip (VA, POC, low and high ranges). Each colour is a WPF
 * Brush shown in the property grid and also a string for XML. Setters store a frozen brush and
 * raise a change notification. onCreateResources fills defaults for unset colours.
 * onCreateDxResources turns the four brushes into Direct2D brushes for a render target. onCopyFrom
 * copies the colours from another instance through the same setters.
 */
#region Using directives

using EVDELIX.Common.ComponentModel;
using EVDELIX.Drawing;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using EVDELIX.Util.Serializer;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Runtime.CompilerServices;

#endregion

namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
    /// <summary>
    /// Saved to XML only through the *_Xml string properties, because each Brush property is marked
    /// XmlIgnore.
    /// </summary>
    [XmlType("VaBarColors")]
    public class ColoredVaStripSettings : ConfigurableCopyableDrawingObjectBase
    {
        #region Properties

        #region ColorVaRange

        [Resource]
        private Brush colorVaRange;

        [Display(Name = "VA range", Order = 1)]
        [XmlIgnore]
        public Brush ColorVaRange
        {
            get { return colorVaRange; }
            // Null and equal brushes are dropped, so once a colour is set it cannot be cleared
            // back to null, and re-assigning the same brush raises no change event. Other brushes
            // are stored in frozen form through GetFrozenBrush.
            set
            {
                if (value == null || value.Equals(colorVaRange))
                    return;
                colorVaRange = value.GetFrozenBrush();
                OnPropertyChanged("ColorVaRange");
            }
        }

        /// <summary>
        /// Converts the Brush to a string with BrushSerializer when saving. On load, the string
        /// goes through the ColorVaRange setter, so a value that deserialises to null keeps the
        /// current brush.
        /// </summary>
        [Browsable(false), XmlElement("VaRangeColor")]
        public string ColorVaRange_Xml
        {
            get { return BrushSerializer.ToString(ColorVaRange); }
            set { ColorVaRange = BrushSerializer.FromString(value); }
        }

        #endregion

        #region ColorPocRange

        [Resource]
        private Brush colorPocRange;

        [Display(Name = "POC range", Order = 2)]
        [XmlIgnore]
        public Brush ColorPocRange
        {
            get { return colorPocRange; }
            set
            {
                if (value == null || value.Equals(colorPocRange))
                    return;
                colorPocRange = value.GetFrozenBrush();
                OnPropertyChanged("ColorPocRange");
            }
        }

        /// <summary>
        /// XML string form of ColorPocRange, using the same BrushSerializer round trip and
        /// null-ignoring setter as the VA colour.
        /// </summary>
        [Browsable(false), XmlElement("PocRangeColor")]
        public string ColorPocRange_Xml
        {
            get { return BrushSerializer.ToString(ColorPocRange); }
            set { ColorPocRange = BrushSerializer.FromString(value); }
        }

        #endregion

        #region ColorLowRange

        [Resource]
        private Brush colorLowRange;

        [Display(Name = "Low range", Order = 3)]
        [XmlIgnore]
        public Brush ColorLowRange
        {
            get { return colorLowRange; }
            set
            {
                if (value == null || value.Equals(colorLowRange))
                    return;
                colorLowRange = value.GetFrozenBrush();
                OnPropertyChanged("ColorLowRange");
            }
        }

        /// <summary>
        /// XML string form of ColorLowRange, loaded through its setter like the other colours.
        /// </summary>
        [Browsable(false), XmlElement("LowRangeColor")]
        public string ColorLowRange_Xml
        {
            get { return BrushSerializer.ToString(ColorLowRange); }
            set { ColorLowRange = BrushSerializer.FromString(value); }
        }

        #endregion

        #region ColorHighRange

        [Resource]
        private Brush colorHighRange;

        [Display(Name = "High range", Order = 3)]
        [XmlIgnore]
        public Brush ColorHighRange
        {
            get { return colorHighRange; }
            set
            {
                if (value == null || value.Equals(colorHighRange))
                    return;
                colorHighRange = value.GetFrozenBrush();
                OnPropertyChanged("ColorHighRange");
            }
        }

        /// <summary>
        /// XML string form of ColorHighRange, loaded through its setter like the other colours.
        /// </summary>
        [Browsable(false), XmlElement("HighRangeColor")]
        public string ColorHighRange_Xml
        {
            get { return BrushSerializer.ToString(ColorHighRange); }
            set { ColorHighRange = BrushSerializer.FromString(value); }
        }

        #endregion

        #endregion

        #region Resources

        /// <summary>
        /// Direct2D counterpart of ColorLowRange for the current render target. Only this class
        /// assigns it, in onCreateDxResources.
        /// </summary>
        private SharpDX.Direct2D1.Brush dxLowBrush;

        [DxResource]
        internal SharpDX.Direct2D1.Brush DxLowBrush
        {
            get => dxLowBrush;
            private set => dxLowBrush = value;
        }

        /// <summary>
        /// Direct2D counterpart of ColorHighRange, set alongside the other Dx brushes.
        /// </summary>
        private SharpDX.Direct2D1.Brush dxHighBrush;

        [DxResource]
        internal SharpDX.Direct2D1.Brush DxHighBrush
        {
            get => dxHighBrush;
            private set => dxHighBrush = value;
        }

        private SharpDX.Direct2D1.Brush dxVaBrush;

        [DxResource]
        internal SharpDX.Direct2D1.Brush DxVaBrush
        {
            get => dxVaBrush;
            private set => dxVaBrush = value;
        }

        private SharpDX.Direct2D1.Brush dxPocBrush;

        [DxResource]
        internal SharpDX.Direct2D1.Brush DxPocBrush
        {
            get => dxPocBrush;
            private set => dxPocBrush = value;
        }

        #endregion

        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ColoredVaStripSettings() { }

        /// <summary>
        /// Copy constructor; it hands the source to the base constructor and adds nothing of its
        /// own.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ColoredVaStripSettings(ColoredVaStripSettings other) : base(other) { }

        /// <summary>
        /// Defaults apply only to colours still null, so colours already loaded from XML or copied
        /// in are kept. For example, a saved VA colour survives while an unsaved POC colour becomes
        /// green.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onCreateResources()
        {
            base.onCreateResources();

            if (ColorVaRange == null) ColorVaRange = Brushes.Yellow;
            if (ColorPocRange == null) ColorPocRange = Brushes.Green;
            if (ColorLowRange == null) ColorLowRange = Brushes.Blue;
            if (ColorHighRange == null) ColorHighRange = Brushes.Red;
        }

        /// <summary>
        /// Each ToDxBrush call reads a WPF brush, so this expects the four colours to be non-null,
        /// as onCreateResources makes them. The resulting brushes belong to the given target.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onCreateDxResources(SharpDX.Direct2D1.RenderTarget target)
        {
            base.onCreateDxResources(target);
            DxLowBrush = ColorLowRange.ToDxBrush(target);
            DxHighBrush = colorHighRange.ToDxBrush(target);
            DxVaBrush = ColorVaRange.ToDxBrush(target);
            DxPocBrush = ColorPocRange.ToDxBrush(target);
        }

        /// <summary>
        /// Copies nothing unless the base copy succeeds. Assignments use the property setters, so
        /// null colours in the source leave this object's colours as they are.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool onCopyFrom(object other)
        {
            if (!base.onCopyFrom(other))
                return false;

            var otherObj = other as ColoredVaStripSettings;

            ColorVaRange = otherObj.ColorVaRange;
            ColorPocRange = otherObj.ColorPocRange;
            ColorLowRange = otherObj.ColorLowRange;
            ColorHighRange = otherObj.ColorHighRange;

            return true;
        }

        #endregion
    }
}
