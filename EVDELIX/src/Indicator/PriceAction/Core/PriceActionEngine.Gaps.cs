/*
 * Detects three-bar price gaps and follows them until price trades back into them.
 * DetectGapForCurrentBar compares the bar two back with the current bar through ExistsGap. It
 * keeps the one forming gap in currentGap and builds its two GapFibo objects. CheckForGap first
 * lets that detection run, then walks activeGaps and closes, narrows or splits each older gap the
 * current bar enters. activeGaps is locked while it is changed, allGaps while closed gaps are
 * added, and events report each open, change, end and close.
 */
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
			if (!Parameters.CalculateGap)
				return;
			if (isInSession)
				DetectGapForCurrentBar();
			lock (activeGaps) {
				var endIndex = CurrentBarIndex;
				var tick = Bars.CurrentBar;
				// Walks backwards so that removing the entry at i leaves the lower, unvisited
				// entries in place. Children appended during the pass sit above i and are not
				// visited until the next call.
				for (int i = activeGaps.Count - 1; i >= 0; i--) {
					var activeGap = activeGaps[i];
					// The forming gap is maintained only by DetectGapForCurrentBar, so it is
					// skipped here.
					if (activeGap == null || activeGap == currentGap) {
						continue;
					}
					activeGap.EndBar = endIndex;
					// The gap zone runs from LowEdge to HighEdge. A down gap is entered when the
					// bar's high rises above LowEdge, and an up gap when the bar's low falls below
					// HighEdge.
					if ((activeGap.Type == Direction.Down && tick.High > activeGap.LowEdge) ||
						(activeGap.Type == Direction.Up && tick.Low < activeGap.HighEdge)) {
						// Without GapPreservePartial any touch closes the gap and moves it to allGaps.
						if (!Parameters.GapPreservePartial) {
							activeGap.Done = true;
							activeGaps.Remove(activeGap);
							lock (allGaps)
								allGaps.Add(activeGap);
							callGapClosedEvent(activeGap);
						} else {
							var needToClose=true;
							// A whole gap entered from one side only is narrowed in place and
							// stays open. Example: edges 10 to 11 and a bar with low 9.8 and high
							// 10.4 move LowEdge to 10.4.
							if (activeGap.IsPositive && !activeGap.Partial) {
								if (tick.Low <= activeGap.LowEdge && tick.High > activeGap.LowEdge && tick.High < activeGap.HighEdge) {
									activeGap.LowEdge = tick.High;
									needToClose = false;
									UpdateGapFiboRange(activeGap.Parent ?? activeGap);
								} else if (tick.High >= activeGap.HighEdge && tick.Low > activeGap.LowEdge && tick.Low < activeGap.HighEdge) {
									activeGap.HighEdge = tick.Low;
									needToClose = false;
									UpdateGapFiboRange(activeGap.Parent ?? activeGap);
								}
							} else if(activeGap.Partial && activeGap.Next==null) {
								if (tick.Low <= activeGap.LowEdge && tick.High > activeGap.LowEdge && tick.High < activeGap.HighEdge) {
									// No child is made when currentGap already spans exactly the
									// remaining range.
									if (currentGap == null || !InstrumentPrice.EqualPrices(currentGap.LowEdge, tick.High) ||
										!InstrumentPrice.EqualPrices(currentGap.HighEdge, activeGap.HighEdge)) {
										Gap ngap = new Gap(activeGap.Type, activeGap.EndBar);
										ngap.LowEdge = tick.High;
										ngap.HighEdge = activeGap.HighEdge;
										ngap.Partial = true;
										ngap.Parent = activeGap.Parent ?? activeGap;
										ngap.Previous = activeGap;
										ngap.Low = activeGap.Low;
										ngap.High = activeGap.High;
										ngap.EndBar = activeGap.EndBar;
										ngap.BaseParentStartedAt = activeGap.BaseParentStartedAt >= 0 ? activeGap.BaseParentStartedAt : -1;
										activeGap.Next = ngap;
										(ngap.Parent ?? ngap).LastChild = ngap;
										activeGaps.Add(ngap);
										UpdateGapFiboRange(ngap.Parent ?? ngap);
									}
								} else if (tick.High >= activeGap.HighEdge && tick.Low > activeGap.LowEdge && tick.Low < activeGap.HighEdge ) {
									if (currentGap == null || !InstrumentPrice.EqualPrices(currentGap.LowEdge, activeGap.LowEdge) ||
										!InstrumentPrice.EqualPrices(currentGap.HighEdge, tick.Low)) {
										Gap ngap = new Gap(activeGap.Type, activeGap.EndBar);
										ngap.LowEdge = activeGap.LowEdge;
										ngap.HighEdge = tick.Low;
										ngap.Partial = true;
										ngap.Parent = activeGap.Parent ?? activeGap;
										ngap.Previous = activeGap;
										ngap.Low = activeGap.Low;
										ngap.High = activeGap.High;
										ngap.EndBar = activeGap.EndBar;
										ngap.BaseParentStartedAt = activeGap.BaseParentStartedAt >= 0 ? activeGap.BaseParentStartedAt : -1;
										activeGap.Next = ngap;
										(ngap.Parent ?? ngap).LastChild = ngap;
										activeGaps.Add(ngap);
										UpdateGapFiboRange(ngap.Parent ?? ngap);
									}
								}  else if(tick.Low > activeGap.LowEdge && tick.High < activeGap.HighEdge && tick.Low < activeGap.HighEdge && tick.High > activeGap.LowEdge) {
									var ngap = new Gap(activeGap.Type, activeGap.EndBar);
									ngap.LowEdge = activeGap.Type == Direction.Up ? activeGap.LowEdge : tick.High;
									ngap.HighEdge = activeGap.Type == Direction.Up ? tick.Low : activeGap.HighEdge;
									ngap.Partial = true;
									ngap.Parent = activeGap.Parent ?? activeGap;
									ngap.Previous = activeGap;
									ngap.Low = activeGap.Low;
									ngap.High = activeGap.High;
									ngap.EndBar = activeGap.EndBar;
									ngap.BaseParentStartedAt = activeGap.BaseParentStartedAt >= 0 ? activeGap.BaseParentStartedAt : -1;
									activeGap.Next = ngap;
									(ngap.Parent ?? ngap).LastChild = ngap;
									activeGaps.Add(ngap);
									UpdateGapFiboRange(ngap.Parent ?? ngap);
								}
							}
							// Closing also happens when a whole gap is crossed completely, or when
							// a partial gap already has a Next.
							if (needToClose)
								CloseGap(activeGap);
						}
						// This runs for every gap the bar entered, whichever branch was taken.
						CheckForGapFiboEnd(activeGap);
					}
				}
			}
			CheckForGapFiboClose();
		}
		
		/// <summary>
		/// Returns true when the end bar lies wholly above the start bar's high, or wholly below
		/// its low, by at least GapMinPipsCount as measured by InstrumentPrice.Distance. A null bar
		/// on either side gives false.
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
				if (end_low > high && Math.Abs(InstrumentPrice.Distance(end_low, high)) >= Parameters.GapMinPipsCount)
				{
					return true;
				} else if (end_high < low && Math.Abs(InstrumentPrice.Distance(end_high, low)) >= Parameters.GapMinPipsCount)
				{
					return true;
				}
			}
			return false;
		}


		void DetectGapForCurrentBar()
		{
			if (!Parameters.CalculateGap)
				return;
			// Needs at least three bars for the indices below.
			if (CurrentBarIndex < 2)
				return;

			var endIndex = CurrentBarIndex;
			Tick startTick, previousTick, currentTick;
			double high, low;
			Direction direction;
			int startIndex;

			// Only the outer bars of the three are compared. The middle bar supplies the start
			// index and the second fibo's range.
			startTick = Bars[endIndex - 2];
			previousTick = Bars[endIndex - 1];
			currentTick = Bars.CurrentBar;

			// Example: a start bar with high 10 and low 9, and a current bar with high 12 and low
			// 11, give an up gap. LowEdge is 10, HighEdge is 11, Low is 9 and High is 12, and the
			// gap starts at the middle bar's index.
			if (currentGap == null && ExistsGap(startTick, currentTick)) {
				low = Math.Min(currentTick.High, startTick.High);
				high = Math.Max(currentTick.Low, startTick.Low);
				direction = currentTick.Low > startTick.High ? Direction.Up : Direction.Down;
				startIndex = endIndex - 1;

				currentGap = new Gap(direction, startIndex) { LowEdge = low, HighEdge = high, EndBar = endIndex, Low = Math.Min(currentTick.Low, startTick.Low), High = Math.Max(currentTick.High, startTick.High) };

				lock(activeGaps)
					activeGaps.Add(currentGap);

				if (Features.Instance.DebugLog.IsEnabled)
					_WriteDebugAndPrint(string.Format("Gap Direction: {0}, StartIndex: {1}, Time: {2}, Low: {3}, High: {4}", direction, startIndex, currentTick.Time, InstrumentPrice.FormatPrice(low, true), InstrumentPrice.FormatPrice(high, true)), FeatureDetail.None, PrintTo.OutputTab1);

				currentGapFibo[currentGap.Type] = new GapFibo(Parameters.IbLevelsKeys, currentGap, this);
				// Unlike the first fibo, this one is also given the middle bar's low and high.
				currentGap2Fibo[currentGap.Type] = new GapFibo(Parameters.IbLevelsKeys, currentGap, previousTick.Low, previousTick.High, this);
				callGapOpenedEvent(currentGap);
				callGapFiboChangedEvent(currentGapFibo[currentGap.Type]);
				callGap2FiboChangedEvent(currentGap2Fibo[currentGap.Type]);
			}

			if (currentGap == null)
				return;

			// While the three-bar test still holds, the edges and extremes are recomputed from the
			// latest bars. Only the fibos tied to currentGap are refreshed. This step also runs
			// straight after creation in the same call.
			if (ExistsGap(startTick, currentTick)) {
				currentGap.LowEdge = Math.Min(currentTick.High, startTick.High);
				currentGap.HighEdge = Math.Max(currentTick.Low, startTick.Low);
				currentGap.Low = Math.Min(currentTick.Low, startTick.Low);
				currentGap.High = Math.Max(currentTick.High, startTick.High);
				foreach (var gapFibo in currentGapFibo.Values) {
					if (gapFibo == null || gapFibo.Gap != currentGap)
						continue;
					gapFibo.Fibo.Update(currentGap.Low, currentGap.High);
					callGapFiboChangedEvent(gapFibo);
				}
			} else {
				// Once the test fails, the gap is removed from activeGaps and currentGap is
				// cleared. This lets a later bar open a new gap.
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
