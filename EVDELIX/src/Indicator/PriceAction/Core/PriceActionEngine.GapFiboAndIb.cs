/*
 * Tracks gaps, the Fibonacci ranges drawn from them, and the initial balance of each session.
 * CloseGap takes a gap off the active list. A finished gap is kept and reported closed; an
 * unfinished one is spliced out of its linked chain and dropped. Two Fibo tables, one per
 * direction, are rebuilt, cleared or closed as gaps change or price moves past their range.
 * CalculateIbTimes sets ibStartTime and ibEndTime, which CheckForIb then reads on every bar, so it
 * must run for a session before that session's bars are checked.
 */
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
            // A null gap is ignored, so callers need not check first.
            if (gap == null)
                return;

            // The active list is changed only inside its own lock.
            lock (activeGaps)
            {
                // If the gap is complete remove it from the currently active list
                activeGaps.Remove(gap);
            }

            if (gap.IsFinished)
            {
                allGaps.Add(gap);

                // With a ClosingGap set, no closed event is raised here; only a merged gap is
                // marked Done.
                if (gap.ClosingGap == null)
                {
                    gap.Done = true;
                    // A merged gap reports its closing through its Next gap, and the merged gap
                    // itself raises no event.
                    if (gap.IsMerged)
                    {
                        if (gap.Next != null)
                        {
                            gap.Next.Done = true;
                            callGapClosedEvent(gap.Next);
                        }
                    }
                    else
                    {
                        callGapClosedEvent(gap);
                    }
                }
                else if (gap.IsMerged)
                {
                    gap.Done = true;
                }
                return;
            }

            // Detach the gap from the gaps connected to it
            if (gap.Previous != null)
                gap.Previous.Next = null;
            // Given the chain A, gap, B: A.Next becomes null and B.Previous becomes A, so gap is
            // no longer reachable from either neighbour.
            if (gap.Next != null)
                gap.Next.Previous = gap.Previous;

            // The ended event is raised while the gap is still in allGaps; it is removed right
            // after.
            callGapEndedEvent(gap);
            allGaps.Remove(gap);

            // Once the gap is detached, the gap that followed it is marked Done and reported
            // closed.
            if (gap.Next != null)
            {
                gap.Next.Done = true;
                callGapClosedEvent(gap.Next);
            }
        }

        /// <summary>
        /// A Fibo is matched through its gap's Next, or through its own gap when there is no Next.
        /// The match is replaced, not edited: the same level keys get a fresh range and owner gap,
        /// and the new object is announced.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateGapFiboRange(Classes.Gap gap)
        {
            foreach(Direction dir in Enum.GetValues(typeof(Direction)))
            {
                GapFibo gapFibo = currentGapFibo[dir];

                if ((gapFibo != null) && ((gapFibo.Gap.Next ?? gapFibo.Gap) == gap))
                {
                    Classes.Gap gap2 = gap.LastChild ?? gap;
                    // Levels keep the previous keys; the range comes from the last gap, or from
                    // this gap if it has none.
                    currentGapFibo[dir] = new GapFibo(gapFibo.Fibo.FiboLevelsKeys, gap, gap2.Low, gap2.High, this);
                    callGapFiboChangedEvent(currentGapFibo[dir]);
                    // The old Fibo is freed only after its replacement is stored and announced.
                    Disposer.FreeObject<GapFibo>(gapFibo);
                }

            }
        }
        
        /// <summary>
        /// Ends each Fibo, in both tables and both directions, whose gap's LastChild is the given
        /// gap, or whose gap is it when it has no children.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckForGapFiboEnd(Classes.Gap gap)
        {
            foreach (Direction dir in Enum.GetValues(typeof(Direction)))
            {
                GapFibo gapFibo = currentGapFibo[dir];
                if ((gapFibo != null) && ((gapFibo.Gap.LastChild ?? gapFibo.Gap) == gap))
                {
                    // The slot is cleared before the ended event, so handlers already see no
                    // current Fibo for that direction.
                    currentGapFibo[dir] = null;
                    callGapFiboEndedEvent(gapFibo);
                    Disposer.FreeObject<GapFibo>(gapFibo);
                }
                gapFibo = currentGap2Fibo[dir];
                if ((gapFibo != null) && ((gapFibo.Gap.LastChild ?? gapFibo.Gap) == gap))
                {
                    currentGap2Fibo[dir] = null;
                    callGap2FiboEndedEvent(gapFibo);
                    Disposer.FreeObject<GapFibo>(gapFibo);
                }
                gapFibo = null;
            }
        }

        /// <summary>
        /// Closes Fibos that are not yet Closed once the current price breaks out on their own
        /// side. For example, an Up Fibo with High 105 and a tick at 106 gets Close = 106, while a
        /// tick at 104 leaves it open.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckForGapFiboClose()
        {
            Tick lastTick = Bars.CurrentBar;
            foreach (Direction dir in Enum.GetValues(typeof(Direction)))
            {
                GapFibo gapFibo = currentGapFibo[dir];

                if ((gapFibo != null) && (gapFibo.Closed == false))
                {
                    if((dir == Direction.Up) && (lastTick.Price > gapFibo.High))
                    {
                        // Close Fibo
                        gapFibo.Close = lastTick.Price;
                        callGapFiboChangedEvent(gapFibo);
                    }
                    if ((dir == Direction.Down) && (lastTick.Price < gapFibo.Low))
                    {
                        // Close Fibo
                        gapFibo.Close = lastTick.Price;
                        callGapFiboChangedEvent(gapFibo);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckForIb(bool isInSession)
        {
            if (Parameters.CalculateIb == false)
                return;

            Tick lastTick = Bars.CurrentBar;

            // For tick data, a tick stamped exactly at ibStartTime counts. For other periods, a
            // bar at that time is skipped.
            if (Bars.Period.Type == PeriodType.Tick)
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
                // The first qualifying bar creates the balance, hooks up its events and records it
                // in allIbs under that list's lock.
                InitialBalance newIb = new InitialBalance(Parameters.IbLevelsKeys, this)
                {
                    SessionStartBar = sessionStartBar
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

            InitialBalance ib = currentIb;
            if (ib == null)
                return;

            // A negative StartBar means no start is set yet, so the first bar index is stored.
            // EndBar follows every later bar.
            if (ib.StartBar < 0)
                ib.StartBar = lastTick.BarIndex;
            ib.EndBar = lastTick.BarIndex;

            if (ib.Done)
                return;

            // Until the end time passes, the bar keeps being extended; once a tick arrives after
            // the end time, the balance is finalized and later ticks only move EndBar.
            if (lastTick.Time <= ibEndTime)
            {
                // Up to ibEndTime, each bar moves the calculation end and assigns Low and High.
                ib.CalculationEndBar = ib.EndBar;
                ib.Low = lastTick.Low;
                ib.High = lastTick.High;
                return;
            }

            // The first bar after ibEndTime finalizes the balance and deactivates the one before
            // it in allIbs.
            if (allIbs.Count > 1)
                allIbs[allIbs.Count - 2].Active = false;
            ib.Active = true;
            ib.Done = true;
        }

        /// <summary>
        /// Works out the balance window from the session times and parameters. Minute sessions add
        /// IbEndTime as a duration. Day and Week sessions place IbEndTime on the start date, or on
        /// the next date if the start hour is past its hour, then shift by IbEndDay - 1. For
        /// example, a start at 08:00 with IbEndTime 09:30 and IbEndDay 1 ends the same day at
        /// 09:30, while a start at 22:00 ends at 09:30 the next day.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CalculateIbTimes(SessionTimes sessionTimes)
        {
            DateTime sTime, eTime;
            if(sessionTimes == null)
                return;

            sTime = sessionTimes.Start;
            eTime = sessionTimes.End;
            TimeSpan timeDiff = eTime.Date - sTime.Date;

            // When counting from the first bar, the start becomes midnight of the session start
            // bar's date.
            if (Parameters.IbCalculateFromFirstBar && (SessionManager.Sessions.Length >= 1))
                sTime = Bars.GetStartTime(sessionStartBar).Date;

            ibStartTime = sTime;

            if (Parameters.Session.Type == SessionType.Minute)
            {
                ibEndTime = ibStartTime.Add(Parameters.IbEndTime);
            }
            else if ((Parameters.Session.Type == SessionType.Day) || (Parameters.Session.Type == SessionType.Week))
            {
                TimeSpan endTimeOfDay = Parameters.IbEndTime;
                // An end time of zero means a window of exactly one day from the start.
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
                ibEndTime = ibEndTime.AddDays(Parameters.IbEndDay - 1);

                if (Parameters.IbCustomStartTime)
                {
                    // The custom start uses the same hour rule: the same date if the session hour
                    // is not past it, otherwise the next date.
                    if (ibStartTime.Hour <= Parameters.IbStartTime.Hours)
                        ibStartTime = ibStartTime.Date.Add(Parameters.IbStartTime);
                    else
                        ibStartTime = ibStartTime.Date.AddDays(1).Add(Parameters.IbStartTime);
                }
            }
            else if ((Parameters.Session.Type == SessionType.Month) || (Parameters.Session.Type == SessionType.Year))
            {
                // A session that starts later in the day than it ends and spans too many days has
                // its start moved one day ahead. The end is then IbEndDay days later.
                if ((sTime.Hour > eTime.Hour) && (timeDiff.Days > Parameters.Session.GetMaxDaysCount() - 1))
                    ibStartTime = ibStartTime.AddDays(1);
                ibEndTime = ibStartTime.AddDays(Parameters.IbEndDay);
            }
            _WriteDebug($"Session-Start:{sTime} Session-End:{eTime} IB-Start:{this.ibStartTime} IB-End:{this.ibEndTime}");
        }

        #endregion
    }
}
