/*
 * Paints a 30 by 256 vertical hue strip at full S and B. It draws one solid line per pixel row,
 * with H falling from 255 on row 1 to 0 on the bottom row, 256.
 */
using System.Windows.Controls;
using System.Windows.Media;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Cursors = System.Windows.Input.Cursors;
using EVDELIX.Drawing;
using Pen = System.Windows.Media.Pen;
using Point = System.Windows.Point;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

using EVDELIX.Gui;

namespace EVDELIX.Gui
{
    internal class ColorSpectrumPanel : Grid
    {
        public ColorSpectrumPanel()
        {
            Width = 30;
            Height = 256;
            Cursor = Cursors.Hand;
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            HSBColor hsb = new HSBColor(0, 255, 255);

            // A byte loop cannot reach 256, so it covers H 255 down to 1 on rows 1 to 255. Row 256
            // is drawn separately afterwards with H 0.
            for (byte y = 0; y < 255; y++)
            {
                hsb.H = 255 - y;
                drawingContext.DrawLine(new Pen(new SolidColorBrush(hsb.Color), 1), new Point(0, y + 1), new Point(Width, y + 1));
            }

            hsb.H = 0;
            drawingContext.DrawLine(new Pen(new SolidColorBrush(hsb.Color), 1), new Point(0, 256), new Point(Width, 256));
        }
    }
}
