/*
 * Draws a volume profile and its statistics into a chart through a RendererHelper. The public
 * Render overloads turn bar indices and prices into a pixel rectangle. The rectangle overload
 * stores helper, settings and profile in fields and, while holding the profile's Sync lock, draws
 * the background, rows, border and buttons when the rectangle overlaps the visible area, then the
 * volume-node and naked-line statistics. The private Draw methods read those fields, so they only
 * work after that overload has set them. GetRowValue scales each row against MaxSum statistics,
 * GetRowStatus ranks it against POC, mean and value-area statistics, and GetRowBrush turns that
 * rank into a colour.
 */
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using System;
using System.Collections.Generic;
using System.Linq;
using NinjaTrader.Core;
using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Common.Profile;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Common.Profile.Statistics.MaxSum;
using EVDELIX.Common.Profile.Statistics.NakedLines;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Common.Profile.Statistics.VolumeNodes;
using EVDELIX.Drawing;
using EVDELIX.Util.Extensions;

using EVDELIX.Common.ComponentModel;

using Rectangle = EVDELIX.Drawing.Rectangle;

namespace EVDELIX.Core.Render
{
    internal partial class VolumeProfileRenderer : DrawingObjectBase
    {
        /// <summary>
        /// Set by the rectangle Render overload and read by the private Draw methods and the row
        /// helpers. They keep their last values after a render returns, until Free or onDispose
        /// clears them.
        /// </summary>
        protected RendererHelper helper;
        protected VolumeProfile profile;
        protected VolumeProfileRendererSettings settings;

        /// <summary>
        /// Created at size 9 in onCreateResources when it is null. DrawProfile builds its own
        /// per-call text format for row values instead of reading this one.
        /// </summary>
        [Resource]
        private TextFormat fontValue;

        /// <summary>
        /// Button label font. DrawButtons uses it to measure auto-sized buttons and to set the
        /// height of the button strips, and passes it to each button's Render.
        /// </summary>
        [Resource]
        private TextFormat fontButton;

        /// <summary>
        /// Created in onCreateResources when null and passed to every button's Render call.
        /// </summary>
        [Resource]
        private VolumeProfileButtonStyles buttonStyles;

        /// <summary>
        /// Set to null in onCreateDxResources and passed as the trailing brush argument of each
        /// helper draw and fill call in this class.
        /// </summary>
        [DxResource]
        private Brush dxBrushBackground;

        /// <summary>
        /// Holds one row's value and the maximum it is scaled against. It has two shapes: a single
        /// value with its max, or separate ask and bid parts whose Value and Max are their sums.
        /// For example, ask 30, bid 20, maxAsk 100 and maxBid 80 give Value 50 and Max 180.
        /// </summary>
        protected class RowValue
        {
            public long Ask { get; private set; }

            public long Bid { get; private set; }

            public long Value { get; private set; }

            public long MaxAsk { get; private set; }

            public long MaxBid { get; private set; }

            public long Max { get; private set; }

            public bool IsSplitted { get; private set; }

            /// <summary>
            /// Single-value form. Ask, Bid, MaxAsk and MaxBid stay zero and IsSplitted is false.
            /// </summary>
            public RowValue(long value, long max)
            {
                this.Ask = this.Bid = 0;
                this.Value = value;

                this.Max = max;
                this.MaxAsk = this.MaxBid = 0;

                this.IsSplitted = false;
            }

            /// <summary>
            /// Split form. Value and Max are derived as sums, so the bar width, Value / Max, uses
            /// both sides together.
            /// </summary>
            public RowValue(long ask, long bid, long maxAsk, long maxBid)
            {
                this.IsSplitted = true;

                this.Ask = ask;
                this.Bid = bid;
                this.Value = ask + bid;

                this.MaxAsk = maxAsk;
                this.MaxBid = maxBid;
                this.Max = maxAsk + maxBid;
            }
        }

        public VolumeProfileRenderer()
        {
        }

        /// <summary>
        /// Clears the fonts, the button styles and the per-render references before the base class
        /// frees its own state. These fields are only set to null here, not disposed.
        /// </summary>
        internal override void Free()
        {
            fontValue = null;
            fontButton = null;

            buttonStyles = null;

            helper = null;
            profile = null;
            settings = null;

            base.Free();
        }

        /// <summary>
        /// Clears the per-render references and the button styles. The two fonts are left as they
        /// are.
        /// </summary>
        protected override void onDispose()
        {
            helper = null;
            profile = null;
            settings = null;
            
            buttonStyles = null;

            base.onDispose();
        }

        /// <summary>
        /// Each resource is created only when its field is null, so calling this again keeps the
        /// existing objects.
        /// </summary>
        protected override void onCreateResources()
        {
            base.onCreateResources();

            if (fontValue == null)
                fontValue = new TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, Constants.FontFamilyName, 9);

            if (fontButton == null)
                fontButton = new TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, Constants.FontFamilyName, 9);

            if (buttonStyles == null)
                buttonStyles = new VolumeProfileButtonStyles();
        }

        /// <summary>
        /// The background brush is reset after the base class builds its device resources.
        /// </summary>
        protected override void onCreateDxResources(RenderTarget target)
        {
            base.onCreateDxResources(target);

            dxBrushBackground = null;
        }

        /// <summary>
        /// Extension hook. The rectangle Render calls it after the profile, border and buttons are
        /// drawn, and only when the rectangle overlaps the drawing area, so isVisible is true at
        /// that call. The default does nothing.
        /// </summary>
        protected virtual void onCustomRender(RendererHelper helper, VolumeProfileRendererSettings settings, VolumeProfile profile, bool isVisible, int leftEdge, int rightEdge)
        {
        }

        /// <summary>
        /// Fits the profile vertically to the bars it covers. When both StartBarIndex and
        /// CurrentEndBarIndex are valid, the low and high of those bars set the bottom and top.
        /// Otherwise the profile's own lowest and highest prices are used. The bar indices are
        /// passed as null, so the next overload works out the horizontal edges from the profile.
        /// </summary>
        public void Render(RendererHelper helper, VolumeProfileRendererSettings settings, VolumeProfile profile)
        {
            // Nothing is drawn for a missing helper, an invalid chart area, missing settings or an
            // empty profile.
            if (helper == null || helper.Area == null || !helper.Area.IsValid || settings == null || profile == null || profile.Count == 0)
                return;

            // A negative bar index means the profile is not tied to bars, so its own price range
            // is used.
            if (profile.StartBarIndex < 0 || profile.CurrentEndBarIndex < 0)
            {
                this.Render(helper, settings, profile, null, null, profile.HighestPrice, profile.LowestPrice);
                return;
            }

            double lowPrice = 0.0;
            double highPrice = 0.0;

            // The out parameters come back in low, high order, and the call below passes them on
            // as high, low.
            profile.Engine.Bars.GetLowHighOfBarsRange(profile.StartBarIndex, profile.CurrentEndBarIndex, out lowPrice, out highPrice);

            this.Render(helper, settings, profile, null, null, highPrice, lowPrice);
        }

        /// <summary>
        /// Turns optional bar indices and prices into a pixel rectangle. Any value left null is
        /// derived from the profile and its bars before the rectangle overload is called.
        /// </summary>
        public void Render(RendererHelper helper, VolumeProfileRendererSettings settings, VolumeProfile profile, int? leftBarIndex = null, int? rightBarIndex = null, double? topPrice = null, double? bottomPrice = null)
        {
            if (helper == null || helper.Area == null || !helper.Area.IsValid || settings == null || profile == null || profile.Count == 0)
                return;

            // The bar and hologram modes use the outer top and bottom edges of the extreme tick
            // rows, so the end rows are drawn at full height. The other modes use the plain price
            // position.
            bool isIncludedInFooting = settings.DisplayMode.IsIn(VolumeProfileDisplayMode.Bars, VolumeProfileDisplayMode.BarsWithEdge, VolumeProfileDisplayMode.Hologram, VolumeProfileDisplayMode.FilledHologram);
            // With UseChartMargin set, the right limit extends into the chart's right margin
            // (TotalAreaRight) instead of stopping at the plot area.
            int chartRight = (settings.UseChartMargin ? helper.TotalAreaRight : helper.Area.Right);

            // An explicit index gives that bar's x, and a negative one gives the area's left edge.
            // With no index, the x of the profile's start bar plus BarCenterOffset is used, or the
            // area's left edge when StartBarIndex is negative.
            int leftEdge = !leftBarIndex.HasValue ? (profile.StartBarIndex < 0 ? helper.Area.Left : helper.GetXPos(profile.StartBarIndex) + settings.BarCenterOffset) : (leftBarIndex.Value < 0 ? helper.Area.Left : helper.GetXPos(leftBarIndex.Value));
            // With no index, the right edge is the x of CurrentEndBarIndex minus BarCenterOffset,
            // or chartRight when EndBarIndex is negative. A single-bar profile (EndBarIndex equal
            // to StartBarIndex) gets one bar distance added, rounded up, so it still has width.
            // For example, a BarDistance of 7.3 adds 8 pixels.
            int rightEdge = !rightBarIndex.HasValue ? (profile.EndBarIndex < 0 ? chartRight : helper.GetXPos(profile.CurrentEndBarIndex) - settings.BarCenterOffset + (profile.EndBarIndex == profile.StartBarIndex ? (int)Math.Ceiling(helper.BarDistance) : 0)) : (rightBarIndex.Value < 0 ? chartRight : helper.GetXPos(rightBarIndex.Value));

            int topY;
            int bottomY;

            // A missing top price follows the same rule as the first overload: the bars' high when
            // both indices are valid, otherwise the profile's highest price.
            if (!topPrice.HasValue)
            {
                if (profile.StartBarIndex < 0 || profile.CurrentEndBarIndex < 0)
                {
                    topPrice = profile.HighestPrice;
                }
                else
                {
                    double dummyBottomPrice = 0.0;
                    double dummyTopPrice = 0.0;

                    // Only the top is taken from this call. The bottom is worked out separately
                    // below with the same call.
                    profile.Engine.Bars.GetLowHighOfBarsRange(profile.StartBarIndex, profile.CurrentEndBarIndex, out dummyBottomPrice, out dummyTopPrice);
                    topPrice = dummyTopPrice;
                }
            }

            if (!bottomPrice.HasValue)
            {
                if (profile.StartBarIndex < 0 || profile.CurrentEndBarIndex < 0)
                {
                    bottomPrice = profile.LowestPrice;
                }
                else
                {
                    double dummyBottomPrice = 0.0;
                    double dummyTopPrice = 0.0;

                    profile.Engine.Bars.GetLowHighOfBarsRange(profile.StartBarIndex, profile.CurrentEndBarIndex, out dummyBottomPrice, out dummyTopPrice);
                    bottomPrice = dummyBottomPrice;
                }
            }

            topY = isIncludedInFooting ? helper.GetYPosTop(topPrice.Value) : helper.GetYPos(topPrice.Value);
            bottomY = isIncludedInFooting ? helper.GetYPosBottom(bottomPrice.Value) : helper.GetYPos(bottomPrice.Value);

            // The Rectangle constructor takes left, right, top and bottom in that order.
            Render(helper, settings, profile, new Rectangle(leftEdge, rightEdge, topY, bottomY));
        }

        /// <summary>
        /// Draws the profile between two inclusive pixel columns. For example, left 100 and right
        /// 149 give a width of 50 and a rectangle from 100 to 149. A reversed range (left greater
        /// than right) draws nothing.
        /// </summary>
        public void RenderBetweenPositions(RendererHelper helper, VolumeProfileRendererSettings settings, VolumeProfile profile, float left, float right)
        {
            if (helper == null || helper.Area == null || !helper.Area.IsValid || settings == null || profile == null || profile.Count == 0 || left > right)
                return;

            RenderFromPositionWithWidth(helper, settings, profile, left, right - left + 1);
        }

        private void RenderFromPositionWithWidth(RendererHelper helper, VolumeProfileRendererSettings settings, VolumeProfile profile, float left, float width)
        {
            // The float positions are truncated to ints. The height always spans the profile's
            // full price range, from the top edge of its highest row to the bottom edge of its
            // lowest.
            Render(helper, settings, profile, new Rectangle((int)left, (int)(left + width - 1), helper.GetYPosTop(profile.HighestPrice), helper.GetYPosBottom(profile.LowestPrice)));
        }

        /// <summary>
        /// Main entry point. It stores the inputs in fields, works out the profile and total areas,
        /// and draws each part in order. maxWidth, when given, overrides the bar length that the
        /// settings would produce.
        /// </summary>
        public void Render(RendererHelper helper, VolumeProfileRendererSettings settings, VolumeProfile profile, Rectangle area, float? maxWidth = null)
        {
            if (helper == null || settings == null || profile == null || profile.Count == 0 || area == null || !area.IsValid)
                return;

            // These fields are what DrawProfile, DrawBorder, DrawButtons and the statistics
            // methods read, so they must be set before any of them runs.
            this.helper = helper;
            this.settings = settings;
            this.profile = profile;

            bool isIncludedInFooting = settings.DisplayMode.IsIn(VolumeProfileDisplayMode.Bars, VolumeProfileDisplayMode.BarsWithEdge, VolumeProfileDisplayMode.Hologram, VolumeProfileDisplayMode.FilledHologram);
            int chartRight = (settings.UseChartMargin ? helper.TotalAreaRight : helper.Area.Right);

            // The profile's Sync lock is held for the whole draw, so any other code locking the
            // same object waits until rows and statistics have been read.
            lock (profile.Sync)
            {
                if (area != null && area.IsValid)
                {
                    // The area becomes the settings' ProfileArea, which every later drawing step
                    // reads as the profile's bounds.
                    settings.ProfileArea = area;
                }
                else
                {
                    double topPrice = profile.HighestPrice;
                    double bottomPrice = profile.LowestPrice;

                    if (profile.StartBarIndex >= 0 && profile.CurrentEndBarIndex >= 0)
                    {
                        profile.Engine.Bars.GetLowHighOfBarsRange(profile.StartBarIndex, profile.CurrentEndBarIndex,
                            out bottomPrice, out topPrice);
                    }

                    settings.ProfileArea = new Rectangle
                    {
                        Left = helper.Area.Left,
                        Right = chartRight,
                        Top = isIncludedInFooting ? helper.GetYPosTop(topPrice) : helper.GetYPos(topPrice),
                        Bottom = isIncludedInFooting ? helper.GetYPosBottom(bottomPrice) : helper.GetYPos(bottomPrice)
                    };
                }

                // TotalArea starts as a copy of the profile area, and DrawButtons extends it with
                // each button it draws.
                settings.TotalArea = new Rectangle(settings.ProfileArea);

                // If area is not inside drawing area, skip drawing profile
                bool isInsideDrawingArea = !(
                    settings.ProfileArea.Left > chartRight ||
                    settings.ProfileArea.Right < helper.Area.Left ||
                    settings.ProfileArea.Bottom < helper.Area.Top ||
                    settings.ProfileArea.Top > helper.Area.Bottom);

                // Clamps the horizontal span to the visible area, with rightEdge never below
                // leftEdge. For example, ProfileArea 50..300, area left 100 and chartRight 250
                // give 100..250. A profile entirely to the left, such as 10..40, collapses to
                // 100..100.
                int leftEdge = Math.Max(settings.ProfileArea.Left, helper.Area.Left);
                int rightEdge = Math.Max(leftEdge, Math.Min(settings.ProfileArea.Right, chartRight));

                if (isInsideDrawingArea && settings.HasBackgroundSettings && settings.Background.Show)
                {
                    Rectangle backgroundArea = new Rectangle()
                    {
                        Left = leftEdge,
                        Right = rightEdge,
                        Bottom = settings.ProfileArea.Bottom,
                        Top = settings.ProfileArea.Top
                    };

                    // The background is filled only over the clamped horizontal span, but over the
                    // profile's full height.
                    helper.FillRectangle(backgroundArea.ToRectangleF(), settings.Background.DxColor, dxBrushBackground);
                }

                // The order sets what covers what: rows first, then the border, then the buttons,
                // then any subclass drawing on top.
                if (isInsideDrawingArea)
                {
                    DrawProfile(leftEdge, rightEdge, maxWidth);
                    DrawBorder(leftEdge, rightEdge);
                    DrawButtons(leftEdge, rightEdge);

                    onCustomRender(helper, settings, profile, isInsideDrawingArea, leftEdge, rightEdge);
                }

                // Statistics lines are drawn even when the profile rectangle lies outside the
                // drawing area, because each of their lines is placed by its own price and bar.
                if (settings.StatisticsCapabilities.HasFlag(VolumeProfileRendererSettings.StatisticsCapability.VolumeNodes))
                    DrawVolumeNodesStats(leftEdge, rightEdge);

                if (settings.StatisticsCapabilities.HasFlag(VolumeProfileRendererSettings.StatisticsCapability.NakedLines))
                    DrawNakedLinesStats(leftEdge, rightEdge);
            }
        }

        /// <summary>
        /// Walks the profile's rows from one tick below the visible minimum up to one tick above
        /// the visible maximum, and draws each row in the chosen display mode and, optionally, its
        /// value. When a tick is less than a pixel tall, rows that share a pixel line are merged
        /// into one before drawing.
        /// </summary>
        private void DrawProfile(
            float leftEdge,
            float rightEdge,
            float? maxWidth = null)
        {
            if (settings.ProfileArea == null || leftEdge >= rightEdge)
                return;

            // Without a display mode and without values there is nothing to draw. Every other mode
            // draws its rows.
            if ((settings.DisplayMode == VolumeProfileDisplayMode.None) && !settings.ShowValues)
                return;

            Rectangle profileArea = settings.ProfileArea;

            // sideEdge is the base the bars grow from: the left edge for left-to-right, the right
            // edge for right-to-left. widthLimit only moves in the hologram modes, where it
            // carries the previous row's end so the outline steps from row to row. In the other
            // modes lineStart stays at sideEdge.
            float sideEdge = settings.Direction == VolumeProfileDirection.LeftToRight ? profileArea.LeftF : profileArea.RightF;
            float widthLimit = sideEdge;

            // When maxWidth is not given, MaxSize is read as pixels by default. In Percent mode it
            // is a share of the profile width, so 25 on a 400-pixel area gives 100. In BarsCount
            // mode it is a number of bars, so 3 bars at a BarDistance of 8 give 24.
            if (!maxWidth.HasValue)
            {
                maxWidth = (float)settings.MaxSize;

                if (settings.SizeMode == VolumeProfileSizeMode.Percent)
                    maxWidth = (float)(settings.MaxSize / 100.0 * profileArea.WidthF);
                else if (settings.SizeMode == VolumeProfileSizeMode.BarsCount)
                    maxWidth = (float)(settings.MaxSize * helper.BarDistance);
            }

            // The visible price range in ticks, widened by one tick each way so rows cut by the
            // chart edges are still visited.
            int minKey = profile.Engine.InstrumentPrice.ToTicks(this.helper.Min) - 1;
            int maxKey = profile.Engine.InstrumentPrice.ToTicks(this.helper.Max) + 1;

            // Pixels per tick across the visible scale. For example, a 500-pixel area showing 250
            // ticks gives 2 pixels per row.
            double minMaxPriceDifference = this.helper.ChartScale.MaxMinusMin / this.helper.Engine.InstrumentPrice.TickSize;
            double minMaxRowHeight = this.helper.Area.Height / minMaxPriceDifference;

            // Below 1 pixel per row, bars and filled holograms fall back to histogram lines, while
            // outline holograms stay. From 1 up to less than 4 pixels, only the bar modes fall
            // back.
            bool isNarrow = minMaxRowHeight < 1;
            VolumeProfileDisplayMode displayMode = settings.DisplayMode;

            if (isNarrow)
            {
                if (settings.DisplayMode.IsIn(VolumeProfileDisplayMode.Bars, VolumeProfileDisplayMode.BarsWithEdge, VolumeProfileDisplayMode.FilledHologram))
                    displayMode = VolumeProfileDisplayMode.Histogram;
            }
            else
            {
                if (settings.DisplayMode.IsIn(VolumeProfileDisplayMode.Bars, VolumeProfileDisplayMode.BarsWithEdge) && minMaxRowHeight < 4)
                    displayMode = VolumeProfileDisplayMode.Histogram;
            }

            // Holds the row being drawn. In narrow mode it builds up across ticks that land on the
            // same pixel line.
            float rowYPos = -1;
            RowValue rowValue = null;
            VolumeProfileRowSpecialStatus rowStatus = VolumeProfileRowSpecialStatus.None;

            // The value font is created lazily on the first row with values and disposed after the
            // loop.
            TextFormat textFormat = null;
            bool isFirstText = false;

            // GetHigher is called before each row is read, so every pass first moves the iterator
            // to the next higher row. The loop stops at an invalid row, a row without a value, or
            // a tick above maxKey.
            var iterator = profile.CreateIterator(minKey);

            while ((iterator != null) && ((iterator = profile.GetHigher(iterator)) != null))
            {
                if (!iterator.IsValid || iterator.Value == null || iterator.Tick > maxKey)
                    break;

                double price = profile.Engine.InstrumentPrice.GetLevelMiddlePrice(iterator.Tick);

                RowValue current = GetRowValue(iterator.Value);
                VolumeProfileRowSpecialStatus currentStatus = GetRowStatus(iterator.Value);

                // Rows for which GetRowValue returns null, meaning an unhandled data mode, are
                // skipped completely.
                if (current != null)
                {
                    float currentYPos = helper.GetYPosMiddle(price);
                    
                    if (isNarrow)
                    {
                        // In narrow mode the first row of a group fixes its pixel line. The group
                        // then keeps the largest value and the highest-ranked status among its
                        // rows.
                        if (rowValue == null)
                        {
                            rowValue = current;
                            rowStatus = currentStatus;

                            rowYPos = currentYPos;
                        }

                        if (rowValue == null || current.Value > rowValue.Value)
                            rowValue = current;
                        
                        if (currentStatus > rowStatus)
                            rowStatus = currentStatus;

                        // While the next tick's middle falls on the same pixel line, and this is
                        // not the profile's highest row, the row is held back and merged with the
                        // next one. For example, at 0.5 pixels per tick, two ticks share each line
                        // and are drawn as one line using the larger value.
                        if (iterator.Tick < profile.HighestKey && helper.GetYPosMiddle(price + helper.Engine.InstrumentPrice.TickSize) == rowYPos)
                            continue;
                    }
                    else
                    {
                        rowValue = current;
                        rowStatus = currentStatus;

                        rowYPos = currentYPos;
                    }

                    // The bar length is value / max × maxWidth, truncated to an int. For example,
                    // Value 50, Max 200 and maxWidth 100 give 25. A zero value gives no length.
                    float barWidth = rowValue.Value == 0 ? 0 : (int)((double)rowValue.Value / rowValue.Max * maxWidth.Value);
                    float lineStart = widthLimit;

                    // fromX is the bar's far end, offset by one pixel so that a bar of length w
                    // covers w pixels counted from the edge. It is clamped to the visible edge,
                    // and isEdgeReached records when that clamp happened.
                    float fromX = settings.Direction == VolumeProfileDirection.LeftToRight ? profileArea.LeftF + barWidth - 1 : profileArea.RightF - barWidth + 1;
                    bool isEdgeReached = false;

                    if (settings.Direction == VolumeProfileDirection.LeftToRight && fromX > rightEdge)
                    {
                        fromX = rightEdge;
                        isEdgeReached = true;
                    }
                    else if (settings.Direction == VolumeProfileDirection.RightToLeft && fromX < leftEdge)
                    {
                        fromX = leftEdge;
                        isEdgeReached = true;
                    }

                    // The row's pixel band, clipped to the profile area.
                    float fromY = Math.Max((float)helper.GetYPosTop(price), profileArea.TopF);
                    float toY = Math.Min((float)helper.GetYPosBottom(price), profileArea.BottomF);

                    // Spans the full profile width and is used only to place the row's value text.
                    var rowArea = new Rectangle(
                        settings.ProfileArea.LeftF,
                        settings.ProfileArea.RightF,
                        fromY,
                        toY);

                    Brush rowBrush = GetRowBrush(rowStatus);

                    if (displayMode.IsIn(VolumeProfileDisplayMode.Histogram))
                    {
                        // A histogram line is drawn at the row's middle, and only when that middle
                        // lies inside the profile area.
                        if (rowYPos >= profileArea.TopF && rowYPos <= profileArea.BottomF)
                        {
                            helper.DrawLine(
                                lineStart, rowYPos, fromX, rowYPos, rowBrush, dxBrushBackground,
                                settings.LineWidth, settings.LineDashStyle);
                        }
                    }
                    else if (displayMode.IsIn(VolumeProfileDisplayMode.Bars, VolumeProfileDisplayMode.BarsWithEdge))
                    {
                        // The bar is at least 1 pixel tall. It is drawn only when the clipped band
                        // lies wholly inside the profile area, and the edge outline is added only
                        // when rows are at least 5 pixels tall.
                        float barHeight = Math.Max(1, toY - fromY);

                        if (toY <= profileArea.BottomF && toY >= profileArea.TopF && fromY <= profileArea.BottomF && fromY >= profileArea.TopF)
                        {
                            float barPosX = settings.Direction == VolumeProfileDirection.LeftToRight ? lineStart : fromX;
                            float barWidth2 = Math.Abs(fromX - lineStart) + 1;

                            helper.FillRectangle(Rectangle.CreateFromPositionAndSize(barPosX, fromY, barWidth2, barHeight), rowBrush, dxBrushBackground);

                            if (displayMode == VolumeProfileDisplayMode.BarsWithEdge && minMaxRowHeight >= 5)
                            {
                                barHeight = Math.Max(1, toY - fromY + 1);

                                helper.DrawRectangle(Rectangle.CreateFromPositionAndSize(barPosX, fromY, barWidth2, barHeight).ToRectangleF(), settings.DxBrushBarEdge, dxBrushBackground);
                            }
                        }
                    }
                    else if (displayMode.IsIn(VolumeProfileDisplayMode.Hologram, VolumeProfileDisplayMode.FilledHologram))
                    {
                        // Holograms use the unclipped band, so rows only partly inside the profile
                        // area are not drawn in these modes.
                        fromY = helper.GetYPosTop(price);
                        toY = helper.GetYPosBottom(price);

                        if (toY <= profileArea.BottomF && toY >= profileArea.TopF && fromY <= profileArea.BottomF && fromY >= profileArea.TopF)
                        {
                            // With FillHighlightsInHologram set, highlighted rows such as the POC,
                            // means and value-area edges are filled even in outline Hologram.
                            // Plain rows and rows inside a value area are not.
                            bool fillRow = settings.FillHighlightsInHologram && (rowStatus != VolumeProfileRowSpecialStatus.None && rowStatus != VolumeProfileRowSpecialStatus.InsideVa1 && rowStatus != VolumeProfileRowSpecialStatus.InsideVa2);
                            if (displayMode == VolumeProfileDisplayMode.FilledHologram || fillRow)
                            {
                                // The fill runs from sideEdge outward by the bar length. Its far
                                // end is pulled in by 2 pixels.
                                float sizeArea1 = settings.Direction == VolumeProfileDirection.RightToLeft ? sideEdge - barWidth : sideEdge;
                                float sizeArea2 = settings.Direction == VolumeProfileDirection.RightToLeft ? sideEdge : sideEdge + barWidth;

                                helper.FillRectangle(new Rectangle(sizeArea1, sizeArea2 - 2, fromY, toY), rowBrush, dxBrushBackground);
                            }

                            // For a highlighted row, the outline uses the colour of the row's
                            // underlying status (inside a value area, or standard), taken by
                            // calling GetRowStatus without highlights.
                            var rowEndBrush = rowBrush;

                            if (!rowStatus.IsIn(VolumeProfileRowSpecialStatus.None, VolumeProfileRowSpecialStatus.InsideVa1, VolumeProfileRowSpecialStatus.InsideVa2))
                                rowEndBrush = GetRowBrush(GetRowStatus(iterator.Value, false));

                            // The horizontal step goes from the previous row's end (widthLimit) to
                            // this row's end, one pixel below the band. Together these steps trace
                            // the hologram's outline.
                            helper.DrawLine(lineStart, toY + 1, fromX, toY + 1, rowEndBrush, dxBrushBackground,
                                settings.LineWidth, settings.LineDashStyle);

                            // The vertical side of the step is left out when the bar was clamped
                            // at the visible edge.
                            if (!isEdgeReached)
                            {
                                helper.DrawLine(fromX, toY + 1, fromX, fromY - 1, fillRow ? rowEndBrush : rowBrush, dxBrushBackground,
                                    settings.LineWidth, settings.LineDashStyle);
                            }

                            // The highest row closes the outline back to sideEdge along its top.
                            // It then resets fromX so the outline ends at the base.
                            if (!profile.HasNextHigher(iterator))
                            {
                                helper.DrawLine(fromX, fromY - 1, sideEdge, fromY - 1, rowEndBrush, dxBrushBackground,
                                    settings.LineWidth, settings.LineDashStyle);

                                fromX = sideEdge;
                            }

                            widthLimit = fromX;
                        }
                    }

                    // The value font is sized once per call from TickHeight, and only when rows
                    // are at least 9 pixels tall: the size is min(TickHeight − 1, 15). For
                    // example, 12 gives 11 and 20 gives 15. If the first row is too short, no
                    // values are drawn for the rest of the call.
                    if (settings.ShowValues)
                    {
                        if (!isFirstText)
                        {
                            if (helper.TickHeight >= 9)
                            {
                                float fontSize = Math.Min(helper.TickHeight - 1, 15);
                                textFormat = new TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, Constants.FontFamilyName, fontSize);
                            }
                            isFirstText = true;
                        }

                        if (textFormat != null)
                            DrawValue(rowValue, rowArea, textFormat, rowBrush);
                    }

                    // Clears the row being built so the next narrow-mode group starts fresh.
                    rowValue = null;
                    rowStatus = VolumeProfileRowSpecialStatus.None;

                    rowYPos = -1;
                    toY = -1;
                    fromY = -1;
                }
            }

            if (textFormat != null) textFormat.Dispose();
            textFormat = null;

            // This base line along sideEdge checks the configured mode, not the downgraded one. So
            // it is also drawn when a narrow FilledHologram was drawn as histogram lines.
            if (settings.DisplayMode.IsIn(VolumeProfileDisplayMode.Hologram, VolumeProfileDisplayMode.FilledHologram))
            {
                helper.DrawLine(
                    sideEdge, settings.ProfileArea.Bottom, sideEdge, settings.ProfileArea.Top,
                    settings.DxBrushStandard, dxBrushBackground, 1, LineDashStyle.Solid);
            }
        }

        /// <summary>
        /// Draws a row's total as text inside its row area when the data is not split into ask and
        /// bid. The font's alignment is changed during the call and restored at the end.
        /// </summary>
        private void DrawValue(
            RowValue value,
            Rectangle rowArea,
            TextFormat font,
            Brush rowBrush1, Brush rowBrush2 = null, int? split = null)
        {
            if (value == null || rowArea == null || !rowArea.IsValid || font == null || rowBrush1 == null ||
                helper == null || settings == null || profile == null || settings.ProfileArea == null)
                return;

            var textAlignment = font.TextAlignment;

            if (!settings.HasDataSettings || !settings.Data.IsSplitted)
            {
                // Centres the text vertically in the row, minus 1 pixel. For example, a 12-pixel
                // row with an 11-point font puts the text 0.5 − 1 pixels from the row top.
                float fromY = rowArea.TopF + ((rowArea.HeightF - font.FontSize) / 2) - 1;
                string text = value.Value.ToString();

                Vector2 textPos = Vector2.Zero;

                // Left-to-right text starts 2 pixels inside the left edge. Right-to-left text is
                // measured and ends 2 pixels inside the right edge.
                if (settings.Direction == VolumeProfileDirection.LeftToRight)
                {
                    font.TextAlignment = TextAlignment.Leading;
                    textPos = new Vector2(rowArea.LeftF + 2, fromY);
                }
                else if (settings.Direction == VolumeProfileDirection.RightToLeft)
                {
                    font.TextAlignment = TextAlignment.Leading;

                    var textSize = helper.GetTextSize(text, font);
                    textPos = new Vector2(rowArea.RightF - 2 - textSize.Width, fromY);
                }

                // The text brush comes from the row brush through Inverse against the current
                // render target.
                helper.DrawText(textPos, text, font, rowBrush1.Inverse(helper.RenderTarget));
            }

            font.TextAlignment = textAlignment;
        }

        /// <summary>
        /// Draws a border around the profile area. The corners are cut back by 5 pixels where the
        /// start or end bar reached the profile's highest or lowest tick. The vertical sides run
        /// only from each corner to 5 pixels short of that bar's high or low.
        /// </summary>
        private void DrawBorder(float leftEdge, float rightEdge)
        {
            if (helper == null || settings == null || profile == null)
                return;

            if (settings.ProfileArea == null)
                return;

            if (leftEdge > rightEdge)
                return;

            if (!settings.HasBorderSettings || !settings.Border.Show)
                return;

            // The start and end bars' highs and lows, converted to ticks, decide where the corners
            // open.
            Tick startBar = profile.Engine.Bars.GetBar(profile.StartBarIndex, null, false);
            Tick endBar = profile.Engine.Bars.GetBar(profile.CurrentEndBarIndex, null, false);

            int startHighKey = profile.Engine.InstrumentPrice.ToTicks(startBar.High);
            int startLowKey = profile.Engine.InstrumentPrice.ToTicks(startBar.Low);

            int endHighKey = profile.Engine.InstrumentPrice.ToTicks(endBar.High);
            int endLowKey = profile.Engine.InstrumentPrice.ToTicks(endBar.Low);

            Rectangle area = settings.ProfileArea;

            // The horizontal lines are limited to the visible span.
            float left = Math.Max(area.LeftF, leftEdge);
            float right = Math.Min(area.RightF, rightEdge);

            // Top
            Vector2 a = new Vector2(left, area.Top);

            // When the start bar made the profile's high, the top line starts 5 pixels in. The
            // three similar checks below do the same for the other corners.
            if (startHighKey == profile.HighestKey)
                a.X += 5;

            Vector2 b = new Vector2(right, area.Top);

            if (endHighKey == profile.HighestKey)
                b.X -= 5;

            helper.DrawLine(a, b, settings.Border.Line, dxBrushBackground);

            // Bottom
            a = new Vector2(left, area.Bottom);

            if (startLowKey == profile.LowestKey)
                a.X += 5;

            b = new Vector2(right, area.Bottom);

            if (endLowKey == profile.LowestKey)
                b.X -= 5;

            helper.DrawLine(a, b, settings.Border.Line, dxBrushBackground);

            // Start
            if (area.Left >= left)
            {
                // The left side is drawn only when the profile's own left edge is visible. For
                // example, with the area top at 100 and the start bar's high at y 140, a line runs
                // from 100 to 135. It is skipped when that point is not below the top.
                if (startHighKey < profile.HighestKey)
                {
                    a = new Vector2(area.Left, area.Top);

                    int highY = helper.GetYPos(startBar.High) - 5;

                    if (highY > a.Y)
                    {
                        b = new Vector2(area.Left, highY);
                        helper.DrawLine(a, b, settings.Border.Line, dxBrushBackground);
                    }
                }

                if (startLowKey > profile.LowestKey)
                {
                    a = new Vector2(area.Left, area.Bottom);

                    int lowY = helper.GetYPos(startBar.Low) + 5;

                    if (lowY < a.Y)
                    {
                        b = new Vector2(area.Left, lowY);
                        helper.DrawLine(a, b, settings.Border.Line, dxBrushBackground);
                    }
                }
            }

            // End
            if (area.Right <= right)
            {
                // The right side follows the same rule as the left, using the end bar.
                if (endHighKey < profile.HighestKey)
                {
                    a = new Vector2(area.Right, area.Top);

                    int highY = helper.GetYPos(endBar.High) - 5;

                    if (highY > a.Y)
                    {
                        b = new Vector2(area.Right, highY);
                        helper.DrawLine(a, b, settings.Border.Line, dxBrushBackground);
                    }
                }

                if (endLowKey > profile.LowestKey)
                {
                    a = new Vector2(area.Right, area.Bottom);

                    int lowY = helper.GetYPos(endBar.Low) + 5;

                    if (lowY < a.Y)
                    {
                        b = new Vector2(area.Right, lowY);
                        helper.DrawLine(a, b, settings.Border.Line, dxBrushBackground);
                    }
                }
            }
        }

        /// <summary>
        /// Lays out the buttons in four groups — top-left, top-right, bottom-left and bottom-right
        /// — and sets each visible button's Area. It then draws the visible buttons that have a
        /// valid area not wholly left of leftEdge, and extends TotalArea with each one it draws.
        /// </summary>
        private void DrawButtons(int leftEdge, int rightEdge)
        {
            if (helper == null || settings == null || this.profile == null || settings.ProfileArea == null)
                return;

            if (leftEdge > rightEdge)
                return;

            if (!settings.HasButtonsSettings || !settings.Buttons.Show || settings.Buttons.Buttons.Count == 0)
                return;

            int leftButtonsEnd = 0;
            int rightButtonsStart = 0;

            int x = leftButtonsEnd = settings.ProfileArea.Left;
            int endX = x;

            // The top strip ends 3 pixels above the profile and is ceil(font size) + 4 pixels
            // tall. For example, a 9-point font puts its top 13 pixels above its bottom.
            int bottom = settings.ProfileArea.Top - 3;
            int top = bottom - (int)Math.Ceiling(fontButton.FontSize) - 4;

            // Top, aligned from the left
            ICollection<VolumeProfileButton> buttons = settings.Buttons.GetButtons(VolumeProfileButton.ProfileSide.Top, true);

            foreach (VolumeProfileButton button in buttons)
            {
                if (!button.IsVisible)
                    continue;

                // A Width of −1 means the button is sized from its label plus 7 pixels. Buttons in
                // a group are separated by 3-pixel gaps.
                if (button.Width != -1)
                {
                    endX = x + button.Width;
                }
                else
                {
                    Size2F labelSize = helper.GetTextSize(button.Text, fontButton);
                    endX = x + (int)Math.Ceiling(labelSize.Width) + 7;
                }

                button.Area = new Rectangle(x, endX, top, bottom);

                x = endX + 3;
                leftButtonsEnd = endX;
            }

            // Top, aligned from the right
            endX = rightButtonsStart = settings.ProfileArea.Right;
            // Right-aligned buttons are placed from the profile's right edge moving left.
            // rightButtonsStart ends at the left edge of the last one placed.
            x = endX;

            buttons = settings.Buttons.GetButtons(VolumeProfileButton.ProfileSide.Top, false);

            foreach (VolumeProfileButton button in buttons)
            {
                if (!button.IsVisible)
                    continue;

                if (button.Width != -1)
                {
                    x = endX - button.Width;
                }
                else
                {
                    Size2F labelSize = helper.GetTextSize(button.Text, fontButton);
                    x = endX - (int)Math.Ceiling(labelSize.Width) - 7;
                }

                button.Area = new Rectangle(x, endX, top, bottom);

                endX = x - 3;
                rightButtonsStart = x;
            }

            // Move right buttons if they overlap the left ones
            if (rightButtonsStart < leftButtonsEnd)
            {
                // Shifts the right-aligned group so it starts 4 pixels after the left group ends.
                // For example, leftButtonsEnd 180 and rightButtonsStart 150 give an offset of 34,
                // so the group starts at 184. At this point buttons holds the right-aligned group.
                int offset = leftButtonsEnd - rightButtonsStart + 4;

                foreach (VolumeProfileButton button in buttons)
                {
                    if (!button.IsVisible)
                        continue;

                    button.Area.Left += offset;
                    button.Area.Right += offset;
                }
            }

            // Bottom, aligned from the left
            x = leftButtonsEnd = settings.ProfileArea.Left;
            endX = rightButtonsStart = x;

            // The bottom strip starts 2 pixels below the profile and has the same height as the
            // top strip.
            top = settings.ProfileArea.Bottom + 2;
            bottom = top + (int)Math.Ceiling(fontButton.FontSize) + 4;

            buttons = settings.Buttons.GetButtons(VolumeProfileButton.ProfileSide.Bottom, true);

            foreach (VolumeProfileButton button in buttons)
            {
                if (!button.IsVisible)
                    continue;

                if (button.Width != -1)
                {
                    endX = x + button.Width;
                }
                else
                {
                    Size2F labelSize = helper.GetTextSize(button.Text, fontButton);
                    endX = x + (int)Math.Ceiling(labelSize.Width) + 7;
                }

                button.Area = new Rectangle(x, endX, top, bottom);

                x = endX + 3;
                leftButtonsEnd = endX;
            }

            // Bottom, aligned from the right
            endX = settings.ProfileArea.Right;
            x = endX;

            buttons = settings.Buttons.GetButtons(VolumeProfileButton.ProfileSide.Bottom, false);

            foreach (VolumeProfileButton button in buttons)
            {
                if (!button.IsVisible)
                    continue;

                // Bottom right-aligned buttons are always sized from their label plus 4 pixels,
                // whatever their Width says.
                Size2F labelSize = helper.GetTextSize(button.Text, fontButton);
                x = endX - (int)Math.Ceiling(labelSize.Width) - 4;

                button.Area = new Rectangle(x, endX, top, bottom);

                endX = x - 3;
                rightButtonsStart = x;
            }

            if (rightButtonsStart < leftButtonsEnd)
            {
                int offset = leftButtonsEnd - rightButtonsStart + 4;

                foreach (VolumeProfileButton button in buttons)
                {
                    if (!button.IsVisible)
                        continue;

                    button.Area.Left += offset;
                    button.Area.Right += offset;
                }
            }

            // Draw buttons
            foreach (VolumeProfileButton button in settings.Buttons.Buttons)
            {
                // Buttons without a valid area, or lying wholly left of the visible edge, are
                // neither drawn nor added to TotalArea.
                if (button.Area == null || !button.Area.IsValid || button.Area.Right < leftEdge)
                    continue;

                if (!button.IsVisible)
                    continue;

                settings.TotalArea = settings.TotalArea.Extend(button.Area);

                button.Render(helper, buttonStyles, fontButton, button.Area, dxBrushBackground);
            }
        }

        /// <summary>
        /// Draws a horizontal line at each low-volume and/or high-volume node price, as chosen by
        /// VolumeNodesDisplayMode, across the profile's clamped span. Nothing is drawn when the
        /// statistics are missing or invalid.
        /// </summary>
        private void DrawVolumeNodesStats(int leftEdge, int rightEdge)
        {
            if (helper == null || settings == null || profile == null || settings.ProfileArea == null)
                return;

            if (leftEdge > rightEdge)
                return;

            if (!settings.StatisticsCapabilities.HasFlag(VolumeProfileRendererSettings.StatisticsCapability.VolumeNodes))
                return;

            if (settings.VolumeNodesDisplayMode == VolumeNodesDisplayMode.None)
                return;

            VolumeNodesStatistics stats = (VolumeNodesStatistics)profile.GetStatistics(VolumeProfileStatisticsType.VolumeNodes);

            if (stats == null || !stats.IsValid)
                return;

            bool ltr = settings.Direction == VolumeProfileDirection.LeftToRight;

            // The side the bars grow toward is additionally clamped to the plot area: the right
            // side for left-to-right, the left side for right-to-left.
            int startX = ltr ? leftEdge : Math.Max(leftEdge, helper.Area.Left);
            int endX = ltr ? Math.Min(rightEdge, helper.Area.Right) : rightEdge;

            if (settings.VolumeNodesDisplayMode.IsIn(VolumeNodesDisplayMode.Lvn, VolumeNodesDisplayMode.HvnAndLvn))
            {
                foreach (PriceTickPair lvn in stats.Result.LvnPrices)
                {
                    int y = helper.GetYPosMiddle(lvn.Price);

                    helper.DrawLine(startX, y, endX, y, settings.LineLvn);
                }
            }

            if (settings.VolumeNodesDisplayMode.IsIn(VolumeNodesDisplayMode.Hvn, VolumeNodesDisplayMode.HvnAndLvn))
            {
                foreach (PriceTickPair hvn in stats.Result.HvnPrices)
                {
                    int y = helper.GetYPosMiddle(hvn.Price);

                    helper.DrawLine(startX, y, endX, y, settings.LineHvn);
                }
            }
        }

        /// <summary>
        /// Draws the naked POC, value-area and mean lines of the profile. Each line runs from its
        /// start bar to an end set by NakedLinesDisplayMode.
        /// </summary>
        private void DrawNakedLinesStats(int leftEdge, int rightEdge)
        {
            if (helper == null || settings == null || profile == null || settings.ProfileArea == null)
                return;

            if (leftEdge > rightEdge)
                return;

            if (!settings.StatisticsCapabilities.HasFlag(VolumeProfileRendererSettings.StatisticsCapability.NakedLines))
                return;

            if (settings.NakedLinesDisplayMode == NakedLinesDisplayMode.None)
                return;

            NakedLinesStatistics stats = (NakedLinesStatistics)profile.GetStatistics(VolumeProfileStatisticsType.NakedLines);

            if (stats == null || !stats.IsValid)
                return;

            // Ranks the line types: POC 5, value area 1 edges 4, value area 2 edges 3, VA mean 2
            // and mean 1. types maps each tick to the rank last drawn there, and a line is skipped
            // when a higher rank was already drawn at its tick. Lines of equal rank are all drawn.
            int priority = 0;
            var types = new SortedList<int, int>();

            foreach (NakedLine line in stats.Result.NakedLines)
            {
                // Each line gets the first enabled type that matches. Lines whose type is hidden
                // get no settings and are skipped.
                LineSettings lineSettings = null;

                if (settings.ShowNakedPoc && line.Type == NakedLineType.Poc)
                {
                    lineSettings = settings.LineNakedPoc;
                    priority = 5;
                }
                else if (settings.ShowNakedVa1 && line.Type.IsIn(NakedLineType.Va1Low, NakedLineType.Va1High))
                {
                    lineSettings = settings.LineNakedVa1;
                    priority = 4;
                }
                else if (settings.ShowNakedVa2 && line.Type.IsIn(NakedLineType.Va2Low, NakedLineType.Va2High))
                {
                    lineSettings = settings.LineNakedVa2;
                    priority = 3;
                }
                else if (settings.ShowNakedVaMean && line.Type == NakedLineType.VaMean)
                {
                    lineSettings = settings.LineNakedVaMean;
                    priority = 2;
                }
                else if (settings.ShowNakedMean && line.Type == NakedLineType.Mean)
                {
                    lineSettings = settings.LineNakedMean;
                    priority = 1;
                }

                if (lineSettings == null)
                    continue;

                int drawnPriority;

                if (types.TryGetValue(line.Tick, out drawnPriority) && drawnPriority > priority)
                    continue;

                int y = helper.GetYPosMiddle(line.Price);

                int startLineX = 0;
                int endLineX = 0;
                // int.MinValue marks that there is no split. The Endless and UntilTraded modes
                // draw the line solid up to the profile's end bar and dotted beyond it.
                int profileEndX = int.MinValue;

                if (settings.NakedLinesDisplayMode == NakedLinesDisplayMode.Endless)
                {
                    // Endless lines run to the right edge of the whole chart, margin included.
                    startLineX = Math.Max(leftEdge, helper.GetXPos(line.StartBarIndex));
                    endLineX = helper.TotalAreaRight;
                    profileEndX = Math.Max(leftEdge, helper.GetXPos(profile.CurrentEndBarIndex));
                }
                else if (settings.NakedLinesDisplayMode == NakedLinesDisplayMode.ProfileEnd)
                {
                    // ProfileEnd lines stop at the profile's right edge, within the visible span.
                    startLineX = Math.Max(leftEdge, helper.GetXPos(line.StartBarIndex));
                    endLineX = Math.Min(rightEdge, settings.ProfileArea.Right);
                }
                else if (settings.NakedLinesDisplayMode == NakedLinesDisplayMode.UntilTraded)
                {
                    startLineX = Math.Max(leftEdge, helper.GetXPos(line.StartBarIndex));
                    // A closed line stops at the bar where it was traded, capped at the plot
                    // area's right edge. An open line runs to the chart's far right.
                    endLineX = line.IsClosed ? Math.Min(helper.Area.Right, helper.GetXPos(line.EndBarIndex)) : helper.TotalAreaRight;
                    profileEndX = Math.Max(leftEdge, helper.GetXPos(profile.CurrentEndBarIndex));
                }

                // Lines that start right of the plot area are not drawn and do not enter the rank
                // table.
                if (startLineX > helper.Area.Right)
                    continue;

                if (profileEndX != int.MinValue)
                {
                    helper.DrawLine(startLineX, y, profileEndX, y, lineSettings, dxBrushBackground);
                    helper.DrawLine(profileEndX, y, endLineX, y, lineSettings.DxBrush, dxBrushBackground, lineSettings.Width, LineDashStyle.Dot);
                }
                else
                {
                    helper.DrawLine(startLineX, y, endLineX, y, lineSettings, dxBrushBackground);
                }

                types.AddOrUpdate(line.Tick, priority);
            }
        }

        /// <summary>
        /// Picks the row's value and the maximum it is scaled against for the current data mode.
        /// The maximums come from the MaxSum statistics of the row's parent profile, so the largest
        /// row reaches the full bar length. A side the row lacks counts as 0. Missing Data settings
        /// fall back to defaults, and an unhandled mode returns null so the caller skips the row.
        /// </summary>
        protected virtual RowValue GetRowValue(VolumeProfileRow row)
        {
            if (row == null)
            {
                return null;
            }

            long ask = 0;
            long bid = 0;

            long value = 0;
            long max = 0;

            long maxAsk = 0;
            long maxBid = 0;

            bool displaySplit = false;

            MaxSumStatistics stats = (MaxSumStatistics)row.Parent.GetStatistics(VolumeProfileStatisticsType.MaxSum);

            VolumeProfileRendererSettings.DataSettings data = settings.Data ?? new VolumeProfileRendererSettings.DataSettings();

            VolumeProfileDataMode mode = data.DataMode;

            switch (mode)
            {
                case VolumeProfileDataMode.TotalVolume:
                    if (row.HasTotal)
                    {
                        value = row.Total.Volume;
                        max = stats.Result.Max.Total.Volume;
                    }
                    break;

                case VolumeProfileDataMode.TotalCount:
                    if (row.HasTotal)
                    {
                        value = row.Total.Count;
                        max = stats.Result.Max.Total.Count;
                    }
                    break;

                // The split modes fill ask and bid separately. Their RowValue sums both sides into
                // Value and Max.
                case VolumeProfileDataMode.BidAskVolume:
                    displaySplit = true;

                    if (row.HasBid)
                    {
                        bid = row.Bid.Volume;
                        maxBid = stats.Result.Max.Bid.Volume;
                    }

                    if (row.HasAsk)
                    {
                        ask = row.Ask.Volume;
                        maxAsk = stats.Result.Max.Ask.Volume;
                    }
                    break;

                case VolumeProfileDataMode.BidVolume:
                    if (row.HasBid)
                    {
                        value = row.Bid.Volume;
                        max = stats.Result.Max.Bid.Volume;
                    }
                    break;

                case VolumeProfileDataMode.AskVolume:
                    if (row.HasAsk)
                    {
                        value = row.Ask.Volume;
                        max = stats.Result.Max.Ask.Volume;
                    }
                    break;

                case VolumeProfileDataMode.BidAskCount:
                    displaySplit = true;

                    if (row.HasBid)
                    {
                        bid = row.Bid.Count;
                        maxBid = stats.Result.Max.Bid.Count;
                    }

                    if (row.HasAsk)
                    {
                        ask = row.Ask.Count;
                        maxAsk = stats.Result.Max.Ask.Count;
                    }
                    break;

                case VolumeProfileDataMode.BidCount:
                    if (row.HasBid)
                    {
                        value = row.Bid.Count;
                        max = stats.Result.Max.Bid.Count;
                    }
                    break;

                case VolumeProfileDataMode.AskCount:
                    if (row.HasAsk)
                    {
                        value = row.Ask.Count;
                        max = stats.Result.Max.Ask.Count;
                    }
                    break;

                default:
                    return null;
            }

            if (!displaySplit)
                return new RowValue(value, max);

            return new RowValue(ask, bid, maxAsk, maxBid);
        }

        /// <summary>
        /// Maps a row status to its brush. An unlisted status gets the standard brush.
        /// </summary>
        private Brush GetRowBrush(VolumeProfileRowSpecialStatus status)
        {
            switch (status)
            {
                case VolumeProfileRowSpecialStatus.None:
                    return settings.DxBrushStandard;
                case VolumeProfileRowSpecialStatus.InsideVa1:
                    return settings.DxBrushVa1Inside;
                case VolumeProfileRowSpecialStatus.InsideVa2:
                    return settings.DxBrushVa2Inside;
                case VolumeProfileRowSpecialStatus.Poc:
                    return settings.DxBrushPoc;
                case VolumeProfileRowSpecialStatus.Mean:
                    return settings.DxBrushMean;
                case VolumeProfileRowSpecialStatus.VaMean:
                    return settings.DxBrushVaMean;
                case VolumeProfileRowSpecialStatus.Va1Low:
                    return settings.DxBrushVa1Low;
                case VolumeProfileRowSpecialStatus.Va1High:
                    return settings.DxBrushVa1High;
                case VolumeProfileRowSpecialStatus.Va2Low:
                    return settings.DxBrushVa2Low;
                case VolumeProfileRowSpecialStatus.Va2High:
                    return settings.DxBrushVa2High;
            }

            return settings.DxBrushStandard;
        }

        /// <summary>
        /// Ranks a row against the POC, mean and value-area statistics, checked in this order: POC,
        /// VA mean, mean, VA1 edges, inside VA1, VA2 edges, inside VA2, then none. With
        /// useHighlights false, the single-level matches are skipped, so only the inside statuses
        /// or None can be returned.
        /// </summary>
        private VolumeProfileRowSpecialStatus GetRowStatus(VolumeProfileRow row, bool useHighlights = true)
        {
            if (row == null)
            {
                return VolumeProfileRowSpecialStatus.None;
            }

            if (!settings.StatisticsCapabilities.HasFlag(VolumeProfileRendererSettings.StatisticsCapability.PocMeanVa))
                return VolumeProfileRowSpecialStatus.None;

            var statistics = (PocVaStatistics)row.Parent.GetStatistics(VolumeProfileStatisticsType.PocMeanVa);

            if (statistics == null || !statistics.IsValid)
                return VolumeProfileRowSpecialStatus.None;

            var instrumentPrice = profile.Engine.InstrumentPrice;

            // Prices are compared as ticks, so a statistic anywhere within a tick level matches
            // that level's row.
            var pocTick = instrumentPrice.ToTicks(statistics.Result.Poc);

            if (useHighlights && settings.HighlightPoc && row.Tick == pocTick)
                return VolumeProfileRowSpecialStatus.Poc;

            var vaMeanTick = instrumentPrice.ToTicks(statistics.Result.VaMean);

            if (useHighlights && settings.HighlightVaMean && row.Tick == vaMeanTick)
                return VolumeProfileRowSpecialStatus.VaMean;

            var meanTick = instrumentPrice.ToTicks(statistics.Result.Mean);

            if (useHighlights && settings.HighlightMean && row.Tick == meanTick)
                return VolumeProfileRowSpecialStatus.Mean;

            LowHighRange va1 = statistics.Result.Va1;

            if (va1 != null)
            {
                var priceBottom = instrumentPrice.ToTicks(va1.Low);
                var priceTop = instrumentPrice.ToTicks(va1.High);

                if (useHighlights && settings.HighlightVa1)
                {
                    if (row.Tick == priceBottom)
                        return VolumeProfileRowSpecialStatus.Va1Low;

                    if (row.Tick == priceTop)
                        return VolumeProfileRowSpecialStatus.Va1High;
                }

                // Range checks include both ends. VA1 is checked first, so a row inside both value
                // areas reports InsideVa1.
                if (row.Tick >= priceBottom && row.Tick <= priceTop)
                    return VolumeProfileRowSpecialStatus.InsideVa1;
            }

            LowHighRange va2 = statistics.Result.Va2;

            if (va2 == null)
                return VolumeProfileRowSpecialStatus.None;

            var va2Bottom = instrumentPrice.ToTicks(va2.Low);
            var va2Top = instrumentPrice.ToTicks(va2.High);

            if (useHighlights && settings.HighlightVa2)
            {
                if (row.Tick == va2Bottom)
                    return VolumeProfileRowSpecialStatus.Va2Low;

                if (row.Tick == va2Top)
                    return VolumeProfileRowSpecialStatus.Va2High;
            }

            // Rows outside the second value area get no status.
            if (row.Tick < va2Bottom || row.Tick > va2Top)
                return VolumeProfileRowSpecialStatus.None;

            return VolumeProfileRowSpecialStatus.InsideVa2;
        }
    }
}
