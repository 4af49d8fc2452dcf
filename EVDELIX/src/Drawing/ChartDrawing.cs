#region Using declarations
using System;
using System.Linq;
using NinjaTrader.Core;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;

using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;



using DXBrush = SharpDX.Direct2D1.Brush;
using DXRectangle = SharpDX.RectangleF;
using Vector2 = SharpDX.Vector2;
#endregion

namespace EVDELIX.Drawing
{
    /// <summary>
    /// Shared helper used within one render pass. The instance methods draw on the target and area
    /// set by DrawBegin; the static methods take the target on each call and can be used without
    /// the singleton.
    /// </summary>
    internal class ChartDrawing
    {
        /// <summary>
        /// Render target
        /// </summary>
        public RenderTarget RenderTarget { get; private set; }
        /// <summary>
        /// Drawing area
        /// </summary>
        public Rectangle Area { get; private set; }


        #region Singleton
        /// <summary>
        /// True between DrawBegin and DrawEnd. Every instance draw method returns without drawing
        /// while it is false, so calls outside a pass are silently ignored.
        /// </summary>
        private bool drawingInProcess = false;

        /// <summary>
        /// Creation is not locked, so the instance is only
        /// guaranteed single when first reached from one thread.
        /// </summary>
        private static ChartDrawing instance = null;

        /// <summary>
        /// Get a instance of singleton class
        /// </summary>
        public static ChartDrawing Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ChartDrawing();
                }

                return instance;
            }
        }

        private ChartDrawing()
        {
            RenderTarget = null;
            Area = null;
        }
        #endregion

        #region Drawing
        /// <summary>
        /// Begin of drawing
        /// </summary>
        /// <param name="target">Render target</param>
        /// <param name="area">Drawing area</param>
        public void DrawBegin(RenderTarget target, Rectangle area)
        {
            // A second DrawBegin before DrawEnd is ignored and keeps the first target and area, so
            // nested passes draw on the outer target.
            if (drawingInProcess)
                return;

            RenderTarget = target;
            Area = area;

            drawingInProcess = true;
        }

        /// <summary>
        /// End of drawing
        /// </summary>
        public void DrawEnd()
        {
            if (!drawingInProcess)
                return;

            // Both are cleared so no reference to the render target is kept between passes.
            RenderTarget = null;
            Area = null;
            drawingInProcess = false;
        }

        /// <summary>
        /// Draw line on current drawing area
        /// </summary>
        /// <param name="x1">X1 corrdinate of start point</param>
        /// <param name="y1">Y1 corrdinate of start point</param>
        /// <param name="x2">X2 corrdinate of end point</param>
        /// <param name="y2">Y2 corrdinate of end point</param>
        /// <param name="brush">SharpDX brush</param>
        /// <param name="width">Line width</param>
        /// <param name="style">Style</param>
        public void DrawLine(float x1, float y1, float x2, float y2, Brush brush, float width = 1, LineDashStyle style = LineDashStyle.Solid)
        {
            if (!drawingInProcess)
                return;

            DrawLine(RenderTarget, x1, y1, x2, y2, brush, width, style);
        }

        /// <summary>
        /// Draw line on current drawing area
        /// </summary>
        /// <param name="pos1">Start vector position</param>
        /// <param name="pos2">End vector position</param>
        /// <param name="brush">SharpDX brush</param>
        /// <param name="width">Line width</param>
        /// <param name="style">Style</param>
        public void DrawLine(Vector2 pos1, Vector2 pos2, Brush brush, float width = 1, LineDashStyle style = LineDashStyle.Solid)
        {
            if (!drawingInProcess)
                return;

            DrawLine(RenderTarget, pos1, pos2, brush, width, style);
        }

        /// <summary>
        /// Draw line on current drawing area
        /// </summary>
        /// <param name="x1">X1 corrdinate of start point</param>
        /// <param name="y1">Y1 corrdinate of start point</param>
        /// <param name="x2">X2 corrdinate of end point</param>
        /// <param name="y2">Y2 corrdinate of end point</param>
        /// <param name="line">Line settings</param>
        /// <param name="backBrush">Background brush of line</param>
        public void DrawLine(float x1, float y1, float x2, float y2, LineSettings line, Brush backBrush = null)
        {
            if (!drawingInProcess)
                return;
            DrawLine(RenderTarget, x1, y1, x2, y2, line, backBrush);
        }

        /// <summary>
        /// Draw line on current drawing area
        /// </summary>
        /// <param name="pos1">Start vector position</param>
        /// <param name="pos2">End vector position</param>
        /// <param name="line">Line settings</param>
        /// <param name="backBrush">Background brush of line</param>
        public void DrawLine(Vector2 pos1, Vector2 pos2, LineSettings line, Brush backBrush = null)
        {
            if (!drawingInProcess)
                return;

            DrawLine(RenderTarget, pos1, pos2, line, backBrush);
        }

        /// <summary>
        /// Draw line on current drawing area
        /// </summary>
        /// <param name="x1">X1 corrdinate of start point</param>
        /// <param name="y1">Y1 corrdinate of start point</param>
        /// <param name="x2">X2 corrdinate of end point</param>
        /// <param name="y2">Y2 corrdinate of end point</param>
        /// <param name="brush">SharpDX brush</param>
        /// <param name="brushClear">Background brush</param>
        /// <param name="width">Line width</param>
        /// <param name="style">Style</param>
        public void DrawLine(float x1, float y1, float x2, float y2, Brush brush, Brush brushClear, float width = 1, LineDashStyle style = LineDashStyle.Solid)
        {
            if (!drawingInProcess)
                return;

            DrawLine(RenderTarget, x1, y1, x2, y2, brush, brushClear, width, style);
        }

        /// <summary>
        /// Draw line on current drawing area
        /// </summary>
        /// <param name="pos1">Start vector position</param>
        /// <param name="pos2">End vector position</param>
        /// <param name="brush">SharpDX brush</param>
        /// <param name="brushClear">Background brush</param>
        /// <param name="width">Line width</param>
        /// <param name="style">Style</param>
        public void DrawLine(Vector2 pos1, Vector2 pos2, Brush brush, Brush brushClear, float width = 1, LineDashStyle style = LineDashStyle.Solid)
        {
            if (!drawingInProcess)
                return;

            DrawLine(RenderTarget, pos1, pos2, brush, brushClear, width, style);
        }

        /// <summary>
        /// Draw rectangle on current drawing area
        /// </summary>
        /// <param name="rect">Position and size of rectangle</param>
        /// <param name="brush">SharpDX brush for draw border</param>
        /// <param name="fill">Fill rectangle</param>
        /// <param name="width">Border width</param>
        /// <param name="style">Border style</param>
        public void DrawRectangle(Rectangle rect, Brush brush, bool fill = false, float width = 1, LineDashStyle style = LineDashStyle.Solid)
        {
            if (!drawingInProcess)
                return;

            DrawRectangle(RenderTarget, rect, brush, fill, width, style);
        }

        /// <summary>
        /// Draw rectangle on current drawing area
        /// </summary>
        /// <param name="rect">Position and size of rectangle</param>
        /// <param name="brush">Brush for draw border</param>
        /// <param name="fill">Fill rectangle</param>
        /// <param name="width">Border width</param>
        /// <param name="style">Border style</param>
        public void DrawRectangle(DXRectangle rect, Brush brush, bool fill = false, float width = 1, LineDashStyle style = LineDashStyle.Solid)
        {
            if (!drawingInProcess)
                return;

            DrawRectangle(RenderTarget, rect, brush, fill, width, style);
        }

        /// <summary>
        /// Draw a clear rectangle on current drawing area
        /// </summary>
        /// <param name="rect">Position and size of rectangle</param>
        /// <param name="brush">SharpDX brush for draw border</param>
        /// <param name="brushClear">Background brush</param>
        /// <param name="fill">Fill rectangle</param>
        /// <param name="width">Border width</param>
        /// <param name="style">Border style</param>
        public void DrawRectangle(DXRectangle rect, Brush brush, Brush brushClear, bool fill = false, float width = 1, LineDashStyle style = LineDashStyle.Solid)
        {
            if (!drawingInProcess)
                return;

            DrawRectangle(RenderTarget, rect, brush, brushClear, fill, width, style);
        }

        /// <summary>
        /// Fill rectangle on current drawing area
        /// </summary>
        /// <param name="rect">Position and size of rectangle</param>
        /// <param name="brush">SharpDX brush</param>
        /// <param name="brushClear">Background brush</param>
        public void FillRectangle(Rectangle rect, Brush brush, Brush brushClear = null)
        {
            if (!drawingInProcess)
                return;

            FillRectangle(RenderTarget, rect, brush, brushClear);
        }

        /// <summary>
        /// Fill rectangle on current drawing area
        /// </summary>
        /// <param name="rect">Position and size of rectangle</param>
        /// <param name="brush">SharpDX brush</param>
        /// <param name="brushClear">Background brush</param>
        public void FillRectangle(DXRectangle rect, Brush brush, Brush brushClear = null)
        {
            if (!drawingInProcess)
                return;

            // This overload goes straight to DrawRectangle with fill set, unlike the Rectangle
            // overload, which passes through the static FillRectangle validity check.
            DrawRectangle(RenderTarget, rect, brush, brushClear, true);
        }

        /// <summary>
        /// Fill rectangle on current drawing area
        /// </summary>
        /// <param name="rect">Position and size of rectangle</param>
        /// <param name="brushBack">Background brush</param>
        /// <param name="brushBorder">Border brush</param>
        public void FillRectangleWithBorder(Rectangle rect, Brush brushBack, Brush brushBorder, Brush brushClear = null)
        {
            if (!drawingInProcess)
                return;

            FillRectangleWithBorder(RenderTarget, rect, brushBack, brushBorder, brushClear);
        }

        /// <summary>
        /// Fill rectangle on current drawing area
        /// </summary>
        /// <param name="rect">Position and size of rectangle</param>
        /// <param name="brushBack">Background brush</param>
        /// <param name="brushBorder">Border brush</param>
        public void FillRectangleWithBorder(DXRectangle rect, Brush brushBack, Brush brushBorder, Brush brushClear = null)
        {
            if (!drawingInProcess)
                return;

            FillRectangleWithBorder(RenderTarget, rect, brushBack, brushBorder, brushClear);
        }

        /// <summary>
        /// Draw ellipse on current drawing area
        /// </summary>
        /// <param name="ellipse">Position and size of rectangle</param>
        /// <param name="brush">SharpDX brush for draw border</param>
        /// <param name="brushClear">Background brush</param>
        /// <param name="fill">Fill ellipse</param>
        /// <param name="width">Border width</param>
        /// <param name="style">Border style</param>
        public void DrawEllipse(Ellipse ellipse, Brush brush, Brush brushClear, bool fill = false, float width = 1, LineDashStyle style = LineDashStyle.Solid)
        {
            if (!drawingInProcess)
                return;

            DrawEllipse(RenderTarget, ellipse, brush, brushClear, fill, width, style);
        }

        /// <summary>
        /// Fill ellipse on current drawing area
        /// </summary>
        /// <param name="ellipse">Position and size of ellipse</param>
        /// <param name="brush">SharpDX brush</param>
        /// <param name="brushClear">Background brush</param>
        public void FillEllipse(Ellipse ellipse, Brush brush, Brush brushClear = null)
        {
            if (!drawingInProcess)
                return;

            DrawEllipse(RenderTarget, ellipse, brush, brushClear, fill: true);
        }

        /// <summary>
        /// Fill ellipse on current drawing area
        /// </summary>
        /// <param name="ellipse">Position and size of ellipse</param>
        /// <param name="brushBack">Background brush</param>
        /// <param name="brushBorder">Border brush</param>
        public void FillEllipseWithBorder(Ellipse ellipse, Brush brushBack, Brush brushBorder, Brush brushClear = null)
        {
            if (!drawingInProcess)
                return;

            FillEllipseWithBorder(RenderTarget, ellipse, brushBack, brushBorder, brushClear);
        }

        /// <summary>
        /// Draw geometry on current drawing area
        /// </summary>
        /// <param name="geometry">Geometry object</param>
        /// <param name="brush">SharpDX brush for draw border</param>
        /// <param name="brushClear">Background brush</param>
        /// <param name="fill">Fill geometry</param>
        /// <param name="width">Border width</param>
        /// <param name="style">Border style</param>
        public void DrawGeometry(Geometry geometry, Brush brush, Brush brushClear = null, bool fill = false, float width = 1, LineDashStyle style = LineDashStyle.Solid)
        {
            if (!drawingInProcess)
                return;

            DrawGeometry(RenderTarget, geometry, brush, brushClear, fill, width, style);
        }

        /// <summary>
        /// Fill geometry on current drawing area
        /// </summary>
        /// <param name="geometry">Geometry object</param>
        /// <param name="brush">SharpDX brush</param>
        /// <param name="brushClear">Background brush</param>
        public void FillGeometry(Geometry geometry, Brush brush, Brush brushClear = null)
        {
            if (!drawingInProcess)
                return;

            DrawGeometry(RenderTarget, geometry, brush, brushClear, fill: true);
        }

        /// <summary>
        /// Fill geometry on current drawing area
        /// </summary>
        /// <param name="geometry">Geometry object</param>
        /// <param name="brushBack">Background brush</param>
        /// <param name="brushBorder">Border brush</param>
        public void FillGeometryWithBorder(Geometry geometry, Brush brushBack, Brush brushBorder, Brush brushClear = null)
        {
            if (!drawingInProcess)
                return;

            FillGeometryWithBorder(RenderTarget, geometry, brushBack, brushBorder, brushClear);
        }

        /// <summary>
        /// Get size of text with according to dimensions the drawing area
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="font">TextFormat</param>
        /// <returns>Size of text</returns>
        public Size2F GetTextSize(string text, TextFormat font)
        {
            // This does not check drawingInProcess; outside a pass Area is null and the result is
            // Size2F.Zero.
            return GetTextSize(text, font, Area);
        }

        /// <summary>
        /// Draw text on current drawing area
        /// </summary>
        /// <param name="rect">Position and size of rect. in which to draw the text</param>
        /// <param name="text">Text string</param>
        /// <param name="font">TextFormat</param>
        /// <param name="brush">SharpDX brush for draw text</param>
        /// <param name="brushClear">Background brush</param>
        public void DrawText(Rectangle rect, string text, TextFormat font, Brush brush, Brush brushClear = null)
        {
            if (!drawingInProcess)
                return;

            DrawText(RenderTarget, rect, text, font, brush, brushClear);
        }

        /// <summary>
        /// Draw text on current drawing area
        /// </summary>
        /// <param name="pos">Position in drawing area</param>
        /// <param name="text">Text string</param>
        /// <param name="font">TextFormat</param>
        /// <param name="brush">SharpDX brush for draw text</param>
        /// <param name="brushClear">Background brush</param>
        public void DrawText(Vector2 pos, string text, TextFormat font, Brush brush, Brush brushClear = null)
        {
            if (!drawingInProcess)
                return;

            // Without an explicit size the layout box is the whole drawing area, so text placed
            // near the right or bottom edge wraps or is cut at the area's size, not at the edge.
            DrawText(RenderTarget, pos, text, font, new Size2F(Area.WidthF, Area.HeightF), brush, brushClear);
        }

        /// <summary>
        /// Draw text on current drawing area
        /// </summary>
        /// <param name="pos">Position in drawing area</param>
        /// <param name="text">Text string</param>
        /// <param name="font">TextFormat</param>
        /// <param name="size">Location size</param>
        /// <param name="brush">SharpDX brush for draw text</param>
        /// <param name="brushClear">Background brush</param>
        public void DrawText(Vector2 pos, string text, TextFormat font, Size2F size, Brush brush, Brush brushClear = null)
        {
            if (!drawingInProcess)
                return;

            DrawText(RenderTarget, pos, text, font, size, brush, brushClear);
        }
        #endregion

        #region Static methods

        #region DrawLine
        /// <summary>
        /// Draw line on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="x1">X1 corrdinate of start point</param>
        /// <param name="y1">Y1 corrdinate of start point</param>
        /// <param name="x2">X2 corrdinate of end point</param>
        /// <param name="y2">Y2 corrdinate of end point</param>
        /// <param name="brush">Brush</param>
        /// <param name="width">Line width</param>
        /// <param name="style">Style</param>
        public static void DrawLine(object target, float x1, float y1, float x2, float y2, object brush, float width = 1, LineDashStyle style = LineDashStyle.Solid)
        {
            DrawLine(target, new Vector2(x1, y1), new Vector2(x2, y2), brush, null, width, style);
        }

        /// <summary>
        /// Draw line on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="pos1">Start vector position</param>
        /// <param name="pos2">End vector position</param>
        /// <param name="brush">SharpDX brush</param>
        /// <param name="width">Line width</param>
        /// <param name="style">Style</param>
        public static void DrawLine(object target, Vector2 pos1, Vector2 pos2, object brush, float width = 1, LineDashStyle style = LineDashStyle.Solid)
        {
            DrawLine(target, pos1, pos2, brush, null, width, style);
        }

        /// <summary>
        /// Draw line on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="x1">X1 corrdinate of start point</param>
        /// <param name="y1">Y1 corrdinate of start point</param>
        /// <param name="x2">X2 corrdinate of end point</param>
        /// <param name="y2">Y2 corrdinate of end point</param>
        /// <param name="line">Line settings</param>
        /// <param name="backBrush">Background brush of line</param>
        public static void DrawLine(object target, float x1, float y1, float x2, float y2, object line, Brush backBrush = null)
        {
            DrawLine(target, new Vector2(x1, y1), new Vector2(x2, y2), line, backBrush);
        }

        /// <summary>
        /// Draw line on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="pos1">Start vector position</param>
        /// <param name="pos2">End vector position</param>
        /// <param name="line">Line settings</param>
        /// <param name="backBrush">Background brush of line</param>
        public static void DrawLine(object target, Vector2 pos1, Vector2 pos2, object line, Brush backBrush = null)
        {
            if (line == null)
                return;

            // The settings object supplies brush, width and dash style; a null settings object
            // draws nothing.
            DrawLine(target, pos1, pos2, ((LineSettings)line).DxBrush, backBrush, ((LineSettings)line).Width, ((LineSettings)line).DashStyle);
        }

        /// <summary>
        /// Draw line on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="x1">X1 corrdinate of start point</param>
        /// <param name="y1">Y1 corrdinate of start point</param>
        /// <param name="x2">X2 corrdinate of end point</param>
        /// <param name="y2">Y2 corrdinate of end point</param>
        /// <param name="brush">SharpDX brush</param>
        /// <param name="width">Line width</param>
        /// <param name="style">Style</param>
        public static void DrawLine(object target, float x1, float y1, float x2, float y2, object brush, object brushClear, float width = 1, LineDashStyle style = LineDashStyle.Solid)
        {
            DrawLine(target, new Vector2(x1, y1), new Vector2(x2, y2), brush, brushClear, width, style);
        }

        /// <summary>
        /// Draw line on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="pos1">Start vector position</param>
        /// <param name="pos2">End vector position</param>
        /// <param name="brush">SharpDX brush</param>
        /// <param name="width">Line width</param>
        /// <param name="style">Style</param>
        public static void DrawLine(object target, Vector2 pos1, Vector2 pos2, object brush, object brushClear, float width = 1, LineDashStyle style = LineDashStyle.Solid)
        {
            // Both checks cast with "as", so a target or brush that is not a DisposeBase makes the
            // cast null and the IsDisposed read throws rather than returning quietly.
            if (target == null || (target as DisposeBase).IsDisposed)
                return;

            if (brush == null || (brush as DisposeBase).IsDisposed)
                return;

            // A new stroke style is created for every call and disposed in the finally block, so
            // nothing created here outlives the call even if the draw throws.
            StrokeStyle strokeStyle = new StrokeStyle(NinjaTrader.Core.Globals.D2DFactory, new StrokeStyleProperties() { DashStyle = style.ToDxDashStyle() });
            try
            {
                // The background brush is stroked first with the same width and style, then the
                // main brush over it. With a dashed style this makes the gaps show the background
                // colour instead of the chart.
                if (brushClear != null)
                    (target as RenderTarget).DrawLine(pos1, pos2, brushClear as DXBrush, Math.Max(1, width), strokeStyle);

                (target as RenderTarget).DrawLine(pos1, pos2, brush as DXBrush, Math.Max(1, width), strokeStyle);
            }
            finally
            {
                strokeStyle?.Dispose();
            }
        }
        #endregion

        #region DrawRectangle
        /// <summary>
        /// Draw rectangle on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="rect">Position and size of rectangle</param>
        /// <param name="brush">SharpDX brush for draw border</param>
        /// <param name="fill">Fill rectangle</param>
        /// <param name="width">Border width</param>
        /// <param name="style">Border style</param>
        public static void DrawRectangle(object target, object rect, object brush, bool fill = false, float width = 1, LineDashStyle style = LineDashStyle.Solid)
        {
            if (rect != null && (rect as Rectangle).IsValid)
            {
                // The border is centred on the rectangle's edge, so the rectangle is resized by
                // half the width before stroking, which is meant to keep the whole stroke inside
                // or aligned to the pixel grid. Example: width 2 resizes by 1 on each axis. The
                // DXRectangle overloads do no such adjustment, so the same rectangle drawn through
                // the two paths can differ by half a stroke.
                DrawRectangle(target, (rect as Rectangle).Resize(width * 0.5f, width * 0.5f).ToRectangleF(), brush, fill, width, style);
            }
        }

        /// <summary>
        /// Draw rectangle on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="rect">Position and size of rectangle</param>
        /// <param name="brush">SharpDX brush for draw border</param>
        /// <param name="fill">Fill rectangle</param>
        /// <param name="width">Border width</param>
        /// <param name="style">Border style</param>
        public static void DrawRectangle(object target, DXRectangle rect, object brush, bool fill = false, float width = 1, LineDashStyle style = LineDashStyle.Solid)
        {
            DrawRectangle(target, rect, brush, null, fill, width, style);
        }

        /// <summary>
        /// Draw a clear rectangle on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="rect">Position and size of rectangle</param>
        /// <param name="brush">SharpDX brush for draw border</param>
        /// <param name="brushClear">Background brush</param>
        /// <param name="fill">Fill rectangle</param>
        /// <param name="width">Border width</param>
        /// <param name="style">Border style</param>
        public static void DrawRectangle(object target, DXRectangle rect, object brush, object brushClear, bool fill = false, float width = 1, LineDashStyle style = LineDashStyle.Solid)
        {
            // An empty rectangle or a null brush draws nothing; the check on rect must stay before
            // any cast of brush.
            if (brush == null || rect.IsEmpty)
                return;

            if ((brush as DisposeBase).IsDisposed)
                return;

            if (target == null || (target as DisposeBase).IsDisposed)
                return;

            if (!fill)
            {
                // Triangle caps and miter-or-bevel joins apply only to rectangle borders; other
                // shapes use the default stroke properties apart from dash style.
                StrokeStyle strokeStyle = new StrokeStyle(NinjaTrader.Core.Globals.D2DFactory, new StrokeStyleProperties()
                {
                    DashStyle = style.ToDxDashStyle(),
                    DashCap = CapStyle.Triangle,
                    LineJoin = LineJoin.MiterOrBevel
                });

                try
                {
                    if (brushClear != null)
                        (target as RenderTarget).DrawRectangle(rect, (DXBrush)brushClear, Math.Max(0.1f, width), strokeStyle);

                    (target as RenderTarget).DrawRectangle(rect, (DXBrush)brush, Math.Max(0.1f, width), strokeStyle);
                }
                finally
                {
                    strokeStyle?.Dispose();
                }
            }
            else
            {
                // When filling, the background brush is painted first and the main brush on top,
                // so a semi-transparent main brush is blended over the background rather than over
                // the chart.
                if (brushClear != null)
                    (target as RenderTarget).FillRectangle(rect, (DXBrush)brushClear);

                (target as RenderTarget).FillRectangle(rect, (DXBrush)brush);
            }
        }

        /// <summary>
        /// Fill rectangle on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="rect">Position and size of rectangle</param>
        /// <param name="brush">Brush</param>
        /// <param name="brushClear">Background brush</param>
        public static void FillRectangle(object target, object rect, object brush, DXBrush brushClear = null)
        {
            if (rect != null && (rect as Rectangle).IsValid)
            {
                FillRectangle(target, (rect as Rectangle).ToRectangleF(), brush, brushClear);
            }
        }

        /// <summary>
        /// Fill rectangle on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="rect">Position and size of rectangle</param>
        /// <param name="brush">Brush</param>
        /// <param name="brushClear">Background brush</param>
        public static void FillRectangle(object target, DXRectangle rect, object brush, DXBrush brushClear = null)
        {
            DrawRectangle(target, rect, brush, brushClear, fill: true);
        }

        /// <summary>
        /// Fill rectangle on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="rect">Position and size of rectangle</param>
        /// <param name="brushBack">Background brush</param>
        /// <param name="brushBorder">Border brush</param>
        public static void FillRectangleWithBorder(object target, object rect, object brushBack, object brushBorder, DXBrush brushClear = null)
        {
            if (rect != null && (rect as Rectangle).IsValid)
            {
                FillRectangleWithBorder(target, (rect as Rectangle).ToRectangleF(), brushBack, brushBorder, brushClear);
            }
        }

        /// <summary>
        /// Fill rectangle on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="rect">Position and size of rectangle</param>
        /// <param name="brushBack">Background brush</param>
        /// <param name="brushBorder">Border brush</param>
        public static void FillRectangleWithBorder(object target, DXRectangle rect, object brushBack, object brushBorder, DXBrush brushClear = null)
        {
            // Unlike the other static methods, this one does not check the target or whether the
            // brushes are disposed; a null target makes the first draw call throw.
            if (brushBack == null || brushBorder == null)
                return;

            if (brushClear != null)
                (target as RenderTarget).FillRectangle(rect, (DXBrush)brushClear);

            (target as RenderTarget).FillRectangle(rect, (DXBrush)brushBack);

            (target as RenderTarget).DrawRectangle(rect, (DXBrush)brushBorder);
        }
        #endregion

        #region DrawEllipse
        /// <summary>
        /// Draw ellipse on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="ellipse">Position and size of ellipse</param>
        /// <param name="brush">SharpDX brush for draw border</param>
        /// <param name="brushClear">Background brush</param>
        /// <param name="fill">Fill ellipse</param>
        /// <param name="width">Border width</param>
        /// <param name="style">Border style</param>
        public static void DrawEllipse(object target, Ellipse ellipse, object brush, object brushClear, bool fill = false, float width = 1, LineDashStyle style = LineDashStyle.Solid)
        {
            if (brush == null || (brush as DisposeBase).IsDisposed)
                return;

            if (target == null || (target as DisposeBase).IsDisposed)
                return;

            // The fill branch ignores brushClear, so a background brush given to FillEllipse has
            // no effect.
            if (!fill)
            {
                StrokeStyle strokeStyle = new StrokeStyle(NinjaTrader.Core.Globals.D2DFactory, new StrokeStyleProperties() { DashStyle = style.ToDxDashStyle() });
                try
                {
                    if (brushClear != null)
                        (target as RenderTarget).DrawEllipse(ellipse, (DXBrush)brushClear, Math.Max(1, width), strokeStyle);

                    (target as RenderTarget).DrawEllipse(ellipse, (DXBrush)brush, Math.Max(1, width), strokeStyle);
                }
                finally
                {
                    strokeStyle?.Dispose();
                }
            }
            else
            {
                (target as RenderTarget).FillEllipse(ellipse, (DXBrush)brush);
            }
        }

        /// <summary>
        /// Fill ellipse on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="ellipse">Position and size of ellipse</param>
        /// <param name="brush">Brush</param>
        /// <param name="brushClear">Background brush</param>
        public static void FillEllipse(object target, Ellipse ellipse, object brush, DXBrush brushClear = null)
        {
            DrawEllipse(target, ellipse, brush, brushClear, fill: true);
        }

        /// <summary>
        /// Fill ellipse on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="ellipse">Position and size of ellipse</param>
        /// <param name="brushBack">Background brush</param>
        /// <param name="brushBorder">Border brush</param>
        public static void FillEllipseWithBorder(object target, Ellipse ellipse, object brushBack, object brushBorder, DXBrush brushClear = null)
        {
            if (brushBack == null || brushBorder == null)
                return;

            if ((brushBack as DisposeBase).IsDisposed || (brushBorder as DisposeBase).IsDisposed)
                return;

            if (target == null || (target as DisposeBase).IsDisposed)
                return;

            if (brushClear != null)
                (target as RenderTarget).FillEllipse(ellipse, (DXBrush)brushClear);

            (target as RenderTarget).FillEllipse(ellipse, (DXBrush)brushBack);
            (target as RenderTarget).DrawEllipse(ellipse, (DXBrush)brushBorder);
        }
        #endregion

        #region DrawGeometry
        /// <summary>
        /// Draw geometry on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="geometry">Geometry object</param>
        /// <param name="brush">SharpDX brush for draw border</param>
        /// <param name="brushClear">Background brush</param>
        /// <param name="fill">Fill geometry</param>
        /// <param name="width">Border width</param>
        /// <param name="style">Border style</param>
        public static void DrawGeometry(object target, object geometry, object brush, DXBrush brushClear = null, bool fill = false, float width = 1, LineDashStyle style = LineDashStyle.Solid)
        {
            if (target == null || (target as DisposeBase).IsDisposed)
                return;

            if (brush == null || (brush as DisposeBase).IsDisposed)
                return;

            if (!fill)
            {
                StrokeStyle strokeStyle = new StrokeStyle(NinjaTrader.Core.Globals.D2DFactory, new StrokeStyleProperties() { DashStyle = style.ToDxDashStyle() });
                try
                {
                    if (brushClear != null)
                        (target as RenderTarget).DrawGeometry((Geometry)geometry, (DXBrush)brushClear, Math.Max(1, width), strokeStyle);

                    (target as RenderTarget).DrawGeometry((Geometry)geometry, (DXBrush)brush, Math.Max(1, width), strokeStyle);
                }
                finally
                {
                    strokeStyle?.Dispose();
                }
            }
            else
            {
                if (brushClear != null)
                    (target as RenderTarget).FillGeometry((Geometry)geometry, (DXBrush)brushClear);

                (target as RenderTarget).FillGeometry((Geometry)geometry, (DXBrush)brush);
            }
        }

        /// <summary>
        /// Fill geometry on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="geometry">Geometry object</param>
        /// <param name="brush">Brush</param>
        /// <param name="brushClear">Background brush</param>
        public static void FillGeometry(object target, object geometry, object brush, DXBrush brushClear = null)
        {
            DrawGeometry(target, geometry, brush, brushClear, fill: true);
        }

        /// <summary>
        /// Fill geometry on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="geometry">Geometry object</param>
        /// <param name="brushBack">Background brush</param>
        /// <param name="brushBorder">Border brush</param>
        public static void FillGeometryWithBorder(object target, object geometry, object brushBack, object brushBorder, DXBrush brushClear = null)
        {
            if (brushBack == null || brushBorder == null)
                return;

            if ((brushBack as DisposeBase).IsDisposed || (brushBorder as DisposeBase).IsDisposed)
                return;

            if (target == null || (target as DisposeBase).IsDisposed)
                return;

            if (brushClear != null)
                (target as RenderTarget).FillGeometry((Geometry)geometry, (DXBrush)brushClear);

            (target as RenderTarget).FillGeometry((Geometry)geometry, (DXBrush)brushBack);
            (target as RenderTarget).DrawGeometry((Geometry)geometry, (DXBrush)brushBorder);
        }

        /// <summary>
        /// Create a geometry object
        /// </summary>
        /// <param name="points">Array of points</param>
        /// <param name="figureBegin">Figure begin mode</param>
        /// <param name="figureEnd">Figure end mode</param>
        /// <returns>Path geometry, or null when there are no points</returns>
        public static PathGeometry CreateGeometry(object points, FigureBegin figureBegin = FigureBegin.Filled, FigureEnd figureEnd = FigureEnd.Closed)
        {
            // A null or empty point array returns null, so callers must check the result before
            // drawing or disposing it.
            if (points == null || ((Vector2[])points).Length == 0)
                return null;

            // The returned PathGeometry is owned by the caller, who must dispose it.
            PathGeometry geometry = new PathGeometry(NinjaTrader.Core.Globals.D2DFactory);
            using (GeometrySink sink = geometry.Open())
            {
                // The first point starts the figure and is passed again to AddLines, so it is
                // added once more as a zero-length segment. Example: three points give a figure
                // starting at p0 with segments to p0, p1 and p2.
                sink.BeginFigure(((Vector2[])points)[0], figureBegin);
                sink.AddLines(System.Array.ConvertAll((Vector2[])points, p => (SharpDX.Mathematics.Interop.RawVector2)p));
                // With the default Closed end mode a closing segment back to the first point is
                // added, so the last point need not repeat it.
                sink.EndFigure(figureEnd);
                sink.Close();
            };

            return geometry;
        }
        #endregion

        #region GetTextSize
        /// <summary>
        /// Get size of text with according to dimensions the drawing area
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="font">TextFormat</param>
        /// <param name="area">Drawing area</param>
        /// <returns>Size of text</returns>
        public static Size2F GetTextSize(object text, object font, object area)
        {
            // Empty text, a missing font or a missing area all return Size2F.Zero, as does an area
            // under one pixel wide or high below.
            if (string.IsNullOrEmpty((string)text) || font == null || area == null)
                return Size2F.Zero;

            if ((area as Rectangle).Width < 1 || (area as Rectangle).Height < 1)
                return Size2F.Zero;

            // The area limits the layout box, so long text wraps to the area width and the
            // returned height grows to match.
            return GetTextSize(text, font, (float)(area as Rectangle).Width, (float)(area as Rectangle).Height);
        }

        /// <summary>
        /// Get size of text
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="font">TextFormat</param>
        /// <param name="areaWidth">Width of the layout area</param>
        /// <param name="areaHeight">Height of the layout area</param>
        /// <returns>Size of text</returns>
        public static Size2F GetTextSize(object text, object font, float areaWidth = float.PositiveInfinity, float areaHeight = float.PositiveInfinity)
        {
            if (string.IsNullOrEmpty((string)text))
                return Size2F.Zero;

            if (font == null)
                return Size2F.Zero;

            // The layout is disposed as soon as the metrics are read; the result is a copied
            // value.
            using (TextLayout layout = new TextLayout(NinjaTrader.Core.Globals.DirectWriteFactory, (string)text, (TextFormat)font, areaWidth, areaHeight))
            {
                if (layout == null)
                    return Size2F.Zero;

                return new Size2F(layout.Metrics.Width, layout.Metrics.Height);
            }
        }
        #endregion

        #region DrawText
        /// <summary>
        /// Draw text on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="rect">Position and size of rect. in which to draw the text</param>
        /// <param name="text">Text string</param>
        /// <param name="font">TextFormat</param>
        /// <param name="brush">SharpDX brush for draw text</param>
        /// <param name="brushClear">Background brush</param>
        public static void DrawText(object target, object rect, object text, object font, object brush, DXBrush brushClear = null)
        {
            if (rect == null)
                return;

            // The text is placed one pixel in from the rectangle's left and top edges, but the
            // layout box keeps the full rectangle width and height, so it can run one pixel past
            // the right and bottom edges.
            DrawText(target, new Vector2((rect as Rectangle).LeftF + 1, (rect as Rectangle).TopF + 1), text, font, new Size2F((rect as Rectangle).Width, (rect as Rectangle).Height), brush, brushClear);
        }

        /// <summary>
        /// Draw text on current drawing area
        /// </summary>
        /// <param name="target">Target object</param>
        /// <param name="pos">Position in drawing area</param>
        /// <param name="text">Text string</param>
        /// <param name="font">TextFormat</param>
        /// <param name="size">Location size</param>
        /// <param name="brush">SharpDX brush for draw text</param>
        /// <param name="brushClear">Background brush</param>
        public static void DrawText(object target, Vector2 pos, object text, object font, Size2F size, object brush, DXBrush brushClear = null)
        {
            if (string.IsNullOrEmpty((string)text))
                return;

            if (target == null || (target as DisposeBase).IsDisposed)
                return;

            // Layout sizes under one pixel draw nothing, matching the zero size GetTextSize gives
            // for such areas.
            if (font == null || brush == null || size.Width < 1 || size.Height < 1)
                return;

            if ((brush as DisposeBase).IsDisposed)
                return;

            using (TextLayout layout = new TextLayout(NinjaTrader.Core.Globals.DirectWriteFactory, (string)text, (TextFormat)font, size.Width, size.Height))
            {
                if (layout == null)
                    return;

                // The background brush paints the same glyphs first, then the main brush is drawn
                // over them. A disposed background brush is skipped rather than ending the call,
                // unlike a disposed main brush.
                if (brushClear != null)
                {
                    if (!(brushClear as DisposeBase).IsDisposed)
                        (target as RenderTarget).DrawTextLayout(pos, layout, (DXBrush)brushClear);
                }

                (target as RenderTarget).DrawTextLayout(pos, layout, (DXBrush)brush);
            }
        }
        #endregion

        #endregion
    }
}
