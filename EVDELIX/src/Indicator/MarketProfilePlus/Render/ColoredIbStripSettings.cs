/*
 * Holds the settings for a colored IB strip: three ascending multiples of the IB, and five colors,
 * one for the IB, one for each multiple and one for the open range. The multiple setters clamp
 * each new value against its neighbours. The color setters ignore null or equal brushes and store
 * the result of GetFrozenBrush. Colors reach XML only as strings through the *_Xml wrappers and
 * BrushSerializer. When resources are created, any color that is still null gets a default, and
 * the Direct2D pass turns each color into a brush for the given render target.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Math = System.Math;

namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
	using Common.ComponentModel;
	using Drawing;
	using System.ComponentModel.DataAnnotations;
	using Util;
	using Util.Extensions;
	using Util.Serializer;

	[XmlType("IbBarColors")]
	public class ColoredIbStripSettings : ConfigurableCopyableDrawingObjectBase
	{
		#region Member variables

		/// <summary>
		/// Zero means not yet set: the neighbouring setters skip their bound against a field that
		/// is still 0.
		/// </summary>
		private double valueIBx1;
		private double valueIBx2;
		private double valueIBx3;

		[Resource]
		private Brush colorIB;

		[Resource]
		private Brush colorIBx1;

		[Resource]
		private Brush colorIBx2;

		[Resource]
		private Brush colorIBx3;

		[Resource]
		private Brush colorOpenRange;

		#endregion

		#region Properties

		#region IB values

		[Display(GroupName = "IB values", Name = "Value #1", Order = 1)]
		public double ValueIBx1
		{
			get { return valueIBx1; }
			// Example with ValueIBx2 = 3.0: setting 5 stores min(5, 2.9) = 2.9, and setting 0.5
			// stores the floor 1.1.
			set
			{
				// An equal value returns before clamping, so no change notification is raised.
				if (value == valueIBx1)
					return;

				// Clamped into [1.1, ValueIBx2 - 0.1] so the multiples stay strictly ascending.
				// While ValueIBx2 is still 0, only the lower bound applies.
				valueIBx1 = valueIBx2 == 0 ? Math.Max(1.1, value) : Math.Max(1.1, Math.Min(value, valueIBx2 - 0.1));
				OnPropertyChanged("ValueIBx1");
			}
		}

		[Display(GroupName = "IB values", Name = "Value #2", Order = 2)]
		public double ValueIBx2
		{
			get { return valueIBx2; }
			set
			{
				if (value == valueIBx2)
					return;

				// Kept at least 0.1 above ValueIBx1 and 0.1 below ValueIBx3 once that is set. The lower bound wins
				// on conflict: with x1 = 2.0 and x3 = 2.05, the result is 2.1.
				valueIBx2 = Math.Max(valueIBx1 + 0.1, valueIBx3 == 0 ? value : Math.Min(value, valueIBx3 - 0.1));
				OnPropertyChanged("ValueIBx2");
			}
		}

		[Display(GroupName = "IB values", Name = "Value #3", Order = 3)]
		public double ValueIBx3
		{
			get { return valueIBx3; }
			set
			{
				if (value == valueIBx3)
					return;

				// Only a lower bound applies. With ValueIBx2 = 3.0, setting 2 stores 3.1, and
				// while ValueIBx2 is 0 the floor is 0.1.
				valueIBx3 = Math.Max(valueIBx2 + 0.1, value);
				OnPropertyChanged("ValueIBx3");
			}
		}

		#endregion

		#region Colors

		[XmlIgnore]
		[Display(GroupName = "Colors", Name = "IB", Order = 1)]
		public Brush ColorIB
		{
			get { return colorIB; }
			set
			{
				// Null and equal brushes are dropped. A failed deserialization or a null source
				// color therefore leaves the current brush in place.
				if (value == null || value.Equals(colorIB))
					return;

				colorIB = value.GetFrozenBrush();
				OnPropertyChanged("ColorIB");
			}
		}

		/// <summary>
		/// Written under the element IB as the string from BrushSerializer, because the Brush
		/// property itself is XmlIgnore. Browsable(false) keeps this string out of the property
		/// grid.
		/// </summary>
		[XmlElement("IB")]
		[Browsable(false)]
		public string ColorIB_Xml
		{
			get { return BrushSerializer.ToString(ColorIB); }
			// If FromString yields something that is not a Brush, the as cast gives null and the
			// ColorIB setter ignores it.
			set { ColorIB = BrushSerializer.FromString(value) as Brush; }
		}

		[XmlIgnore]
		[Display(GroupName = "Colors", Name = "IB x value #1", Order = 2)]
		public Brush ColorIBx1
		{
			get { return colorIBx1; }
			set
			{
				if (value == null || value.Equals(colorIBx1))
					return;

				colorIBx1 = value.GetFrozenBrush();
				OnPropertyChanged("ColorIBx1");
			}
		}

		[XmlElement("IBx1")]
		[Browsable(false)]
		public string ColorIBx1_Xml
		{
			get { return BrushSerializer.ToString(ColorIBx1); }
			set { ColorIBx1 = BrushSerializer.FromString(value) as Brush; }
		}

		[XmlIgnore]
		[Display(GroupName = "Colors", Name = "IB x value #2", Order = 3)]
		public Brush ColorIBx2
		{
			get { return colorIBx2; }
			set
			{
				if (value == null || value.Equals(colorIBx2))
					return;

				colorIBx2 = value.GetFrozenBrush();
				OnPropertyChanged("ColorIBx2");
			}
		}

		[XmlElement("IBx2")]
		[Browsable(false)]
		public string ColorIBx2_Xml
		{
			get { return BrushSerializer.ToString(ColorIBx2); }
			set { ColorIBx2 = BrushSerializer.FromString(value) as Brush; }
		}

		[XmlIgnore]
		[Display(GroupName = "Colors", Name = "IB x value #3", Order = 4)]
		public Brush ColorIBx3
		{
			get { return colorIBx3; }
			set
			{
				if (value == null || value.Equals(colorIBx3))
					return;

				colorIBx3 = value.GetFrozenBrush();
				OnPropertyChanged("ColorIBx3");
			}
		}

		[XmlElement("IBx3")]
		[Browsable(false)]
		public string ColorIBx3_Xml
		{
			get { return BrushSerializer.ToString(ColorIBx3); }
			set { ColorIBx3 = BrushSerializer.FromString(value) as Brush; }
		}

		[XmlIgnore]
		[Display(GroupName = "Colors", Name = "Open Range", Order = 4)]
		public Brush ColorOpenRange
		{
			get { return colorOpenRange; }
			set
			{
				if (value == null || value.Equals(colorOpenRange))
					return;

				colorOpenRange = value.GetFrozenBrush();
				OnPropertyChanged("ColorOpenRange");
			}
		}

		[XmlElement("OpenRange")]
		[Browsable(false)]
		public string ColorOpenRange_Xml
		{
			get { return BrushSerializer.ToString(ColorOpenRange); }
			set { ColorOpenRange = BrushSerializer.FromString(value) as Brush; }
		}

		#endregion

		#region Direct2D Brushes

		/// <summary>
		/// Direct2D counterpart of ColorIB, assigned only in onCreateDxResources. The private
		/// setter leaves other classes able only to read it.
		/// </summary>
		private SharpDX.Direct2D1.Brush dxIBBrush;

		[DxResource]
		internal SharpDX.Direct2D1.Brush DxIBBrush
		{
			get { return dxIBBrush; }
			private set { dxIBBrush = value; }
		}

		private SharpDX.Direct2D1.Brush dxIBx1Brush;

		[DxResource]
		internal SharpDX.Direct2D1.Brush DxIBx1Brush
		{
			get { return dxIBx1Brush; }
			private set { dxIBx1Brush = value; }
		}

		private SharpDX.Direct2D1.Brush dxIBx2Brush;

		[DxResource]
		internal SharpDX.Direct2D1.Brush DxIBx2Brush
		{
			get { return dxIBx2Brush; }
			private set { dxIBx2Brush = value; }
		}

		private SharpDX.Direct2D1.Brush dxIBx3Brush;

		[DxResource]
		internal SharpDX.Direct2D1.Brush DxIBx3Brush
		{
			get { return dxIBx3Brush; }
			private set { dxIBx3Brush = value; }
		}

		private SharpDX.Direct2D1.Brush dxOpenRangeBrush;

		[DxResource]
		internal SharpDX.Direct2D1.Brush DxOpenRangeBrush
		{
			get { return dxOpenRangeBrush; }
			private set { dxOpenRangeBrush = value; }
		}

		#endregion

		#endregion

		public ColoredIbStripSettings() { }

		public ColoredIbStripSettings(ColoredIbStripSettings other) : base(other) { }

		protected override void onCreateResources()
		{
			// Defaults apply only to colors that are still null, so colors loaded from XML or
			// copied in earlier are kept. They go through the setters, which store frozen brushes
			// and raise change notifications.
			base.onCreateResources();

			// intialize default values

			if (ColorIB == null)
				ColorIB = Brushes.Red;
			if (ColorIBx1 == null)
				ColorIBx1 = Brushes.Yellow;
			if (ColorIBx2 == null)
				ColorIBx2 = Brushes.PaleGreen;
			if (ColorIBx3 == null)
				ColorIBx3 = Brushes.LightSalmon;
			if (ColorOpenRange == null)
				ColorOpenRange = Brushes.Blue;
		}

		protected override void onCreateDxResources(SharpDX.Direct2D1.RenderTarget target)
		{
			base.onCreateDxResources(target);

			// ToDxBrush is called on each color with no null check, so all five colors must be set
			// before this runs. onCreateResources fills any that are still null.
			DxIBBrush = this.ColorIB.ToDxBrush(target);
			DxIBx1Brush = this.ColorIBx1.ToDxBrush(target);
			DxIBx2Brush = this.ColorIBx2.ToDxBrush(target);
			DxIBx3Brush = this.ColorIBx3.ToDxBrush(target);
			DxOpenRangeBrush = this.ColorOpenRange.ToDxBrush(target);
		}

		protected override bool onCopyFrom(object other)
		{
			// When the base copy fails, nothing of this class is copied and false is passed on.
			if (!base.onCopyFrom(other))
				return false;

			var settings = other as ColoredIbStripSettings;

			// The setters clamp against the current neighbour values, so the multiples are cleared
			// first and the old values of this instance do not limit the copied ones.
			valueIBx1 = valueIBx2 = valueIBx3 = 0;
			// Example: this instance holds 2, 3, 4 and the source holds 5, 6, 7. Without the
			// clearing, x1 = 5 would be cut to 2.9.
			ValueIBx1 = settings.ValueIBx1;
			ValueIBx2 = settings.ValueIBx2;
			ValueIBx3 = settings.ValueIBx3;
			// Colors go through their setters, so a null color on the source leaves this
			// instance's color unchanged instead of clearing it.
			ColorIB = settings.ColorIB;
			ColorIBx1 = settings.ColorIBx1;
			ColorIBx2 = settings.ColorIBx2;
			ColorIBx3 = settings.ColorIBx3;
			ColorOpenRange = settings.ColorOpenRange;

			return true;
		}
	}
}
