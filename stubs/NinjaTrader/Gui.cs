// Stand-in for the host program's (NinjaTrader 8) API: called members only. Windows, charts and
// drawing keep their real WPF/SharpDX types and do nothing here (no chart exists on this machine).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NinjaTrader.Gui
{
	[AttributeUsage(AttributeTargets.All)]
	public class PropertyEditorAttribute : Attribute
	{
		public PropertyEditorAttribute(string editor) { }
		public string Filter { get; set; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public class CategoryDefaultExpandedAttribute : Attribute
	{
		public CategoryDefaultExpandedAttribute(bool expanded) { }
	}

	/// <summary>No box can be shown here: the text is printed as one line and nothing is chosen.</summary>
	public static class NTMessageBox
	{
		public static MessageBoxResult Show(string text, string caption, MessageBoxImage icon) { Console.WriteLine(caption + ": " + text); return MessageBoxResult.None; }
		public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon) => Show(text, caption, icon);
		public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon, System.Windows.Forms.MessageBoxDefaultButton defaultButton, bool topMost) => Show(text, caption, icon);
	}

	public class ControlCenter : Tools.NTWindow
	{
		public ObservableCollection<object> MainMenu { get; } = new ObservableCollection<object>();
		public object FindFirst(string name) => null;
	}

	public class Plot
	{
		public string Name { get; set; }
		public Brush Brush { get; set; }
	}

	public enum TradingHoursBreakLineVisible { AllBreaks, Off }

	public class Stroke
	{
		public Brush Brush { get; set; }
		public SharpDX.Direct2D1.Brush BrushDX { get; set; }
		public float Width { get; set; }
		public bool IsVisible { get; set; }
		public TradingHoursBreakLineVisible TradingHoursBreakLineVisible { get; set; }
	}

	/// <summary>Wraps a descriptor with other attributes; ownerSelector maps the component to the object the wrapped descriptor reads and writes.</summary>
	public class PropertyDescriptorExtended : PropertyDescriptor
	{
		readonly PropertyDescriptor inner; readonly Func<object, object> ownerSelector, setOwnerSelector;
		public PropertyDescriptorExtended(PropertyDescriptor inner, Func<object, object> ownerSelector, Func<object, object> setOwnerSelector, Attribute[] attributes) : base(inner, attributes)
		{ this.inner = inner; this.ownerSelector = ownerSelector; this.setOwnerSelector = setOwnerSelector; }
		object Owner(object c) => ownerSelector != null ? ownerSelector(c) : c;
		public override Type ComponentType => inner.ComponentType;
		public override bool IsReadOnly => Attributes.Contains(ReadOnlyAttribute.Yes) || inner.IsReadOnly;
		public override Type PropertyType => inner.PropertyType;
		public override bool CanResetValue(object component) => inner.CanResetValue(Owner(component));
		public override object GetValue(object component) => inner.GetValue(Owner(component));
		public override void ResetValue(object component) => inner.ResetValue(Owner(component));
		public override void SetValue(object component, object value) => inner.SetValue(setOwnerSelector != null ? setOwnerSelector(component) : Owner(component), value);
		public override bool ShouldSerializeValue(object component) => inner.ShouldSerializeValue(Owner(component));
	}
}

namespace NinjaTrader.Gui.Chart
{
	public enum ScaleJustification { Right }

	public class ChartControl : UserControl
	{
		public ChartControlProperties Properties { get; set; }
		public ChartBars PrimaryBars { get; set; }
		public List<global::NinjaTrader.NinjaScript.IndicatorRenderBase> Indicators { get; } = new List<global::NinjaTrader.NinjaScript.IndicatorRenderBase>();
		public List<ChartPanel> ChartPanels { get; } = new List<ChartPanel>();
		public UIElement ChartTab { get; set; }
		public Window OwnerChart { get; set; }
		public PresentationSource PresentationSource { get; set; }
		public double BarWidth { get; set; }
		public double AxisXHeight { get; set; }
		/// <summary>
		/// Both answer 0 for any bar. NinjaTrader gives the painted bar width and the bar's x pixel
		/// on the chart, so anything laid out from these values here collapses onto the left edge.
		/// </summary>
		public float GetBarPaintWidth(ChartBars chartBars) => 0;
		public int GetXByBarIndex(ChartBars chartBars, int barIndex) => 0;
	}

	public class ChartControlProperties
	{
		public Brush ChartBackground { get; set; }
		public Brush ChartText { get; set; }
		public Stroke AxisPen { get; set; }
		public Stroke GridLineHPen { get; set; }
		public Stroke GridLineVPen { get; set; }
		public Tools.SimpleFont LabelFont { get; set; }
		public float BarDistance { get; set; }
		public int BarMarginRight { get; set; }
	}

	public class ChartPanel : UserControl
	{
		public int X { get; set; }
		public int Y { get; set; }
		public int W { get; set; }
		public int H { get; set; }
		public List<UIElement> PanelUiElements { get; } = new List<UIElement>();
	}

	public class ChartScale
	{
		public double MinValue { get; set; }
		public double MaxValue { get; set; }
		public double MaxMinusMin => MaxValue - MinValue;
		/// <summary>
		/// Both answer 0 whatever the input. NinjaTrader maps a price to a y pixel in the panel and
		/// back using the scale's range.
		/// </summary>
		public int GetYByValue(double value) => 0;
		public double GetValueByY(float y) => 0;
	}

	public class BarsProperties
	{
		public global::NinjaTrader.NinjaScript.ChartStyles.ChartStyle ChartStyle { get; set; }
		public Stroke TradingHoursBreakLine { get; set; }
	}

	public class ChartBars
	{
		public BarsProperties Properties { get; set; }
		public int Count { get; set; }
		public int CurrentBar { get; set; }
		public int FromIndex { get; set; }
		public int ToIndex { get; set; }
		/// <summary>
		/// Always 0 here. NinjaTrader finds the index of the bar under the given x pixel.
		/// </summary>
		public int GetBarIdxByX(ChartControl chartControl, int x) => 0;
	}

	public class ChartTimeAxis : FrameworkElement { }

	public static class ChartingExtensions
	{
		public static int ConvertToHorizontalPixels(this double wpfX, PresentationSource target) => (int)Math.Round(wpfX * (target?.CompositionTarget?.TransformToDevice.M11 ?? 1));
		public static int ConvertToVerticalPixels(this double wpfY, PresentationSource target) => (int)Math.Round(wpfY * (target?.CompositionTarget?.TransformToDevice.M22 ?? 1));
	}
}

namespace NinjaTrader.Gui.Tools
{
	public class NTWindow : Window
	{
		public string Caption { get; set; }
	}

	public class NTMenuItem : MenuItem { }
	public class InstrumentsMenuItem : NTMenuItem { }

	public class SimpleFont
	{
		string familyName; FontFamily family;
		public SimpleFont() { }
		public SimpleFont(string family, double size) { familyName = family; Size = size; }
		public FontFamily Family { get => family ?? (familyName != null ? family = new FontFamily(familyName) : null); set => family = value; }
		public double Size { get; set; }
		public bool Bold { get; set; }
		public bool Italic { get; set; }
		/// <summary>
		/// Null here, unlike NinjaTrader, which builds a DirectWrite text format from the font's
		/// family, size and style, so code that draws text gets no format to use.
		/// </summary>
		public SharpDX.DirectWrite.TextFormat ToDirectWriteTextFormat() => null;
	}
}

namespace NinjaTrader.NinjaScript.ChartStyles
{
	public class ChartStyle
	{
		public Brush UpBrush { get; set; }
		public Brush DownBrush { get; set; }
		public SharpDX.Direct2D1.Brush UpBrushDX { get; set; }
		public SharpDX.Direct2D1.Brush DownBrushDX { get; set; }
	}
}

// Namespaces the project names in using lines but takes nothing from; a marker makes each exist.
namespace NinjaTrader.Gui.NinjaScript { internal static class NamespaceMarker { } }
namespace NinjaTrader.Gui.SuperDom { internal static class NamespaceMarker { } }
namespace NinjaTrader.NinjaScript.DrawingTools { internal static class NamespaceMarker { } }
namespace NinjaTrader.Core.FloatingPoint { internal static class NamespaceMarker { } }
