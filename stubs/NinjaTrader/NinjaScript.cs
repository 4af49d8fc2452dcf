// Stand-in for the host program's (NinjaTrader 8) API: called members only, plain behaviour.
// The host's own part (SetState, SetBars, ProcessBar, ...) is in Host.cs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;

namespace NinjaTrader.NinjaScript
{
	public enum State { SetDefaults, Configure, Active, DataLoaded, Historical, Transition, Realtime, Terminated, Finalized }
	public enum Calculate { OnEachTick, OnBarClose }
	public enum PrintTo { OutputTab1, OutputTab2 }
	public enum Priority { High, Low, Medium }
	public enum MaximumBarsLookBack { Infinite }

	public abstract partial class NinjaScript
	{
		public State State { get; private set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public virtual string DisplayName => Name;
		public virtual void CopyTo(NinjaScript ninjaScript) { }
		protected virtual void OnStateChange() { }
	}

	public abstract partial class NinjaScriptBase : NinjaScript
	{
		public Calculate Calculate { get; set; }
		public MaximumBarsLookBack MaximumBarsLookBack { get; set; }
		public Instrument Instrument { get; private set; }
		public Bars Bars => BarsArray.Length > 0 ? BarsArray[0] : null;
		public Bars[] BarsArray { get; private set; } = new Bars[0];
		public BarsPeriod BarsPeriod { get; set; }
		public BarsPeriod[] BarsPeriods { get; private set; } = new BarsPeriod[0];
		public int BarsInProgress { get; private set; }
		public int CurrentBar => BarsInProgress < CurrentBars.Length ? CurrentBars[BarsInProgress] : -1;
		public int[] CurrentBars { get; private set; } = new int[0];
		public TimeSeries[] Times { get; private set; } = new TimeSeries[0];
		public Series<double>[] Values { get; private set; } = new Series<double>[0];
		public bool IsFirstTickOfBar { get; private set; }
		public bool IsTickReplay { get; set; }
		public bool[] IsTickReplays { get; private set; } = new bool[0];
		public bool IsOverlay { get; set; }
		public bool DisplayInDataBox { get; set; }
		public int Panel { get; set; }
		public BrushSeries BarBrushes { get; } = new BrushSeries();
		public BrushSeries CandleOutlineBrushes { get; } = new BrushSeries();
		protected virtual void OnBarUpdate() { }
		protected virtual void OnMarketData(MarketDataEventArgs marketDataUpdate) { }
		protected virtual void OnMarketDepth(MarketDepthEventArgs marketDepthUpdate) { }
		protected virtual void OnConnectionStatusUpdate(ConnectionStatusEventArgs connectionStatusUpdate) { }
	}

	/// <summary>Values per bar of the primary series, read and written by bars ago from the current bar.</summary>
	public class Series<T>
	{
		readonly NinjaScriptBase owner;
		readonly Dictionary<int, T> values = new Dictionary<int, T>();
		internal Series(NinjaScriptBase owner) { this.owner = owner; }
		int Index(int barsAgo) => (owner.CurrentBars.Length > 0 ? owner.CurrentBars[0] : -1) - barsAgo;
		public int Count => owner.Bars?.Count ?? 0;
		public T this[int barsAgo] { get => values.TryGetValue(Index(barsAgo), out var v) ? v : default(T); set => values[Index(barsAgo)] = value; }
		public void Reset(int barsAgo) => values.Remove(Index(barsAgo));
	}

	/// <summary>Bar times of one series by bars ago from that series' current bar.</summary>
	public class TimeSeries
	{
		readonly NinjaScriptBase owner;
		readonly int series;
		internal TimeSeries(NinjaScriptBase owner, int series) { this.owner = owner; this.series = series; }
		public DateTime this[int barsAgo] => owner.BarsArray[series].GetTime(owner.CurrentBars[series] - barsAgo);
	}

	public class BrushSeries
	{
		/// <summary>
		/// Ignores both arguments and keeps nothing, so bar colours set through it are lost in this
		/// stub; in NinjaTrader the brush colours that bar on the chart.
		/// </summary>
		public void Set(int barsAgo, Brush value) { }
	}

	public abstract class IndicatorBase : NinjaScriptBase
	{
		public Plot[] Plots { get; set; } = new Plot[0];
		public bool ArePlotsConfigurable { get; set; }
		public bool DrawOnPricePanel { get; set; }
		public bool IsSuspendedWhileInactive { get; set; }
		public bool ShowTransparentPlotsInDataBox { get; set; }
		public bool PaintPriceMarkers { get; set; }
		public bool IsCreatedByStrategy { get; set; }
		/// <summary>Adds a plot and a value series for it (Values has one series per plot).</summary>
		protected void AddPlot(Brush brush, string name)
		{
			Plots = Plots.Concat(new[] { new Plot { Brush = brush, Name = name } }).ToArray();
			SetValues(Plots.Length);
		}
	}

	public abstract class IndicatorRenderBase : IndicatorBase
	{
		public Gui.Chart.ChartControl ChartControl { get; set; }
		public Gui.Chart.ChartPanel ChartPanel { get; set; }
		public Gui.Chart.ChartBars ChartBars { get; set; }
		public SharpDX.Direct2D1.RenderTarget RenderTarget { get; set; }
		public Gui.Chart.ScaleJustification ScaleJustification { get; set; }
		public bool IsVisible { get; set; } = true;
		public double MinValue { get; set; }
		public double MaxValue { get; set; }
		public System.Collections.ObjectModel.ObservableCollection<System.Windows.FrameworkElement> UserControlCollection { get; set; }
		/// <summary>
		/// Does nothing in this stub; in NinjaTrader it asks the chart to repaint.
		/// </summary>
		public void ForceRefresh() { }
		public void SetZOrder(int zOrder) { }
		public virtual void OnCalculateMinMax() { }
		public virtual void OnRenderTargetChanged() { }
		protected virtual void OnRender(Gui.Chart.ChartControl chartControl, Gui.Chart.ChartScale chartScale) { }
	}

	public abstract class MarketAnalyzerColumnBase : NinjaScriptBase
	{
		public double CurrentValue { get; set; }
		public string CurrentText { get; set; }
		public Brush BackColor { get; set; }
		public Brush ForeColor { get; set; }
		public bool IsDataSeriesRequired { get; set; }
		public bool IsEditable { get; set; }
		public RangeType RangeType { get; set; }
		public int DaysBack { get; set; }
		public int BarsToLoad { get; set; }
		/// <summary>The cell text for a value: the instrument's price format when an instrument is set.</summary>
		public virtual string Format(double value) => Instrument != null ? Instrument.MasterInstrument.FormatPrice(value) : value.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}

	public abstract class AddOnBase : NinjaScript
	{
		protected virtual void OnWindowCreated(System.Windows.Window window) { }
		protected virtual void OnWindowDestroyed(System.Windows.Window window) { }
	}

	public class IndicatorBaseConverter : TypeConverter { }

	/// <summary>Alerts: recorded in Calls and printed as one line.</summary>
	public static class Alert
	{
		public static readonly List<string> Calls = new List<string>();
		/// <summary>
		/// Only records the line and prints it; in NinjaTrader the alert also goes to the Alerts
		/// window and can play its sound file.
		/// </summary>
		public static void AlertCallback(Instrument instrument, object source, string id, DateTime time, Priority priority, string message, string soundLocation, Brush backBrush, Brush foreBrush, int rearmSeconds)
		{
			var line = string.Format("Alert {0} {1:yyyy-MM-dd HH:mm:ss} {2} {3}: {4} (sound {5})", instrument?.FullName, time, priority, id, message, soundLocation);
			lock (Calls) Calls.Add(line);
			Console.WriteLine(line);
		}
	}
}

namespace NinjaTrader.NinjaScript.Indicators { public abstract class Indicator : IndicatorRenderBase { } }
namespace NinjaTrader.NinjaScript.MarketAnalyzerColumns { public abstract class MarketAnalyzerColumn : MarketAnalyzerColumnBase { } }
