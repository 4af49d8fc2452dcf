/*
 * Lays out one session's horizontal geometry in local units starting at zero: an optional left
 * POC/VA bracket, the colored strips, the TPO profile, a volume profile under or beside it, an
 * optional right bracket, then right padding. For the POC, mean and first value-area bounds it
 * ends each level line at the tip of the TPO row at that price. GetMaxTpoSlotsCount gives the
 * widest row, which sizes the TPO area. The remaining methods resolve a session index, including
 * the cumulative session, and map an x or a point to a session and TPO slot. The fields sizePoc,
 * tpoWidth, totalTpoWidth, maxSessionsVolume and cumulativePositions must be current before these
 * run.
 */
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
        /// Returns null when the renderer or engine is invalid or the session is null. All x values
        /// are offsets from the session's own left edge, while startPosition is only copied into
        /// Start at the end.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private SessionPositions CalculateSessionPositions(Session session, int startPosition)
        {
            if (!IsValid || !Engine.IsValid || session == null)
                return null;

            var sessionPositions = new SessionPositions();
            var position = 0f;

            sessionPositions.StartX = position;

            // Va is centred inside the bracket: with sizePoc 9 and strip width 5 it sits 2 units
            // in, and the bracket takes max(5, 9) + 2 = 11 units including its gap.
            if (Parameters.PocVaMode == PocVaMode.BracketLeft)
            {
                sessionPositions.Va = position + (sizePoc - Parameters.ColoredStripWidth) / 2f;
                sessionPositions.Poc = position;
                sessionPositions.VaMean = position;
                position += Math.Max(Parameters.ColoredStripWidth, sizePoc) + 2f;
            }

            if (Parameters.ColoredStripMode != ColoredStripMode.Disabled)
            {
                sessionPositions.ColoredStrip2X = position;
                sessionPositions.ColoredStrip1X = position;
                sessionPositions.ColoredStripWidth = Parameters.ColoredStripWidth + 1;

                // In Both mode the second strip is pushed one strip width plus 1 to the right:
                // with width 4 the strips start at x and x+5, the combined width is 10, and
                // position becomes x+10. With one strip, both X values match and position becomes
                // x+5.
                if (Parameters.ColoredStripMode == ColoredStripMode.Both)
                {
                    sessionPositions.ColoredStrip2X = sessionPositions.ColoredStrip2X + Parameters.ColoredStripWidth + 1f;
                    sessionPositions.ColoredStripWidth = sessionPositions.ColoredStripWidth + (Parameters.ColoredStripWidth + 1);
                }

                position = sessionPositions.ColoredStrip2X + Parameters.ColoredStripWidth + 1f;
            }

            // Level lines default to the profile's left edge, so they keep that value when
            // statistics are missing, the TPO profile is disabled or a level is not calculated.
            sessionPositions.TpoProfileX = position;
            sessionPositions.LinePoc = sessionPositions.TpoProfileX;
            sessionPositions.LineVaHigh = sessionPositions.TpoProfileX;
            sessionPositions.LineVaLow = sessionPositions.TpoProfileX;
            sessionPositions.LineVaMean = sessionPositions.TpoProfileX;

            if (session.IsValid)
            {
                var sessionStatistics = (PocVaStatistics) session.Profile.GetStatistics(VolumeProfileStatisticsType.PocMeanVa);
                // The null-conditional tolerates a missing statistics object, which skips all
                // level lines.
                var statistics = sessionStatistics?.Result;

                if (statistics != null && Parameters.TpoProfileMode != TpoProfileMode.Disabled)
                {
                    // The close tick is compared with each level's tick, because a shown close
                    // letter adds one more letter width to that row.
                    var closeSlot = session.Close.Tick;

                    if (sessionStatistics.Settings.CalculatePoc)
                    {
                        var pocSlot = Engine.InstrumentPrice.ToTicks(statistics.Poc);
                        // A price with no TPO row counts as 0 letters, which leaves the line at
                        // TpoProfileX.
                        var pocCount = session.TpoSlots.ContainsKey(pocSlot) ? session.TpoSlots[pocSlot].Count : 0;

                        // Example: with totalTpoWidth 10 and 3 letters at the POC price, the line
                        // ends at TpoProfileX + 30.
                        sessionPositions.LinePoc = sessionPositions.TpoProfileX + totalTpoWidth * pocCount;

                        // Unwrapped sessions place letters by period, so the line ends after the
                        // column of the row's last entry: last index 7 with StartTpoSlotIndex 4
                        // gives 4 widths.
                        if (session.IsUnwrapped && pocCount > 0)
                            sessionPositions.LinePoc = sessionPositions.TpoProfileX + totalTpoWidth * (session.TpoSlots[pocSlot][pocCount - 1] - session.StartTpoSlotIndex + 1);

                        if (Parameters.ShowCloseLetter && closeSlot == pocSlot)
                            sessionPositions.LinePoc = sessionPositions.LinePoc + totalTpoWidth;
                    }

                    // The mean line follows the same count, unwrapped and close-letter rules as
                    // the POC line.
                    if (sessionStatistics.Settings.CalculateMean)
                    {
                        var meanSlot = Engine.InstrumentPrice.ToTicks(statistics.Mean);
                        var meanCount = session.TpoSlots.ContainsKey(meanSlot) ? session.TpoSlots[meanSlot].Count : 0;

                        sessionPositions.LineVaMean = sessionPositions.TpoProfileX + totalTpoWidth * meanCount;

                        if (session.IsUnwrapped && meanCount > 0)
                            sessionPositions.LineVaMean = sessionPositions.TpoProfileX + totalTpoWidth * (session.TpoSlots[meanSlot][meanCount - 1] - session.StartTpoSlotIndex + 1);

                        if (Parameters.ShowCloseLetter && closeSlot == meanSlot)
                            sessionPositions.LineVaMean = sessionPositions.LineVaMean + totalTpoWidth;
                    }

                    // Both value-area bounds are handled together and skipped entirely when Va1 is
                    // null.
                    if (sessionStatistics.Settings.CalculateVa1 && statistics.Va1 != null)
                    {
                        var vahSlot = Engine.InstrumentPrice.ToTicks(statistics.Va1.High);
                        var valSlot = Engine.InstrumentPrice.ToTicks(statistics.Va1.Low);
                        var vahCount = session.TpoSlots.ContainsKey(vahSlot) ? session.TpoSlots[vahSlot].Count : 0;
                        var valCount = session.TpoSlots.ContainsKey(valSlot) ? session.TpoSlots[valSlot].Count : 0;

                        sessionPositions.LineVaHigh = sessionPositions.TpoProfileX + totalTpoWidth * vahCount;
                        sessionPositions.LineVaLow = sessionPositions.TpoProfileX + totalTpoWidth * valCount;

                        if (session.IsUnwrapped && vahCount > 0)
                            sessionPositions.LineVaHigh = sessionPositions.TpoProfileX + totalTpoWidth * (session.TpoSlots[vahSlot][vahCount - 1] - session.StartTpoSlotIndex + 1);

                        if (session.IsUnwrapped && valCount > 0)
                            sessionPositions.LineVaLow = sessionPositions.TpoProfileX + totalTpoWidth * (session.TpoSlots[valSlot][valCount - 1] - session.StartTpoSlotIndex + 1);

                        if (Parameters.ShowCloseLetter && closeSlot == vahSlot)
                            sessionPositions.LineVaHigh = sessionPositions.LineVaHigh + totalTpoWidth;

                        if (Parameters.ShowCloseLetter && closeSlot == valSlot)
                            sessionPositions.LineVaLow = sessionPositions.LineVaLow + totalTpoWidth;
                    }
                }
            }

            // Passing true makes a shown close letter count as an extra slot, so the TPO area also
            // fits that letter.
            var maxTpoSlotsCount = GetMaxTpoSlotsCount(session, true);

            // One spare width is added after the widest row: a maximum of 6 slots at width 10
            // gives 70. A disabled profile still reserves one width.
            sessionPositions.TpoProfileWidth = Parameters.TpoProfileMode != TpoProfileMode.Disabled
                ? totalTpoWidth * (maxTpoSlotsCount + 1)
                : totalTpoWidth;

            position = sessionPositions.TpoProfileX + sessionPositions.TpoProfileWidth;

            var maxProfileWidth = Parameters.VolumeProfileSettings.MaxSize;
            // In proportional mode the width scales with session volume against the largest
            // session volume: 500 / 2000 × 200 gives 50. Otherwise every session uses MaxSize.
            var profileWidth = (float) (Parameters.ProportionalVolumeProfileSize
                ? (double) session.TotalVolume / (double) maxSessionsVolume * maxProfileWidth
                : maxProfileWidth);

            // Under the TPO profile the volume profile starts at the same x, so the session
            // extends to whichever is wider: the volume profile plus one width or the TPO area.
            if (Parameters.VolumeProfileMode == VolumeProfileMode.UnderTpoProfile)
            {
                sessionPositions.VolumeProfileX = sessionPositions.TpoProfileX;
                sessionPositions.VolumeProfileWidth = profileWidth;

                if (Parameters.TpoProfileMode != TpoProfileMode.Disabled)
                    position = sessionPositions.VolumeProfileX + Math.Max(profileWidth + totalTpoWidth, totalTpoWidth * (maxTpoSlotsCount + 1));
                else
                    position = sessionPositions.VolumeProfileX + (profileWidth + totalTpoWidth);
            }

            // Unlike the left bracket, the right bracket adds no 2-unit gap after itself.
            if (Parameters.PocVaMode == PocVaMode.BracketRight)
            {
                sessionPositions.Va = position + (sizePoc - Parameters.ColoredStripWidth) / 2f;
                sessionPositions.Poc = position;
                sessionPositions.VaMean = position;
                position += Math.Max(Parameters.ColoredStripWidth, sizePoc);
            }

            // Beside the profile, the volume profile starts 2 units after the TPO area or the
            // right bracket.
            if (Parameters.VolumeProfileMode == VolumeProfileMode.NextToTpoProfile)
            {
                sessionPositions.VolumeProfileX = position + 2f;
                sessionPositions.VolumeProfileWidth = profileWidth;
                position = sessionPositions.VolumeProfileX + sessionPositions.VolumeProfileWidth;
            }

            // Padding is at least 20 units, or one TPO letter if that is wider, and EndX is one
            // unit less than position plus padding.
            var rightPadding = Math.Max(20f, tpoWidth);

            sessionPositions.EndX = position + rightPadding - 1f;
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
            // Returns 0 for null or invalid sessions, which gives a TPO area one width wide.
            if (session == null || !session.IsValid)
                return 0;

            // Unwrapped sessions give each period its own column, so the widest row is the session
            // length.
            if (session.IsUnwrapped)
                return session.Length;

            var max = 0;

            foreach (var tpo in session.TpoSlots)
            {
                var slots = tpo.Value.Count;

                if (includeClose)
                {
                    // The close row gains one slot only when the close letter is shown.
                    if (tpo.Key == session.Close.Tick && Parameters.ShowCloseLetter)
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
            // The index one past the last session is the cumulative session, once cumulative
            // positions exist.
            if (sessionIndex == Engine.Sessions.Count && cumulativePositions != null)
                return Engine.CumulativeSession;

            // Any index outside the session list gives null, as does the cumulative index before
            // cumulative positions exist.
            return sessionIndex >= 0 && sessionIndex < Engine.Sessions.Count ? Engine.Sessions[sessionIndex] : null;
        }

        /// <summary>
        /// Calculates the session and tpo slot from specified X position
        /// </summary>
        /// <param name="x">x point</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int[] GetSessionAndTpoSlotFromX(double x)
        {
            // Only x comes from the caller, and the price at y equal to the render target height
            // is used for the lookup.
            return GetSessionAndTpoSlotOnPosition(x, Helper.GetPrice(Helper.RenderTarget.Size.Height));
        }

        /// <summary>
        /// Calculates the session and tpo slot from specified point
        /// </summary>
        /// <param name="point">x,y point</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int[] GetSessionAndTpoSlotFromPoint(Point point)
        {
            // Y is clamped to the render target and turned into its price before lookup.
            return GetSessionAndTpoSlotOnPosition(point.X, Helper.GetPrice(Math.Max(0, Math.Min(point.Y, Helper.RenderTarget.Size.Height))));
        }

        #endregion
    }
}
