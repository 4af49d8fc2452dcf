/*
 * Draws an order flow chart for each visible bar, plus an optional session volume profile panel at
 * the left or right edge and an optional table of per-bar statistics at the top or bottom. Each
 * bar is drawn as price rows showing bid/ask, delta or volume text, with a proportional profile
 * fill, POC outlines, patterns and the bar's delta. onDrawEngine runs three passes in a fixed
 * order: bars, then the panel, then the table, so later passes paint over earlier ones.
 * onCalculateMinMax widens the price range so the table gets its own strip of pixels.
 * UpdateBarSize writes bar spacing into the chart control, and UpdateImbalanceValues copies the
 * engine's imbalance settings into the first coloring condition. The table and hover label share
 * font objects from Parameters, so their alignment is changed in place and in some places restored
 * afterwards.
 */
namespace EVDELIX.Indicator.OrderFlowChart.Render
{
    using System;
    using System.IO;
    using EVDELIX.Common.ComponentModel;
    using EVDELIX.Common.Data;
    using EVDELIX.Common.Profile;
    using EVDELIX.Common.Profile.Statistics;
    using EVDELIX.Common.Profile.Statistics.MaxSum;
    using EVDELIX.Core.Render;
    using EVDELIX.Drawing;
    using EVDELIX.Indicator.OrderFlowChart.Classes;
    using EVDELIX.Indicator.OrderFlowChart.Core;
    using EVDELIX.Indicator.OrderFlowChart.Patterns;
    using EVDELIX.Util;
    using EVDELIX.Util.Extensions;

    using NinjaTrader.Gui.Tools;

    using SharpDX;
    using SharpDX.Direct2D1;

    using Brushes = System.Windows.Media.Brushes;
    using DrawingRectangleF = EVDELIX.Drawing.Rectangle;
    using ParagraphAlignment = SharpDX.DirectWrite.ParagraphAlignment;
    using TextAlignment = SharpDX.DirectWrite.TextAlignment;
    using TextFormat = SharpDX.DirectWrite.TextFormat;

    /// <summary>
    /// A renderer class of the <see cref="OrderFlowChartEngine"/>
    /// </summary>
    internal class OrderFlowChartRenderer : RendererBase<OrderFlowChartEngine, OrderFlowChartRendererParameters>
    {
        /// <summary>
        /// Area of the order flow table values
        /// </summary>
        private DrawingRectangleF? tableArea;

        /// <summary>
        /// A yellow brush.
        /// </summary>
        [DxResource]
        private Brush dxYellowBrush;

        /// <summary>
        /// Does no setup of its own; brushes and bar sizing are set up later in the resource
        /// callbacks.
        /// </summary>
        public OrderFlowChartRenderer(OrderFlowChartEngine engine, OrderFlowChartRendererParameters parameters) : base(engine, parameters)
        {
        }

        /// <summary>
        /// Creates the default coloring schemes
        /// </summary>
        static OrderFlowChartRenderer()
        {
            // Runs once for the type before its first use, so the default coloring scheme file
            // exists on disk before any renderer reads schemes.
            CreateAllColoringSchemes();
        }

        /// <summary>
        /// Creates the resources and updates the bar size.
        /// </summary>
        protected override void onCreateResources()
        {
            // Base resources come first, then the bar sizing is written into the chart control,
            // which also requests a refresh.
            base.onCreateResources();
            this.UpdateBarSize();
        }

        /// <summary>
        /// Creates the DirectX resources.
        /// </summary>
        /// <param name="target">A render target</param>
        protected override void onCreateDxResources(RenderTarget target)
        {
            base.onCreateDxResources(target);
            // This brush backs the hover label that names a table row when captions are hidden. It
            // is converted from a frozen WPF brush for the current render target, and the field
            // carries the DxResource attribute.
            this.dxYellowBrush = DrawingExtensions.ToDxBrush(
                DrawingUtil.GetFrozenBrush(Brushes.Yellow, 50), this.Helper.RenderTarget);
        }

        /// <summary>
        /// A method to draw the series in the chart panel.
        /// </summary>
        protected override void onDrawEngine()
        {
            // The order matters: the table is drawn last so it paints over any bar rows that reach
            // into its strip. It also resets tableArea on every frame.
            base.onDrawEngine();
            // Draws the per-bar rows, POCs, patterns and bar deltas.
            this.DrawOrderFlow();
            // Draws the session volume profile panel at the left or right edge.
            this.DrawPanel();
            // Draws the statistics table on top of everything drawn before it.
            this.DrawOrderFlowTable();
        }

        /// <summary>
        /// The method called when a property has changed.
        /// </summary>
        /// <param name="propertyName">A property name.</param>
        protected override void onPropertyChangedHandler(string propertyName)
        {
            base.onPropertyChangedHandler(propertyName);

            // Property names are matched as regular expressions. Because the branches are joined
            // by else-if, a name matching both groups only triggers the bar resize.
            if (IsProperty(propertyName, "Bar.*", TextComparator.RegExp)
                || IsProperty(propertyName, "PROPERTY_PATTERN_2", TextComparator.RegExp)
                || IsProperty(propertyName, "PROPERTY_PATTERN_3", TextComparator.RegExp))
            {
                // Bar-related changes recompute spacing and margin in the chart control.
                this.UpdateBarSize();
            }
            else if (IsProperty(propertyName, "ColoringScheme.*", TextComparator.RegExp))
            {
                // A coloring scheme change re-applies the engine's imbalance filter and ratio to
                // the newly selected scheme.
                this.UpdateImbalanceValues();
            }
        }

        /// <summary>
        /// Gets the visible range of bars to calculate.
        /// </summary>
        /// <param name="firstBar">The first bar.</param>
        /// <param name="lastBar">The last bar.</param>
        protected override void onGetCalculatedBars(ref int firstBar, ref int lastBar)
        {
            // Starts one bar before the first visible one, so a bar partly scrolled off the left
            // edge is still calculated. DrawOrderFlow and the table use the same range, clamped at
            // 0.
            firstBar = this.Helper.FirstVisibleBar - 1;
            lastBar = this.Helper.LastVisibleBar;
        }

        /// <summary>
        /// Extends the price range for the order flow table and for readable rows.
        /// </summary>
        /// <param name="min">The minimum price.</param>
        /// <param name="max">The maximum price.</param>
        /// <returns>Always true.</returns>
        protected override bool onCalculateMinMax(ref double min, ref double max)
        {
            bool hasTable = false;
            // Font size is truncated to whole pixels before 4 is added, e.g. 12.5 becomes 16.
            // DrawOrderFlowTable adds 4 to the untruncated size.
            float rowHeight = (int)this.Parameters.DxFontTableValue.FontSize + 4;
            float tableHeight = 0;
            float areaHeight = this.Helper.Area.HeightF;
            int rowsCount = this.Parameters.OrderFlowTableValues.RowsCount;

            if (this.Parameters.OrderFlowTableValues.ShowTable && rowsCount > 0)
            {
                // Table pixel height is margin plus rows times row height, e.g. 5 + 3 × 16 = 53.
                // It is removed from the usable height so the price scale is based only on the
                // remaining strip.
                tableHeight = this.Parameters.OrderFlowTableValues.VerticalMargin + (rowsCount * rowHeight);
                areaHeight -= tableHeight;
                hasTable = true;
            }

            // Counts ticks in the current range, e.g. (110 − 100) / 0.25 = 40 ticks. Dividing a
            // 400 px area by this gives 10 px per tick.
            double ticks = (max - min) / this.Engine.InstrumentPrice.TickSize;
            double tickHeight = areaHeight / ticks;

            if (hasTable)
            {
                // Converts the table's pixel height back into price using the current
                // pixels-per-tick, e.g. 53 px / 10 = 5.3 ticks × 0.25 = 1.325 of price.
                double tableTicks = tableHeight / tickHeight;
                double tablePriceHeight = tableTicks * this.Engine.InstrumentPrice.TickSize;

                if (this.Parameters.OrderFlowTableValues.TablePosition == OrderFlowTablePosition.Bottom)
                {
                    // A bottom table pushes the minimum down, so the lowest bar row ends above the
                    // table.
                    min = min - tablePriceHeight;
                }
                else if (this.Parameters.OrderFlowTableValues.TablePosition == OrderFlowTablePosition.Top)
                {
                    // A top table raises the maximum. Any other position leaves the range
                    // unchanged.
                    max = max + tablePriceHeight;
                }
            }

            // When one tick is taller than 2.5 font heights, the range is widened around its
            // centre so rows shrink back to that limit.
            if (tickHeight > this.Parameters.BaseValueFont.Size * 2.5)
            {
                double range = max - min;
                double ratio = tickHeight / (this.Parameters.BaseValueFont.Size * 2.5);
                // Worked example: tickHeight 40 and font 10 give a limit of 25 and a ratio of 1.6.
                // A range of 10 becomes 16 (3 added on each side), which brings each tick back to
                // about 25 px. The range here already includes the table extension.
                double extension = ((range * ratio) - range) * 0.5;
                max = max + extension;
                min = min - extension;
            }

            // The range is adjusted through the ref parameters. Returning true reports that this
            // renderer supplied a range.
            return true;
        }

        /// <summary>
        /// Refreshes the chart on mouse move when the table captions are hidden.
        /// </summary>
        /// <param name="args">The mouse event arguments.</param>
        protected override void onMouseMove(System.Windows.Input.MouseEventArgs args)
        {
            // With captions hidden, the table shows the name of the row under the cursor. Any
            // mouse move must therefore redraw so the label follows the pointer.
            if (!this.Parameters.OrderFlowTableValues.ShowCaptions)
            {
                this.CallRefresh();
            }
        }

        /// <summary>
        /// Gets the height of a single row
        /// </summary>
        /// <returns>Returns the height of a single row</returns>
        private float GetRowHeight()
        {
            // Clamps the tick height to between 10 and 40 px. The result is used as the gap
            // between a bar's high or low and its delta text.
            return Math.Max(10f, Math.Min(this.Helper.TickHeight, 40f));
        }

        /// <summary>
        /// Draws the order flow
        /// </summary>
        private void DrawOrderFlow()
        {
            // Width of each bid or ask half: the bar slot minus a body width on each side, halved,
            // minus 1. With BarDistance 100 and BarWidth 5 this is 44 px. The height is fixed at
            // 11.
            SharpDX.Size2F size = new SharpDX.Size2F(((this.Helper.BarDistance - (2 * this.Helper.BarWidth)) / 2f) - 1, 11f);
            // Full inner width (89 px in the same example), used for centred volume or delta text.
            SharpDX.Size2F sizeCenter = new SharpDX.Size2F(this.Helper.BarDistance - (2 * this.Helper.BarWidth) - 1, 11f);
            // Same inner width, with the height taken from the delta font, for the per-bar delta
            // text.
            SharpDX.Size2F sizeDelta = new SharpDX.Size2F(this.Helper.BarDistance - (2 * this.Helper.BarWidth) - 1, (float)this.Parameters.DeltaFont.Size);

            // Clamps the range to the first bar and to the last existing bar, because the visible
            // range can extend past the data.
            for (int index = Math.Max(0, this.Helper.FirstVisibleBar - 1); index <= Math.Min(this.Engine.Bars.LastBarIndex, this.Helper.LastVisibleBar); index++)
            {
                // Bars without a profile, or without an OrderFlowBar object, are skipped without
                // drawing.
                if (!this.Engine.HasBarProfile(index))
                {
                    continue;
                }

                OrderFlowBar obj = this.Engine.OrderFlowBars[index];

                if (obj == null)
                {
                    continue;
                }

                // The cell spans the bar slot with BarWidth trimmed from each side. xCenter splits
                // it into the bid half on the left and the ask half on the right.
                float x = this.Helper.GetXPos(index) + this.Helper.BarWidth;
                float xRight = this.Helper.GetXPos(index) + this.Helper.BarDistance - this.Helper.BarWidth;
                float xCenter = x + ((xRight - x) / 2);
                // Vertical extent runs from the top of the high row to the bottom of the low row.
                // This rectangle is also handed to the patterns.
                float yTop = this.Helper.GetYPosTop(obj.High);
                float yBottom = this.Helper.GetYPosBottom(obj.Low);

                DrawingRectangleF rectangle = new DrawingRectangleF(x, xRight, yTop, yBottom);
                float width = rectangle.WidthF;

                if (this.Parameters.ValueType == ValueType.BidAsk && this.Parameters.ShowValues)
                {
                    // Centre divider between bid and ask, extended 5 px past the bar's high and
                    // low.
                    this.Helper.DrawLine(xCenter, yTop - 5, xCenter, yBottom + 5, this.Parameters.DxBrushSeparator, 1, LineDashStyle.Solid);
                }

                // Rows, POCs and patterns are read while holding obj.Sync, so any code that takes
                // the same lock cannot change them mid-draw.
                lock (obj.Sync)
                {
                    // Starts one tick below the visible minimum. The first GetHigher then returns
                    // the lowest stored row at or above the visible bottom. There is no upper
                    // bound, so the loop runs to the top row of the bar.
                    ProfileIterator<OrderFlowRow> profileIterator = obj.Rows.CreateIterator(this.Engine.InstrumentPrice.ToTicks(this.Helper.Min) - 1);
                    // higher holds the row above the current one, used to compare the current bid
                    // against that row's ask. lineBottom holds the last processed row below, used
                    // to compare the current ask against that row's bid.
                    ProfileIterator<OrderFlowRow> higher = null;
                    ProfileIterator<OrderFlowRow> lineBottom = null;

                    while (profileIterator != null && (profileIterator = obj.Rows.GetHigher(profileIterator)) != null)
                    {
                        // The iteration stops at the first invalid or empty row rather than
                        // skipping it.
                        if (!profileIterator.IsValid || profileIterator.Value == null)
                        {
                            break;
                        }

                        double price = profileIterator.Value.Price;
                        float top = this.Helper.GetYPosTop(profileIterator.Tick);
                        float bottom = this.Helper.GetYPosBottom(profileIterator.Tick);
                        // Guards against an inverted row rectangle by collapsing it to zero
                        // height.
                        if (top > bottom)
                        {
                            top = bottom;
                        }

                        // Draw the profile of the row
                        if (this.Parameters.ShowProfile)
                        {
                            // A block profile keeps the full cell width. Otherwise the width is
                            // scaled by volume against a chosen maximum.
                            float rectangleWidth = width;

                            if (!this.Parameters.ShowProfileAsBlock)
                            {
                                if (this.Parameters.ProportionalSizeType == ProportionalSizeType.Bar)
                                {
                                    // Bar mode scales against the bar's POC volume, e.g. 300 /
                                    // 1200 gives a quarter of the width.
                                    rectangleWidth *= (float)profileIterator.Value.Volume / (float)obj.POCVolume;
                                }
                                else if (this.Parameters.ProportionalSizeType == ProportionalSizeType.Session && obj.SessionValues != null)
                                {
                                    // Session mode applies only when session values exist;
                                    // otherwise the width stays full.
                                    rectangleWidth *= (float)profileIterator.Value.Volume / (float)obj.SessionValues.MaxPOCVolume;
                                }
                                else if (this.Parameters.ProportionalSizeType == ProportionalSizeType.Chart)
                                {
                                    // Chart mode scales against the largest row volume the engine
                                    // holds.
                                    rectangleWidth *= (float)profileIterator.Value.Volume / (float)this.Engine.MaxRowVolume;
                                }
                            }

                            if (this.Parameters.ProfileType.IsIn(ProfileType.GraduatedBarProfile))
                            {
                                // Opacity is written on the shared profile brush, so it keeps this
                                // row's value until the next row or another renderer sets it
                                // again.
                                this.Parameters.DxBrushProfile.Opacity = (float)profileIterator.Value.Volume / (float)obj.POCVolume;
                            }

                            if (this.Parameters.ProfileType.IsIn(ProfileType.GraduatedProfile) && obj.SessionValues != null)
                            {
                                // Session-graduated opacity uses the session's largest POC volume.
                                // If both graduated types are in ProfileType, this assignment wins
                                // because it comes second.
                                this.Parameters.DxBrushProfile.Opacity = (float)profileIterator.Value.Volume / (float)obj.SessionValues.MaxPOCVolume;
                            }

                            // Stops the right edge from falling left of x, so a zero-width row
                            // gives an empty rectangle rather than an inverted one.
                            float right = Math.Max(x, x + rectangleWidth - 1);
                            this.Helper.FillRectangle(new DrawingRectangleF(x, right, top, bottom), this.Parameters.DxBrushProfile, null);
                        }

                        // Fetched before the narrow-row check because the bid coloring below needs
                        // the next row up.
                        higher = obj.Rows.GetHigher(profileIterator);

                        // Rows shorter than the base font get no text. They still become
                        // lineBottom, so the next row's ask is compared with this row's bid.
                        if (this.Parameters.HideNarrowRows && bottom - top < this.Parameters.BaseValueFont.Size)
                        {
                            lineBottom = profileIterator;
                        }
                        else
                        {
                            // Vertical position for the single-value text, centred on the row's
                            // middle price.
                            float textY = this.Helper.GetYPosMiddle(price) - (float)this.Parameters.BaseValueFont.Size / 2f;

                            ////
                            ////  Draw values
                            ////
                            if (this.Parameters.ShowValues)
                            {
                                ////
                                //// Draw ask and bid
                                ////
                                if (this.Parameters.ValueType == ValueType.BidAsk)
                                {
                                    ConditionStyle conditionStyle = new ConditionStyle
                                    {
                                        Brush = null,
                                        Font = null
                                    };

                                    // Imbalance coloring needs both a scheme and the engine's
                                    // ShowImbalance flag. Otherwise the default brush and font are
                                    // used.
                                    if (this.Parameters.ColoringScheme != null && this.Engine.Parameters.ShowImbalance)
                                    {
                                        // Bid coloring compares this row's bid with the ask of the
                                        // row above, or with -1 when this is the top row.
                                        conditionStyle = this.Parameters.ColoringScheme.GetStyle(BidAsk.Bid, higher == null ? -1 : higher.Value.AskVolume, profileIterator.Value.BidVolume);
                                    }

                                    Brush brush = (Brush)(conditionStyle.Brush != null ? conditionStyle.Brush : this.Parameters.DxBrushBaseValue);
                                    SharpDX.DirectWrite.TextFormat font = (SharpDX.DirectWrite.TextFormat)(conditionStyle.Font != null ? conditionStyle.Font : this.Parameters.DxFontBaseValue);
                                    // Trailing alignment pushes the bid text against the centre
                                    // divider.
                                    font.TextAlignment = TextAlignment.Trailing;

                                    // Centres the text using the size of whichever font was
                                    // chosen, since a condition font can differ from the base
                                    // font.
                                    float bidY = this.Helper.GetYPosMiddle(price) - (font.FontSize / 2f);

                                    // The box starts 3 px left of x and is a half-cell wide, so
                                    // its right edge sits about 4 px left of xCenter.
                                    this.Helper.DrawText(new Vector2(x - 3, bidY), profileIterator.Value.BidVolume.ToString(), font, size, brush, null);

                                    // Clears the bid result so the ask falls back to defaults
                                    // unless the scheme returns its own style.
                                    conditionStyle.Brush = null;
                                    conditionStyle.Font = null;

                                    if (this.Parameters.ColoringScheme != null && this.Engine.Parameters.ShowImbalance)
                                    {
                                        // Ask coloring compares this row's ask with the bid of the
                                        // row drawn just below, or with -1 when there is none.
                                        conditionStyle = this.Parameters.ColoringScheme.GetStyle(BidAsk.Ask, profileIterator.Value.AskVolume, lineBottom == null ? -1 : lineBottom.Value.BidVolume);
                                    }

                                    brush = (Brush)(conditionStyle.Brush != null ? conditionStyle.Brush : this.Parameters.DxBrushBaseValue);
                                    font = (SharpDX.DirectWrite.TextFormat)(conditionStyle.Font != null ? conditionStyle.Font : this.Parameters.DxFontBaseValue);
                                    // Leading alignment starts the ask text 3 px right of the
                                    // centre divider.
                                    font.TextAlignment = TextAlignment.Leading;
                                    bidY = this.Helper.GetYPosMiddle(price) - (font.FontSize / 2f);

                                    this.Helper.DrawText(new Vector2(xCenter + 3, bidY), profileIterator.Value.AskVolume.ToString(), font, size, brush, null);
                                }

                                ////
                                //// Draw delta and volume
                                ////
                                if (this.Parameters.ValueType.IsIn(ValueType.Delta, ValueType.Volume))
                                {
                                    string stringValue = string.Empty;

                                    // Only one of the two values applies, chosen by ValueType.
                                    if (this.Parameters.ValueType == ValueType.Volume)
                                    {
                                        stringValue = profileIterator.Value.Volume.ToString();
                                    }

                                    if (this.Parameters.ValueType == ValueType.Delta)
                                    {
                                        stringValue = profileIterator.Value.Delta.ToString();
                                    }

                                    // Plain profiles get left-aligned text with a 1 px inset.
                                    // Block profiles centre the text across the full cell width.
                                    float offset = 1;
                                    Brush brush = this.Parameters.DxBrushBaseValue;
                                    TextFormat font = this.Parameters.DxFontBaseValue;
                                    // Alignment is set on the shared base font, so it must be set
                                    // again before each use.
                                    font.TextAlignment = TextAlignment.Leading;

                                    if (this.Parameters.ShowProfileAsBlock)
                                    {
                                        font.TextAlignment = TextAlignment.Center;
                                        offset = 0;
                                    }

                                    this.Helper.DrawText(new Vector2(x + offset, textY), stringValue, font, sizeCenter, brush, null);
                                }
                            }

                            // Only rows that reach this point or the narrow branch become the
                            // reference row for the next row's ask comparison.
                            lineBottom = profileIterator;
                        }
                    }

                    // Draw point of control
                    if (this.Parameters.ShowPOC)
                    {
                        // Every POC row of the bar gets an outline across the whole cell. A row
                        // with no height becomes a flat line at its top.
                        foreach (OrderFlowRow poc in obj.POCs)
                        {
                            float top = this.Helper.GetYPosTop(poc.Price);
                            float bottom = this.Helper.GetYPosBottom(poc.Price);
                            if (bottom - top <= 0)
                            {
                                bottom = top;
                            }

                            this.Helper.DrawRectangle(new DrawingRectangleF(x, xRight, top, bottom), this.Parameters.POCStyle.DxBrush, false, (float)this.Parameters.POCStyle.Width, this.Parameters.POCStyle.DashStyle);
                        }
                    }

                    // Draw patterns
                    if (this.Parameters.ShowPatterns)
                    {
                        foreach (IOrderFlowPattern pattern in obj.Patterns)
                        {
                            // Each pattern draws itself using this renderer, the bar and the bar's
                            // full rectangle.
                            pattern.RenderPattern(this, obj, rectangle);
                        }
                    }

                    if (this.Parameters.ShowDelta)
                    {
                        // The delta font is centred so the text sits across the inner width of the
                        // cell.
                        this.Parameters.DxFontDelta.TextAlignment = TextAlignment.Center;

                        // A zero or positive delta goes above the high; a negative one goes below
                        // the low. Each is offset by the clamped row height.
                        if (obj.Delta >= 0)
                        {
                            float deltaY = this.Helper.GetYPosTop(obj.High) - this.GetRowHeight() - (float)this.Parameters.DeltaFont.Size;
                            this.Helper.DrawText(new Vector2(x, deltaY), obj.Delta.ToString(), this.Parameters.DxFontDelta, sizeDelta, this.Parameters.DxBrushDeltaPositive, null);
                        }
                        else
                        {
                            float deltaY = this.Helper.GetYPosBottom(obj.Low) + this.GetRowHeight();

                            this.Helper.DrawText(new Vector2(x, deltaY), obj.Delta.ToString(), this.Parameters.DxFontDelta, sizeDelta, this.Parameters.DxBrushDeltaNegative, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the panel
        /// </summary>
        private void DrawPanel()
        {
            // The panel is skipped entirely when the renderer is invalid or has no panel position.
            if (!this.IsValid)
            {
                return;
            }

            if (this.Parameters.PanelPosition == PanelPosition.None)
            {
                return;
            }

            // Both session profiles share the panel area.
            this.DrawGraduatedSessionVolumeProfile();
            this.DrawBidAskSessionVolumeProfile();
        }

        /// <summary>
        /// Draws the graduated session volume profile
        /// </summary>
        private void DrawGraduatedSessionVolumeProfile()
        {
            if (!this.IsValid)
            {
                return;
            }

            if (!this.Parameters.ShowGraduatedSessionVolume)
            {
                return;
            }

            // The panel shows the session of the last visible bar, not the session of the latest
            // data.
            int lastIndex = Math.Min(this.Engine.Bars.LastBarIndex, this.Helper.LastVisibleBar);
            OrderFlowBar lastBar = this.Engine.OrderFlowBars[lastIndex];

            // Without a bar, session values or a profile, nothing is drawn.
            if (lastBar == null || lastBar.SessionValues == null)
            {
                return;
            }

            VolumeProfile profile = lastBar.SessionValues.VolumeProfile;

            if (profile == null)
            {
                return;
            }

            // The largest row total in the session profile sets the top of the colour scale and
            // marks the row to outline.
            long maxValue = ((MaxSumStatistics)profile.GetStatistics(VolumeProfileStatisticsType.MaxSum)).Result.GetMaxVolumeValue(VolumeProfileStatisticsDataType.TotalVolume);
            double min = this.Helper.Min;
            double max = this.Helper.Max;
            // One tick of margin on each side lets partly visible edge rows be drawn.
            int lowerTick = this.Engine.InstrumentPrice.ToTicks(min) - 1;
            int upperTick = this.Engine.InstrumentPrice.ToTicks(max) + 1;
            // Panel width is two thirds of NumbersBarWidth. UpdateBarSize reserves the same width
            // in the right margin.
            float width = this.Parameters.NumbersBarWidth * 2f / 3f;
            float x = this.Helper.TotalArea.LeftF;

            // The base font is shared, so its alignments are saved here and restored at the end of
            // the method.
            TextFormat font = this.Parameters.DxFontBaseValue;
            TextAlignment textAlignment = font.TextAlignment;
            ParagraphAlignment paragraphAlignment = font.ParagraphAlignment;
            font.ParagraphAlignment = ParagraphAlignment.Center;

            if (this.Parameters.PanelPosition == PanelPosition.Left)
            {
                // A left panel keeps x at the left edge and left-aligns text. A right panel moves
                // x and right-aligns text.
                font.TextAlignment = TextAlignment.Leading;
            }
            else if (this.Parameters.PanelPosition == PanelPosition.Right)
            {
                font.TextAlignment = TextAlignment.Trailing;
                x = this.Helper.TotalArea.RightF - width;
            }

            ProfileIterator<VolumeProfileRow> profileIterator = profile.CreateIterator(lowerTick);

            while (profileIterator != null && (profileIterator = profile.GetHigher(profileIterator)) != null)
            {
                // The walk stops at the first invalid row or the first row above upperTick.
                if (!profileIterator.IsValid || profileIterator.Value == null || profileIterator.Tick > upperTick)
                {
                    break;
                }

                double price = profile.Engine.InstrumentPrice.GetLevelMiddlePrice(profileIterator.Tick);
                long totalVolume = profileIterator.Value.GetVolumeValue(VolumeProfileStatisticsDataType.TotalVolume);
                // Clips the row to the plotting area so edge rows do not spill over the axes.
                float top = Math.Max(this.Helper.GetYPosTop(price), this.Helper.Area.TopF);
                float bottom = Math.Min(this.Helper.GetYPosBottom(price), this.Helper.Area.BottomF);

                if (top > bottom)
                {
                    top = bottom;
                }

                // The extra pixel closes gaps between neighbouring rows. Very thin rows are kept
                // at least 1 px tall.
                float height = Math.Max(1f, bottom - top + 1f);
                // The fill is interpolated from white toward the max-volume brush by the row's
                // share of the maximum, e.g. 250 / 1000 gives 0.25.
                Brush brush = this.GetCellBrush(this.dxBrushWhite, this.Parameters.DxBrushMaxVolume, totalVolume, maxValue);
                DrawingRectangleF rectangle = DrawingRectangleF.CreateFromPositionAndSize(x, top, width, height);

                this.Helper.FillRectangle(rectangle, brush, null);

                // With HideNarrowRows on, text is drawn only when the row is taller than the font.
                if (!this.Parameters.HideNarrowRows || height > font.FontSize)
                {
                    // Text is black on fills with perceived brightness above 140 and white
                    // otherwise.
                    this.Helper.DrawText(rectangle.Resize(0f, -2f, -1f, -1f), totalVolume.ToString(), font, DrawingUtil.PerceivedBrightness(brush) > 140f ? this.dxBrushBlack : this.dxBrushWhite, null);
                }

                // The maximum-volume row gets an outline in the inverse colour, or a top line when
                // it is 3 px tall or less. Equal maxima are all marked.
                if (totalVolume == maxValue)
                {
                    if (height > 3f)
                    {
                        this.Helper.DrawRectangle(rectangle.Resize(-1f, -1f), DrawingExtensions.Inverse(brush, this.Helper.RenderTarget), false, 1f, LineDashStyle.Solid);
                    }
                    else
                    {
                        this.Helper.DrawLine(rectangle.LeftF, rectangle.TopF, rectangle.RightF, rectangle.TopF, DrawingExtensions.Inverse(brush, this.Helper.RenderTarget), null, Math.Max(1f, height), LineDashStyle.Solid);
                    }
                }
            }

            // Restores the shared font so later passes see their usual alignment.
            font.TextAlignment = textAlignment;
            font.ParagraphAlignment = paragraphAlignment;
        }

        /// <summary>
        /// Draws the bid ask session volume profile
        /// </summary>
        private void DrawBidAskSessionVolumeProfile()
        {
            if (!this.IsValid)
            {
                return;
            }
        }

        /// <summary>
        /// Draws the order flow table
        /// </summary>
        private void DrawOrderFlowTable()
        {
            // Cleared first so tableArea stays null whenever the table is not drawn this frame.
            this.tableArea = null;

            if (this.Helper == null)
            {
                return;
            }

            if (this.Helper.ChartControl == null)
            {
                return;
            }

            if (!this.Parameters.OrderFlowTableValues.ShowTable)
            {
                return;
            }

            // Row height here uses the untruncated font size.
            float rowHeight = this.Parameters.DxFontTableValue.FontSize + 4;
            float captionWidth = 0;
            float tableLeft = 1;
            // Width covers the plotting area plus one NumbersBarWidth, reaching into the right
            // margin.
            float tableWidth = this.Helper.Area.WidthF + this.Parameters.NumbersBarWidth;
            float tableHeight = rowHeight * this.Parameters.OrderFlowTableValues.RowsCount;
            float tableTop = this.Parameters.OrderFlowTableValues.VerticalMargin;

            if (this.Parameters.OrderFlowTableValues.TablePosition == OrderFlowTablePosition.Bottom)
            {
                // Bottom placement anchors the table above the bottom edge of the whole chart area
                // with the same margin, e.g. 600 − 48 − 5 = 547.
                tableTop = this.Helper.TotalArea.HeightF - tableHeight - this.Parameters.OrderFlowTableValues.VerticalMargin;
            }

            float tableBottom = tableTop + tableHeight - 2;
            DrawingRectangleF tableRectangle = new DrawingRectangleF(tableLeft, tableWidth - 1, tableTop, tableBottom);
            // Cell rectangles stop 2 px short of each row's full height, so the table's bottom
            // stops 2 px short as well.
            this.tableArea = tableRectangle;
            this.Helper.FillRectangle(tableRectangle, this.Parameters.DxBrushTableBackground, null);

            float rowY = tableTop;
            string stringValue = string.Empty;

            // Draw captions
            if (this.Parameters.OrderFlowTableValues.ShowCaptions)
            {
                // Captions get a fixed 200 px box. captionWidth tracks the widest caption actually
                // shown, truncated to whole pixels.
                SharpDX.Size2F captionSize = new SharpDX.Size2F(200, rowHeight);
                TextFormat captionFont = this.Parameters.DxFontTableValue;
                TextAlignment captionAlignment = captionFont.TextAlignment;
                captionFont.TextAlignment = TextAlignment.Leading;

                for (int j = 0; j < this.Parameters.OrderFlowTableValues.DisplayedValues.Length; j++)
                {
                    // Hidden values take no row, so rowY only advances for shown values.
                    if (!this.Parameters.OrderFlowTableValues.DisplayedValues[j].Show)
                    {
                        continue;
                    }

                    stringValue = (string)this.Parameters.OrderFlowTableValues.DisplayedValues[j].Name;
                    captionWidth = Math.Max(captionWidth, (int)this.Helper.GetTextSize(stringValue, captionFont, tableWidth, captionFont.FontSize).Width);

                    this.Helper.DrawText(new Vector2(tableLeft + 2, rowY + 1), stringValue, captionFont, captionSize, this.Parameters.DxBrushTable, null);

                    rowY += rowHeight;
                }

                // Restores the shared table font after the captions.
                captionFont.TextAlignment = captionAlignment;
            }

            // Find the first bar that is not covered by the captions
            int startIndex = 0;

            // Looks for the first bar whose left edge clears the captions. With captions hidden,
            // the first bar in range is taken.
            for (int index = Math.Max(0, this.Helper.FirstVisibleBar - 1); index <= Math.Min(this.Engine.Bars.LastBarIndex, this.Helper.LastVisibleBar); index++)
            {
                if (!this.Parameters.OrderFlowTableValues.ShowCaptions || this.Helper.GetXPos(index) >= captionWidth)
                {
                    // If no bar qualifies, startIndex stays 0 and the cell loop starts at its
                    // usual first bar.
                    startIndex = index;
                    break;
                }
            }

            double value = 0;

            if (startIndex >= 0)
            {
                TextFormat cellFont = this.Parameters.DxFontTableValue;
                // Cell text is centred in a box one bar slot wide.
                cellFont.TextAlignment = TextAlignment.Center;
                SharpDX.Size2F cellSize = new SharpDX.Size2F((int)this.Helper.BarDistance, rowHeight);

                for (int i = Math.Max(startIndex, this.Helper.FirstVisibleBar - 1); i <= Math.Min(this.Engine.Bars.LastBarIndex, this.Helper.LastVisibleBar); i++)
                {
                    // Table cells span the whole bar slot, unlike the order flow cells, which trim
                    // BarWidth from each side.
                    float cellLeft = this.Helper.GetXPos(i);
                    float cellRight = this.Helper.GetXPos(i) + (int)this.Helper.BarDistance - 1;
                    OrderFlowBar obj = this.Engine.OrderFlowBars[i];

                    // Cell colours are scaled against session maxima, so bars without session
                    // values leave their column empty.
                    if (obj == null || obj.SessionValues == null)
                    {
                        continue;
                    }

                    rowY = tableTop;

                    for (int j = 0; j < this.Parameters.OrderFlowTableValues.DisplayedValues.Length; j++)
                    {
                        // Built before the visibility check, but only used for shown values.
                        DrawingRectangleF rectangle = new DrawingRectangleF(cellLeft, cellRight, rowY, rowY + rowHeight - 2);

                        if (!this.Parameters.OrderFlowTableValues.DisplayedValues[j].Show)
                        {
                            continue;
                        }

                        // The plain cell brush remains for delta-type values of exactly zero and
                        // for types with no scaling.
                        SharpDX.Direct2D1.Brush brush = this.Parameters.DxBrushCell;
                        stringValue = string.Empty;

                        switch (this.Parameters.OrderFlowTableValues.DisplayedValues[j].Type)
                        {
                            case OrderFlowTableValueType.Asks:
                                value = obj.AskVolume;
                                stringValue = value.ToString();
                                // Ask volume is shaded toward the positive brush by its share of
                                // the session's largest ask volume.
                                brush = this.GetCellBrush(this.Parameters.DxBrushCell, this.Parameters.DxBrushMaxPositive, value, obj.SessionValues.MaxAskVolume);
                                break;
                            case OrderFlowTableValueType.Bids:
                                value = obj.BidVolume;
                                stringValue = value.ToString();
                                brush = this.GetCellBrush(this.Parameters.DxBrushCell, this.Parameters.DxBrushMinNegative, value, obj.SessionValues.MaxBidVolume);
                                break;
                            case OrderFlowTableValueType.MaxDelta:
                                value = obj.MaxDelta;
                                stringValue = value.ToString();

                                // Delta-type values choose their brush by sign: positive values
                                // scale against the session's maximum positive delta, negative
                                // values against its maximum negative delta.
                                if (value > 0)
                                {
                                    brush = this.GetCellBrush(this.Parameters.DxBrushCell, this.Parameters.DxBrushMaxPositive, value, obj.SessionValues.MaxPositiveDelta);
                                }
                                else if (value < 0)
                                {
                                    brush = this.GetCellBrush(this.Parameters.DxBrushCell, this.Parameters.DxBrushMinNegative, value, obj.SessionValues.MaxNegativeDelta);
                                }

                                break;
                            case OrderFlowTableValueType.MinDelta:
                                value = obj.MinDelta;
                                stringValue = value.ToString();

                                if (value > 0)
                                {
                                    brush = this.GetCellBrush(this.Parameters.DxBrushCell, this.Parameters.DxBrushMaxPositive, value, obj.SessionValues.MaxPositiveDelta);
                                }
                                else if (value < 0)
                                {
                                    brush = this.GetCellBrush(this.Parameters.DxBrushCell, this.Parameters.DxBrushMinNegative, value, obj.SessionValues.MaxNegativeDelta);
                                }

                                break;
                            case OrderFlowTableValueType.Volume:
                                value = obj.Volume;
                                stringValue = value.ToString();
                                brush = this.GetCellBrush(this.Parameters.DxBrushCell, this.Parameters.DxBrushMaxVolume, value, obj.SessionValues.MaxBarVolume);
                                break;
                            case OrderFlowTableValueType.Delta:
                                value = obj.Delta;
                                stringValue = value.ToString();

                                if (value > 0)
                                {
                                    brush = this.GetCellBrush(this.Parameters.DxBrushCell, this.Parameters.DxBrushMaxPositive, value, obj.SessionValues.MaxPositiveDelta);
                                }
                                else if (value < 0)
                                {
                                    brush = this.GetCellBrush(this.Parameters.DxBrushCell, this.Parameters.DxBrushMinNegative, value, obj.SessionValues.MaxNegativeDelta);
                                }

                                break;
                            case OrderFlowTableValueType.BidMomentum:
                                value = obj.BidMomentum;
                                stringValue = (value > 0 ? -value : 0).ToString();
                                brush = this.GetCellBrush(this.Parameters.DxBrushCell, this.Parameters.DxBrushMinNegative, value, obj.SessionValues.MaxBidMomentum);
                                break;
                            case OrderFlowTableValueType.AskMomentum:
                                value = obj.AskMomentum;
                                stringValue = value.ToString();
                                brush = this.GetCellBrush(this.Parameters.DxBrushCell, this.Parameters.DxBrushMaxPositive, value, obj.SessionValues.MaxAskMomentum);
                                break;
                            case OrderFlowTableValueType.CumulativeDelta:
                                value = obj.CumulativeDelta;
                                stringValue = value.ToString();

                                if (value > 0)
                                {
                                    brush = this.GetCellBrush(this.Parameters.DxBrushCell, this.Parameters.DxBrushMaxPositive, value, obj.SessionValues.MaxCumulativeDelta);
                                }
                                else if (value < 0)
                                {
                                    brush = this.GetCellBrush(this.Parameters.DxBrushCell, this.Parameters.DxBrushMinNegative, value, obj.SessionValues.MinCumulativeDelta);
                                }

                                break;
                            case OrderFlowTableValueType.SessionVolume:
                                // Session volume is shown as text on the plain cell brush.
                                value = obj.BarSessionVolume;
                                stringValue = value.ToString();
                                break;
                            case OrderFlowTableValueType.CumulativeDeltaSessionVolumeRatio:
                                // Cumulative delta as a percentage of session volume, e.g. 500 /
                                // 20000 × 100 = 2.5. It is also left on the plain brush.
                                value = ((double)obj.CumulativeDelta / (double)obj.BarSessionVolume) * 100;
                                stringValue = string.Format("{0}", value);
                                break;
                        }

                        // The resized rectangle keeps the background strip continuous between
                        // rows.
                        this.Helper.FillRectangle(rectangle.Resize(0f, 0f, 0f, 1f), brush, null);
                        // Same contrast rule as the panel: black text on bright fills, white
                        // otherwise.
                        this.Helper.DrawText(new Vector2(cellLeft + 2, rowY + 1), stringValue, cellFont, cellSize, DrawingUtil.PerceivedBrightness(brush) > 140f ? this.dxBrushBlack : this.dxBrushWhite, null);

                        // Show the name of the hovered row when captions are hidden
                        if (!this.Parameters.OrderFlowTableValues.ShowCaptions)
                        {
                            // A row counts as hovered when the cursor's Y lies in its band. The
                            // label is drawn inside the per-bar loop, so it is repainted once per
                            // bar at the same spot.
                            if (this.Helper.MouseCursorPosition.Y >= rowY && this.Helper.MouseCursorPosition.Y < rowY + rowHeight)
                            {
                                string name = (string)this.Parameters.OrderFlowTableValues.DisplayedValues[j].Name;
                                TextFormat nameFont = this.Parameters.DxFontTableValue;
                                TextAlignment nameAlignment = nameFont.TextAlignment;
                                nameFont.TextAlignment = TextAlignment.Leading;

                                SharpDX.Size2F nameSize = this.Helper.GetTextSize(name, nameFont);
                                // The label goes above a bottom table or below a top table,
                                // centred on the plotting area.
                                float nameY = this.Parameters.OrderFlowTableValues.TablePosition == OrderFlowTablePosition.Bottom
                                    ? tableRectangle.TopF - rowHeight - 5f
                                    : tableRectangle.BottomF + 9f;
                                DrawingRectangleF nameRectangle = DrawingRectangleF.CreateFromPositionAndSize(this.Helper.Area.MiddleXF - (nameSize.Width / 2f), nameY, nameSize.Width, nameSize.Height).Resize(2f, 2f);

                                // The yellow backing is grown twice around the measured text,
                                // giving padding around the label.
                                this.Helper.FillRectangle(nameRectangle.Resize(2f, 2f), this.dxYellowBrush, null);
                                this.Helper.DrawText(nameRectangle, name, this.Parameters.DxFontTableValue, DrawingUtil.PerceivedBrightness(this.dxYellowBrush) > 140f ? this.dxBrushBlack : this.dxBrushWhite, null);

                                // Restores the alignment changed for the label.
                                nameFont.TextAlignment = nameAlignment;
                            }
                        }

                        // Advances only for shown values, matching the caption rows.
                        rowY += rowHeight;
                    }

                    // A vertical line at each column's left edge. After the last column, a closing
                    // line is drawn on its right edge.
                    this.Helper.DrawLine(new Vector2(cellLeft, tableTop), new Vector2(cellLeft, tableBottom + 1), this.Parameters.DxBrushTable, 1, LineDashStyle.Solid);

                    if (i == Math.Min(this.Engine.Bars.LastBarIndex, this.Helper.LastVisibleBar))
                    {
                        this.Helper.DrawLine(new Vector2(cellRight + 1, tableTop), new Vector2(cellRight + 1, tableBottom + 1), this.Parameters.DxBrushTable, 1, LineDashStyle.Solid);
                    }
                }
            }

            // Draw the row separators
            rowY = tableTop + rowHeight;

            // Stops one entry before the end, since no separator is drawn after the final value.
            for (int j = 0; j < this.Parameters.OrderFlowTableValues.DisplayedValues.Length - 1; j++)
            {
                if (!this.Parameters.OrderFlowTableValues.DisplayedValues[j].Show)
                {
                    continue;
                }

                this.Helper.DrawLine(new Vector2(tableLeft, rowY), new Vector2(tableLeft + tableWidth - 3, rowY), this.Parameters.DxBrushTable, 1, LineDashStyle.Solid);

                rowY += rowHeight;
            }

            // The border uses the chart's axis pen colour so it matches the chart frame.
            this.Helper.DrawRectangle(tableRectangle, this.Helper.ChartControl.Properties.AxisPen.BrushDX, false, 1, LineDashStyle.Solid);
        }

        /// <summary>
        /// Gets the brush of a table cell interpolated between two brushes.
        /// </summary>
        /// <param name="minBrush">The brush for the minimum value.</param>
        /// <param name="maxBrush">The brush for the maximum value.</param>
        /// <param name="value">The value of the cell.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <returns>The brush of the cell.</returns>
        private SharpDX.Direct2D1.Brush GetCellBrush(SharpDX.Direct2D1.Brush minBrush, SharpDX.Direct2D1.Brush maxBrush, double value, double maxValue)
        {
            // Zero value or zero maximum returns the base brush and avoids dividing by zero.
            if (value == 0 || maxValue == 0)
            {
                return minBrush;
            }

            // The blend factor is value / maxValue, e.g. 30 / 120 gives a quarter of the way
            // toward maxBrush.
            return DrawingUtil.LinearInterpolatedBrush(this.Helper.RenderTarget, minBrush, maxBrush, value / maxValue);
        }

        /// <summary>
        /// Updates the bar distance, bar width and right margin of the chart.
        /// </summary>
        private void UpdateBarSize()
        {
            float panelWidth = 0;

            // Space for the graduated panel is reserved only when it sits on the right.
            if (this.Parameters.PanelPosition == PanelPosition.Right && this.Parameters.ShowGraduatedSessionVolume)
            {
                panelWidth += this.Parameters.NumbersBarWidth * 2f / 3f;
            }

            // Example: NumbersBarWidth 90, BarWidth 3 and a right panel of 60 give a margin of 90
            // + 6 + 60 = 156, rounded to whole pixels.
            int marginRight = (int)Math.Round(this.Parameters.NumbersBarWidth + (2 * this.Parameters.BarWidth) + panelWidth, 0);

            // The bar slot equals NumbersBarWidth, and BarWidth becomes the trim on each side of
            // the order flow cell.
            this.Helper.ChartControl.Properties.BarDistance = this.Parameters.NumbersBarWidth;
            this.Helper.ChartControl.BarWidth = this.Parameters.BarWidth;
            this.Helper.ChartControl.Properties.BarMarginRight = marginRight;
            // A refresh makes the new spacing take effect.
            this.CallRefresh();
        }

        /// <summary>
        /// Copies the imbalance filter and ratio into the first coloring condition.
        /// </summary>
        private void UpdateImbalanceValues()
        {
            // Each guard returns quietly, leaving the scheme unchanged when it is absent or too
            // short.
            if (this.Parameters == null)
            {
                return;
            }

            if (this.Parameters.ColoringScheme == null)
            {
                return;
            }

            if (this.Parameters.ColoringScheme.ColoringConditions.Count == 0)
            {
                return;
            }

            // At least two condition rows are needed: the first takes the filter and the second
            // takes the ratio. This matches the order of the default scheme.
            if (this.Parameters.ColoringScheme.ColoringConditions[0].ConditionRows.Count < 2)
            {
                return;
            }

            this.Parameters.ColoringScheme.ColoringConditions[0].ConditionRows[0].Value = this.Engine.Parameters.ImbalanceFilter;
            this.Parameters.ColoringScheme.ColoringConditions[0].ConditionRows[1].Value = this.Engine.Parameters.ImbalanceRatio;
            // A refresh redraws the imbalance coloring with the new thresholds.
            this.CallRefresh();
        }

        /// <summary>
        /// Creates the default coloring scheme when it does not exist yet.
        /// </summary>
        private static void CreateAllColoringSchemes()
        {
            // Only White.xml is checked and written, and an existing file is never overwritten.
            string path = VariousUtil.GetPath(EVDELIX.Common.Constants.Path_Templates_OrderFlowChart_ColoringScheme, "White.xml");

            if (File.Exists(path))
            {
                return;
            }

            // The saved default holds a single condition, matching rows anywhere, with green for
            // ask, red for bid and a bold 11 pt Arial font.
            ColoringScheme.SaveToXml(new ColoringScheme()
            {
                Name = "White",
                ColoringConditions = new System.Collections.Generic.List<ColoringCondition>
                {
                    new ColoringCondition
                    {
                        Position = ConditionPosition.Anywhere,
                        AskColor = System.Windows.Media.Brushes.LimeGreen,
                        BidColor = System.Windows.Media.Brushes.Red,
                        ConditionRows = new System.Collections.Generic.List<ConditionRow>()
                        {
                            new ConditionRow()
                            {
                                // Row order matters: UpdateImbalanceValues overwrites the first
                                // row's value with the imbalance filter and the second row's value
                                // with the ratio.
                                Type = ConditionRowType.Trades,
                                Operator = ConditionOperatorType.IsGreaterThanOrEqualsTo,
                                Value = 50,
                            },
                            new ConditionRow()
                            {
                                Type = ConditionRowType.OppositeSide,
                                Operator = ConditionOperatorType.IsGreaterThanOrEqualsTo,
                                Value = 1.7,
                            },
                        },
                        Font = new SimpleFont("Arial", 11) { Bold = true }
                    },
                }
            });
        }
    }
}
