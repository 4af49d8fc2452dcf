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

            // An inverted range (low above high) or a missing brush draws nothing.
            if (sp == null || brush == null || low > high)
                return;

            width = Parameters.TpoWidth;
            highPos = Helper.GetTopYCoordinate(high);
            lowPos = Helper.GetBottomYCoordinate(low);

            //Draw strip part
            Helper.FillRectangle(new Rectangle(posX, posX + width - 1f, highPos, lowPos),
                brush);

            startX = posX;
            // The edge marks run from the strip across to one TPO width past the session's right
            // edge.
            endX = sp.SessionStartX + sp.SessionWidth + tpoWidth;

            //Draw bottom
            if (drawMarkBottom)
            {
                // The mark is offset one pixel below the row edge so it lies just outside the
                // filled strip.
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

            if (session == null || sp == null)
                return;

            if (Parameters.VaMode == PocVaMode.Disabled)
                return;

            // The cast assumes the PocMeanVa statistic is always a PocVaStatistics. A null result
            // from it is handled by the check below.
            pocVa = (PocVaStatistics)session.VolumeProfileSessionStatistics.GetStatisticsTypeValue(VolumeProfileStatisticsType.PocMeanVa);

            if (pocVa == null)
                return;

            item = pocVa.Result;

            if (item == null)
                return;

            // Brackets and lines are skipped entirely when value-area drawing is off or there is
            // no value area. POC and mean are then not drawn either, even if they are enabled.
            if (!pocVa.Settings.DrawVa || item.ValueArea == null)
                return;

            if (Parameters.VaMode == PocVaMode.Lines)
            {
                //Lines end, limited by the panel
                endX = Math.Min(sp.ToX, Helper.PanelRectangle.Right);

                //Half of tpo width
                halfTpoWidth = tpoWidth / 2;

                //Upper line of va
                startX = sp.VaHighLineX + Math.Max(2f, halfTpoWidth);
                vaHighY = Helper.GetYCoordinate(item.ValueArea.High);
                Helper.DrawLine(startX, vaHighY, endX, vaHighY,
                    Parameters.VolumeProfile.VaHighLineBrush, 2f, LineDashStyle.Solid);

                //Lower line of va
                startX = sp.VaLowLineX + Math.Max(2f, halfTpoWidth);
                vaLowY = Helper.GetYCoordinate(item.ValueArea.Low);
                Helper.DrawLine(startX, vaLowY, endX, vaLowY,
                    Parameters.VolumeProfile.VaLowLineBrush, 2f, LineDashStyle.Solid);

                //Poc line
                if (pocVa.Settings.DrawPoc)
                {
                    startX = sp.PocLineX + Math.Max(2f, halfTpoWidth);
                    pocY = Helper.GetYCoordinate(item.PocPrice);
                    Helper.DrawLine(startX, pocY, endX, pocY,
                        Parameters.VolumeProfile.PocBrush, 2f, LineDashStyle.Solid);
                }

                //Mean line
                if (pocVa.Settings.DrawMean)
                {
                    startX = sp.MeanLineX + Math.Max(2f, halfTpoWidth);
                    meanY = Helper.GetYCoordinate(item.MeanPrice);
                    Helper.DrawLine(startX, meanY, endX, meanY,
                        Parameters.VolumeProfile.MeanBrush, 2f, LineDashStyle.Solid);
                }
            }
            else if (EnumExtensions.IsIn(Parameters.VaMode, new[] { PocVaMode.BracketLeft, PocVaMode.BracketRight }))
            {
                // Brackets use row edges (top/bottom), while Lines mode uses the row centre from
                // GetYCoordinate.
                vaHighY = Helper.GetTopYCoordinate(item.ValueArea.High);
                vaLowY = Helper.GetBottomYCoordinate(item.ValueArea.Low);

                //Va bracket
                rectVa = Rectangle.FromXYWH(sp.VaBracketX, vaHighY, Parameters.TpoWidth, vaLowY - vaHighY + 1f);

                //Lines start, after the bracket for the left one
                startX = sp.VaBracketX + (Parameters.VaMode == PocVaMode.BracketLeft ? Parameters.TpoWidth : 0f);

                Helper.FillRectangle(rectVa, Parameters.VolumeProfile.VaBrush);

                //Top upper line of va
                Helper.DrawLine(startX, vaHighY + 1f, sp.TpoStartX, vaHighY + 1f,
                    Parameters.VolumeProfile.VaBrush, 1f, LineDashStyle.Solid);

                //Bottom lower line of va
                Helper.DrawLine(startX, vaLowY + 1f, sp.TpoStartX, vaLowY + 1f,
                    Parameters.VolumeProfile.VaBrush, 1f, LineDashStyle.Solid);

                //Poc bracket
                if (pocVa.Settings.DrawPoc)
                {
                    topY = Helper.GetTopYCoordinate(item.PocPrice);
                    bottomY = Helper.GetBottomYCoordinate(item.PocPrice);
                    rectVa = Rectangle.FromXYWH(sp.PocBracketX, topY, sizePoc, bottomY - topY + 1f);
                    Helper.FillRectangle(rectVa, Parameters.VolumeProfile.PocBrush);
                }

                //Mean bracket
                if (pocVa.Settings.DrawMean)
                {
                    topY = Helper.GetTopYCoordinate(item.MeanPrice);
                    bottomY = Helper.GetBottomYCoordinate(item.MeanPrice);
                    // The mean bracket shares the POC bracket's column and size, which is what
                    // makes the cross overlay possible.
                    rectVa = Rectangle.FromXYWH(sp.PocBracketX, topY, sizePoc, bottomY - topY + 1f);

                    //Mean on the poc is drawn as a cross
                    if (pocVa.Settings.DrawPoc && Engine.Instrument.PriceEquals(item.PocPrice, item.MeanPrice))
                    {
                        Helper.DrawLine(rectVa.Left, rectVa.Bottom, rectVa.Right, rectVa.Top,
                            Parameters.VolumeProfile.MeanBrush, 1f, LineDashStyle.Solid);
                        Helper.DrawLine(rectVa.Left, rectVa.Top, rectVa.Right, rectVa.Bottom,
                            Parameters.VolumeProfile.MeanBrush, 1f, LineDashStyle.Solid);
                    }
                    else
                    {
                        Helper.FillRectangle(rectVa, Parameters.VolumeProfile.MeanBrush);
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

            // Size mode is forced to pixels on the shared parameters before each draw, because the
            // width passed here is in pixels.
            Parameters.VolumeProfile.SizeMode = VolumeProfileSizeMode.Pixels;

            volumeProfileRenderer.Draw(
                Helper,
                Parameters.VolumeProfile,
                session.VolumeProfileSessionStatistics,
                sp.VolumeProfileSessionStatisticsPositions,
                sp.VolumeProfileWidth);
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

            isTpoEnabled = Parameters.TpoProfileMode != TpoProfileMode.Disabled;

            // These carry over between loop iterations. Every mode except Disabled reassigns them
            // before use, and Disabled returns early.
            startX = 0f;
            delOffsetX = 0f;
            delOffsetX2 = 0f;

            foreach (var r in session.Singles)
            {
                //Calc high & low y positions
                priceHighY = Helper.GetTopYCoordinate(r.High);
                // Bracket ends are pulled in by 20% of a TPO height at both top and bottom, so the
                // diagonals join the spine inside the single-print range. For example, with a
                // height of 10 the spine spans from high+2 to low-2.
                midHighY = priceHighY + tpoHeight * .2f;
                priceLowY = Helper.GetBottomYCoordinate(r.Low);
                midLowY = priceLowY - tpoHeight * .2f;

                if (Parameters.SinglesMode == SinglesMode.LeftBracket)
                {
                    startX = sp.ExtStartX;
                    delOffsetX = sp.TpoStartX +
                                 (isTpoEnabled && session.HasTpoSlots
                                     ? (int)(GetMaxTpoSlotsCount(session, true) * totalTpoWidth)
                                     : (isTpoEnabled ? tpoWidth : 0f));
                    // The bracket spine sits 5 pixels left of the line start, so the diagonals
                    // slant back toward the lines.
                    delOffsetX2 = startX - 5f;
                }
                else if (Parameters.SinglesMode == SinglesMode.RightBracket)
                {
                    startX = sp.SessionStartX;
                    // Right bracket: lines end at the start of the last TPO column of the widest
                    // row. The spine then sits one full TPO step further right, or 5 pixels
                    // further right without TPO.
                    delOffsetX = startX + sp.SessionWidth + (isTpoEnabled
                                     ? (int)((GetMaxTpoSlotsCount(session, false) - 1) * totalTpoWidth)
                                     : 0);
                    delOffsetX2 = delOffsetX + (isTpoEnabled ? totalTpoWidth : 5f);
                }
                else if (Parameters.SinglesMode == SinglesMode.Lines)
                {
                    startX = sp.SessionStartX;
                    // Lines mode sets no spine position, so delOffsetX2 is used only in the two
                    // bracket modes, where it is always assigned first.
                    delOffsetX = Math.Min(sp.ToX, Helper.PanelRectangle.Right);
                }

                //Line high
                Helper.DrawLine(startX, priceHighY, delOffsetX, priceHighY, Parameters.SinglesLineSettings);

                //Line low
                Helper.DrawLine(startX, priceLowY, delOffsetX, priceLowY, Parameters.SinglesLineSettings);

                //Line middle
                if (Parameters.SinglesMode == SinglesMode.LeftBracket ||
                    Parameters.SinglesMode == SinglesMode.RightBracket)
                {
                    Helper.DrawLine(delOffsetX2, midHighY, delOffsetX2, midLowY, Parameters.SinglesLineSettings);
                }

                if (Parameters.SinglesMode == SinglesMode.LeftBracket)
                {
                    Helper.DrawLine(delOffsetX2, midHighY, startX, priceHighY, Parameters.SinglesLineSettings);
                    Helper.DrawLine(delOffsetX2, midLowY, startX, priceLowY, Parameters.SinglesLineSettings);
                }
                else if (Parameters.SinglesMode == SinglesMode.RightBracket)
                {
                    Helper.DrawLine(delOffsetX, priceHighY, delOffsetX2, midHighY, Parameters.SinglesLineSettings);
                    Helper.DrawLine(delOffsetX, priceLowY, delOffsetX2, midLowY, Parameters.SinglesLineSettings);
                }
            }
        }

        #endregion
    }
}
