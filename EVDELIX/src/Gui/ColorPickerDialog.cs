/*
 * Wraps a ColorPickerWindow created in the constructor: it forwards the initial and chart colors
 * to it, shows it, and copies its DialogResult back, so callers read the outcome and SelectedColor
 * from this object.
 */
using System.Windows.Media;

namespace EVDELIX.Gui
{
    internal class ColorPickerDialog
    {
        private ColorPickerWindow colorPickerWindow;

        public Color SelectedColor
        {
            get
            {
                // Falls back to black when no window exists.
                if (colorPickerWindow == null) return Colors.Black;
                return colorPickerWindow.SelectedColor;
            }
        }

        public Color InitialColor
        {
            set { if (colorPickerWindow != null) colorPickerWindow.InitialColor = value; }
        }

        public Brush ChartColor
        {
            set { if (colorPickerWindow != null) colorPickerWindow.ChartColor = value; }
        }

        public bool? DialogResult { get; set; }

        public ColorPickerDialog()
        {
            colorPickerWindow = new ColorPickerWindow();
        }

        public void Show()
        {
            while (true)
            {
                // Without a window, returns and leaves DialogResult unchanged.
                if (colorPickerWindow == null)
                {
                    break;
                }

                colorPickerWindow.Show();

                // Read once Show returns, so it holds the window's value at that moment.
                DialogResult = colorPickerWindow.DialogResult;
                return;
            }
        }
    }
}
