/*
 * Stores one value series for an engine's bars. Values and OHLCValues are lists indexed by the
 * engine's bar index, padded with nulls as later bars are written. While the source processes
 * realtime data, each write, reset or copy is also mirrored into the NinjaTrader PlotValues
 * series, whose index counts bars back from SourceCurrentBarIndex. Callers read through the
 * engine-relative helpers; renderers call GetValueForMode to get a sign-adjusted and optionally
 * tick-rounded value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using EVDELIX.Core;
using EVDELIX.Core.Render;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Indicators;
using SharpDX.Direct2D1;
using SharpDX;
using System.Windows;

namespace EVDELIX.Common.Data
{
	/// <summary>
	/// We keep both PlotValues and Values to keep compatiblity for older addons
	/// They might use different versions of EVDELIX, and expect to have everything backward compatible
	/// </summary>
	internal class DataSeries
	{
		/// <summary>
		/// Locker to avoid issues when playback is using more than one threads.
		/// Applies only to Value and OHLCValue.
		/// </summary>
		private object lockerData;

		public EVDELIX.Core.IEngine Engine { get; private set; }

		public DataSeriesType Type { get; private set; }

		public NinjaTrader.NinjaScript.Series<double> PlotValues { get; private set; }

		public List<double?> Values { get; private set; }

		public List<OHLCCandle> OHLCValues { get; private set; }

		/// <summary>
		/// Uses the internal Values list only when no plot series was supplied; otherwise the plot
		/// series length wins.
		/// </summary>
		public int Count
		{
			get
			{
				if (PlotValues == null)
				{
					return Values.Count;
				}

				return PlotValues.Count;
			}
		}

		public bool SupportsOHLC { get; private set; }

		public bool IsVisible { get; set; }

		/// <summary>
		/// A null assignment clears the bar through ResetValueAt instead of storing a value.
		/// </summary>
		public double? this[int index]
		{
			get
			{
				int barIndex = Engine.Bars.GetIndex(index);
				return GetValueAt(barIndex);
			}
			set
			{
				int barIndex = Engine.Bars.GetIndex(index);
				if (value.HasValue)
				{
					SetValueAt(barIndex, value.Value);
					return;
				}

				ResetValueAt(barIndex);
			}
		}

		public DataSeries(EVDELIX.Core.IEngine engine, DataSeriesType type, NinjaTrader.NinjaScript.Series<double> plotValues, bool isVisible = true)
		{
			lockerData = new object();
			if (engine == null)
			{
				throw new ArgumentNullException("Engine");
			}
			Engine = engine;
			Type = type;
			lock (lockerData)
			{
				Values = new List<double?>();
				OHLCValues = new List<OHLCCandle>();
			}
			PlotValues = plotValues;
			// Fixed at construction, so OHLC tracking cannot be switched on later for this series.
			SupportsOHLC = Engine.SupportedOHLCDataSeriesTypes.Contains(Type);
			IsVisible = isVisible;
		}

		public bool IsValidValue()
		{
			return IsValidValueAt(Engine.Bars.CurrentBarIndex);
		}

		/// <summary>
		/// Indexes past the padded end, negative indexes and null slots all count as invalid.
		/// </summary>
		public bool IsValidValueAt(int barIndex)
		{
			if ((barIndex >= 0 && barIndex < Values.Count))
			{
				return Values[barIndex] != null;
			}
			
			return false;
		}

		public bool IsValidOHLCValue()
		{
			return IsValidOHLCValueAt(Engine.Bars.CurrentBarIndex);
		}

		public bool IsValidOHLCValueAt(int barIndex)
		{
			if (!SupportsOHLC)
			{
				return false;
			}
			
			if (barIndex >= 0 && barIndex < OHLCValues.Count)
			{
				return OHLCValues[barIndex] != null;
			}
			
			return false;
		}


		public double GetValue()
		{
			return GetValueAt(Engine.Bars.CurrentBarIndex);
		}

		/// <summary>
		/// Returns 0 for a missing or null bar, so callers must check IsValidValueAt to tell a real
		/// zero from no value.
		/// </summary>
		public double GetValueAt(int index)
		{
			int barIndex = Engine.Bars.GetIndex(index);
			if (IsValidValueAt(barIndex))
			{
				return Values[barIndex].Value;
			}
			
			return 0;
		}


		public OHLCCandle GetOHLCValue()
		{
			return GetOHLCValueAt(Engine.Bars.CurrentBarIndex);
		}

		public OHLCCandle GetOHLCValueAt(int index)
		{
			if (!SupportsOHLC)
			{
				return null;
			}

			int barIndex = Engine.Bars.GetIndex(index);
			if (barIndex >= 0 && barIndex < OHLCValues.Count)
			{
				return OHLCValues[barIndex];
			}
			
			return null;
		}

		public void ResetValue()
		{
			this.ResetValueAt(Engine.Bars.CurrentBarIndex);
		}

		public void ResetValueAt(int index)
		{
			int barIndex = Engine.Bars.GetIndex(index);
			// Bars never written are left alone, so resetting never grows the lists.
			if (barIndex < 0 || barIndex >= Values.Count)
			{
				return;
			}

			lock (lockerData)
			{
				Values[barIndex] = null;
	
				if (SupportsOHLC)
				{					
					// If the OHLC list is shorter than Values here, the method returns from inside
					// the lock before the plot reset below.
					if (barIndex < 0 || barIndex >= OHLCValues.Count)
					{
						return;
					}

					OHLCValues[barIndex] = null;
				}

				if (Engine.Source.IsProcessingRealtimeData && PlotValues != null)
				{
					// Converts to a bars-ago index: with SourceCurrentBarIndex 100 and barIndex
					// 97, plot slot 3 is reset; barIndex 0 maps to 100 and falls outside the
					// strict upper bound.
					int otherIndex = Engine.Bars.SourceCurrentBarIndex - barIndex;
					if (otherIndex >= 0 && otherIndex < Engine.Bars.SourceCurrentBarIndex)
					{
						PlotValues.Reset(otherIndex);
					}
				}
			}
		}

		public void SetValue(double value)
		{
			this.SetValueAt(Engine.Bars.CurrentBarIndex, value);
		}

		public void SetValueAt(int index, double value)
		{
			int barIndex = Engine.Bars.GetIndex(index);
			// Writes are accepted up to LastBarIndex, which may lie past the current bar.
			if (barIndex < 0 || barIndex > Engine.Bars.LastBarIndex)
			{
				return;
			}

			lock (lockerData)
			{
				// Pads both lists with nulls up to barIndex so the assignments below stay in
				// range.
				TryToCreateNewValue(barIndex);

				Values[barIndex] = value;

				if (SupportsOHLC)
				{					
					if (OHLCValues[barIndex] == null)
					{
						OHLCValues[barIndex] = new OHLCCandle();
					}

					// Each write to the same bar feeds the candle, so repeated sets build its
					// range rather than replacing it.
					OHLCValues[barIndex].AddValue(value);
				}

				if (Engine.Source.IsProcessingRealtimeData && PlotValues != null)
				{
					int otherIndex = Engine.Bars.SourceCurrentBarIndex - barIndex;
					if (otherIndex >= 0 && otherIndex < Engine.Bars.SourceCurrentBarIndex)
					{
						PlotValues[otherIndex] = value;
					}
				}				
			}
		}

		public void CopyValues(int indexFrom, int indexTo, bool onlyValid = true)
		{
			lock (lockerData)
			{
				indexFrom = Engine.Bars.GetIndex(indexFrom);
				indexTo = Engine.Bars.GetIndex(indexTo);

				if (indexFrom < 0 || indexTo < 0)
				{
					return;
				}

				// Both ends must be at or before the current bar, a tighter limit than SetValueAt
				// uses.
				if (indexFrom > Engine.Bars.CurrentBarIndex || indexTo > Engine.Bars.CurrentBarIndex)
				{
					return;
				}

				// With onlyValid, an empty source bar (or a missing candle when OHLC is tracked)
				// leaves the target untouched.
				if (onlyValid)
				{
					if (!this.IsValidValueAt(indexFrom))
					{
						return;
					}

					if (SupportsOHLC && !this.IsValidOHLCValueAt(indexFrom))
					{
						return;
					}
				}

				this.TryToCreateNewValue(indexTo);
				
				Values[indexTo] = Values[indexFrom];
				if (SupportsOHLC)
				{
					// Assigns the candle reference, so both bars then share one candle object and
					// later AddValue calls on either bar change both.
					OHLCValues[indexTo] = OHLCValues[indexFrom];
				}

				if (Engine.Source.IsProcessingRealtimeData && PlotValues != null)
				{
					int otherIndexTo = Engine.Bars.SourceCurrentBarIndex - indexTo;
					int otherIndexFrom = Engine.Bars.SourceCurrentBarIndex - indexFrom;
					if ((otherIndexFrom >= 0 && otherIndexFrom < Engine.Bars.SourceCurrentBarIndex) && (otherIndexTo >= 0 && otherIndexTo < Engine.Bars.SourceCurrentBarIndex))
					{
						PlotValues[otherIndexTo] = PlotValues[otherIndexFrom];
					}
				}
			}
		}

		/// <summary>
		/// Only appends; existing entries are never overwritten or removed.
		/// </summary>
		public void TryToCreateNewValue(int barIndex)
		{
			lock (lockerData)
			{
				for (int i = Values.Count; i <= barIndex; i++)
				{
					Values.Add(null);
				}

				if (SupportsOHLC)
				{
					for (int j = OHLCValues.Count; j <= barIndex; j++)
					{
						OHLCValues.Add(null);
					}
				}
			}
		}

		/// <summary>
		/// Pushes every non-null stored value into the plot series using the same bars-ago mapping,
		/// without the range check the realtime paths apply.
		/// </summary>
		public void SyncWithPlotValues()
		{
			if (PlotValues == null)
			{
				return;
			}

			lock (lockerData)
			{
				for (int valuesIndex = 0; valuesIndex < Values.Count; valuesIndex++)
				{
					var value = Values[valuesIndex];
					if (value == null)
					{
						continue;
					}

					int plotValuesIndex = Engine.Bars.SourceCurrentBarIndex - valuesIndex;
					PlotValues[plotValuesIndex] = value.Value;
				}
			}
		}

		public double? GetValueForMode(int barIndex, DataSeriesRendererSettings settings)
		{
			if (settings == null)
			{
				return null;
			}

			if (!IsValidValueAt(barIndex))
			{
				return null;
			}

			var value = GetValueAt(barIndex);
			switch (settings.ValueMode)
			{
				case DataSeriesRendererSettings.ValueModeEnum.Negative:
					// Only positive values are flipped: 2.5 becomes -2.5 while -1.25 stays -1.25.
					value = value > 0 ? -value : value;
					break;

				case DataSeriesRendererSettings.ValueModeEnum.Positive:
					// Both 2.5 and -1.25 come out positive (2.5 and 1.25).
					value = Math.Abs(value);
					break;
						
				case DataSeriesRendererSettings.ValueModeEnum.Reversed:
					value = -value;
					break;
			}
			// Unless smoothing is enabled, the adjusted value is snapped to the instrument tick
			// size before rendering.
			return settings.IsSmooth ? value : (double?) Engine.InstrumentPrice.RoundToInstrumentTickSize(value);
		}
	}
}
