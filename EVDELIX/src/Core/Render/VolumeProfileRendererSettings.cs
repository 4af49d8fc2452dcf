/*
 * Holds the settings for drawing a volume profile: public options shown in a property editor, and
 * internal layout and statistics state. Every notifying setter returns early on an unchanged
 * value; otherwise it stores the value and raises OnPropertyChanged with the property's name. WPF
 * brushes are kept frozen and carry the XmlIgnore attribute. Each of them is written to XML
 * through a hidden string twin property that converts it with BrushSerializer. Separate SharpDX
 * Direct2D brush fields sit beside the WPF brushes.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using SharpDX;
using SharpDX.Direct2D1;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Profile;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Drawing;
using EVDELIX.Util;
using EVDELIX.Util.Serializer;
using System.ComponentModel.DataAnnotations;
using System.Windows.Media;
using Colors = System.Windows.Media.Colors;
using Brush = System.Windows.Media.Brush;
using Point = System.Windows.Point;
using Rectangle = EVDELIX.Drawing.Rectangle;

namespace EVDELIX.Core.Render
{
	public partial class VolumeProfileRendererSettings : ConfigurableCopyableDrawingObjectBase
	{
		/// <summary>
		/// The early return on equal values means a listener is notified only on a real change, so
		/// repeatedly assigning the same direction costs nothing.
		/// </summary>
		[Display(Name = "Direction", Order = 1)]
		public VolumeProfileDirection Direction
		{
			get { return direction; }
			set
			{
				if (value == direction)
				{
					return;
				}

				direction = value;
				OnPropertyChanged("Direction");
			}
		}

		[Display(Name = "Show values", Order = 2)]
		public bool ShowValues
		{
			get { return showValues; }
			set
			{
				if (value == showValues)
				{
					return;
				}

				showValues = value;
				OnPropertyChanged("ShowValues");
			}
		}

		/// <summary>
		/// IsNullable lets XmlSerializer write an explicit nil element when no data settings exist,
		/// instead of omitting the element.
		/// </summary>
		[XmlElement("DataSettings", IsNullable = true)]
		[Display(Name = "Data", Order = 3)]
		public DataSettings Data
		{
			get { return dataSettings; }
			set
			{
				if (value == dataSettings)
				{
					return;
				}

				// The setter copies the incoming value through the DataSettings copy constructor,
				// so the caller's instance is never stored. Null is passed through and clears the
				// data settings. The equality check compares against the stored copy, so any other
				// instance always produces a new copy.
				ChangeChildValue(ref dataSettings, value != null ? new DataSettings(value) : null, "Data");
				OnPropertyChanged("Data");
			}
		}

		/// <summary>
		/// RefreshProperties.Repaint asks a property grid to redraw all its rows after this value
		/// changes.
		/// </summary>
		[Display(Name = "Display mode", Order = 4)]
		[RefreshProperties(RefreshProperties.Repaint)]
		public VolumeProfileDisplayMode DisplayMode
		{
			get { return displayMode; }
			set
			{
				if (value == displayMode)
				{
					return;
				}

				displayMode = value;
				OnPropertyChanged("DisplayMode");
			}
		}

		[Display(Name = "Line dash style", Order = 5)]
		public LineDashStyle LineDashStyle
		{
			get { return lineDashStyle; }
			set
			{
				if (value == lineDashStyle)
				{
					return;
				}

				lineDashStyle = value;
				OnPropertyChanged("LineDashStyle");
			}
		}

		/// <summary>
		/// The setter itself stores any int. The 1 to 10 range exists only as a DataAnnotations
		/// attribute for whatever validates the object.
		/// </summary>
		[Display(Name = "Line width", Order = 6)]
		[Range(1, 10)]
		public int LineWidth
		{
			get { return lineWidth; }
			set
			{
				if (value == lineWidth)
				{
					return;
				}

				lineWidth = value;
				OnPropertyChanged("LineWidth");
			}
		}

		[Display(Name = "Size mode", Order = 7)]
		[RefreshProperties(RefreshProperties.Repaint)]
		public VolumeProfileSizeMode SizeMode
		{
			get { return sizeMode; }
			set
			{
				if (value == sizeMode)
				{
					return;
				}

				sizeMode = value;
				OnPropertyChanged("SizeMode");
			}
		}

		[Display(Name = "Max size", Order = 8)]
		public double MaxSize
		{
			get { return maxSize; }
			set
			{
				// This is exact double equality. NaN never equals itself, so assigning NaN raises
				// a change notification every time.
				if (value == maxSize)
				{
					return;
				}

				maxSize = value;
				OnPropertyChanged("MaxSize");
			}
		}

		[Display(Name = "Standard color", Order = 9)]
		[XmlIgnore]
		public Brush ColorStandard
		{
			get { return colorStandard; }
			set
			{
				// A null brush is ignored, so the colour cannot be cleared and keeps its previous
				// brush.
				if ((value == null) || value.Equals(colorStandard))
				{
					return;
				}

				// The stored brush is whatever DrawingUtil.GetFrozenBrush returns, which need not
				// be the instance that was passed in.
				colorStandard = DrawingUtil.GetFrozenBrush(value);
				OnPropertyChanged("ColorStandard");
			}
		}

		/// <summary>
		/// XmlSerializer persists the colour through this string under the element name
		/// ColorStandard, because the Brush property itself is ignored. Reading goes back through
		/// ColorStandard, so a null result from FromString leaves the existing colour in place.
		/// </summary>
		[Browsable(false)]
		[XmlElement("ColorStandard")]
		public string XmlColorStandard
		{
			get { return BrushSerializer.ToString(ColorStandard); }
			set { ColorStandard = BrushSerializer.FromString(value); }
		}

		[Display(Name = "Bar edge color", Order = 10)]
		[XmlIgnore]
		public Brush ColorBarEdge
		{
			get { return colorBarEdge; }
			set
			{
				if ((value == null) || value.Equals(colorBarEdge))
				{
					return;
				}

				colorBarEdge = DrawingUtil.GetFrozenBrush(value);
				OnPropertyChanged("ColorBarEdge");
			}
		}

		/// <summary>
		/// This follows the same pattern as XmlColorStandard: a string round trip through
		/// BrushSerializer, with the null guard applied by ColorBarEdge.
		/// </summary>
		[Browsable(false)]
		[XmlElement("ColorBarEdge")]
		public string XmlColorBarEdge
		{
			get { return BrushSerializer.ToString(ColorBarEdge); }
			set { ColorBarEdge = BrushSerializer.FromString(value); }
		}

		[Display(Name = "VA#1 inside color", Order = 11)]
		[XmlIgnore]
		public Brush ColorVa1Inside
		{
			get { return colorVa1Inside; }
			set
			{
				if ((value == null) || value.Equals(colorVa1Inside))
				{
					return;
				}

				colorVa1Inside = DrawingUtil.GetFrozenBrush(value);
				OnPropertyChanged("ColorVa1Inside");
			}
		}

		/// <summary>
		/// This follows the same pattern for the VA#1 inside colour.
		/// </summary>
		[Browsable(false)]
		[XmlElement("ColorVa1Inside")]
		public string XmlColorVa1Inside
		{
			get { return BrushSerializer.ToString(ColorVa1Inside); }
			set { ColorVa1Inside = BrushSerializer.FromString(value); }
		}

		/// <summary>
		/// Internal members are skipped by XmlSerializer and are not public for a property grid.
		/// This value and the ones below are therefore runtime state and are not persisted.
		/// </summary>
		internal StatisticsCapability StatisticsCapabilities
		{
			get { return statsCapabilities; }
			set
			{
				if (value == statsCapabilities)
				{
					return;
				}

				statsCapabilities = value;
				OnPropertyChanged("StatisticsCapabilities");
			}
		}

		/// <summary>
		/// This is a plain auto-property, so assigning it raises no change notification, unlike the
		/// statistics modes around it.
		/// </summary>
		internal PocVaStatisticsSettings PocVaSettings { get; set; }

		internal PocVaStatisticsMode NakedLinesDisplay
		{
			get { return nakedLinesDisplay; }
			set
			{
				if (value == nakedLinesDisplay)
				{
					return;
				}

				nakedLinesDisplay = value;
				OnPropertyChanged("NakedLinesDisplay");
			}
		}

		internal PocVaStatisticsMode EvoValuesDisplay
		{
			get { return evoValuesDisplay; }
			set
			{
				if (value == evoValuesDisplay)
				{
					return;
				}

				evoValuesDisplay = value;
				OnPropertyChanged("EvoValuesDisplay");
			}
		}

		/// <summary>
		/// ProfileArea, TotalArea, UseChartMargin and BarCenterOffset are auto-properties that
		/// raise no notification when set.
		/// </summary>
		internal Rectangle ProfileArea { get; set; }

		internal Rectangle TotalArea { get; set; }

		internal bool UseChartMargin { get; set; }

		internal int BarCenterOffset { get; set; }

		internal bool IsVisble
		{
			// Only the None display mode makes the profile invisible; every other mode counts as
			// visible.
			get { return DisplayMode != VolumeProfileDisplayMode.None; }
		}

		/// <summary>
		/// Each Has flag is true only when the matching child settings object is non-null.
		/// </summary>
		internal bool HasBackgroundSettings
		{
			get { return backgroundSettings != null; }
		}

		internal bool HasBorderSettings
		{
			get { return borderSettings != null; }
		}

		internal bool HasButtonsSettings
		{
			get { return buttonsSettings != null; }
		}

		internal bool HasDataSettings
		{
			get { return dataSettings != null; }
		}

		[Resource]
		private DataSettings dataSettings;
		[Resource]
		private BackgroundSettings backgroundSettings;
		[Resource]
		private BorderSettings borderSettings;
		[Resource]
		private ButtonsSettings buttonsSettings;
		private StatisticsCapability statsCapabilities;
		PocVaStatisticsMode nakedLinesDisplay;
		PocVaStatisticsMode evoValuesDisplay;

		/// <summary>
		/// With field initialisers, a deserialised object keeps these default colours for any
		/// element missing from the XML. XmlSerializer starts from a newly constructed instance.
		/// </summary>
		[Resource]
		private Brush colorStandard = Brushes.LimeGreen;

		[Resource]
		private Brush colorVa1Inside = Brushes.DodgerBlue;

		/// <summary>
		/// Several colours, such as the VA low and high colours, the POC colour and the means, have
		/// backing fields but no public property here.
		/// </summary>
		[Resource]
		private Brush colorVa1Low = Brushes.BlueViolet;

		[Resource]
		private Brush colorVa1High = Brushes.OrangeRed;

		[Resource]
		private Brush colorVa2Inside = Brushes.Blue;

		[Resource]
		private Brush colorVa2Low = Brushes.BlueViolet;

		[Resource]
		private Brush colorVa2High = Brushes.Red;

		[Resource]
		private Brush colorPoc = Brushes.Orange;

		[Resource]
		private Brush colorMean = Brushes.Red;

		[Resource]
		private Brush colorVaMean = Brushes.Yellow;

		[Resource]
		private Brush colorBarEdge = Brushes.LimeGreen;

		/// <summary>
		/// Each line defaults to width 1. Some lines are built from a WPF Brush and others from a
		/// Color.
		/// </summary>
		[Resource]
		private LineSettings lineNakedPoc = new LineSettings(Brushes.Orange, 1);

		[Resource]
		private LineSettings lineNakedMean = new LineSettings(Colors.Red, 1);

		[Resource]
		private LineSettings lineNakedVaMean = new LineSettings(Colors.Yellow, 1);

		[Resource]
		private LineSettings lineNakedVa1 = new LineSettings(Colors.SteelBlue, 1);

		[Resource]
		private LineSettings lineNakedVa2 = new LineSettings(Colors.Blue, 1);

		[Resource]
		private LineSettings lineLvn = new LineSettings(Colors.CornflowerBlue, 1);

		[Resource]
		private LineSettings lineHvn = new LineSettings(Colors.OrangeRed, 1);

		[Resource]
		private LineSettings lineEvoPoc = new LineSettings(Colors.Orange, 1);

		[Resource]
		private LineSettings lineEvoMean = new LineSettings(Colors.Red, 1);

		[Resource]
		private LineSettings lineEvoVaMean = new LineSettings(Colors.Yellow, 1);

		[Resource]
		private LineSettings lineEvoVa1 = new LineSettings(Colors.SteelBlue, 1);

		[Resource]
		private LineSettings lineEvoVa2 = new LineSettings(Colors.Blue, 1);

		/// <summary>
		/// These fields have no initialiser, so they start at their type defaults: false, 0, 0.0
		/// and each enum's zero value. For example, lineWidth starts at 0, below the declared 1 to
		/// 10 range.
		/// </summary>
		private bool fillHighlightsInHologram;
		private VolumeProfileDirection direction;
		private VolumeProfileDisplayMode displayMode;
		private bool showValues;
		private LineDashStyle lineDashStyle;
		private int lineWidth;
		private double maxSize;
		private VolumeProfileSizeMode sizeMode;
		private bool highlightPoc;
		private bool highlightMean;
		private bool highlightVaMean;
		private bool highlightVa1;
		private bool highlightVa2;

		/// <summary>
		/// These are Direct2D brushes from SharpDX, distinct from the WPF brushes above. They are
		/// private and not marked Resource.
		/// </summary>
		private SharpDX.Direct2D1.Brush brushStandard;
		private SharpDX.Direct2D1.Brush brushVa1Inside;
		private SharpDX.Direct2D1.Brush brushVa1Low;
		private SharpDX.Direct2D1.Brush brushVa1High;
		private SharpDX.Direct2D1.Brush brushVa2Inside;
		private SharpDX.Direct2D1.Brush brushVa2Low;
		private SharpDX.Direct2D1.Brush brushVa2High;
		private SharpDX.Direct2D1.Brush brushPoc;
		private SharpDX.Direct2D1.Brush brushMean;
		private SharpDX.Direct2D1.Brush brushVaMean;

		private SharpDX.Direct2D1.Brush brushBarEdge;
		private SharpDX.Direct2D1.Brush brushValueText;

		/// <summary>
		/// These two fields use their own enum types. They are separate from nakedLinesDisplay,
		/// which holds a PocVaStatisticsMode behind NakedLinesDisplay.
		/// </summary>
		private NakedLinesDisplayMode nakedLinesDisplayMode;
		private VolumeNodesDisplayMode volumeNodesDisplayMode;
	}
}
