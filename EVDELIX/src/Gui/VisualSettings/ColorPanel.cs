/*
 * A Grid that renders as a rectangle filled with the Color brush and outlined by a one-unit pen
 * whose brush comes from application resources at construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EVDELIX.Gui.VisualSettings
{
	internal class ColorPanel : Grid
	{
		private SolidColorBrush textBrush;

		public Brush Color { get; set; }

		public Label LinkedLabel { get; set; }

		public ColorPanel()
		{
			// Aliased edges keep the one-unit outline sharp.
			RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
			// Null if the resource is missing or not a SolidColorBrush.
			textBrush = (Application.Current.TryFindResource(31564) as SolidColorBrush);
			Cursor = System.Windows.Input.Cursors.Hand;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			Pen pen = new Pen(textBrush, 1.0);
			drawingContext.DrawRectangle(Color, pen, new Rect(0.0, 0.0, base.Width, base.Height));
		}
	}
}
