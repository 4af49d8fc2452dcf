/*
 * Holds the chart objects a renderer draws into and turns bar indexes, times and prices into pixel
 * positions and back. It also wraps Direct2D and DirectWrite calls for lines, rectangles,
 * ellipses, geometries and text. The host sets ChartControl, ChartScale, Area and the render
 * targets before any drawing or conversion. Every drawing call goes through RenderTarget, which
 * picks the chart target or the Dx target according to a flag set by the two Switch methods.
 * Setting MousePosition recomputes the bar and price under the cursor, and the refresh methods
 * hand their work to the chart's dispatcher thread.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Threading;
using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Util.Extensions;
using NinjaTrader.Cbi;
using NinjaTrader.Core;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using DashStyle = EVDELIX.Drawing.LineDashStyle;
using LineDashStyle = SharpDX.Direct2D1.DashStyle;
using Point = System.Windows.Point;
using Rectangle = EVDELIX.Drawing.Rectangle;
using LineSettings = EVDELIX.Drawing.LineSettings;

namespace EVDELIX.Core.Render
{
    /// <summary>
    /// Most conversion methods return -1, and most size properties return 0, when the chart object
    /// they need is not set. Callers can therefore run them before setup or after Close without a
    /// null check of their own.
    /// </summary>
    internal class RendererHelper : BasicObjectBase
    {
        private IEngine engine;
        private IRenderer renderer;
        private Point mousePosition;
        private bool contextMenuOpened;

        /// <summary>
        /// This is false by default, so RenderTarget returns ChartRenderTarget until
        /// SwitchToDxRenderTarget is called.
        /// </summary>
        private bool useDxRenderTarget;

        public RendererHelper(IRenderer renderer, IEngine engine)
        {
            this.renderer = renderer;
            this.engine = engine;
        }

        public IEngine Engine { get { return engine; } }
        public IRenderer Renderer { get { return renderer; } }

        public ChartPanel ChartPanel { get; set; }
        public ChartControl ChartControl { get; set; }
        
        public ChartScale ChartScale { get; set; }
        /// <summary>
        /// This reads ChartControl without a null check, so FirstVisibleBar and LastVisibleBar need
        /// ChartControl to be set first.
        /// </summary>
        public ChartBars ChartBars { get { return ChartControl.PrimaryBars; } }

        public Point MousePosition
        {
            get { return mousePosition; }
            set
            {
                // Bar index and price are recomputed only when the position actually changes, so
                // repeated moves to the same point cost nothing.
                if (value != mousePosition)
                {
                    mousePosition = value;
                    // The index is clamped to the visible bar range, so a cursor in the right
                    // margin or past either end still reports a real visible bar. When
                    // ChartControl is unset, the index is -1.
                    BarIndexUnderCursor = (ChartControl == null) ? -1 : Math.Max(FirstVisibleBar, Math.Min(LastVisibleBar, GetBarIndex(MousePosition.X)));
                    // Unlike the bar index, the price is recomputed whether or not ChartControl is
                    // set. It is -1 when ChartScale is unset.
                    PriceUnderCursor = GetPrice(MousePosition.Y);
                }
            }
        }

        public bool ContextMenuIsOpened { get { return contextMenuOpened; } }
        public Point ContextMenuClickPosition { get; private set; }
        /// <summary>
        /// While a context menu is open, this returns the point where the menu was opened rather
        /// than the live mouse position. Code that acts on a menu command then refers to the
        /// clicked spot.
        /// </summary>
        public Point MouseCursorPosition { get { return (ContextMenuIsOpened? ContextMenuClickPosition : MousePosition); } }

        public int BarIndexUnderCursor { get; private set; }
        public double PriceUnderCursor { get; private set; }

        public RenderTarget ChartRenderTarget { get; set; }
        public RenderTarget DxRenderTarget { get; set; }
        /// <summary>
        /// Drawing methods read this on every call, so a switch takes effect on the next primitive
        /// drawn.
        /// </summary>
        public RenderTarget RenderTarget { get { return (!useDxRenderTarget)? ChartRenderTarget : DxRenderTarget; } }

        public Rectangle Area { get; set; }
        /// <summary>
        /// This copies Area, then moves only its right edge out to TotalAreaRight. The copy means
        /// changing the result leaves Area untouched.
        /// </summary>
        public Rectangle TotalArea { get { var rect = new Rectangle(Area); rect.Right = TotalAreaRight; return rect; } }
        
        public int TotalAreaRight
        {
            get
            {
                if (Area == null || ChartControl == null)
                    return 0;

                // Example: with Area.Right at 800 and a right bar margin of 20, the total right
                // edge is at 820.
                return Area.Right + ChartControl.Properties.BarMarginRight;
            }
        }

        public int FirstVisibleBar { get { return ChartBars.FromIndex; } }
        public int LastVisibleBar { get { return ChartBars.ToIndex; } }
        public float BarWidth { get { return (ChartControl == null)? 0 : ChartControl.GetBarPaintWidth(ChartControl.PrimaryBars); } }
        public float BarDistance
        {
            get { return ChartControl == null? 0 : ChartControl.Properties.BarDistance; }
            set { if (ChartControl != null) ChartControl.Properties.BarDistance = value; }
        }

        public double Min { get { return (ChartScale == null)? -1 : ChartScale.MinValue; } }
        public double Max { get { return (ChartScale == null)? -1 : ChartScale.MaxValue; } }

        public float TickHeight
        {
            get
            {
                if (Engine == null || Area == null || !Area.IsValid)
                    return 0;

                // This is the pixel height of one tick: the area height divided by the number of
                // ticks in the visible price range. Example: height 400, Max 101, Min 100 and
                // TickSize 0.25 give 4 ticks, so 100 pixels. When Max equals Min the divisor is
                // zero, and the float division yields infinity.
                return (float)Area.HeightF / (float)((Max - Min) / Engine.InstrumentPrice.TickSize);
            }
        }
        public float InstrumentTickHeight
        {
            get
            {
                if (Engine == null || Area == null || !Area.IsValid)
                    return 0;

                // This works the same way as TickHeight but counts ticks of InstrumentTickSize
                // instead of TickSize.
                return (float)Area.HeightF / (float)((Max - Min) / Engine.InstrumentPrice.InstrumentTickSize);
            }
        }

        /// <summary>
        /// This drops every reference that Close drops, then also runs the base class cleanup.
        /// </summary>
        internal override void Free()
        {
            engine = null;
            renderer = null;
            Area = null;

            ChartPanel = null;
            ChartControl = null;
            ChartScale = null;

            ChartRenderTarget = null;
            DxRenderTarget = null;            

            base.Free();
        }

        /// <summary>
        /// This clears the same references as Free but skips base.Free.
        /// </summary>
        public void Close()
        {
            engine = null;
            renderer = null;
            Area = null;

            ChartPanel = null;
            ChartControl = null;
            ChartScale = null;

            ChartRenderTarget = null;
            DxRenderTarget = null;
        }

        public void SwitchToChartRenderTarget()
        {
            useDxRenderTarget = false;
        }
        public void SwitchToDxRenderTarget()
        {
            useDxRenderTarget = true;
        }

        /// <summary>
        /// Pairs with ContextMenuClosed. Between the two calls, MouseCursorPosition reports this
        /// click point.
        /// </summary>
        public void ContextMenuOpened(double x, double y)
        {
            ContextMenuClickPosition = new Point(x, y);
            contextMenuOpened = true;
        }
        public void ContextMenuClosed()
        {
            // The click position is reset to (0,0) so that no stale point is left behind.
            ContextMenuClickPosition = new Point();
            contextMenuOpened = false;
        }

        /// <summary>
        /// Returns an empty string when there is no engine or source. The master instrument does
        /// the formatting, so decimals follow that instrument's tick size.
        /// </summary>
        public string FormatPrice(double price)
        {
            if (engine == null || ((ISourceProvider)engine).Source == null)
                return "";

            // The engine is cast to ISourceProvider here, so an engine that does not implement it
            // throws instead of returning.
            return ((ISourceProvider)engine).Source.Instrument.MasterInstrument.FormatPrice(price, true);
        }

        public int GetXPos(int barIndex)
        {
            if (ChartControl == null)
                return -1;

            return ChartControl.GetXByBarIndex(ChartControl.PrimaryBars, barIndex);
        }
        /// <summary>
        /// The time is first mapped to a bar index through Engine.Bars, and then to x like the
        /// index overload.
        /// </summary>
        public int GetXPos(DateTime barTime)
        {
            if (ChartControl == null)
                return -1;

            return ChartControl.GetXByBarIndex(ChartControl.PrimaryBars, Engine.Bars.GetBarIndexFromTime(barTime));
        }

        /// <summary>
        /// A one-argument call binds here and not to the ratio overload, because C# prefers the
        /// candidate with no omitted optional parameters. When Multiplicator is 1, the top edge is
        /// moved half a tick above the level's high price. Example: a level high of 100.00 with
        /// TickSize 0.25 is drawn at the y of 100.125.
        /// </summary>
        public int GetYPosTop(double price)
        {
            return GetYPosTop(Engine.InstrumentPrice.GetLevelHighPrice(price), (Engine.InstrumentPrice.Multiplicator == 1) ? 0.5 : 0);
        }
        public int GetYPosTop(int tick)
        {
            return GetYPosTop(Engine.InstrumentPrice.GetLevelHighPrice(tick), (Engine.InstrumentPrice.Multiplicator == 1) ? 0.5 : 0);
        }
        /// <summary>
        /// The ratio is an offset in ticks added to the price. Screen y grows downward, so a higher
        /// price yields a smaller y.
        /// </summary>
        public int GetYPosTop(double price, double ratio = 0)
        {
            if (ChartScale == null)
                return -1;

            return GetYPos(price + (Engine.InstrumentPrice.TickSize * ratio));
        }

        public int GetYPosBottom(double price)
        {
            // This mirrors GetYPosTop: it starts from the level's low price and moves half a tick
            // down when Multiplicator is 1.
            return GetYPosBottom(Engine.InstrumentPrice.GetLevelLowPrice(price), (Engine.InstrumentPrice.Multiplicator == 1) ? 0.5 : 0);
        }
        public int GetYPosBottom(int tick)
        {
            return GetYPosBottom(Engine.InstrumentPrice.GetLevelLowPrice(tick), (Engine.InstrumentPrice.Multiplicator == 1) ? 0.5 : 0);
        }
        public int GetYPosBottom(double price, double ratio = 0)
        {
            if (ChartScale == null)
                return -1;

            // The half-tick offset is subtracted, and the result is one pixel above the y of that
            // lower edge.
            return GetYPos(price - (Engine.InstrumentPrice.TickSize * ratio)) - 1;
        }

        /// <summary>
        /// Gives the pixel row at the centre of a price level. With Multiplicator 1 that is the
        /// price rounded to the instrument tick. Otherwise it is half a tick below the level high.
        /// Example: a level high of 100.5 with TickSize 0.5 gives 100.25.
        /// </summary>
        public int GetYPosMiddle(double price)
        {
            if (ChartScale == null)
                return -1;

            if (Engine.InstrumentPrice.Multiplicator == 1)
                return GetYPos(Engine.InstrumentPrice.RoundToInstrumentTickSize(price));
            else
                return GetYPos(Engine.InstrumentPrice.GetLevelHighPrice(price) - (Engine.InstrumentPrice.TickSize * 0.5));
        }
        public int GetYPos(double price)
        {
            if (ChartScale == null)
                return -1;

            return ChartScale.GetYByValue(price);
        }

        public int GetBarIndex(double xPosition)
        {
            if (ChartControl == null)
                return -1;

            // The x position is truncated to int before the lookup, so fractional mouse
            // coordinates fall on the pixel to their left.
            return ChartBars.GetBarIdxByX(ChartControl, (int)xPosition);
        }
        public double GetPrice(double yPosition)
        {
            if (ChartScale == null)
                return -1;

            // The y position is narrowed to float for ChartScale, which can cost precision on very
            // large values.
            return ChartScale.GetValueByY((float)yPosition);
        }

        /// <summary>
        /// Returns quietly once the dispatcher has begun or finished shutting down. Invoke is
        /// synchronous, so the calling thread waits until the source's Refresh has run at Render
        /// priority.
        /// </summary>
        public void Refresh()
        {
            if (ChartControl == null || ChartPanel == null || ChartControl.Dispatcher.HasShutdownStarted)
                return;

            if (ChartControl.Dispatcher.HasShutdownFinished)
                return;

            ChartControl.Dispatcher.Invoke(
                () => ((IRenderable)((ISourceProvider)engine).Source).Refresh(),
            System.Windows.Threading.DispatcherPriority.Render);
        }
        /// <summary>
        /// Unlike Refresh, this does not go through the source. It invalidates the ChartControl
        /// visual directly, so WPF schedules a new render pass.
        /// </summary>
        public void ForcedRefresh()
        {
            if (ChartControl == null || ChartPanel == null || ChartControl.Dispatcher.HasShutdownStarted)
                return;

            if (ChartControl.Dispatcher.HasShutdownFinished)
                return;

            ChartControl.Dispatcher.Invoke(
                () => ChartControl.InvalidateVisual(),
            System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Every line overload ends in the Vector2 overload with an optional clear brush, which
        /// holds all the checks and the drawing.
        /// </summary>
        public void DrawLine(float x1, float y1, float x2, float y2, Brush brush, float width = 1, DashStyle style = DashStyle.Solid)
        {
            DrawLine(new Vector2(x1, y1), new Vector2(x2, y2), brush, null, width, style);
        }
        public void DrawLine(Vector2 pos1, Vector2 pos2, Brush brush, float width = 1, DashStyle style = DashStyle.Solid)
        {
            DrawLine(pos1, pos2, brush, null, width, style);
        }

        public void DrawLine(float x1, float y1, float x2, float y2,  LineSettings line, Brush backBrush = null)
        {
            DrawLine(new Vector2(x1, y1), new Vector2(x2, y2), line, backBrush);
        }
        /// <summary>
        /// A null LineSettings draws nothing. Otherwise its brush, width and dash style replace the
        /// separate arguments.
        /// </summary>
        public void DrawLine(Vector2 pos1, Vector2 pos2, LineSettings line, Brush backBrush = null)
        {
            if (line == null)
                return;

            DrawLine(pos1, pos2, line.DxBrush, backBrush, line.Width, line.DashStyle);
        }
        
        public void DrawLine(float x1, float y1, float x2, float y2, Brush brush, Brush brushClear, float width = 1, DashStyle style = DashStyle.Solid)
        {
            DrawLine(new Vector2(x1, y1), new Vector2(x2, y2), brush, brushClear, width, style);
        }
        /// <summary>
        /// Nothing is drawn if the brush or the render target is missing or disposed. A new
        /// StrokeStyle is built from the shared Direct2D factory on each call and disposed in
        /// finally. The clear brush is drawn first with the same width and style, so the main line
        /// sits on top of it. Widths below 1 are raised to 1.
        /// </summary>
        public void DrawLine(Vector2 pos1, Vector2 pos2, Brush brush, Brush brushClear, float width = 1, DashStyle style = DashStyle.Solid)
        {
            if (brush == null || brush.IsDisposed || RenderTarget == null || RenderTarget.IsDisposed)
                return;

            StrokeStyle strokeStyle = new StrokeStyle(NinjaTrader.Core.Globals.D2DFactory, new StrokeStyleProperties { DashStyle = ((LineDashStyle)style.ToDxDashStyle()) });
            try
            {
                if (brushClear != null) RenderTarget.DrawLine(pos1, pos2, brushClear, Math.Max(1.0f, width), strokeStyle);
                RenderTarget.DrawLine(pos1, pos2, brush, Math.Max(1.0f, width), strokeStyle);
            }
            finally { strokeStyle?.Dispose(); }
        }

        /// <summary>
        /// A Direct2D stroke is centred on the outline, so half the width lies on each side of it.
        /// The rectangle is passed through Resize with that half width on both axes before
        /// conversion.
        /// </summary>
        public void DrawRectangle(Rectangle rect, Brush brush, bool fill = false, float width = 1, DashStyle style = DashStyle.Solid)
        {
            if (rect == null || !rect.IsValid)
                return;

            DrawRectangle(rect.Resize(width * 0.5f, width * 0.5f).ToRectangleF(), brush, fill, width, style);
        }
        public void DrawRectangle(RectangleF rect, Brush brush, bool fill = false, float width = 1, DashStyle style = DashStyle.Solid)
        {
            DrawRectangle(rect, brush, null, fill, width, style);
        }
        /// <summary>
        /// Filling ignores width and style: it paints the clear brush first and then the main
        /// brush. Stroke widths are raised to at least 0.1 here, not 1 as for lines and ellipses.
        /// The stroke style uses triangle dash caps and miter-or-bevel joins. An empty rectangle
        /// draws nothing.
        /// </summary>
        public void DrawRectangle(RectangleF rect, Brush brush, Brush brushClear, bool fill = false, float width = 1, DashStyle style = DashStyle.Solid)
        {
            if (brush == null || brush.IsDisposed || RenderTarget == null || RenderTarget.IsDisposed)
                return;

            if (rect.IsEmpty)
                return;

            if (fill)
            {
                if (brushClear != null)
                    RenderTarget.FillRectangle(rect, brushClear);

                RenderTarget.FillRectangle(rect, brush);
                return;
            }

            StrokeStyle strokeStyle = new StrokeStyle(NinjaTrader.Core.Globals.D2DFactory, new StrokeStyleProperties { DashStyle = ((LineDashStyle)style.ToDxDashStyle()), DashCap = CapStyle.Triangle, LineJoin = LineJoin.MiterOrBevel });
            try
            {
                if (brushClear != null) RenderTarget.DrawRectangle(rect, brushClear, Math.Max(0.1f, width), strokeStyle);
                RenderTarget.DrawRectangle(rect, brush, Math.Max(0.1f, width), strokeStyle);
            }
            finally { strokeStyle?.Dispose(); }
        }

        public void FillRectangle(Rectangle rect, Brush brush, Brush brushClear = null)
        {
            if (rect == null || !rect.IsValid)
                return;

            FillRectangle(rect.ToRectangleF(), brush, brushClear);
        }
        /// <summary>
        /// Filling goes through DrawRectangle with fill set, so it keeps that method's checks for
        /// brush, render target and empty rectangles.
        /// </summary>
        public void FillRectangle(RectangleF rect, Brush brush, Brush brushClear = null)
        {
            DrawRectangle(rect, brush, brushClear, true, 1.0f, DashStyle.Solid);
        }

        public void FillRectangleWithBorder(Rectangle rect, Brush brushBack, Brush brushBorder, Brush brushClear = null)
        {
            if (rect == null || !rect.IsValid)
                return;

            FillRectangleWithBorder(rect.ToRectangleF(), brushBack, brushBorder, brushClear);
        }
        /// <summary>
        /// Paints in this order: clear brush, background, then the border on top. The border uses
        /// Direct2D's default one-pixel width with no stroke style.
        /// </summary>
        public void FillRectangleWithBorder(RectangleF rect, Brush brushBack, Brush brushBorder, Brush brushClear = null)
        {
            if (brushBack == null || brushBorder == null)
                return;

            if (brushClear != null)
                RenderTarget.FillRectangle(rect, brushClear);

            RenderTarget.FillRectangle(rect, brushBack);

            RenderTarget.DrawRectangle(rect, brushBorder);
        }

        /// <summary>
        /// The stroke path builds and disposes its own StrokeStyle, and widths below 1 are raised
        /// to 1. The fill path uses only the main brush.
        /// </summary>
        public void DrawEllipse(Ellipse ellipse, Brush brush, Brush brushClear, bool fill = false, float width = 1, DashStyle style = DashStyle.Solid)
        {
            if (brush == null || brush.IsDisposed || RenderTarget == null || RenderTarget.IsDisposed)
                return;

            if (fill)
            {
                RenderTarget.FillEllipse(ellipse, brush);
                return;
            }

            StrokeStyle strokeStyle = new StrokeStyle(NinjaTrader.Core.Globals.D2DFactory, new StrokeStyleProperties { DashStyle = ((LineDashStyle)style.ToDxDashStyle()) });
            try
            {
                if (brushClear != null) RenderTarget.DrawEllipse(ellipse, brushClear, Math.Max(1.0f, width), strokeStyle);
                RenderTarget.DrawEllipse(ellipse, brush, Math.Max(1.0f, width), strokeStyle);
            }
            finally { strokeStyle?.Dispose(); }
        }
        public void FillEllipse(Ellipse ellipse, Brush brush, Brush brushClear = null)
        {
            DrawEllipse(ellipse, brush, brushClear, true, 1.0f, DashStyle.Solid);
        }
        /// <summary>
        /// Paints in this order: clear brush, background, then the border. The border uses
        /// Direct2D's default width.
        /// </summary>
        public void FillEllipseWithBorder(Ellipse ellipse, Brush brushBack, Brush brushBorder, Brush brushClear = null)
        {
            if (brushBack == null || brushBorder == null)
                return;

            if (brushBack.IsDisposed || brushBorder.IsDisposed || RenderTarget == null || RenderTarget.IsDisposed)
                return;

            if (brushClear != null)
                RenderTarget.FillEllipse(ellipse, brushClear);

            RenderTarget.FillEllipse(ellipse, brushBack);

            RenderTarget.DrawEllipse(ellipse, brushBorder);
        }

        /// <summary>
        /// This follows the same pattern as DrawRectangle: fill paints the clear brush and then the
        /// main brush, while stroke builds a temporary StrokeStyle with a width of at least 1.
        /// </summary>
        public void DrawGeometry(Geometry geometry, Brush brush, Brush brushClear = null, bool fill = false, float width = 1, DashStyle style = DashStyle.Solid)
        {
            if (brush == null || brush.IsDisposed || RenderTarget == null || RenderTarget.IsDisposed)
                return;

            if (fill)
            {
                if (brushClear != null)
                    RenderTarget.FillGeometry(geometry, brushClear);

                RenderTarget.FillGeometry(geometry, brush);
                return;
            }

            StrokeStyle strokeStyle = new StrokeStyle(NinjaTrader.Core.Globals.D2DFactory, new StrokeStyleProperties { DashStyle = ((LineDashStyle)style.ToDxDashStyle()) });
            try
            {
                if (brushClear != null) RenderTarget.DrawGeometry(geometry, brushClear, Math.Max(1.0f, width), strokeStyle);
                RenderTarget.DrawGeometry(geometry, brush, Math.Max(1.0f, width), strokeStyle);
            }
            finally { strokeStyle?.Dispose(); }
        }
        public void FillGeometry(Geometry geometry, Brush brush, Brush brushClear = null)
        {
            DrawGeometry(geometry, brush, brushClear, true, 1.0f, DashStyle.Solid);
        }
        /// <summary>
        /// Skips drawing when either brush is missing or disposed, or the render target is
        /// unavailable. The border is drawn last so it stays visible over the fill.
        /// </summary>
        public void FillGeometryWithBorder(Geometry geometry, Brush brushBack, Brush brushBorder, Brush brushClear = null)
        {
            if (brushBack == null || brushBorder == null)
                return;

            if (brushBack.IsDisposed || brushBorder.IsDisposed || RenderTarget == null || RenderTarget.IsDisposed)
                return;

            if (brushClear != null)
                RenderTarget.FillGeometry(geometry, brushClear);

            RenderTarget.FillGeometry(geometry, brushBack);

            RenderTarget.DrawGeometry(geometry, brushBorder);
        }

        /// <summary>
        /// Returns null for a null or empty point array. Otherwise the caller owns the returned
        /// PathGeometry and must dispose it. The figure starts at the first point and joins the
        /// points in array order. The sink must be closed before the geometry can be drawn, and it
        /// is disposed in finally even if adding lines throws.
        /// </summary>
        public PathGeometry CreateGeometry(Vector2[] points, FigureBegin figureBegin = FigureBegin.Filled, FigureEnd figureEnd = FigureEnd.Closed)
        {
            if (points == null)
                return null;

            if (points.Length == 0)
                return null;

            PathGeometry geometry = new PathGeometry(NinjaTrader.Core.Globals.D2DFactory);
            GeometrySink sink = geometry.Open();
            try
            {
                sink.BeginFigure(points[0], figureBegin);
                sink.AddLines(System.Array.ConvertAll(points, p => (SharpDX.Mathematics.Interop.RawVector2)p));
                sink.EndFigure(figureEnd);

                sink.Close();
            }
            finally { sink?.Dispose(); }

            return geometry;
        }

        /// <summary>
        /// Measures the text within the current Area, so text wider than the area wraps and reports
        /// a taller size.
        /// </summary>
        public Size2F GetTextSize(string text, TextFormat font)
        {
            return GetTextSize(text, font, Area);
        }
        public Size2F GetTextSize(string text, TextFormat font, Rectangle area)
        {
            // An area under one pixel in either direction, a missing font or empty text gives a
            // zero size without creating a layout.
            if (area == null || font == null || string.IsNullOrEmpty(text) || area.Width < 1 || area.Height < 1)
                return Size2F.Zero;

            var textFormat = new TextLayout(NinjaTrader.Core.Globals.DirectWriteFactory, text, font, (float)area.Width, (float)area.Height);
            try
            {
                if (textFormat == null)
                    return Size2F.Zero;

                return new Size2F(textFormat.Metrics.Width, textFormat.Metrics.Height);
            }
            finally { textFormat?.Dispose(); }
        }
        /// <summary>
        /// Both limits default to infinity, so by default the text is measured on one line without
        /// wrapping. Only explicit newlines add height.
        /// </summary>
        public Size2F GetTextSize(string text, TextFormat font, float areaWidth = float.PositiveInfinity, float areaHeight = float.PositiveInfinity)
        {
            if (font == null || string.IsNullOrEmpty(text))
                return Size2F.Zero;

            var textFormat = new TextLayout(NinjaTrader.Core.Globals.DirectWriteFactory, text, font, areaWidth, areaHeight);
            try
            {
                if (textFormat == null)
                    return Size2F.Zero;

                return new Size2F(textFormat.Metrics.Width, textFormat.Metrics.Height);
            }
            finally { textFormat?.Dispose(); }
        }
        
        /// <summary>
        /// The text starts one pixel in from the top-left corner, but the layout box keeps the full
        /// rectangle size.
        /// </summary>
        public void DrawText(Rectangle rect, string text, TextFormat font, Brush brush, Brush brushClear = null)
        {
            if (rect == null)
                return;

            DrawText(new Vector2(rect.LeftF + 1.0f, rect.TopF + 1.0f), text, font, new Size2F(rect.Width, rect.Height), brush, brushClear);
        }
        /// <summary>
        /// Area supplies the layout size, so Area must be set before this overload is called.
        /// </summary>
        public void DrawText(Vector2 pos, string text, TextFormat font, Brush brush, Brush brushClear = null)
        {
            DrawText(pos, text, font, new Size2F(Area.Width, Area.Height), brush, brushClear);
        }
        /// <summary>
        /// Nothing is drawn for a missing or disposed brush or target, a missing font, empty text,
        /// or a layout box under one pixel. The text layout is built for each call and disposed in
        /// finally. A clear brush that is present but disposed is skipped, while the main text is
        /// still drawn on top at the same position.
        /// </summary>
        public void DrawText(Vector2 pos, string text, TextFormat font, Size2F size, Brush brush, Brush brushClear = null)
        {
            if (brush == null || brush.IsDisposed || RenderTarget == null || RenderTarget.IsDisposed || font == null || string.IsNullOrEmpty(text) || size.Width < 1 || size.Height < 1)
                return;

            var textFormat = new TextLayout(NinjaTrader.Core.Globals.DirectWriteFactory, text, font, size.Width, size.Height);
            try
            {
                if (textFormat == null)
                    return;

                if (brushClear != null && !brushClear.IsDisposed)
                    RenderTarget.DrawTextLayout(pos, textFormat, brushClear);

                RenderTarget.DrawTextLayout(pos, textFormat, brush);
            }
            finally { textFormat?.Dispose(); }
        }
    }
}
