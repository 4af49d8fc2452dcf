/*
 * Holds the user settings for the unfinished-business order-flow pattern: whether high and low
 * marks are shown, the ask and bid colors, and the mark size. Each setter ignores an unchanged
 * value and otherwise raises a property change. The WPF brushes are kept out of XML and are saved
 * through string shadow properties instead. When device resources are built for a render target,
 * the brushes are turned into cached Direct2D brushes.
 */
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using EVDELIX.Util.Serializer;
using NinjaTrader.Gui.Chart;
using SharpDX.Direct2D1;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows.Media;
using System.Xml.Serialization;
using Brush = System.Windows.Media.Brush;

namespace EVDELIX.Indicator.OrderFlowChart.Patterns.UnfinishedBusiness
{
	[XmlType(nameof(PatternUnfinishedBusiness))]
	public class PatternUnfinishedBusinessParameters :
		OrderFlowPatternParametersBase
	{
		[Display(Name = "Show business high", Order = 1)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[VisualSettings]
		public bool ShowBusinessHigh
		{
			get => showBusinessHigh;
			set {
				if (value == showBusinessHigh) return;
				showBusinessHigh = value;
				OnPropertyChanged(nameof(ShowBusinessHigh));
			}
		}
		private bool showBusinessHigh = true;

		[Display(Name = "Show business low", Order = 2)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[VisualSettings]
		public bool ShowBusinessLow
		{
			get => showBusinessLow;
			set
			{
				if (value == showBusinessLow) return;
				showBusinessLow = value;
				OnPropertyChanged(nameof(ShowBusinessLow));
			}
		}
		private bool showBusinessLow = true;

		[XmlIgnore]
		[Display(Name = "Ask business color", Order = 3)]
		[VisualSettings]
		[RefreshProperties(RefreshProperties.Repaint)]
		[NotifyParentProperty(true)]
		public Brush AskBusinessColor
		{
			get => askBusinessColor;
			set {
				// A null value is dropped, so the current brush stays. What gets stored is the
				// result of GetFrozenBrush, and later equality checks compare against that stored
				// value.
				if (value == null || value.Equals(askBusinessColor)) return;
				askBusinessColor = value.GetFrozenBrush();
				OnPropertyChanged(nameof(AskBusinessColor));
			}
		}
		[Resource]
		private Brush askBusinessColor = Brushes.Green;

		/// <summary>
		/// The brush itself is XmlIgnore'd, so this string carries it under the element name
		/// AskBusinessColor. Its setter goes through AskBusinessColor, so a null from FromString
		/// leaves the color unchanged.
		/// </summary>
		[XmlElement(nameof(AskBusinessColor))]
		[Browsable(false)]
		public string XmlAskBusinessColor
		{
			get => BrushSerializer.ToString(AskBusinessColor);
			set => AskBusinessColor = BrushSerializer.FromString(value);
		}

		[Display(Name = "Bid business color", Order = 4)]
		[VisualSettings]
		[RefreshProperties(RefreshProperties.Repaint)]
		[NotifyParentProperty(true)]
		[XmlIgnore]
		public Brush BidBusinessColor
		{
			get => bidBusinessColor;
			set {
				if (value == null || value.Equals(bidBusinessColor)) return;
				bidBusinessColor = value.GetFrozenBrush();
				OnPropertyChanged(nameof(BidBusinessColor));
			}
		}
		[Resource]
		private Brush bidBusinessColor = Brushes.Red;

		[XmlElement(nameof(BidBusinessColor))]
		[Browsable(false)]
		public string XmlBidBusinessColor
		{
			get => BrushSerializer.ToString(BidBusinessColor);
			set => BidBusinessColor = BrushSerializer.FromString(value);
		}

		[Display(Name = "Mark size", Order = 5)]
		[VisualSettings]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Range(4d, 15d)]
		public float MarkSize
		{
			get => markSize;
			set
			{
				if (value == markSize) return;
				markSize = value;
				OnPropertyChanged(nameof(MarkSize));
			}
		}
		/// <summary>
		/// The default of 5 lies inside the 4 to 15 range declared on the property.
		/// </summary>
		[Range(4d, 15d)]
		private float markSize = 5;

		/// <summary>Returns the cached Direct2D brush.</summary>
		[DxResource]
		internal SharpDX.Direct2D1.Brush DxAskBusiness { get; private set; }

		/// <summary>Returns the cached Direct2D brush.</summary>
		[DxResource]
		internal SharpDX.Direct2D1.Brush DxBidBusiness { get; private set; }

		protected override void onCreateResources()
		{
			base.onCreateResources();
			// After Free has nulled the color fields, this restores the green and red defaults.
			// The DX step below dereferences both colors, so they must not be null.
			if (AskBusinessColor == null)
				AskBusinessColor = Brushes.Green.GetFrozenBrush();
			if (BidBusinessColor == null)
				BidBusinessColor = Brushes.Red.GetFrozenBrush();
		}

		protected override void onCreateDxResources(RenderTarget target)
		{
			base.onCreateDxResources(target);
			// These brushes are built for this specific target and are cached until the DX
			// resources are created again.
			DxAskBusiness = AskBusinessColor.ToDxBrush(target);
			DxBidBusiness = BidBusinessColor.ToDxBrush(target);
		}

		internal override void Free()
		{
			// The fields are cleared directly because the setters reject null. Clearing them this
			// way raises no change notification.
			askBusinessColor = null;
			bidBusinessColor = null;
			base.Free();
		}

		internal PatternUnfinishedBusinessParameters()
		{
		}

		public PatternUnfinishedBusinessParameters(PatternUnfinishedBusinessParameters other) : base(other) { }

		protected override bool onCopyFrom(object other)
		{
			// If the base copy fails, nothing is copied. Copying through the setters means only
			// values that differ raise notifications.
			if (!base.onCopyFrom(other)) return false;
			var o = other as PatternUnfinishedBusinessParameters;
			ShowBusinessHigh = o.ShowBusinessHigh;
			ShowBusinessLow = o.ShowBusinessLow;
			AskBusinessColor = o.AskBusinessColor;
			BidBusinessColor = o.BidBusinessColor;
			MarkSize = o.MarkSize;
			return true;
		}

		protected override string onGetPatternParametersLabel()
		{
			// The low flag is passed before the high flag, so the template's placeholder order
			// decides where each appears. For example, low shown and high hidden gives YesPicker
			// then NoPicker.
			return string.Format(UiLabels.PatternUnfinishedBusinessParameters, ShowBusinessLow ? UiLabels.YesPicker : UiLabels.NoPicker, ShowBusinessHigh ? UiLabels.YesPicker : UiLabels.NoPicker);
		}
	}
}
