/*
 * Draws the per-session overlays of a market profile chart: a colored strip segment with optional
 * marker lines, the value area with its POC and mean, the volume profile, and single-print ranges.
 * Each method takes the session's horizontal layout from SessionPositions, converts prices to
 * pixels through Helper, and returns early when its mode is disabled or an input is null. They
 * read renderer fields such as tpoWidth, tpoHeight, totalTpoWidth, sizePoc and
 * volumeProfileRenderer, which must already hold the current frame's values. Filled bands use
 * GetYPosTop for the high and GetYPosBottom for the low, so they cover whole price rows.
 */
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Core.Render;
using EVDELIX.Drawing;
using EVDELIX.Indicator.MarketProfilePlus.Classes;
using EVDELIX.Indicator.MarketProfilePlus.Core;
using EVDELIX.Util.Extensions;
using System;
using System.Runtime.CompilerServices;
using Brush = SharpDX.Direct2D1.Brush;

namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
    /// <summary>
    /// Market profile plus renderer class.
    /// </summary>
    internal partial class MarketProfilePlusRenderer : RendererBase<MarketProfilePlusEngine, MarketProfilePlusRendererParameters>
    {
        #region Methods

        /// <summary>
        /// Fills a band ColoredStripWidth pixels wide at posX from high to low, then optionally
        /// marks its bottom and top with 1px lines reaching right to the far edge of the first TPO
        /// column. Returns when low is above high; equal prices still draw one row. The right edge
        /// posX + width - 1 makes the width an inclusive pixel count, e.g. posX 10 and width 4 give
        /// 10 to 13.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawColoredStripPart(SessionPositions sp, float posX, double low, double high, Brush brush,
            bool drawMarkBottom, bool drawMarkTop)
        {
            #region Var

            //High & low positions
            int highPos;
            int lowPos;

            //Part width & X positions
            float width;
            float startX;
            float endX;

            #endregion

            if (sp == null || brush == null || low > high)
                return;

            width = Parameters.ColoredStripWidth;
            highPos = Helper.GetYPosTop(high);
            lowPos = Helper.GetYPosBottom(low);

            //Draw strip part
            Helper.FillRectangle(new Rectangle(posX, posX + width - 1f, highPos, lowPos),
                brush);

            startX = posX;
            // The marker lines end at TpoProfileX plus one tpoWidth, so they run past the strip
            // into the first TPO column.
            endX = sp.TpoProfileX + tpoWidth;

            //Draw bottom
            if (drawMarkBottom)
            {
                // Both marks sit one pixel below their row edge, the same +1 offset the bracket
                // value-area lines use.
                Helper.DrawLine(startX, lowPos + 1, endX, lowPos + 1, brush,
                    1f, LineDashStyle.Solid);
            }

            //Draw top
            if (drawMarkTop)
            {
                Helper.DrawLine(startX, highPos + 1, endX, highPos + 1, brush,
                    1f, LineDashStyle.Solid);
            }
        }


        /// <summary>
        /// Draw value area.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawValueArea(Session session, SessionPositions sp)
        {
            #region Var

            PocVaStatistics pocVa;
            PocVaStatisticsResult item;
            float endX;
            float startX;
            float vaHighY;
            float vaLowY;
            float pocY;
            float meanY;
            float topY;
            float bottomY;
            Rectangle rectVa;
            //Half of tpo width
            float halfTpoWidth;

            #endregion

            // Drawing needs a PocMeanVa statistics object with a result and a calculated Va1; if
            // any is missing, nothing is drawn.
            if (session == null || sp == null)
                return;

            if (Parameters.PocVaMode == PocVaMode.Disabled)
                return;

            pocVa = (PocVaStatistics)session.Profile.GetStatistics(VolumeProfileStatisticsType.PocMeanVa);

            if (pocVa == null)
                return;

            item = pocVa.Result;

            if (item == null)
                return;

            // This return comes before both mode branches, so without Va1 the POC and mean are not
            // drawn either.
            if (!pocVa.Settings.CalculateVa1 || item.Va1 == null)
                return;

            // Lines mode: each line starts at its own X from sp plus an offset of at least 2px or
            // half a TPO, e.g. tpoWidth 10 gives 5, tpoWidth 3 gives 1.5 so 2 is used. All lines
            // end at the smaller of sp.EndX and the panel's right edge.
            if (Parameters.PocVaMode == PocVaMode.Lines)
            {
                //Lines end, limited by the panel
                endX = Math.Min(sp.EndX, Helper.Area.Right);

                //Half of tpo width
                halfTpoWidth = tpoWidth / 2;

                //Upper line of va
                startX = sp.LineVaHigh + Math.Max(2f, halfTpoWidth);
                // Lines use the plain GetYPos mapping, while the bracket modes use the top and
                // bottom variants so filled shapes span whole rows.
                vaHighY = Helper.GetYPos(item.Va1.High);
                Helper.DrawLine(startX, vaHighY, endX, vaHighY,
                    Parameters.VolumeProfileSettings.DxBrushVa1High, 2f, LineDashStyle.Solid);

                //Lower line of va
                startX = sp.LineVaLow + Math.Max(2f, halfTpoWidth);
                vaLowY = Helper.GetYPos(item.Va1.Low);
                Helper.DrawLine(startX, vaLowY, endX, vaLowY,
                    Parameters.VolumeProfileSettings.DxBrushVa1Low, 2f, LineDashStyle.Solid);

                //Poc line
                if (pocVa.Settings.CalculatePoc)
                {
                    startX = sp.LinePoc + Math.Max(2f, halfTpoWidth);
                    pocY = Helper.GetYPos(item.Poc);
                    Helper.DrawLine(startX, pocY, endX, pocY,
                        Parameters.VolumeProfileSettings.DxBrushPoc, 2f, LineDashStyle.Solid);
                }

                //Mean line
                if (pocVa.Settings.CalculateMean)
                {
                    startX = sp.LineVaMean + Math.Max(2f, halfTpoWidth);
                    meanY = Helper.GetYPos(item.Mean);
                    Helper.DrawLine(startX, meanY, endX, meanY,
                        Parameters.VolumeProfileSettings.DxBrushMean, 2f, LineDashStyle.Solid);
                }
            }
            else if (EnumExtensions.IsIn(Parameters.PocVaMode, new[] { PocVaMode.BracketLeft, PocVaMode.BracketRight }))
            {
                // Bracket modes: the VA is a filled rectangle at sp.Va, ColoredStripWidth wide,
                // from vaHighY to vaLowY inclusive, e.g. 100 to 140 gives a height of 41.
                vaHighY = Helper.GetYPosTop(item.Va1.High);
                vaLowY = Helper.GetYPosBottom(item.Va1.Low);

                //Va bracket
                rectVa = Rectangle.CreateFromPositionAndSize(sp.Va, vaHighY, Parameters.ColoredStripWidth, vaLowY - vaHighY + 1f);

                //Lines start, after the bracket for the left one
                startX = sp.Va + (Parameters.PocVaMode == PocVaMode.BracketLeft ? Parameters.ColoredStripWidth : 0f);

                // The two VA edge lines then run from startX to TpoProfileX; for a left bracket
                // they begin after the bracket, for a right bracket at its left edge.
                Helper.FillRectangle(rectVa, Parameters.VolumeProfileSettings.DxBrushVa1Inside);

                //Top upper line of va
                Helper.DrawLine(startX, vaHighY + 1f, sp.TpoProfileX, vaHighY + 1f,
                    Parameters.VolumeProfileSettings.DxBrushVa1Inside, 1f, LineDashStyle.Solid);

                //Bottom lower line of va
                Helper.DrawLine(startX, vaLowY + 1f, sp.TpoProfileX, vaLowY + 1f,
                    Parameters.VolumeProfileSettings.DxBrushVa1Inside, 1f, LineDashStyle.Solid);

                //Poc bracket
                if (pocVa.Settings.CalculatePoc)
                {
                    // The POC is a sizePoc-wide rectangle at sp.Poc covering the POC's price row.
                    topY = Helper.GetYPosTop(item.Poc);
                    bottomY = Helper.GetYPosBottom(item.Poc);
                    rectVa = Rectangle.CreateFromPositionAndSize(sp.Poc, topY, sizePoc, bottomY - topY + 1f);
                    Helper.FillRectangle(rectVa, Parameters.VolumeProfileSettings.DxBrushPoc);
                }

                //Mean bracket
                if (pocVa.Settings.CalculateMean)
                {
                    topY = Helper.GetYPosTop(item.Mean);
                    bottomY = Helper.GetYPosBottom(item.Mean);
                    // The mean uses the same X and width as the POC, so both share one column.
                    rectVa = Rectangle.CreateFromPositionAndSize(sp.Poc, topY, sizePoc, bottomY - topY + 1f);

                    //Mean on the poc is drawn as a cross
                    if (pocVa.Settings.CalculatePoc && Engine.InstrumentPrice.EqualPrices(item.Poc, item.Mean))
                    {
                        // The two diagonals of rectVa form the cross.
                        Helper.DrawLine(rectVa.Left, rectVa.Bottom, rectVa.Right, rectVa.Top,
                            Parameters.VolumeProfileSettings.DxBrushMean, 1f, LineDashStyle.Solid);
                        Helper.DrawLine(rectVa.Left, rectVa.Top, rectVa.Right, rectVa.Bottom,
                            Parameters.VolumeProfileSettings.DxBrushMean, 1f, LineDashStyle.Solid);
                    }
                    else
                    {
                        Helper.FillRectangle(rectVa, Parameters.VolumeProfileSettings.DxBrushMean);
                    }
                }
            }
        }

        /// <summary>
        /// Draw volume profile.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawVolumeProfile(Session session, SessionPositions sp)
        {
            if (Parameters.VolumeProfileMode == VolumeProfileMode.Disabled)
                return;

            if (sp == null)
                return;

            if (session == null)
                return;

            // Sets SizeMode to Pixels on the shared settings object, a change that stays in
            // Parameters after the call.
            Parameters.VolumeProfileSettings.SizeMode = VolumeProfileSizeMode.Pixels;

            // Renders between VolumeProfileX and VolumeProfileX + VolumeProfileWidth - 1
            // inclusive, e.g. X 200 and width 50 give 200 to 249.
            volumeProfileRenderer.RenderBetweenPositions(
                Helper,
                Parameters.VolumeProfileSettings,
                session.Profile,
                sp.VolumeProfileX,
                sp.VolumeProfileX + sp.VolumeProfileWidth - 1);
        }

        /// <summary>
        /// Draw singles.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawSingles(Session session, SessionPositions sp)
        {
            #region Var

            float priceHighY;
            float priceLowY;
            float startX;
            bool isTpoEnabled;
            float delOffsetX;
            float delOffsetX2;
            float midHighY;
            float midLowY;

            #endregion

            if (session == null)
                return;

            if (sp == null)
                return;

            if (Parameters.SinglesMode == SinglesMode.Disabled)
                return;

            // Whether TPOs are drawn changes where the bracket lines end.
            isTpoEnabled = Parameters.TpoProfileMode != TpoProfileMode.Disabled;

            startX = 0f;
            delOffsetX = 0f;
            delOffsetX2 = 0f;

            // For each single range, horizontal lines mark its top and bottom rows; the bracket's
            // vertical stroke is inset by 20% of tpoHeight at each end, e.g. tpoHeight 10 gives
            // 2px.
            foreach (var r in session.Singles)
            {
                //Calc high & low y positions
                priceHighY = Helper.GetYPosTop(r.High);
                midHighY = priceHighY + tpoHeight * .2f;
                priceLowY = Helper.GetYPosBottom(r.Low);
                midLowY = priceLowY - tpoHeight * .2f;

                if (Parameters.SinglesMode == SinglesMode.LeftBracket)
                {
                    // LeftBracket: lines run from TpoProfileX to the end of the widest TPO row,
                    // max slot count times totalTpoWidth truncated to int, e.g. 7 slots at 12 give
                    // 84. With TPOs enabled but no slots they span one tpoWidth, with TPOs
                    // disabled they have zero length. The bracket stands 5px left of TpoProfileX.
                    startX = sp.TpoProfileX;
                    delOffsetX = sp.TpoProfileX +
                                 (isTpoEnabled && session.TpoSlots.Count > 0
                                     ? (int)(GetMaxTpoSlotsCount(session, true) * totalTpoWidth)
                                     : (isTpoEnabled ? tpoWidth : 0f));
                    delOffsetX2 = startX - 5f;
                }
                else if (Parameters.SinglesMode == SinglesMode.RightBracket)
                {
                    // RightBracket: lines run from sp.StartX to the start of the last slot column,
                    // (max count - 1) times totalTpoWidth. The bracket stands one slot width
                    // further right, or 5px when TPOs are disabled.
                    startX = sp.StartX;
                    delOffsetX = sp.TpoProfileX + (isTpoEnabled
                                     ? (int)((GetMaxTpoSlotsCount(session, false) - 1) * totalTpoWidth)
                                     : 0);
                    delOffsetX2 = delOffsetX + (isTpoEnabled ? totalTpoWidth : 5f);
                }
                else if (Parameters.SinglesMode == SinglesMode.Lines)
                {
                    // Lines mode draws only the two horizontal lines, from StartX to the smaller
                    // of sp.EndX and the panel's right edge.
                    startX = sp.StartX;
                    delOffsetX = Math.Min(sp.EndX, Helper.Area.Right);
                }

                //Line high
                Helper.DrawLine(startX, priceHighY, delOffsetX, priceHighY, Parameters.LineSingles);

                //Line low
                Helper.DrawLine(startX, priceLowY, delOffsetX, priceLowY, Parameters.LineSingles);

                //Line middle
                if (Parameters.SinglesMode == SinglesMode.LeftBracket ||
                    Parameters.SinglesMode == SinglesMode.RightBracket)
                {
                    // Vertical stroke of the bracket between the two inset points.
                    Helper.DrawLine(delOffsetX2, midHighY, delOffsetX2, midLowY, Parameters.LineSingles);
                }

                if (Parameters.SinglesMode == SinglesMode.LeftBracket)
                {
                    // Diagonal ticks join the inset bracket ends to the line starts at startX.
                    Helper.DrawLine(delOffsetX2, midHighY, startX, priceHighY, Parameters.LineSingles);
                    Helper.DrawLine(delOffsetX2, midLowY, startX, priceLowY, Parameters.LineSingles);
                }
                else if (Parameters.SinglesMode == SinglesMode.RightBracket)
                {
                    // Diagonal ticks join the line ends at delOffsetX to the inset bracket ends.
                    Helper.DrawLine(delOffsetX, priceHighY, delOffsetX2, midHighY, Parameters.LineSingles);
                    Helper.DrawLine(delOffsetX, priceLowY, delOffsetX2, midLowY, Parameters.LineSingles);
                }
            }
        }

        #endregion
    }
}
