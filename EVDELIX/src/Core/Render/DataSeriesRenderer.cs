/*
 * Draws one data series onto a chart area bar by bar, using a RendererHelper for pixel conversion
 * and drawing calls and a settings object for style, width, dash and brushes. The entry point
 * without an area uses the helper's own area, and both entry points return without drawing on null
 * or invalid input, or when Display is off. When the series supports it and candles are enabled,
 * each bar is drawn as an OHLC candle; otherwise its single value is drawn in the chosen style.
 * Line-like styles join each bar to the previous bar's value, so every bar draws the segment that
 * ends at itself.
 */
#region Using declarations
using System;
using System.Linq;
using System.Windows.Media;
using EVDELIX.Common.Data;
using EVDELIX.Drawing;
using EVDELIX.Util.Extensions;
using NinjaTrader.Gui.Chart;
#endregion

namespace EVDELIX.Core.Render
{
 internal class DataSeriesRenderer : Drawing.DrawingObjectBase
 {
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public DataSeriesRenderer()
  {
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public void Render(RendererHelper helper, DataSeriesRendererSettings settings, DataSeries series)
  {
   if (helper == null || helper.Area == null || !helper.Area.IsValid)
    return;
   if (settings == null || series == null)
    return;
   this.Render(helper, settings, helper.Area, series);
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public void Render(RendererHelper helper, DataSeriesRendererSettings settings, Rectangle area, DataSeries series)
  {
   if (helper == null || settings == null || area == null || !area.IsValid || series == null)
    return;
   if (!settings.Display)
    return;

   // Pixel row of the value zero, used as the baseline for the Bar style.
   int zeroY = helper.GetYPos(0d);
   int lastBarIndex = helper.Engine.Bars.LastBarIndex;
   float barWidth = helper.BarWidth;
   float halfWidth = barWidth * 0.5f;
   // For example, a Width of 2 gives a radius of 3 and a 6 by 6 dot.
   float dotRadius = settings.Width + 1f;

   // The range reaches one bar past each visible edge so that segments joining to off-screen bars
   // are still drawn, clamped to valid series indexes; for example, visible bars 10..50 with 40
   // values iterate 9..39.
   for (int index = Math.Max(0, helper.FirstVisibleBar - 1); index <= Math.Min(helper.LastVisibleBar + 1, series.Count - 1); index++)
   {
    int x = helper.GetXPos(index);

    if (series.SupportsOHLC && settings.ShowOHLCCandles)
    {
     OHLCCandle candle = (OHLCCandle)series.GetOHLCValueAt(index);
     if (candle == null || !candle.IsValid)
      continue;

     int highY = helper.GetYPos(candle.High);
     // A higher price maps to a smaller Y, so bodyTopY is never below bodyBottomY.
     int bodyTopY = helper.GetYPos(Math.Max(candle.Open, candle.Close));
     int bodyBottomY = helper.GetYPos(Math.Min(candle.Open, candle.Close));
     int lowY = helper.GetYPos(candle.Low);
     // The border brush is the inverse of the chart background, created for each candle and
     // disposed in the finally block.
     SharpDX.Direct2D1.Brush borderBrush = DrawingExtensions.ToDxBrush(DrawingExtensions.Inverse(helper.ChartControl.Properties.ChartBackground), helper.RenderTarget, 0);
     try
     {
      // Wicks are drawn only when they extend past the body in pixels.
      if (highY < bodyTopY)
       helper.DrawLine((float)x, (float)highY, (float)x, (float)bodyTopY, borderBrush, 1f, LineDashStyle.Solid);
      if (lowY > bodyBottomY)
       helper.DrawLine((float)x, (float)bodyBottomY, (float)x, (float)lowY, borderBrush, 1f, LineDashStyle.Solid);

      float left = x - helper.BarWidth / 2f;
      // A neutral candle has no body height, so it is drawn as a horizontal tick as wide as the
      // bar.
      if (candle.IsNeutral)
      {
       float right = x + helper.BarWidth / 2f;
       helper.DrawLine(left, (float)bodyTopY, right, (float)bodyTopY, borderBrush, 1f, LineDashStyle.Solid);
      }
      else
      {
       // The +1 keeps a flat body visible; top and bottom both at 100 give a height of 1.
       helper.FillRectangleWithBorder(new SharpDX.RectangleF(left, (float)bodyTopY, helper.BarWidth, (float)(bodyBottomY - bodyTopY + 1)), candle.IsUp ? settings.DxBrushStandard : settings.DxBrushNegative, borderBrush, null);
      }
     }
     finally
     {
      if (borderBrush != null)
       borderBrush.Dispose();
     }
     // Skips the single-value drawing below, which does not apply in candle mode.
     continue;
    }

    if (!series.IsValidValueAt(index))
     continue;

    SharpDX.Direct2D1.Brush stroke = this.GetBrush(index, helper, settings, series);
    double? value = series.GetValueForMode(index, settings);
    if (!value.HasValue)
     continue;

    int y = helper.GetYPos(value.Value);
    SharpDX.Vector2 point = new SharpDX.Vector2((float)x, (float)y);
    double? previousValue = series.GetValueForMode(index - 1, settings);

    switch (settings.Style)
    {
    case DataSeriesStyle.Line:
     if (previousValue.HasValue)
     {
      SharpDX.Vector2 previousPoint = new SharpDX.Vector2((float)helper.GetXPos(index - 1), (float)helper.GetYPos(previousValue.Value));
      helper.DrawLine(previousPoint, point, stroke, settings.Width, settings.DashStyle);
      // On the last bar the line is extended half a bar to the right so it ends past the point.
      if (index == lastBarIndex)
       helper.DrawLine(point, new SharpDX.Vector2(x + halfWidth, (float)y), stroke, settings.Width, settings.DashStyle);
     }
     else
     {
      // With no previous value, a horizontal stub is drawn. If the next bar is valid, the stub
      // stops at the point, because the next bar's segment starts there; otherwise it spans the
      // whole bar.
      SharpDX.Vector2 end = series.IsValidValueAt(index + 1) ? point : new SharpDX.Vector2(x + halfWidth, (float)y);
      helper.DrawLine(new SharpDX.Vector2(x - halfWidth, (float)y), end, stroke, settings.Width, settings.DashStyle);
     }
     break;
    case DataSeriesStyle.Dot:
     helper.FillRectangle(new SharpDX.RectangleF(x - dotRadius, y - dotRadius, dotRadius * 2f, dotRadius * 2f), stroke, null);
     break;
    case DataSeriesStyle.Cross:
     helper.DrawLine(new SharpDX.Vector2(x - halfWidth, (float)y), new SharpDX.Vector2(x + halfWidth, (float)y), stroke, 2f, LineDashStyle.Solid);
     helper.DrawLine(new SharpDX.Vector2((float)x, y - halfWidth), new SharpDX.Vector2((float)x, y + halfWidth), stroke, 2f, LineDashStyle.Solid);
     break;
    case DataSeriesStyle.Square:
     if (previousValue.HasValue)
     {
      int previousX = helper.GetXPos(index - 1);
      int previousY = helper.GetYPos(previousValue.Value);
      // The step happens halfway between bars; previous x 100 and x 110 give stepWidth 10 and a
      // new level drawn from 105 to 115.
      int stepWidth = x - previousX;
      float stepStart = x - stepWidth * 0.5f;
      float stepEnd = x + stepWidth * 0.5f;
      helper.DrawLine((float)previousX, (float)previousY, stepStart, (float)previousY, stroke, settings.Width, settings.DashStyle);
      helper.DrawLine(stepStart, (float)previousY, stepStart, (float)y, stroke, settings.Width, settings.DashStyle);
      helper.DrawLine(stepStart, (float)y, stepEnd, (float)y, stroke, settings.Width, settings.DashStyle);
     }
     else
     {
      SharpDX.Vector2 end = series.IsValidValueAt(index + 1) ? point : new SharpDX.Vector2(x + halfWidth, (float)y);
      helper.DrawLine(new SharpDX.Vector2(x - halfWidth, (float)y), end, stroke, settings.Width, settings.DashStyle);
     }
     break;
    case DataSeriesStyle.MarkedLine:
     // The marker is 80% of the bar width; a barWidth of 10 gives an 8 by 8 square centred on the
     // point.
     SharpDX.RectangleF marker = new SharpDX.RectangleF(x - halfWidth * 0.8f, y - halfWidth * 0.8f, halfWidth * 1.6f, halfWidth * 1.6f);
     if (previousValue.HasValue)
     {
      SharpDX.Vector2 previousPoint = new SharpDX.Vector2((float)helper.GetXPos(index - 1), (float)helper.GetYPos(previousValue.Value));
      helper.DrawLine(previousPoint, point, stroke, settings.Width, settings.DashStyle);
      if (index == lastBarIndex)
       helper.DrawLine(point, new SharpDX.Vector2(x + halfWidth, (float)y), stroke, settings.Width, settings.DashStyle);
     }
     else
     {
      SharpDX.Vector2 end = series.IsValidValueAt(index + 1) ? point : new SharpDX.Vector2(x + halfWidth, (float)y);
      helper.DrawLine(new SharpDX.Vector2(x - halfWidth, (float)y), end, stroke, settings.Width, settings.DashStyle);
     }
     // The marker is filled after the line so that it is drawn on top.
     helper.FillRectangle(marker, stroke, null);
     break;
    case DataSeriesStyle.Bar:
     // A vertical line from the value down or up to the zero baseline.
     helper.DrawLine(point, new SharpDX.Vector2((float)x, (float)zeroY), stroke, settings.Width, LineDashStyle.Solid);
     break;
    case DataSeriesStyle.Block:
     helper.FillRectangle(new SharpDX.RectangleF(x - halfWidth, y - halfWidth, barWidth, barWidth), stroke, null);
     break;
    }
   }
  }
  /// <summary>
  /// Returns the negative brush only for a valid value below zero when positive/negative colouring
  /// is on; every other case uses the standard brush.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private SharpDX.Direct2D1.Brush GetBrush(int barIndex, RendererHelper helper, DataSeriesRendererSettings settings, DataSeries series)
  {
   if (!series.IsValidValueAt(barIndex))
    return settings.DxBrushStandard;
   if (!settings.UsePositiveNegativeColors)
    return settings.DxBrushStandard;
   double value = series.GetValueAt(barIndex);
   if (value < 0.0)
    return settings.DxBrushNegative;
   return settings.DxBrushStandard;
  }
 }
}
