/*
 * Tracks pivot lows and highs bar by bar and forwards volume-profile and gap notifications to
 * subscribers. CheckForPivot first lets DetectPivotForCurrentBar open a pivot when the previous
 * bar's extreme stands out from the bars on both sides. It then closes every active pivot whose
 * price the current bar trades through, moving it to allPivots and closedPivots. Each opened pivot
 * is added to, and each closed or ended pivot removed from, the currentPivotFibo entry for every
 * Direction. activePivots and allPivots are locked around each change.
 */
#region Using declarations

using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Common.Profile;
using EVDELIX.Core;
using EVDELIX.Indicator.PriceAction.Classes;
using EVDELIX.Indicator.PriceAction.Events;
using NinjaTrader.NinjaScript;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

#endregion Using declarations

namespace EVDELIX.Indicator.PriceAction.Core
{
    internal partial class PriceActionEngine : EngineBase<PriceActionParameters>
    {
        #region Methods (Handling)

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckForPivot(bool isInSession)
        {
            if (Parameters.CalculatePivot == false) return;

            // Only detection depends on the session; pivots already active are still checked and
            // closed outside it.
            if (isInSession == true)
                DetectPivotForCurrentBar();

            Tick current = Bars.CurrentBar;

            // Walking backwards keeps RemoveAt(i) from shifting entries not yet visited.
            for (int i = activePivots.Count - 1; i >= 0; i--)
            {
                Pivot currentPivot = activePivots[i];
                // Every active pivot, touched or not, has its EndBar extended to the current bar.
                currentPivot.EndBar = CurrentBarIndex;

                // The range test is inclusive: a pivot at 100 closes on a bar with low 99.5 and
                // high 101, and also on a bar whose high is exactly 100.
                if (currentPivot.Price >= current.Low && currentPivot.Price <= current.High)
                {
                    currentPivot.Done = true;

                    lock (activePivots) activePivots.RemoveAt(i);
                    lock (allPivots) allPivots.Add(currentPivot);

                    callPivotClosedEvent(currentPivot);
                    closedPivots.AddLast(currentPivot);

                    foreach (Direction direction in Enum.GetValues(typeof(Direction)))
                        currentPivotFibo[direction].RemovePivot(currentPivot);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DetectPivotForCurrentBar()
        {
            if (Parameters.CalculatePivot == false) return;

            // Three bars are needed (left, pivot, right): with OnBarClose the current index must
            // be at least 2, otherwise Count must be at least 3.
            bool hasEnoughBars = (Source.Calculate == Calculate.OnBarClose && CurrentBarIndex >= 2) || Count >= 3;
            if (hasEnoughBars == false) return;

            Tick previousTick = Bars.GetBar(CurrentBarIndex - 1);
            Tick currentTick = Bars.CurrentBar;

            double previousLow = previousTick.Low;
            double previousHigh = previousTick.High;

            // A low pivot is considered only while none is pending and the previous bar's low is
            // strictly below the current bar's low.
            if (currentPivotL == null && previousLow < currentTick.Low)
            {
                // Starting two bars back, the loop steps further left past bars whose low equals
                // previousLow, so a flat bottom counts as one pivot; it stops at the earliest bar
                // of the series.
                int indexLow = -2;
                while (InstrumentPrice.EqualPrices(previousLow, Bars.GetLow(indexLow)) == true)
                {
                    if (Source.Calculate == Calculate.OnBarClose)
                    {
                        if (CurrentBarIndex + indexLow <= 0) break;
                    }
                    else if (Count + indexLow == 1) break;

                    indexLow--;
                }

                int barIndex = CurrentBarIndex + indexLow;
                // Example: lows 101, 100, 100 and a current low of 100.5 skip the equal 100 and
                // compare against 101, so a low pivot at 100 is created with LeftBar at the 101
                // bar.
                if (previousLow < Bars.GetLow(barIndex))
                {
                    // The pivot sits on the previous bar; the current bar is its right edge and
                    // its first EndBar.
                    Pivot pivot = new Pivot(PivotType.Low, previousLow, CurrentBarIndex - 1);
                    pivot.LeftBar = barIndex;
                    pivot.RightBar = CurrentBarIndex;
                    pivot.EndBar = CurrentBarIndex;
                    currentPivotL = pivot;

                    lock (activePivots) activePivots.Add(currentPivotL);
                    if (Features.Instance.DebugLog.IsEnabled == true)
                        _WriteDebugAndPrint(string.Format("2 - CreatePivotLow 2 => {0}", CurrentBarIndex), Features.FeatureDetail.None, PrintTo.OutputTab1);

                    foreach (Direction direction in Enum.GetValues(typeof(Direction)))
                        currentPivotFibo[direction].AddPivot(currentPivotL);

                    callPivotOpenedEvent(currentPivotL);
                }
            }

            // Mirror of the low case: the previous high must be strictly above the current high.
            if (currentPivotH == null && previousHigh > currentTick.High)
            {
                int indexHigh = -2;
                while (InstrumentPrice.EqualPrices(previousHigh, Bars.GetHigh(indexHigh)) == true)
                {
                    if (Source.Calculate == Calculate.OnBarClose)
                    {
                        if (CurrentBarIndex + indexHigh <= 0) break;
                    }
                    else if (Count + indexHigh == 1) break;

                    indexHigh--;
                }

                int barIndex = CurrentBarIndex + indexHigh;
                // The pivot is kept only when the first differing high to the left is lower.
                if (previousHigh > Bars.GetHigh(barIndex))
                {
                    Pivot pivot = new Pivot(PivotType.High, previousHigh, CurrentBarIndex - 1);
                    pivot.LeftBar = barIndex;
                    pivot.RightBar = CurrentBarIndex;
                    pivot.EndBar = CurrentBarIndex;
                    currentPivotH = pivot;

                    lock (activePivots) activePivots.Add(currentPivotH);
                    if (Features.Instance.DebugLog.IsEnabled == true)
                        _WriteDebugAndPrint(string.Format("2 - CreatePivotHight 2 => {0}", CurrentBarIndex), Features.FeatureDetail.None, PrintTo.OutputTab1);

                    foreach (Direction direction in Enum.GetValues(typeof(Direction)))
                        currentPivotFibo[direction].AddPivot(currentPivotH);

                    callPivotOpenedEvent(currentPivotH);
                }
            }

            // Pending pivots are invalidated only while processing realtime data.
            if (Source.IsProcessingRealtimeData == false) return;

            // When the current bar reaches back down to the pending low, the pivot ends rather
            // than closes: it leaves activePivots but goes to neither allPivots nor closedPivots,
            // and clearing currentPivotL lets a new low pivot form.
            if (currentPivotL != null && currentPivotL.Price >= currentTick.Low)
            {
                foreach (Direction direction in Enum.GetValues(typeof(Direction)))
                    currentPivotFibo[direction].RemovePivot(currentPivotL);

                lock (activePivots) activePivots.Remove(currentPivotL);
                callPivotEndedEvent(currentPivotL);

                currentPivotL = null;
            }

            // Same rule for the pending high, ended when the current high reaches its price.
            if (currentPivotH != null && currentPivotH.Price <= currentTick.High)
            {
                foreach (Direction direction in Enum.GetValues(typeof(Direction)))
                    currentPivotFibo[direction].RemovePivot(currentPivotH);

                lock (activePivots) activePivots.Remove(currentPivotH);
                callPivotEndedEvent(currentPivotH);

                currentPivotH = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DistributeTick(Tick tick)
        {
            if (Parameters.CalculateVolumeProfile == false) return;

            if (volumeProfile == null) return;

            // Ticks outside the profile's bars are dropped, not added.
            if (volumeProfile.ContainsBar(tick.BarIndex) == true)
                volumeProfile.Distribute(tick);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnVolumeProfileRecalculatedHandler(VolumeProfile profile)
        {
            // Passes the recalculated profile straight on to subscribers of the engine.
            callVolumeProfileRecalculatedEvent(profile);
        }

        #endregion Methods (Handling)

        #region Methods (Events / Callback)

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callGapOpenedEvent(Gap gap)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null to invoke; a null gap raises nothing.
            GapOpenEventHandler eventHandler = GapOpened;
            if (gap != null && eventHandler != null)
                eventHandler(new GapEventArgs(gap));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callGapClosedEvent(Gap gap)
        {
            GapCloseEventHandler eventHandler = GapClosed;
            // Closed gaps use GapCloseEventArgs, while opened and ended gaps both use
            // GapEventArgs.
            if (gap != null && eventHandler != null)
                eventHandler(new GapCloseEventArgs(gap));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callGapEndedEvent(Gap gap)
        {
            GapEndEventHandler eventHandler = GapEnded;
            if (gap != null && eventHandler != null)
                eventHandler(new GapEventArgs(gap));
        }

        #endregion Methods (Events / Callback)
    }
}
