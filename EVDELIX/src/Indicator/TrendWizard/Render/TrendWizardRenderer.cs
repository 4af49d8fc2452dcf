/*
 * Draws buy and sell arrow marks, plus optional price highlights, on chart bars where the engine's
 * momentum signal series holds a nonzero value. The sign of the signal picks the direction, and
 * its absolute value is the price that gets highlighted. One arrow path is built during resource
 * creation and reused for every mark. Each mark is positioned by setting the render target
 * transform, which is reset to identity afterward. Two menu toggles write straight into the
 * parameters that switch outlines and highlights on and off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Core.Render;
using EVDELIX.Drawing;
using EVDELIX.Gui;
using EVDELIX.Indicator.TrendWizard.Classes;
using EVDELIX.Indicator.TrendWizard.Core;
using static EVDELIX.Util.Extensions.CollectionExtensions;
using NinjaTrader.Gui.Tools;
using SharpDX.Direct2D1;

namespace EVDELIX.Indicator.TrendWizard.Render
{
    internal class TrendWizardRenderer : RendererBase<TrendWizardEngine, TrendWizardRendererParameters>
    {
        private enum MarkType
        {
            BuyMark,
            SellMark
        }

        /// <summary>
        /// Arrow path with its tip at the origin and its body above it (negative y), so it points
        /// down. Shared by every mark and moved into place with a transform.
        /// </summary>
        [Resource] private PathGeometry arrowGeometry;

        public TrendWizardRenderer(TrendWizardEngine engine, TrendWizardRendererParameters parameters) : base(engine, parameters)
        {
        }

        #region Use

        /// <summary>
        /// Both series are listed here, yet MomentumSignal is still read directly in
        /// DrawMomentumMarks and Delta is drawn in the debug overlay.
        /// </summary>
        protected override DataSeriesType[] getExcludedDataSeriesTypes()
        {
            return new[] {DataSeriesType.Delta, DataSeriesType.MomentumSignal};
        }

        #endregion

        #region Menu

        protected override MenuItemDef[] onCreateMenuItems(MenuItemDef itemShow)
        {
            itemShow.Items.AddValues(
                new MenuItemDef("ShowMarksOutline", "Show marks outline"),
                new MenuItemDef("ShowPriceHighlight", "Show price highlight")
            );
            return new[] {itemShow};
        }

        protected override void onMenuOpenedChecked(NTMenuItem sender, System.Collections.Generic.Dictionary<string, bool> values)
        {
            values.Add("ShowMarksOutline", Parameters.ShowMarkOutline);
            values.Add("ShowPriceHighlight", Parameters.ShowPriceHighlight);
        }

        protected override void onMenuClicked(NTMenuItem sender)
        {
            // Only menu items whose Tag is a string are handled; any other sender is ignored.
            if (sender == null || !(sender.Tag is string name)) return;
            switch (name)
            {
                case "ShowMarksOutline":
                    Parameters.ShowMarkOutline = ((MenuItem) sender).IsChecked;
                    break;
                case "ShowPriceHighlight":
                    Parameters.ShowPriceHighlight = ((MenuItem) sender).IsChecked;
                    break;
            }
        }

        #endregion

        #region Load

        protected override void onCreateResources()
        {
            base.onCreateResources();

            // Built only while the field is null, so a later change to MarkSize does not reshape
            // it. With MarkSize 5, the head spans (-5,-5) to (5,-5), the shaft is 4 px wide from
            // y=-5 to y=-15, and the tip sits at (0,0).
            arrowGeometry ??= Helper.CreateGeometry(new[]
                    {
                        new SharpDX.Vector2(-Parameters.MarkSize, -Parameters.MarkSize),
                        new SharpDX.Vector2(-2, -Parameters.MarkSize),
                        new SharpDX.Vector2(-2, -3 * Parameters.MarkSize),
                        new SharpDX.Vector2(2, -3 * Parameters.MarkSize),
                        new SharpDX.Vector2(2, -Parameters.MarkSize),
                        new SharpDX.Vector2(Parameters.MarkSize, -Parameters.MarkSize),
                        new SharpDX.Vector2(0, 0),
                    },
                    SharpDX.Direct2D1.FigureBegin.Filled,
                    SharpDX.Direct2D1.FigureEnd.Closed);
        }

        #endregion

        #region Draw

        protected override void onDrawEngine()
        {
            base.onDrawEngine();
            DrawMomentumMarks();
        }

        private void DrawMomentumMarks()
        {
            var momentumSignal = Engine.DataSeries[DataSeriesType.MomentumSignal];

            // Visits only the visible bars, both ends included.
            for (var index = Helper.FirstVisibleBar; index <= Helper.LastVisibleBar; index++)
            {
                if (!momentumSignal.IsValidValueAt(index))
                    continue;

                var momentumSignalValue = momentumSignal.GetValueAt(index);

                // Zero draws nothing. A negative value encodes a sell, so it is negated to get the
                // price; for example, -4520.25 becomes a sell mark highlighted at 4520.25.
                if (momentumSignalValue > 0) DrawMark(MarkType.BuyMark, index, momentumSignalValue);
                else if (momentumSignalValue < 0) DrawMark(MarkType.SellMark, index, -momentumSignalValue);
            }
        }

        private void DrawMark(MarkType type, int barIndex, double price)
        {
            // The geometry stays null until onCreateResources has run, so no mark is drawn before
            // then.
            if (arrowGeometry == null) return;
            if (!Engine.Bars.IsSet(barIndex)) return;

            if (type == MarkType.BuyMark) DrawHighligh(barIndex, price, Parameters.DxBrushBuyHighlight);
            else DrawHighligh(barIndex, price, Parameters.DxBrushSellHighlight);

            var posX = Helper.GetXPos(barIndex);
            int posY;

            if (type == MarkType.BuyMark)
            {
                // The tip goes 2 ticks below the low. The rotation by π is applied before the
                // translation, which flips the arrow about its tip so that it points up toward the
                // bar.
                posY = Helper.GetYPos(Engine.Bars.GetLow(barIndex) - 2 * Engine.InstrumentPrice.TickSize);
                Helper.RenderTarget.Transform = SharpDX.Matrix3x2.Rotation((float) Math.PI) * SharpDX.Matrix3x2.Translation(new SharpDX.Vector2(posX, posY));
            }
            else
            {
                // The tip goes 2 ticks above the high, and the unrotated arrow points down at the
                // bar.
                posY = Helper.GetYPos(Engine.Bars.GetHigh(barIndex) + 2 * Engine.InstrumentPrice.TickSize);
                Helper.RenderTarget.Transform = SharpDX.Matrix3x2.Translation(new SharpDX.Vector2(posX, posY));
            }

            DrawMarkArrow(type == MarkType.BuyMark ? Parameters.DxBrushBuy : Parameters.DxBrushSell);

            // Restores the identity transform so that later drawing is not shifted or rotated.
            Helper.RenderTarget.Transform = SharpDX.Matrix3x2.Identity;
        }

        private void DrawHighligh(int barIndex, double price, SharpDX.Direct2D1.Brush brush)
        {
            if (!Parameters.ShowPriceHighlight)
                return;
            if (brush == null) return;

            // The span starts at the bar and extends HighlightWidth bar spacings to the right,
            // clamped to the chart area. For example, 3 × 8 px gives a 24 px span.
            var posXBegin = Math.Max(Helper.Area.Left, Helper.GetXPos(barIndex));
            var posXEnd = Math.Min(Helper.Area.Right, Helper.GetXPos(barIndex) + (int) Math.Round(Parameters.HighlightWidth * Helper.BarDistance, 0));

            if (Parameters.HighlightType == HighlightType.FilledLevel)
            {
                var tickSize = Engine.InstrumentPrice.TickSize;
                // FilledLevel draws a band HighlightHeight ticks tall, centred on the price.
                // Height 4 with tick 0.25 covers price ± 0.5. Every other type draws a single line
                // at the price.
                var posYHeight = Parameters.HighlightHeight / 2d;
                var posYOut = Helper.GetYPos(price + tickSize * posYHeight);
                var posYIn = Helper.GetYPos(price - tickSize * posYHeight);

                Helper.FillRectangle(new EVDELIX.Drawing.Rectangle(posXBegin, posXEnd, posYOut, posYIn).ToRectangleF(), brush, null);
                return;
            }

            var posYMiddle = Helper.GetYPosMiddle(price);
            Helper.DrawLine(posXBegin, posYMiddle, posXEnd, posYMiddle, brush, Parameters.HighlightLineWidth, Parameters.HighlightLineDashStyle);
        }

        private void DrawMarkArrow(SharpDX.Direct2D1.Brush brush)
        {
            if (brush == null) return;
            // Draws first with the mark brush, then draws again with the outline brush on top when
            // outlines are enabled.
            Helper.DrawGeometry(arrowGeometry, brush, null, true, 1, LineDashStyle.Solid);
            if (Parameters.ShowMarkOutline) Helper.DrawGeometry(arrowGeometry, Parameters.DxBrushOutline, null, false, 1, LineDashStyle.Solid);
        }

        protected override void onDrawChartDebug()
        {
            base.onDrawChartDebug();
            // Prints the Delta series values 31 px above the bottom of the area.
            DrawDataSeriesValues(DataSeriesType.Delta, Helper.Area.Bottom - 31);
        }

        #endregion
    }
}
