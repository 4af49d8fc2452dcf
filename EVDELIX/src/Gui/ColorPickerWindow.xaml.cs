/*
 * Paints a 256 by 256 picking square for the hue of InitialColor, which defaults to opaque red.
 * OnRender draws one left-to-right gradient line per pixel row. Each line runs from S 0 to S 255,
 * and B falls from 255 on the top row to 0 on the bottom row.
 */
using System.Windows.Controls;
using System.Windows.Media;
using EVDELIX.Drawing;

using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Cursors = System.Windows.Input.Cursors;
using Pen = System.Windows.Media.Pen;
using Point = System.Windows.Point;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

using EVDELIX.Gui;

namespace EVDELIX.Gui
{
    internal class ColorPickerPanel : Grid
    {
        private Color initialColor = Color.FromArgb(255, 255, 0, 0);
        public Color InitialColor { get { return initialColor; } set { initialColor = value; } }

        public ColorPickerPanel()
        {
            Width = 256;
            Height = 256;
            Cursor = Cursors.Hand;
            // Aliased edges keep each one-pixel line from blending into the rows next to it.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            HSBColor hsb = HSBColor.FromColor(InitialColor);
            HSBColor hsbStart = new HSBColor(hsb.H, 0, 255);
            HSBColor hsbEnd = new HSBColor(hsb.H, 255, 255);
            LinearGradientBrush brush;

            // A byte is always below 256, so the loop stops at 254 and the last row is drawn after
            // it. For example, y = 0 gives B 255 on row 1, and y = 254 gives B 1 on row 255.
            for (byte y = 0; y < 255; y++)
            {
                hsbStart.B = 255 - y;
                hsbEnd.B = 255 - y;

                brush = new LinearGradientBrush(hsbStart.Color, hsbEnd.Color, new Point(0, 0), new Point(1, 0));
                drawingContext.DrawLine(new Pen(brush, 1), new Point(0, y + 1), new Point(Width, y + 1));
            }

            hsbStart.B = 0;
            hsbEnd.B = 0;

            brush = new LinearGradientBrush(hsbStart.Color, hsbEnd.Color, new Point(0, 0), new Point(1, 0));
            drawingContext.DrawLine(new Pen(brush, 1), new Point(0, 256), new Point(Width, 256));
        }
    }
}
