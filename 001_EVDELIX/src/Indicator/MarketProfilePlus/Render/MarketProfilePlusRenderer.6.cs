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

            // Any null slot stops the whole pass, so the later null check in the loop never skips
            // anything.
            if (sessionPositions.Any(x => x == null))
                return;


            // Lines are collected oldest session first; each session can only end lines added by
            // sessions before it, because a session's own lines are added after the touch test.
            var virginVaDrawItems = new LinkedList<VirginLine>();

            Session previousSession;
            PocVaStatistics previousSessionPocVaStatistics;
            float firstDataPosition;
            float lastDataPosition;
            // With ExtendLines an untouched line stops at the left edge of the last session;
            // otherwise it runs to the panel width.
            if (Parameters.ExtendLines)
                lastDataPosition = sessionPositions[sessionPositions.Count - 1].XL;
            else
                lastDataPosition = Helper.ChartPanel.W;

            // Each pass first ends older lines this session touches, then adds this session's own
            // levels as new candidates.
            for (int i = 0; i < sessionPositions.Count; i++)
            {
                if (sessionPositions[i] == null)
                    continue;

                previousSession = Engine.Sessions[sessionPositions[i].SessionIndex];
                if (previousSession == null)
                    continue;

                // The cast assumes this statistics type always returns PocVaStatistics; a missing
                // result drops the session's levels but keeps earlier lines open.
                previousSessionPocVaStatistics = (PocVaStatistics)previousSession.Profile.GetProfileStatistics(VolumeProfileStatisticsType.PocMeanVa);
                if (previousSessionPocVaStatistics == null || previousSessionPocVaStatistics.Result == null)
                    continue;

                // Lines reached by this session are no longer virgin
                foreach (var virginLine in virginVaDrawItems)
                {
                    if (!virginLine.IsVirgin)
                        continue;

                    // A line counts as reached when its price lies inside this session's low-high
                    // range, ends included; it then ends at this session's right edge and is never
                    // tested again.
                    if (virginLine.Position >= previousSession.Low.Price && virginLine.Position <= previousSession.High.Price)
                    {
                        virginLine.EndPosition = sessionPositions[i].XR;
                        virginLine.IsVirgin = false;
                    }
                }

                // new StartPosition
                if (i < Engine.Sessions.Count - 1)
                    firstDataPosition = sessionPositions[i + 1].XR;
                else
                    firstDataPosition = sessionPositions[i].XL;

                // Draw lines
                if (Parameters.ShowPocLine
                    && previousSessionPocVaStatistics.Result.POC >= Helper.MinValue
                    && previousSessionPocVaStatistics.Result.POC <= Helper.MaxValue)
                    virginVaDrawItems.AddLast(new VirginLine(previousSessionPocVaStatistics.Result.POC,
                            VirginLine.VirginLineType.Poc,
                            Parameters.PocLine,
                            firstDataPosition,
                            lastDataPosition)
                        );

                // Both edges of the lower value area row become Va1 lines; each edge is added only
                // if its price is within the visible price range.
                if (Parameters.ShowVaLowLine && previousSessionPocVaStatistics.Result.VA_Low != null)
                {
                    if (previousSessionPocVaStatistics.Result.VA_Low.Low >= Helper.MinValue && previousSessionPocVaStatistics.Result.VA_Low.Low <= Helper.MaxValue)
                        virginVaDrawItems.AddLast(new VirginLine(previousSessionPocVaStatistics.Result.VA_Low.Low,
                                VirginLine.VirginLineType.Va1,
                                Parameters.VaLine,
                                firstDataPosition,
                                lastDataPosition)
                            );

                    if (previousSessionPocVaStatistics.Result.VA_Low.High >= Helper.MinValue && previousSessionPocVaStatistics.Result.VA_Low.High <= Helper.MaxValue)
                        virginVaDrawItems.AddLast(new VirginLine(previousSessionPocVaStatistics.Result.VA_Low.High,
                                VirginLine.VirginLineType.Va1,
                                Parameters.VaLine,
                                firstDataPosition,
                                lastDataPosition)
                            );
                }

                // Both edges of the upper value area row become Va2 lines, drawn with the
                // VaHighLine setting.
                if (Parameters.ShowVaHighLine && previousSessionPocVaStatistics.Result.VA_High != null)
                {
                    if (previousSessionPocVaStatistics.Result.VA_High.Low >= Helper.MinValue && previousSessionPocVaStatistics.Result.VA_High.Low <= Helper.MaxValue)
                        virginVaDrawItems.AddLast(new VirginLine(previousSessionPocVaStatistics.Result.VA_High.Low,
                                VirginLine.VirginLineType.Va2,
                                Parameters.VaHighLine,
                                firstDataPosition,
                                lastDataPosition)
                            );

                    if (previousSessionPocVaStatistics.Result.VA_High.High >= Helper.MinValue && previousSessionPocVaStatistics.Result.VA_High.High <= Helper.MaxValue)
                        virginVaDrawItems.AddLast(new VirginLine(previousSessionPocVaStatistics.Result.VA_High.High,
                                VirginLine.VirginLineType.Va2,
                                Parameters.VaHighLine,
                                firstDataPosition,
                                lastDataPosition)
                            );
                }

                // VaMean
                if (Parameters.ShowVaMeanLine
                    && previousSessionPocVaStatistics.Result.VaMean >= Helper.MinValue
                    && previousSessionPocVaStatistics.Result.VaMean <= Helper.MaxValue)
                    virginVaDrawItems.AddLast(new VirginLine(previousSessionPocVaStatistics.Result.VaMean,
                            VirginLine.VirginLineType.VaMean,
                            Parameters.VaMeanLine,
                            firstDataPosition,
                            lastDataPosition)
                        );

                // Mean Line
                if (Parameters.ShowMeanLine
                    && previousSessionPocVaStatistics.Result.POC_VaMean >= Helper.MinValue
                    && previousSessionPocVaStatistics.Result.POC_VaMean <= Helper.MaxValue)
                    virginVaDrawItems.AddLast(new VirginLine(previousSessionPocVaStatistics.Result.POC_VaMean,
                            VirginLine.VirginLineType.Mean,
                            Parameters.MeanLine,
                            firstDataPosition,
                            lastDataPosition)
                        );

                // Single Low / Single High
                if (Parameters.ShowSinglePrints)
                    foreach (LowHighRange singlesRow in previousSession.Singles)
                    {
                        // Each single print row gives two lines, one at its low and one at its
                        // high, checked separately against the visible range.
                        if (singlesRow.Low >= Helper.MinValue && singlesRow.Low <= Helper.MaxValue)
                            virginVaDrawItems.AddLast(new VirginLine(singlesRow.Low,
                                    VirginLine.VirginLineType.SingleLow,
                                    Parameters.SinglesLine,
                                    firstDataPosition,
                                    lastDataPosition)
                                );

                        if (singlesRow.High >= Helper.MinValue && singlesRow.High <= Helper.MaxValue)
                            virginVaDrawItems.AddLast(new VirginLine(singlesRow.High,
                                    VirginLine.VirginLineType.SingleHigh,
                                    Parameters.SinglesLine,
                                    firstDataPosition,
                                    lastDataPosition)
                                );
                    }
            }

            foreach (var virginLine in virginVaDrawItems)
            {
                // Lines entirely to the right or left of the panel, or with no width left, are not
                // drawn.
                if (virginLine.StartPosition > Helper.ChartPanel.W)
                    continue;

                if (virginLine.EndPosition < Helper.ChartPanel.X)
                    continue;

                // A line ended by the very next drawn session can end at or before its start; it
                // is then skipped.
                if (virginLine.StartPosition >= virginLine.EndPosition)
                    continue;

                if (virginLine.LineSetting == null)
                    continue;

                float lastPosY;
                // Single highs sit on the top edge of their price row and single lows on the
                // bottom edge, so the line frames the single print range; other levels use the row
                // centre.
                if (virginLine.Type == VirginLine.VirginLineType.SingleHigh)
                    lastPosY = Helper.GetYTop(virginLine.Position);
                else if (virginLine.Type == VirginLine.VirginLineType.SingleLow)
                    lastPosY = Helper.GetYBottom(virginLine.Position);
                else
                    lastPosY = Helper.GetY(virginLine.Position);

                // Starting one pixel in keeps the line off the session's right edge.
                Helper.DrawLine(virginLine.StartPosition + 1f, lastPosY,
                    virginLine.EndPosition, lastPosY,
                    virginLine.LineSetting,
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


        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetTpoLetter(int tpoIndex, Session session)
        {
            int index;
            
            // Out-of-range slots, a missing session or an open initial balance give an empty
            // string, so no letter is drawn.
            if (tpoIndex < 0)
                return string.Empty;

            if (tpoIndex >= Engine.TpoSlots.Length)
                return string.Empty;

            if (session is null)
                return string.Empty;

            if (!session.IsInitialBalanceCompleted)
                return string.Empty;

            // Intraday with global counting, letters follow the overall slot index; otherwise they
            // restart at each session's first slot.
            if (Parameters.TpoLetterUseGlobalTpoOffsetCounting && Engine.IsIntradaySession)
                    index = tpoIndex;
            else
                index = tpoIndex - session.StartTpoCounter;

            // A slot before the session's start counter is clamped to the first letter.
            index = Math.Max(0, index);

            // Letters wrap: with a count of 26, index 27 gives the second letter again.
            return ((char)(Constants.LowerCaseATpoChar + index % Constants.TpoLettersCount)).ToString();
        }
        #endregion


        [MethodImpl(MethodImplOptions.NoInlining)]
        private ChartTimeAxis GetTimeAxisControl()
        {
            // Only the first chart panel is searched; null is returned when it holds no time axis.
            foreach (var element in Owner.ChartControl.ChartPanels[0].PanelUiElements)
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
