using System;
using System.Runtime.CompilerServices;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Core.Render;
using EVDELIX.Indicator.MarketProfilePlus.Classes;
using EVDELIX.Indicator.MarketProfilePlus.Core;
using Point = System.Windows.Point;

namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
    internal partial class MarketProfilePlusRenderer : RendererBase<MarketProfilePlusEngine, MarketProfilePlusRendererParameters>
    {
        #region Calc

        /// <summary>
        /// Lays out one session from a local origin of zero, left to right. The order of the blocks
        /// sets the order on screen: left bracket, colored strips, TPO profile, right bracket,
        /// outside volume profile. startPosition is stored as given and is not added to any offset.
        /// Returns null when nothing can be drawn.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private SessionPositions CalculateSessionPositions(Session session, int startPosition)
        {
            if (!CanRender || !Engine.IsInitialized || session == null)
                return null;

            var sessionPositions = new SessionPositions();
            var position = 0f;

            sessionPositions.Left = position;

            if (Parameters.PocVaMode == PocVaMode.BracketLeft)
            {
                // Centers the bracket within the wider of the slot separation and sizePoc. The 2
                // extra pixels keep it apart from what follows.
                sessionPositions.PocVaBracketCenter = position + (sizePoc - Parameters.TpoSlotSeparation) / 2f;
                sessionPositions.PocVaBracketStart = position;
                sessionPositions.PocVaLabelStart = position;
                position += Math.Max(Parameters.TpoSlotSeparation, sizePoc) + 2f;
            }

            if (Parameters.ColoredStripMode != ColoredStripMode.Disabled)
            {
                sessionPositions.ColoredStripX = position;
                sessionPositions.ColoredStripStart = position;
                sessionPositions.ColoredStripWidth = Parameters.TpoSlotSeparation + 1;

                if (Parameters.ColoredStripMode == ColoredStripMode.Both)
                {
                    // Both mode draws two strips side by side, so the drawing X moves one strip
                    // over and the width doubles.
                    sessionPositions.ColoredStripX = sessionPositions.ColoredStripX + Parameters.TpoSlotSeparation + 1f;
                    sessionPositions.ColoredStripWidth = sessionPositions.ColoredStripWidth + (Parameters.TpoSlotSeparation + 1);
                }

                position = sessionPositions.ColoredStripX + Parameters.TpoSlotSeparation + 1f;
            }

            // The level markers start at the TPO origin and stay there when their statistic is
            // hidden or unavailable.
            sessionPositions.TpoX = position;
            sessionPositions.PocX = sessionPositions.TpoX;
            sessionPositions.VahX = sessionPositions.TpoX;
            sessionPositions.ValX = sessionPositions.TpoX;
            sessionPositions.MeanX = sessionPositions.TpoX;

            if (session.Valid)
            {
                var sessionStatistics = (PocVaStatistics) session.Statistics.GetStatistics(VolumeProfileStatisticsType.PocMeanVa);
                var statistics = sessionStatistics?.Result;

                if (statistics != null && Parameters.TpoProfileMode != TpoProfileMode.Disabled)
                {
                    // Close slot is compared with each level slot below to decide whether the
                    // highlighted close shifts that marker.
                    var closeSlot = session.ClosePrice.TpoSlotIndex;

                    if (sessionStatistics.Settings.ShowPoc)
                    {
                        var pocSlot = Engine.TpoSlotCalculator.GetSlotIndex(statistics.PocPrice);
                        // A level price with no TPOs in its slot yields a count of zero, which
                        // leaves the marker at TpoX.
                        var pocCount = session.TpoSlots.ContainsKey(pocSlot) ? session.TpoSlots[pocSlot].Count : 0;

                        sessionPositions.PocX = sessionPositions.TpoX + totalTpoWidth * pocCount;

                        // Nested sessions place the marker after the last TPO index in the slot,
                        // measured from the session's first TPO index. Example: last index 7 and
                        // first index 3 give 5 widths past TpoX.
                        if (session.IsNested && pocCount > 0)
                            sessionPositions.PocX = sessionPositions.TpoX + totalTpoWidth * (session.TpoSlots[pocSlot][pocCount - 1] - session.FirstTpoIndex + 1);

                        // The highlighted close takes one extra TPO width in its slot, so the
                        // marker moves past it when the close shares the slot.
                        if (session.HighlightClose && closeSlot == pocSlot)
                            sessionPositions.PocX = sessionPositions.PocX + totalTpoWidth;
                    }

                    if (sessionStatistics.Settings.ShowMean)
                    {
                        var meanSlot = Engine.TpoSlotCalculator.GetSlotIndex(statistics.MeanPrice);
                        var meanCount = session.TpoSlots.ContainsKey(meanSlot) ? session.TpoSlots[meanSlot].Count : 0;

                        sessionPositions.MeanX = sessionPositions.TpoX + totalTpoWidth * meanCount;

                        if (session.IsNested && meanCount > 0)
                            sessionPositions.MeanX = sessionPositions.TpoX + totalTpoWidth * (session.TpoSlots[meanSlot][meanCount - 1] - session.FirstTpoIndex + 1);

                        if (session.HighlightClose && closeSlot == meanSlot)
                            sessionPositions.MeanX = sessionPositions.MeanX + totalTpoWidth;
                    }

                    if (sessionStatistics.Settings.ShowValueArea && statistics.ValueArea != null)
                    {
                        var vahSlot = Engine.TpoSlotCalculator.GetSlotIndex(statistics.ValueArea.High);
                        var valSlot = Engine.TpoSlotCalculator.GetSlotIndex(statistics.ValueArea.Low);
                        var vahCount = session.TpoSlots.ContainsKey(vahSlot) ? session.TpoSlots[vahSlot].Count : 0;
                        var valCount = session.TpoSlots.ContainsKey(valSlot) ? session.TpoSlots[valSlot].Count : 0;

                        sessionPositions.VahX = sessionPositions.TpoX + totalTpoWidth * vahCount;
                        sessionPositions.ValX = sessionPositions.TpoX + totalTpoWidth * valCount;

                        if (session.IsNested && vahCount > 0)
                            sessionPositions.VahX = sessionPositions.TpoX + totalTpoWidth * (session.TpoSlots[vahSlot][vahCount - 1] - session.FirstTpoIndex + 1);

                        if (session.IsNested && valCount > 0)
                            sessionPositions.ValX = sessionPositions.TpoX + totalTpoWidth * (session.TpoSlots[valSlot][valCount - 1] - session.FirstTpoIndex + 1);

                        if (session.HighlightClose && closeSlot == vahSlot)
                            sessionPositions.VahX = sessionPositions.VahX + totalTpoWidth;

                        if (session.HighlightClose && closeSlot == valSlot)
                            sessionPositions.ValX = sessionPositions.ValX + totalTpoWidth;
                    }
                }
            }

            var maxTpoSlotsCount = GetMaxTpoSlotsCount(session, true);

            sessionPositions.TpoWidth = Parameters.TpoProfileMode != TpoProfileMode.Disabled
                ? totalTpoWidth * (maxTpoSlotsCount + 1)
                : totalTpoWidth;

            position = sessionPositions.TpoX + sessionPositions.TpoWidth;

            var maxProfileWidth = (double) Parameters.VolumeProfileWidth;
            var profileWidth = (float) (Parameters.ScaleVolumeProfile
                ? (double) session.TotalVolume / (double) maxSessionsVolume * maxProfileWidth
                : maxProfileWidth);

            if (Parameters.VolumeProfileMode == VolumeProfileMode.UnderTpoProfile)
            {
                sessionPositions.VolumeX = sessionPositions.TpoX;
                sessionPositions.VolumeWidth = profileWidth;

                if (Parameters.TpoProfileMode != TpoProfileMode.Disabled)
                    position = sessionPositions.VolumeX + Math.Max(profileWidth + totalTpoWidth, totalTpoWidth * (maxTpoSlotsCount + 1));
                else
                    position = sessionPositions.VolumeX + (profileWidth + totalTpoWidth);
            }

            if (Parameters.PocVaMode == PocVaMode.BracketRight)
            {
                sessionPositions.PocVaBracketCenter = position + (sizePoc - Parameters.TpoSlotSeparation) / 2f;
                sessionPositions.PocVaBracketStart = position;
                sessionPositions.PocVaLabelStart = position;
                position += Math.Max(Parameters.TpoSlotSeparation, sizePoc);
            }

            if (Parameters.VolumeProfileMode == VolumeProfileMode.OffsetOutside)
            {
                // The 2-pixel gap separates the outside volume profile from the TPO profile or
                // right bracket.
                sessionPositions.VolumeX = position + 2f;
                sessionPositions.VolumeWidth = profileWidth;
                position = sessionPositions.VolumeX + sessionPositions.VolumeWidth;
            }

            // Right padding is at least 20, or one TPO width when that is larger.
            var rightPadding = Math.Max(20f, tpoWidth);

            // Right is inclusive, hence the minus 1.
            sessionPositions.Right = position + rightPadding - 1f;
            sessionPositions.Start = startPosition;

            return sessionPositions;
        }

        /// <summary>
        /// Calculates the maximum TPO slots count starting on 1 for a single session
        /// </summary>
        /// <param name="session">Session to calculate data from</param>
        /// <param name="includeClose">If true, the highlighted close position counts as an extra slot</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GetMaxTpoSlotsCount(Session session, bool includeClose = true)
        {
            // Invalid or missing sessions count as having no slots.
            if (session == null || !session.Valid)
                return 0;

            // Nested sessions report their overall count directly, and no close slot is added.
            if (session.IsNested)
                return session.OverallTpoSlotsCount;

            var max = 0;

            foreach (var tpo in session.TpoSlots)
            {
                var slots = tpo.Value.Count;

                if (includeClose)
                {
                    // The close adds a slot only while highlighting is on, matching the extra
                    // width given to markers on the close slot.
                    if (tpo.Key == session.ClosePrice.TpoSlotIndex && Parameters.HighlightedPriceMode)
                        slots++;
                }

                max = Math.Max(max, slots);
            }

            return max;
        }

        /// <summary>
        /// Gets the session from the provided index
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Session GetSessionOfIndex(int sessionIndex)
        {
            // In Instrument period mode the nested instrument session is returned for any index,
            // once cumulative positions exist.
            if (Parameters.ProfileUnitPeriodType == ProfilePeriod.Instrument && cumulativePositions != null)
                return (Session) Engine.GetInstrumentNestedSession();

            // Out-of-range indexes give null rather than throwing.
            return sessionIndex >= 0 && sessionIndex < Engine.Sessions.Count ? Engine.Sessions[sessionIndex] : null;
        }

        /// <summary>
        /// Calculates the session and tpo slot from specified X position
        /// </summary>
        /// <param name="x">x point</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int[] GetSessionAndTpoSlotFromX(double x)
        {
            // Uses the full target height as the Y coordinate, so only X decides the result.
            return GetSessionAndTpoSlotOnPosition(x, RenderTarget.Height);
        }

        /// <summary>
        /// Calculates the session and tpo slot from specified point
        /// </summary>
        /// <param name="point">x,y point</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int[] GetSessionAndTpoSlotFromPoint(Point point)
        {
            // Y is clamped to the render target before lookup.
            return GetSessionAndTpoSlotOnPosition(point.X, RenderTarget.ClampY(point.Y));
        }

        #endregion
    }
}
