/*
 * Holds the highlight, border and background options of the volume profile renderer settings. Each
 * option is a property whose setter skips unchanged values, stores the new value and then calls
 * OnPropertyChanged with the property's own name. Brush options are marked XmlIgnore; each has a
 * hidden string twin that carries it through BrushSerializer under the same element name, so
 * loading XML goes through the brush setter and its checks. Border and Background store a copy of
 * the object they are given, passed through ChangeChildValue. The Display Order values from 12 to
 * 27 fix the order in which these rows appear in the property grid.
 */
using EVDELIX.Util.Serializer;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Xml.Serialization;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Drawing;
using EVDELIX.Util;

namespace EVDELIX.Core.Render
{
	public partial class VolumeProfileRendererSettings : ConfigurableCopyableDrawingObjectBase
	{
		/// <summary>
		/// Every brush option below follows this pattern: XmlIgnore on the Brush, plus a
		/// Browsable(false) Xml string property that serializes it.
		/// </summary>
		[Display(Name = "VA#2 inside color", Order = 12)]
		[XmlIgnore]
		public Brush ColorVa2Inside
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return colorVa2Inside;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// A null or equal value returns early with no notification. A brush therefore
				// cannot be cleared through this setter, and assigning the current brush again
				// raises no change event.
				if (value == null || value.Equals(colorVa2Inside))
				{
					return;
				}
				// The field holds what GetFrozenBrush returns, not the caller's instance. It is
				// assigned before OnPropertyChanged so that handlers reading ColorVa2Inside see
				// the new brush.
				colorVa2Inside = value.GetFrozenBrush(null);
				OnPropertyChanged("ColorVa2Inside");
			}
		}

		/// <summary>
		/// Carries ColorVa2Inside through XML as the element ColorVa2Inside, because the Brush
		/// property itself is ignored by the serializer. Browsable(false) keeps this duplicate out
		/// of the property grid.
		/// </summary>
		[XmlElement("ColorVa2Inside")]
		[Browsable(false)]
		public string XmlColorVa2Inside
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return BrushSerializer.ToString(ColorVa2Inside);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// Deserialization goes through the brush setter. If BrushSerializer.FromString
				// yields null, the existing brush is kept rather than replaced.
				ColorVa2Inside = BrushSerializer.FromString(value);
			}
		}

		/// <summary>
		/// RefreshProperties.Repaint makes the property grid redraw its rows after this value
		/// changes.
		/// </summary>
		[Display(Name = "Fill highlights in hologram", Order = 13)]
		[RefreshProperties(RefreshProperties.Repaint)]
		public bool FillHighlightsInHologram
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return fillHighlightsInHologram;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// OnPropertyChanged is raised only on an actual change. Setting true twice
				// notifies once.
				if (value != fillHighlightsInHologram)
				{
					fillHighlightsInHologram = value;
					OnPropertyChanged("FillHighlightsInHologram");
				}
			}
		}

		/// <summary>
		/// Switches the POC highlight. Its brush is ColorPoc, and ColorPoc is persisted through
		/// XmlColorPoc.
		/// </summary>
		[Display(Name = "Highlight POC", Order = 14)]
		[RefreshProperties(RefreshProperties.Repaint)]
		public bool HighlightPoc
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return highlightPoc;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value != highlightPoc)
				{
					highlightPoc = value;
					OnPropertyChanged("HighlightPoc");
				}
			}
		}

		[Display(Name = "POC color", Order = 15)]
		[XmlIgnore]
		public Brush ColorPoc
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return colorPoc;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == null || value.Equals(colorPoc))
				{
					return;
				}
				// Same frozen-brush storage and set-then-notify order as ColorVa2Inside.
				colorPoc = value.GetFrozenBrush(null);
				OnPropertyChanged("ColorPoc");
			}
		}

		[Browsable(false)]
		[XmlElement("ColorPoc")]
		public string XmlColorPoc
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Reads through the ColorPoc getter, so the string reflects the stored brush
				// returned by GetFrozenBrush.
				return BrushSerializer.ToString(ColorPoc);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				ColorPoc = BrushSerializer.FromString(value);
			}
		}

		/// <summary>
		/// Browsable(true) states the default explicitly. The property shows in the grid exactly as
		/// the other switches do.
		/// </summary>
		[Display(Name = "Highlight mean", Order = 16)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Browsable(true)]
		public bool HighlightMean
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return highlightMean;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value != highlightMean)
				{
					highlightMean = value;
					OnPropertyChanged("HighlightMean");
				}
			}
		}

		[Display(Name = "Mean color", Order = 17)]
		[XmlIgnore]
		public Brush ColorMean
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return colorMean;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == null || value.Equals(colorMean))
				{
					return;
				}
				// Same storage pattern as the other brushes. An equal or null mean color is
				// ignored.
				colorMean = value.GetFrozenBrush(null);
				OnPropertyChanged("ColorMean");
			}
		}

		[Browsable(false)]
		[XmlElement("ColorMean")]
		public string XmlColorMean
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return BrushSerializer.ToString(ColorMean);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				ColorMean = BrushSerializer.FromString(value);
			}
		}

		/// <summary>
		/// Switches the VA mean highlight. Its brush is ColorVaMean.
		/// </summary>
		[Display(Name = "Highlight VA mean", Order = 18)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Browsable(true)]
		public bool HighlightVaMean
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return highlightVaMean;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value != highlightVaMean)
				{
					highlightVaMean = value;
					OnPropertyChanged("HighlightVaMean");
				}
			}
		}

		[XmlIgnore]
		[Display(Name = "VA Mean color", Order = 19)]
		public Brush ColorVaMean
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return colorVaMean;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == null || value.Equals(colorVaMean))
				{
					return;
				}
				colorVaMean = value.GetFrozenBrush(null);
				OnPropertyChanged("ColorVaMean");
			}
		}

		[Browsable(false)]
		[XmlElement("ColorVaMean")]
		public string XmlColorVaMean
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return BrushSerializer.ToString(ColorVaMean);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				ColorVaMean = BrushSerializer.FromString(value);
			}
		}

		/// <summary>
		/// One switch covers both the VA#1 low and high lines. Their brushes are ColorVa1Low and
		/// ColorVa1High.
		/// </summary>
		[Display(Name = "Highlight VA#1 low/high", Order = 20)]
		[RefreshProperties(RefreshProperties.Repaint)]
		public bool HighlightVa1
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return highlightVa1;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value != highlightVa1)
				{
					highlightVa1 = value;
					OnPropertyChanged("HighlightVa1");
				}
			}
		}

		[Display(Name = "VA#1 low color", Order = 21)]
		[XmlIgnore]
		public Brush ColorVa1Low
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return colorVa1Low;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == null || value.Equals(colorVa1Low))
				{
					return;
				}
				colorVa1Low = value.GetFrozenBrush(null);
				OnPropertyChanged("ColorVa1Low");
			}
		}

		[Browsable(false)]
		[XmlElement("ColorVa1Low")]
		public string XmlColorVa1Low
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return BrushSerializer.ToString(ColorVa1Low);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// Saved XML restores ColorVa1Low through this setter, with the same null-keeps-old
				// behaviour as the other brush strings.
				ColorVa1Low = BrushSerializer.FromString(value);
			}
		}

		[Display(Name = "VA#1 high color", Order = 22)]
		[XmlIgnore]
		public Brush ColorVa1High
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return colorVa1High;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == null || value.Equals(colorVa1High))
				{
					return;
				}
				colorVa1High = value.GetFrozenBrush(null);
				OnPropertyChanged("ColorVa1High");
			}
		}

		[Browsable(false)]
		[XmlElement("ColorVa1High")]
		public string XmlColorVa1High
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return BrushSerializer.ToString(ColorVa1High);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				ColorVa1High = BrushSerializer.FromString(value);
			}
		}

		/// <summary>
		/// Works like HighlightVa1 but for VA#2. Its brushes are ColorVa2Low and ColorVa2High.
		/// </summary>
		[Display(Name = "Highlight VA#2 low/high", Order = 23)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Browsable(true)]
		public bool HighlightVa2
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return highlightVa2;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value != highlightVa2)
				{
					highlightVa2 = value;
					OnPropertyChanged("HighlightVa2");
				}
			}
		}

		[XmlIgnore]
		[Display(Name = "VA#2 low color", Order = 24)]
		public Brush ColorVa2Low
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return colorVa2Low;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == null || value.Equals(colorVa2Low))
				{
					return;
				}
				colorVa2Low = value.GetFrozenBrush(null);
				OnPropertyChanged("ColorVa2Low");
			}
		}

		[XmlElement("ColorVa2Low")]
		[Browsable(false)]
		public string XmlColorVa2Low
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return BrushSerializer.ToString(ColorVa2Low);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				ColorVa2Low = BrushSerializer.FromString(value);
			}
		}

		[XmlIgnore]
		[Display(Name = "VA#2 high color", Order = 25)]
		public Brush ColorVa2High
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return colorVa2High;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == null || value.Equals(colorVa2High))
				{
					return;
				}
				colorVa2High = value.GetFrozenBrush(null);
				OnPropertyChanged("ColorVa2High");
			}
		}

		[Browsable(false)]
		[XmlElement("ColorVa2High")]
		public string XmlColorVa2High
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return BrushSerializer.ToString(ColorVa2High);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// This is the last brush string. Each Xml brush property maps to the element that
				// has its Brush property's name.
				ColorVa2High = BrushSerializer.FromString(value);
			}
		}

		/// <summary>
		/// With IsNullable = true, a null Border is written as a nil BorderSettings element instead
		/// of being omitted.
		/// </summary>
		[XmlElement("BorderSettings", IsNullable = true)]
		[Display(Name = "Border", Order = 26)]
		[RefreshProperties(RefreshProperties.Repaint)]
		public VolumeProfileRendererSettings.BorderSettings Border
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return borderSettings;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// The incoming value is compared with == against the stored object, so assigning
				// the object that Border currently returns does nothing.
				if (value == borderSettings)
				{
					return;
				}
				// A non-null value is not stored as is. The BorderSettings copy constructor builds
				// a new object from it, and ChangeChildValue receives that copy, the field by ref
				// and the name "Border". For example, assigning object A leaves Border returning
				// the new copy, not A. A null value passes through as null.
				// OnPropertyChanged("Border") follows.
				ChangeChildValue(ref borderSettings, (value == null) ? null : new VolumeProfileRendererSettings.BorderSettings(value), "Border");
				OnPropertyChanged("Border");
			}
		}

		[Display(Name = "Background", Order = 27)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[XmlElement("BackgroundSettings", IsNullable = true)]
		public VolumeProfileRendererSettings.BackgroundSettings Background
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return backgroundSettings;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// The same copy-on-assign rule as Border, with the condition inverted. The stored
				// Background is a BackgroundSettings copy of the value, or null, handed to
				// ChangeChildValue before OnPropertyChanged("Background").
				if (value != backgroundSettings)
				{
					ChangeChildValue(ref backgroundSettings, (value == null) ? null : new VolumeProfileRendererSettings.BackgroundSettings(value), "Background");
					OnPropertyChanged("Background");
				}
			}
		}
	}
}
