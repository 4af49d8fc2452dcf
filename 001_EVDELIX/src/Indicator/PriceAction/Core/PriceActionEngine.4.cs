using EVDELIX.Common;
using EVDELIX.Common.Data;
using static EVDELIX.Common.Features;
using EVDELIX.Core;
using EVDELIX.Indicator.PriceAction.Classes;
using NinjaTrader.NinjaScript;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Color = System.Windows.Media.Color;
using Brush = System.Windows.Media.Brush;

namespace EVDELIX.Indicator.PriceAction.Core
{
	internal partial class PriceActionEngine : EngineBase<PriceActionParameters>
	{
		// Gap Related Methods: START
		#region Gap Related Methods

		void CheckForGap(bool isInSession) {
			// Gap tracking is skipped entirely, including touch checks on older gaps, when gaps
			// are turned off.
			if (!Parameters.ShowGaps)
				return;
			// A new gap is only detected in session, but existing gaps keep being tested against
			// every tick.
			if (isInSession)
				DetectGapForCurrentBar();
			lock (activeGaps) {
				var endIndex = TicksData.Count;
				var tick = TicksData.Current;
				// Walks backwards because closed gaps are removed and split parts are appended
				// during the loop; appended parts are not visited in this pass.
				for (int i = activeGaps.Count - 1; i >= 0; i--) {
					var activeGap = activeGaps[i];
					// The forming gap is handled by DetectGapForCurrentBar, so it is never closed
					// or split here.
					if (activeGap == null || activeGap == currentGap) {
						continue;
					}
					activeGap.OpenedAt = endIndex;
					// A down gap is touched when price trades above its low; an up gap when price
					// trades below its high.
					if ((activeGap.Direction == Direction.Down && tick.High > activeGap.Low) ||
						(activeGap.Direction == Direction.Up && tick.Low < activeGap.High)) {
						// Without FilledOnly any touch closes the gap and moves it to allGaps.
						if (!Parameters.FilledOnly) {
							activeGap.Closed();
							activeGaps.Remove(activeGap);
							lock (allGaps)
								allGaps.Add(activeGap);
							callGapClosedEvent(activeGap);
						} else {
							var needToClose=true;
							// A positive gap shrinks in place: the side price reached moves to the
							// tick's far edge, and the gap stays open.
							if (activeGap.IsPositive && !activeGap.IsNegative) {
								// Tick covers the low edge and ends inside, e.g. gap 10-14 with
								// tick 9-12 leaves 12-14.
								if (tick.Low <= activeGap.Low && tick.High > activeGap.Low && tick.High < activeGap.High) {
									activeGap.Low = tick.High;
									needToClose = false;
									UpdateGapFiboRange(activeGap.Parent ?? activeGap);
								} else if (tick.High >= activeGap.High && tick.Low > activeGap.Low && tick.Low < activeGap.High) {
									activeGap.High = tick.Low;
									needToClose = false;
									UpdateGapFiboRange(activeGap.Parent ?? activeGap);
								}
							} else if(activeGap.IsNegative && activeGap.Child==null) {
								if (tick.Low <= activeGap.Low && tick.High > activeGap.Low && tick.High < activeGap.High) {
									// Skips the split when the forming gap already spans the same
									// range, which avoids a duplicate part.
									if (currentGap == null || !InstrumentPrice.IsEqual(currentGap.Low, tick.High) ||
										!InstrumentPrice.IsEqual(currentGap.High, activeGap.High)) {
										Gap ngap = new Gap(activeGap.Direction, activeGap.OpenedAt);
										ngap.Low = tick.High;
										ngap.High = activeGap.High;
										ngap.IsNegative = true;
										// Every part points at the root gap, so retracement levels
										// always follow the root.
										ngap.Parent = activeGap.Parent ?? activeGap;
										ngap.GapToBaseParent = activeGap;
										ngap.GapToBaseLow = activeGap.GapToBaseLow;
										ngap.GapToBaseHigh = activeGap.GapToBaseHigh;
										ngap.OpenedAt = activeGap.OpenedAt;
										ngap.BaseParentStartedAt = activeGap.BaseParentStartedAt >= 0 ? activeGap.BaseParentStartedAt : -1;
										activeGap.Child = ngap;
										(ngap.Parent ?? ngap).NewChild = ngap;
										activeGaps.Add(ngap);
										UpdateGapFiboRange(ngap.Parent ?? ngap);
									}
								} else if (tick.High >= activeGap.High && tick.Low > activeGap.Low && tick.Low < activeGap.High ) {
									if (currentGap == null || !InstrumentPrice.IsEqual(currentGap.Low, activeGap.Low) ||
										!InstrumentPrice.IsEqual(currentGap.High, tick.Low)) {
										Gap ngap = new Gap(activeGap.Direction, activeGap.OpenedAt);
										ngap.Low = activeGap.Low;
										ngap.High = tick.Low;
										ngap.IsNegative = true;
										ngap.Parent = activeGap.Parent ?? activeGap;
										ngap.GapToBaseParent = activeGap;
										ngap.GapToBaseLow = activeGap.GapToBaseLow;
										ngap.GapToBaseHigh = activeGap.GapToBaseHigh;
										ngap.OpenedAt = activeGap.OpenedAt;
										ngap.BaseParentStartedAt = activeGap.BaseParentStartedAt >= 0 ? activeGap.BaseParentStartedAt : -1;
										activeGap.Child = ngap;
										(ngap.Parent ?? ngap).NewChild = ngap;
										activeGaps.Add(ngap);
										UpdateGapFiboRange(ngap.Parent ?? ngap);
									}
								}  else if(tick.Low > activeGap.Low && tick.High < activeGap.High && tick.Low < activeGap.High && tick.High > activeGap.Low) {
									var ngap = new Gap(activeGap.Direction, activeGap.OpenedAt);
									ngap.Low = activeGap.Direction == Direction.Up ? activeGap.Low : tick.Low;
									ngap.High = activeGap.Direction == Direction.Up ? tick.High : activeGap.High;
									ngap.IsNegative = true;
									ngap.Parent = activeGap.Parent ?? activeGap;
									ngap.GapToBaseParent = activeGap;
									ngap.GapToBaseLow = activeGap.GapToBaseLow;
									ngap.GapToBaseHigh = activeGap.GapToBaseHigh;
									ngap.OpenedAt = activeGap.OpenedAt;
									ngap.BaseParentStartedAt = activeGap.BaseParentStartedAt >= 0 ? activeGap.BaseParentStartedAt : -1;
									activeGap.Child = ngap;
									(ngap.Parent ?? ngap).NewChild = ngap;
									activeGaps.Add(ngap);
									UpdateGapFiboRange(ngap.Parent ?? ngap);
								}
							}
							// A touch that did not shrink the gap closes it, and so does a touch
							// on a negative gap that only ends up split.
							if (needToClose)
								CloseGap(activeGap);
						}
						CheckForGapFiboEnd(activeGap);
					}
				}
			}
			CheckForGapFiboClose();
		}
		
		/// <summary>
		/// True when the end bar leaves at least MinGapSize of untraded price above or below the
		/// start bar; false when either bar is null.
		/// </summary>
		bool ExistsGap(Tick start, Tick end) {
			if (start == null)
				return false;
			if (end == null)
			{
				return false;
			}
			else
			{
				var high = start.High;
				var low = start.Low;
				var end_high = end.High;
				var end_low = end.Low;
				if (end_low > high && Math.Abs(InstrumentPrice.Substract(end_low, high)) >= Parameters.MinGapSize)
				{
					return true;
				} else if (end_high < low && Math.Abs(InstrumentPrice.Substract(end_high, low)) >= Parameters.MinGapSize)
				{
					return true;
				}
			}
			return false;
		}


		void DetectGapForCurrentBar()
		{
			if (!Parameters.ShowGaps)
				return;
			// Needs at least three bars (or ticks in per-tick mode) for the indices below.
			if (!((Parameters.CalculatePerTick && TicksCount >= 2) || CurrentBar >= 2))
				return;

			var endIndex = TicksCount;
			Tick startTick, previousTick, currentTick;
			double high, low;
			Direction direction;
			int startIndex;

			// Compares the bar two back with the current bar; the middle bar only seeds the second
			// retracement.
			startTick = TicksData[endIndex - 2];
			previousTick = TicksData[endIndex - 1];
			currentTick = TicksData.Current;

			if (currentGap == null && ExistsGap(startTick, currentTick)) {
				// Low and high are the inner edges, e.g. bars 10-12 and 15-17 make a gap from 12
				// to 15.
				low = Math.Min(currentTick.High, startTick.High);
				high = Math.Max(currentTick.Low, startTick.Low);
				direction = currentTick.Low > startTick.High ? Direction.Up : Direction.Down;
				startIndex = endIndex - 1;

				currentGap = new Gap(direction, startIndex) { Low = low, High = high, OpenedAt = endIndex, GapToBaseLow = Math.Min(currentTick.Low, startTick.Low), GapToBaseHigh = Math.Max(currentTick.High, startTick.High) };

				lock(activeGaps)
					activeGaps.Add(currentGap);

				if (Settings.Instance.Debug.IsEnabled)
					_WriteDebugAndPrint(string.Format("Gap Direction: {0}, StartIndex: {1}, High: {2}, Low: {3}", direction, startIndex, currentTick.Time, InstrumentPrice.FormatPrice(low, true), InstrumentPrice.FormatPrice(high, true)), FeatureDetail.None, PrintTo.OutputTab1);

				currentGapFibo[currentGap.Direction] = new GapFibo(Parameters.IbLevelsKeys, currentGap, this);
				currentGap2Fibo[currentGap.Direction] = new GapFibo(Parameters.IbLevelsKeys, currentGap, previousTick.Low, previousTick.High, this);
				callGapOpenedEvent(currentGap);
				callGapFiboChangedEvent(currentGapFibo[currentGap.Direction]);
				callGap2FiboChangedEvent(currentGap2Fibo[currentGap.Direction]);
			}

			if (currentGap == null)
				return;

			// While the gap is forming its edges follow the current bar; once the bars overlap it
			// ends and stops being the forming gap.
			if (ExistsGap(startTick, currentTick)) {
				currentGap.Low = Math.Min(currentTick.High, startTick.High);
				currentGap.High = Math.Max(currentTick.Low, startTick.Low);
				currentGap.GapToBaseLow = Math.Min(currentTick.Low, startTick.Low);
				currentGap.GapToBaseHigh = Math.Max(currentTick.High, startTick.High);
				foreach (var gapFibo in currentGapFibo.Values) {
					if (gapFibo == null || gapFibo.Gap != currentGap)
						continue;
					gapFibo.Fibo.Update(currentGap.GapToBaseLow, currentGap.GapToBaseHigh);
					callGapFiboChangedEvent(gapFibo);
				}
			} else {
				callGapEndedEvent(currentGap);
				CheckForGapFiboEnd(currentGap);
				lock (activeGaps)
					activeGaps.Remove(currentGap);
				currentGap = null;
			}
		}


		#endregion
		// Gap Related Methods: END
	}
}
