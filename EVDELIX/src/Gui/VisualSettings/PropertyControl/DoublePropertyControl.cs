/*
 * Edits double and float properties of a visual settings object through text boxes placed in a
 * grid. One shared instance adds a text box per supported property and stores the property in the
 * box's Tag, which is how the handlers find it again. Typed characters are filtered as they
 * arrive, and a comma, period or keypad decimal key inserts the current culture's decimal
 * separator. Pressing Return or leaving the box commits the text through the inherited
 * DoPropertyChange. After a commit or a failed parse, the box shows the property's stored value
 * again.
 */
using System.Windows;
using System.Windows.Input;
using EVDELIX.Gui.VisualSettings;
using Rect = System.Windows.Rect;
using System.Windows.Controls;

using System.Globalization;
using System.Text.RegularExpressions;

namespace EVDELIX.Gui.VisualSettings.PropertyControl
{
    class DoublePropertyControl : PropertyControlBase
    {
        /// <summary>
        /// The lazy creation has no lock, so it assumes access
        /// from the UI thread only.
        /// </summary>
        private static DoublePropertyControl instance;

        public static DoublePropertyControl Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = new DoublePropertyControl();
                }
                return instance;
            }
        }

        private DoublePropertyControl()
        {

        }

        protected override bool onSupportsProperty(VisualSettingsProperty visualProperty)
        {            
            // Float properties are accepted here too; onDoPropertyChange parses them in their own
            // branch.
            return visualProperty.Property.PropertyType == typeof(double) || visualProperty.Property.PropertyType == typeof(float);            
        }

        protected override bool onAddPropertyControl(VisualSettingsProperty visualProperty, Grid grid, ref int top)
        {
            TextBox textBox = null;
            {
                var cur = new TextBox();

                cur.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                cur.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                // The left margin of 350 puts the box in a fixed column. With top at 0, the box
                // sits at 2 and the next control starts at 22 once top is advanced below.
                cur.Margin = new Thickness(350, top+2, 0, 0);
                // onDoPropertyChange reads the property back from the Tag, so the box needs no
                // other link to it.
                cur.Tag = visualProperty;                
                // The value is formatted with the current culture, which is the same culture
                // TryParse uses later, so the text can be parsed back.
                cur.Text = visualProperty.GetValue().ToString();
                cur.Width = 80;

                textBox = cur;
            }

            textBox.KeyDown += new KeyEventHandler(OnTextBoxKeyDownHandler);
            textBox.PreviewTextInput += new TextCompositionEventHandler(OnTextBoxPreviewTextInputHandler);
            textBox.LostFocus += new System.Windows.RoutedEventHandler(OnTextBoxLostFocusHandler);
            // Selecting everything on focus lets new typing replace the old value.
            textBox.GotFocus += delegate(object sender, RoutedEventArgs a)
            {
                (sender as TextBox).SelectAll();
            };

            grid.Children.Add(textBox);

            top += 22;

            return true;
        }

        protected override bool onDoPropertyChange(object sender, VisualSettingsWindow window)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return false;
            }

            var visualProperty = (VisualSettingsProperty)textBox.Tag;
            if (visualProperty == null)
            {
                return false;
            }

            // The double and float branches differ only in the parsed type and the second flag
            // passed to CallPropertyChanged: false for double, true for float.
            if (visualProperty.Property.PropertyType == typeof(double))
            {
                double value;
                if(double.TryParse((string)textBox.Text, out value))
                {
                    visualProperty.SetValue(value);
                    window.CallPropertyChanged(visualProperty.Name, false, false);
                    // The text is rewritten from the stored value, so the box shows what the
                    // property actually holds after SetValue.
                    textBox.Text = visualProperty.GetValue().ToString();

                    return true;
                }
                else
                {
                    // A failed parse warns the user, restores the stored text and returns false.
                    // The LostFocus handler uses that result to keep focus in the box.
                    Dialogs.ShowWarningDialog("", "Convert Error", false, false);
                    textBox.Text = visualProperty.GetValue().ToString();

                    return false;
                }
            }
            
            if (visualProperty.Property.PropertyType == typeof(float))
            {
                float value;
                if (float.TryParse((string)textBox.Text, out value))
                {
                    visualProperty.SetValue(value);
                    window.CallPropertyChanged(visualProperty.Name, true, false);
                    textBox.Text = visualProperty.GetValue().ToString();

                    return true;
                }
                else
                {
                    Dialogs.ShowWarningDialog("", "Convert Error", false, false);
                    textBox.Text = visualProperty.GetValue().ToString();

                    return false;
                }
            }

            // A property of any other type is left unchanged.
            return false;
        }

        void OnTextBoxKeyDownHandler(object sender, KeyEventArgs e)
        {
            // The text filter below rejects a comma, so these keys insert the culture's separator
            // at the caret instead. For example, "1" followed by a period becomes "1," under a
            // culture that uses a comma.
            if (e.Key == Key.OemComma || e.Key == Key.OemPeriod || e.Key == Key.Decimal)
            {
                var selectionIndex = (sender as TextBox).SelectionStart;
                (sender as TextBox).Text = (sender as TextBox).Text.Insert(selectionIndex, CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                (sender as TextBox).SelectionStart = selectionIndex + 1;

                e.Handled = true;
                return;
            }

            // Return commits the value, then selects the text so the next entry replaces it.
            if (e.Key == Key.Return)
            {
                DoPropertyChange(sender);

                var textBox = sender as TextBox;

                textBox.SelectAll();
                textBox.Focus();
            }
        }

        void OnTextBoxPreviewTextInputHandler(object sender, TextCompositionEventArgs e)
        {
            e.Handled = Regex.IsMatch(e.Text, "[^0-9.-]+"); //this is used to disable non-numeric character being entered
        }

        void OnTextBoxLostFocusHandler(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            // On a failed commit, focus is pulled back and the event is handled, so the user stays
            // in the box until the value parses.
            if (DoPropertyChange(sender) == false)
            {
                textBox.SelectAll();
                textBox.Focus();
                e.Handled = true;
            }
        }
    }
}
