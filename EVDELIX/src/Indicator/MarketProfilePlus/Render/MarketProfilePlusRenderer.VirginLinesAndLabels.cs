/*
 * Builds and draws horizontal lines at profile levels of earlier sessions, and supplies TPO
 * letters and the chart's time-axis element. DrawVirginLines walks the session positions in order,
 * adding lines for each session's POC/VA statistics and singles. Before a session adds its own
 * lines, its low-high range is passed to every line already collected. The collected lines are
 * then drawn, clipped to the chart panel. GetTpoLetter maps a TPO slot index to a repeating
 * letter, counted either from the first slot or from the session's own first slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using EVDELIX.Indicator.MarketProfilePlus.Classes;
using EVDELIX.Indicator.MarketProfilePlus.Core;
using EVDELIX.Common.Profile;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Common.Profile.Statistics.PocVa;

using SharpDX.Direct2D1;

using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.NinjaScript;
using NinjaTrader.Data;

using EVDELIX.Drawing;
using EVDELIX.Common;


namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
    internal partial class MarketProfilePlusRenderer : EVDELIX.Core.Render.RendererBase<MarketProfilePlusEngine, MarketProfilePlusRendererParameters>
    {
        #region vLines

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawVirginLines()
        {
            if (!Parameters.ShowVirginLines)
                return;

            if (sessionPositions.Any(x => x == null))
                return;


            var virginVaDrawItems = new LinkedList<VirginLine>();

            Session previousSession;
            PocVaStatistics previousSessionPocVaStatistics;
            float firstDataPosition;
            float lastDataPosition;
            // With ExtendLines an untouched line runs to the panel width; otherwise it stops at
            // the left edge of the last session.
            if (!Parameters.ExtendLines)
                lastDataPosition = sessionPositions[sessionPositions.Count - 1].StartX;
            else
                lastDataPosition = Helper.ChartPanel.W;

            // At step i the list holds lines from earlier sessions only, and Reach runs on them
            // before session i appends its own. So a session's range is never tested against its
            // own levels. For example, session 0's POC at 100 is added at step 0, and at step 1 it
            // receives session 1's low and high (say 98 and 105) plus session 1's EndX.
            for (int i = 0; i < sessionPositions.Count; i++)
            {
                if (sessionPositions[i] == null)
                    continue;

                // Sessions are looked up through the position's SessionIndex, so positions and
                // Engine.Sessions need not share indices.
                previousSession = Engine.Sessions[sessionPositions[i].SessionIndex];
                if (previousSession == null)
                    continue;

                // A missing statistics object or an uncalculated Result skips the session
                // entirely. It then neither reaches earlier lines nor adds lines of its own.
                previousSessionPocVaStatistics = (PocVaStatistics)previousSession.Profile.GetStatistics(VolumeProfileStatisticsType.PocMeanVa);
                if (previousSessionPocVaStatistics == null || previousSessionPocVaStatistics.Result == null)
                    continue;

                // Lines reached by this session are no longer virgin
                foreach (var virginLine in virginVaDrawItems)
                    virginLine.Reach(previousSession.Low.Price, previousSession.High.Price, sessionPositions[i].EndX);

                // new StartPosition
                if (i < sessionPositions.Count - 1)
                    firstDataPosition = sessionPositions[i + 1].EndX;
                else
                    firstDataPosition = sessionPositions[i].StartX;

                // Draw lines
                if (Parameters.ShowVirginPoc
                    && previousSessionPocVaStatistics.Result.Poc >= Helper.Min
                    && previousSessionPocVaStatistics.Result.Poc <= Helper.Max)
                    virginVaDrawItems.AddLast(new VirginLine(previousSessionPocVaStatistics.Result.Poc,
                            VirginLine.VirginLineType.Poc,
                            Parameters.LineVirginPoc,
                            firstDataPosition,
                            lastDataPosition)
                        );

                // Every level below is added only when it lies within Helper.Min..Max, so
                // off-range levels never enter the list. All lines from one session share the same
                // span: from the next session's EndX (or this session's StartX when it is the
                // last) to lastDataPosition.
                if (Parameters.ShowVirginVa1 && previousSessionPocVaStatistics.Result.Va1 != null)
                {
                    // Va1 can yield up to two lines of the same type and style, one at its low and
                    // one at its high. Each bound is range-checked on its own, so either can be
                    // added without the other.
                    if (previousSessionPocVaStatistics.Result.Va1.Low >= Helper.Min && previousSessionPocVaStatistics.Result.Va1.Low <= Helper.Max)
                        virginVaDrawItems.AddLast(new VirginLine(previousSessionPocVaStatistics.Result.Va1.Low,
                                VirginLine.VirginLineType.Va1,
                                Parameters.LineVirginVa1,
                                firstDataPosition,
                                lastDataPosition)
                            );

                    if (previousSessionPocVaStatistics.Result.Va1.High >= Helper.Min && previousSessionPocVaStatistics.Result.Va1.High <= Helper.Max)
                        virginVaDrawItems.AddLast(new VirginLine(previousSessionPocVaStatistics.Result.Va1.High,
                                VirginLine.VirginLineType.Va1,
                                Parameters.LineVirginVa1,
                                firstDataPosition,
                                lastDataPosition)
                            );
                }

                // Va2 follows the Va1 pattern with its own flag and line style, and a null Va2
                // adds nothing.
                if (Parameters.ShowVirginVa2 && previousSessionPocVaStatistics.Result.Va2 != null)
                {
                    if (previousSessionPocVaStatistics.Result.Va2.Low >= Helper.Min && previousSessionPocVaStatistics.Result.Va2.Low <= Helper.Max)
                        virginVaDrawItems.AddLast(new VirginLine(previousSessionPocVaStatistics.Result.Va2.Low,
                                VirginLine.VirginLineType.Va2,
                                Parameters.LineVirginVa2,
                                firstDataPosition,
                                lastDataPosition)
                            );

                    if (previousSessionPocVaStatistics.Result.Va2.High >= Helper.Min && previousSessionPocVaStatistics.Result.Va2.High <= Helper.Max)
                        virginVaDrawItems.AddLast(new VirginLine(previousSessionPocVaStatistics.Result.Va2.High,
                                VirginLine.VirginLineType.Va2,
                                Parameters.LineVirginVa2,
                                firstDataPosition,
                                lastDataPosition)
                            );
                }

                // VaMean
                if (Parameters.ShowVirginVaMean
                    && previousSessionPocVaStatistics.Result.VaMean >= Helper.Min
                    && previousSessionPocVaStatistics.Result.VaMean <= Helper.Max)
                    virginVaDrawItems.AddLast(new VirginLine(previousSessionPocVaStatistics.Result.VaMean,
                            VirginLine.VirginLineType.VaMean,
                            Parameters.LineVirginVaMean,
                            firstDataPosition,
                            lastDataPosition)
                        );

                // Mean Line
                if (Parameters.ShowVirginMean
                    && previousSessionPocVaStatistics.Result.Mean >= Helper.Min
                    && previousSessionPocVaStatistics.Result.Mean <= Helper.Max)
                    virginVaDrawItems.AddLast(new VirginLine(previousSessionPocVaStatistics.Result.Mean,
                            VirginLine.VirginLineType.Mean,
                            Parameters.LineVirginMean,
                            firstDataPosition,
                            lastDataPosition)
                        );

                // Single Low / Single High
                if (Parameters.ShowVirginSingles)
                    foreach (LowHighRange singlesRow in previousSession.Singles)
                    {
                        // Each singles range can add a SingleLow line at its Low and a SingleHigh
                        // line at its High. The type later decides which Y edge the line is drawn
                        // on.
                        if (singlesRow.Low >= Helper.Min && singlesRow.Low <= Helper.Max)
                            virginVaDrawItems.AddLast(new VirginLine(singlesRow.Low,
                                    VirginLine.VirginLineType.SingleLow,
                                    Parameters.LineVirginSingles,
                                    firstDataPosition,
                                    lastDataPosition)
                                );

                        if (singlesRow.High >= Helper.Min && singlesRow.High <= Helper.Max)
                            virginVaDrawItems.AddLast(new VirginLine(singlesRow.High,
                                    VirginLine.VirginLineType.SingleHigh,
                                    Parameters.LineVirginSingles,
                                    firstDataPosition,
                                    lastDataPosition)
                                );
                    }
            }

            // Drawing pass: lines are drawn in insertion order, and lines that are off-panel,
            // empty or without a style are skipped.
            foreach (var virginLine in virginVaDrawItems)
            {
                // A line starting right of the panel width, or ending left of the panel's X, lies
                // entirely outside the visible area.
                if (virginLine.StartPos > Helper.ChartPanel.W)
                    continue;

                if (virginLine.EndPos < Helper.ChartPanel.X)
                    continue;

                // Skips zero- or negative-length spans, for example when EndPos was set at or
                // before StartPos.
                if (virginLine.StartPos >= virginLine.EndPos)
                    continue;

                if (virginLine.Line == null)
                    continue;

                float lastPosY;
                // SingleHigh is placed at the top Y of its price and SingleLow at the bottom Y,
                // while all other types use GetYPos.
                if (virginLine.Type == VirginLine.VirginLineType.SingleHigh)
                    lastPosY = Helper.GetYPosTop(virginLine.Price);
                else if (virginLine.Type == VirginLine.VirginLineType.SingleLow)
                    lastPosY = Helper.GetYPosBottom(virginLine.Price);
                else
                    lastPosY = Helper.GetYPos(virginLine.Price);

                // The line starts one pixel right of StartPos and is horizontal, with both ends at
                // the same Y.
                Helper.DrawLine(virginLine.StartPos + 1f, lastPosY,
                    virginLine.EndPos, lastPosY,
                    virginLine.Line,
                    null);
            }
        }

        #endregion


        #region Draw Session Labels

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawSessionLabels()
        {
        }
        #endregion

        #region tCounter Letter within Slot


        /// <summary>
        /// Returns the TPO letter for a slot as a one-character string, or an empty string when the
        /// slot or session is unusable.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetTpoLetter(int tpoIndex, Session session)
        {
            int index;
            
            // Out-of-range slots, a missing session or one not yet calculated give an empty
            // string, so no letter is drawn.
            if (tpoIndex < 0)
                return string.Empty;

            if (tpoIndex >= Engine.TpoSlots.Count)
                return string.Empty;

            if (session is null)
                return string.Empty;

            if (!session.IsCalculated)
                return string.Empty;

            // With letters by time on an intraday series, the absolute slot index is used, so the
            // same time slot gets the same letter in every session. Otherwise counting restarts at
            // the session's first slot: slot 14 in a session starting at slot 12 gives index 2.
            if (Parameters.TpoLettersByTime && Engine.Bars.Period.IsIntraday)
                    index = tpoIndex;
            else
                index = tpoIndex - session.StartTpoSlotIndex;

            // A slot before the session's start gives a negative index, which is clamped to 0, so
            // it shows the first letter. For example, slot 10 with StartTpoSlotIndex 12 gives -2,
            // which becomes 0.
            index = Math.Max(0, index);

            // Letters repeat every TpoLettersCount slots. Index 0 and index TpoLettersCount both
            // map to Constants.LowerCaseATpoChar, and index 3 maps to the character three codes
            // above it.
            return ((char)(Constants.LowerCaseATpoChar + index % Constants.TpoLettersCount)).ToString();
        }
        #endregion


        /// <summary>
        /// Scans only the first chart panel's UI elements and returns the first ChartTimeAxis
        /// found, or null when none is present.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ChartTimeAxis GetTimeAxisControl()
        {
            foreach (var element in Helper.ChartControl.ChartPanels[0].PanelUiElements)
            {
                if (element is ChartTimeAxis)
                {
                    return element as ChartTimeAxis;
                }
            }

            return null;
        }
    }
}
