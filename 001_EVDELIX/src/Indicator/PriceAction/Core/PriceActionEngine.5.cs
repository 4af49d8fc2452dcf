using System;
using System.Collections.Generic;
using System.Linq;
using EVDELIX.Core;
using EVDELIX.Common.Data;
using EVDELIX.Core.Session;
using EVDELIX.Common;
using EVDELIX.Indicator.PriceAction.Events;
using System.Runtime.CompilerServices;
using EVDELIX.Indicator.PriceAction.Classes;

namespace EVDELIX.Indicator.PriceAction.Core
{
    internal partial class PriceActionEngine : EngineBase<PriceActionParameters>
    {
        #region Private Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CloseGap(Classes.Gap gap)
        {
            if (gap == null)
                return;

            // activeGaps is locked because other code may enumerate it while ticks are processed.
            lock (activeGaps)
            {
                // If the gap is complete remove it from the currently active list
                activeGaps.Remove(gap);
            }

            // Finished gaps are kept in allGaps and marked closed; unfinished gaps are dropped
            // from allGaps and ended instead.
            if (gap.IsFinished)
            {
                allGaps.Add(gap);

                // With no closing gap, a merged gap reports the close through its child, so the
                // closed event is raised for the child rather than the merged gap itself.
                if (gap.ClosingGap == null)
                {
                    gap.IsClosed = true;
                    if (gap.IsMerged)
                    {
                        if (gap.ChildGap != null)
                        {
                            gap.ChildGap.IsClosed = true;
                            callGapClosedEvent(gap.ChildGap);
                        }
                    }
                    else
                    {
                        callGapClosedEvent(gap);
                    }
                }
                else if (gap.IsMerged)
                {
                    gap.IsClosed = true;
                }
                return;
            }

            // Detach the gap from the gaps connected to it
            if (gap.ParentGap != null)
                gap.ParentGap.ChildGap = null;
            if (gap.ChildGap != null)
                gap.ChildGap.ParentGap = gap.ParentGap;

            callGapEndedEvent(gap);
            allGaps.Remove(gap);

            // The child is read after relinking, so it is still this gap's child and gets closed
            // here.
            if (gap.ChildGap != null)
            {
                gap.ChildGap.IsClosed = true;
                callGapClosedEvent(gap.ChildGap);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateGapFiboRange(Classes.Gap gap)
        {
            foreach(Direction dir in Enum.GetValues(typeof(Direction)))
            {
                GapFibo gapFibo = currentGapFibo[dir];

                // A fibo drawn on a gap follows its child when one exists, so the range is rebuilt
                // from the last gap of the chain.
                if ((gapFibo != null) && ((gapFibo.Gap.ChildGap ?? gapFibo.Gap) == gap))
                {
                    Classes.Gap gap2 = gap.LastGap ?? gap;
                    // Levels keep the previous keys; the end value and bar offset come from the
                    // last gap, or from this gap if it has none.
                    currentGapFibo[dir] = new GapFibo(gapFibo.Levels.Keys, gap, gap2.EndValue, gap2.BarOffset, this);
                    callGapFiboChangedEvent(gapFibo);
                }

            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckForGapFiboEnd(Classes.Gap gap)
        {
            foreach (Direction dir in Enum.GetValues(typeof(Direction)))
            {
                GapFibo gapFibo = currentGapFibo[dir];
                // A fibo ends when the gap it finished on, its last gap or else its own gap, is
                // the one passed in; both fibo sets are checked each direction.
                if ((gapFibo != null) && ((gapFibo.Gap.LastGap ?? gapFibo.Gap) == gap))
                {
                    currentGapFibo[dir] = null;
                    callGapFiboEndedEvent(gapFibo);
                    Disposer.FreeObject<GapFibo>(gapFibo);
                }
                gapFibo = currentGap2Fibo[dir];
                if ((gapFibo != null) && ((gapFibo.Gap.LastGap ?? gapFibo.Gap) == gap))
                {
                    currentGap2Fibo[dir] = null;
                    callGap2FiboEndedEvent(gapFibo);
                    Disposer.FreeObject<GapFibo>(gapFibo);
                }
                gapFibo = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckForGapFiboClose()
        {
            Tick lastTick = Bars[-1];
            foreach (Direction dir in Enum.GetValues(typeof(Direction)))
            {
                GapFibo gapFibo = currentGapFibo[dir];

                if ((gapFibo != null) && (gapFibo.IsClosed == false))
                {
                    // An up fibo closes when price trades above its end, a down fibo when price
                    // trades below its start; ClosePrice then stays fixed because closed fibos are
                    // skipped.
                    if((dir == Direction.Up) && (lastTick.Price > gapFibo.EndValue))
                    {
                        // Close Fibo
                        gapFibo.ClosePrice = lastTick.Price;
                        callGapFiboChangedEvent(gapFibo);
                    }
                    if ((dir == Direction.Down) && (lastTick.Price < gapFibo.StartValue))
                    {
                        // Close Fibo
                        gapFibo.ClosePrice = lastTick.Price;
                        callGapFiboChangedEvent(gapFibo);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckForIb(bool isInSession)
        {
            if (Parameters.IbEnabled == false)
                return;

            Tick lastTick = Bars.LastTick;

            // Tick-based bars accept a tick at exactly the start time, while time-based bars need
            // a tick strictly after it, since a bar stamped at the start time belongs to the
            // earlier period.
            if (Bars.BarsPeriod.Type == PeriodType.Tick)
            {
                if (lastTick.Time < ibStartTime)
                    return;
            }
            else
            {
                if (lastTick.Time <= ibStartTime)
                    return;
            }

            if (currentIb == null)
            {
                InitialBalance newIb = new InitialBalance(Parameters.IbLevelsKeys, this)
                {
                    StartBar = sessionStartBar
                };
                currentIb = newIb;
                newIb.Started += callIbStartedEvent;
                newIb.Changed += callIbChangedEvent;
                newIb.Stopped += callIbStoppedEvent;

                lock (allIbs)
                {
                    allIbs.Add(newIb);
                }
            }

            InitialBalance ib = currentIb as InitialBalance;
            if (ib == null)
                return;

            if (ib.FirstBar < 0)
                ib.FirstBar = lastTick.BarIndex;
            ib.LastBar = lastTick.BarIndex;

            if (ib.IsFinalized)
                return;

            // Until the end time passes, the bar keeps being extended; once a tick arrives after
            // the end time, the balance is finalized and later ticks only move LastBar.
            if (lastTick.Time <= ibEndTime)
            {
                ib.EndBar = ib.LastBar;
                ib.Low = lastTick.Ask;
                ib.High = lastTick.Bid;
                return;
            }

            // The previous balance, second from last in allIbs, loses its current flag only when
            // this one finalizes, so at most the newest finalized one is marked current.
            if (allIbs.Count > 1)
                allIbs[allIbs.Count - 2].IsCurrent = false;
            ib.IsCurrent = true;
            ib.IsFinalized = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CalculateIbTimes(SessionTimes sessionTimes)
        {
            DateTime sTime, eTime;
            if(sessionTimes == null)
                return;

            sTime = sessionTimes.SessionStart;
            eTime = sessionTimes.SessionEnd;
            TimeSpan timeDiff = eTime.Date - sTime.Date;

            // With IbFromFirstBar, the start becomes midnight of the current session's first bar
            // date.
            if (Parameters.IbFromFirstBar && (SessionCount >= 1))
                sTime = Bars.GetStartTime(SessionCount).Date;

            ibStartTime = sTime;

            if (Parameters.Session.SessionType == SessionType.Session)
            {
                ibEndTime = ibStartTime.Add(Parameters.IbEndTimeOfDay);
            }
            else if ((Parameters.Session.SessionType == SessionType.Day) || (Parameters.Session.SessionType == SessionType.Week))
            {
                TimeSpan endTimeOfDay = Parameters.IbEndTimeOfDay;
                // A zero end time of day means the balance runs a full day from the start.
                if (endTimeOfDay.TotalMinutes == 0d)
                {
                    ibEndTime = ibStartTime.AddDays(1);
                }
                else if (ibStartTime.Hour <= endTimeOfDay.Hours)
                {
                    ibEndTime = ibStartTime.Date.Add(endTimeOfDay);
                }
                else
                {
                    ibEndTime = ibStartTime.Date.AddDays(1).Add(endTimeOfDay);
                }
                // IbCalculationDays extends the end by whole days; a value of 1 adds nothing.
                ibEndTime = ibEndTime.AddDays(Parameters.IbCalculationDays - 1);

                if (Parameters.IbUseStartTime)
                {
                    if (ibStartTime.Hour <= Parameters.IbStartTimeOfDay.Hours)
                        ibStartTime = ibStartTime.Date.Add(Parameters.IbStartTimeOfDay);
                    else
                        ibStartTime = ibStartTime.Date.AddDays(1).Add(Parameters.IbStartTimeOfDay);
                }
            }
            else if ((Parameters.Session.SessionType == SessionType.Month) || (Parameters.Session.SessionType == SessionType.Year))
            {
                // For month and year periods, a session that spans midnight moves the start to the
                // next day.
                if ((sTime.Hour > eTime.Hour) && (timeDiff.Days > Parameters.Session.SessionDays - 1))
                    ibStartTime = ibStartTime.AddDays(1);
                ibEndTime = ibStartTime.AddDays(Parameters.IbCalculationDays);
            }
            _WriteDebug($"Session-Start:{sTime} Session-End:{eTime} IB-Start:{this.ibStartTime} IB-End:{this.ibEndTime}");
        }

        #endregion
    }
}
