/*
 * Edits a TimeSpan setting as three two-digit boxes for hours, minutes and seconds, placed side by
 * side on one row of a settings grid. One shared instance serves every TimeSpan property. The
 * state for each row therefore lives in a LinkedControls object stored in each box's Tag, which
 * maps the boxes to their names and to their property. Pressing Enter or leaving a box calls the
 * base DoPropertyChange. onDoPropertyChange parses and clamps the edited box, and when the three
 * boxes form a valid time it writes the new TimeSpan to the property, notifies the window and
 * shows the stored value again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;


namespace EVDELIX.Gui.VisualSettings.PropertyControl
{
    internal class TimeSpanPropertyControl : PropertyControlBase
    {
        #region Private members

        /// <summary>
        /// Created on the first read of Instance and reused after that; it holds no state for any
        /// single property.
        /// </summary>
        private static TimeSpanPropertyControl instance;

        private TimeSpanPropertyControl()
        {
        }

        #endregion
        
        /// <summary>
        ///     Gibt die Singleton Instanz zurück.
        /// </summary>
        public static TimeSpanPropertyControl Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TimeSpanPropertyControl();
                }
                
                return instance;
            }
        }

        /// <summary>
        ///     Prüft ob die Eigenschaft von dieser Klasse unterstützt wird.
        /// </summary>
        /// <param name="visualProperty">Die VisualSettingsProperty</param>
        protected override bool onSupportsProperty(VisualSettingsProperty visualProperty)
        {
            // Only properties whose declared type is exactly TimeSpan are claimed, so a nullable
            // TimeSpan does not match this comparison.
            return visualProperty.Property.PropertyType == typeof (TimeSpan);
        }

        /// <summary>
        ///     Fügt das jeweilige Control für die Eigenschaft zum Grid hinzu.
        /// </summary>
        /// <param name="visualProperty">Die VisualSettingsProperty.</param>
        /// <param name="grid">Das Grid</param>
        /// <param name="top">Die aktuelle Position</param>
        protected override bool onAddPropertyControl(VisualSettingsProperty visualProperty, Grid grid, ref int top)
        {
            // The cast relies on the type check in onSupportsProperty. Only the Hours, Minutes and
            // Seconds parts are shown, so any Days part of the value is not displayed.
            var time = (TimeSpan) visualProperty.GetValue();

            LinkedControls linkedControls;
            
            linkedControls = new LinkedControls(visualProperty);

            // The three boxes sit 23 pixels apart (350, 373, 396), each 22 wide and 2 pixels below
            // the row's top. MaxLength 2 matches the two-digit "00" format.
            TextBox textBox = new TextBox
                              {
                                  HorizontalAlignment = HorizontalAlignment.Left,
                                  VerticalAlignment = VerticalAlignment.Top,
                                  Margin = new Thickness(350, top + 2, 0, 0),
                                  Padding = new Thickness(1, 2, 0, 2),
                                  Tag = linkedControls,
                                  Text = time.Hours.ToString("00"),
                                  Width = 22,
                                  MaxLength = 2
                              };

            // Selecting all on focus lets typed digits replace the current two digits, which
            // MaxLength would otherwise block.
            textBox.GotFocus += (s, args) => (s as TextBox).SelectAll();
            textBox.LostFocus += OnTextBoxLostFocusHandler;
            textBox.KeyDown += OnTextBoxKeyDownHandler;
            // The registered names are the keys that onDoPropertyChange and the Enter handler use
            // to find each box and to pick its upper limit.
            linkedControls.AddControl(textBox, "txtHours");

            grid.Children.Add(textBox);

            TextBox txtMinute = new TextBox
                                {
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    VerticalAlignment = VerticalAlignment.Top,
                                    Margin = new Thickness(373, top + 2, 0, 0),
                                    Padding = new Thickness(1, 2, 0, 2),
                                    Tag = linkedControls,
                                    Text = time.Minutes.ToString("00"),
                                    Width = 22,
                                    MaxLength = 2
                                };

            txtMinute.GotFocus += (s, args) => (s as TextBox).SelectAll();
            txtMinute.LostFocus += OnTextBoxLostFocusHandler;
            txtMinute.KeyDown += OnTextBoxKeyDownHandler;
            linkedControls.AddControl(txtMinute, "txtMinutes");

            grid.Children.Add(txtMinute);

            TextBox txtSecond = new TextBox
                                {
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    VerticalAlignment = VerticalAlignment.Top,
                                    Margin = new Thickness(396, top + 2, 0, 0),
                                    Padding = new Thickness(1, 2, 0, 2),
                                    Tag = linkedControls,
                                    Text = time.Seconds.ToString("00"),
                                    Width = 22,
                                    MaxLength = 2
                                };

            txtSecond.GotFocus += (s, args) => (s as TextBox).SelectAll();
            txtSecond.LostFocus += OnTextBoxLostFocusHandler;
            txtSecond.KeyDown += OnTextBoxKeyDownHandler;
            linkedControls.AddControl(txtSecond, "txtSeconds");

            grid.Children.Add(txtSecond);



            // Moves the caller's row position down by one row, so the next property control is
            // placed below this one.
            top += 22;

            return true;
        }

        /// <summary>
        ///     Führt den PropertyChange aus.
        /// </summary>
        /// <param name="sender">Das Eingabefeld.</param>
        /// <param name="window">Das VisualSettingsWindow.</param>
        protected override bool onDoPropertyChange(object sender, VisualSettingsWindow window)
        {
            var txt = sender as TextBox;
            // Without a TextBox sender and a LinkedControls Tag, nothing is changed and false is
            // returned.
            if (txt == null) return false;
            var linkedControls = (LinkedControls) txt.Tag;
            if (linkedControls == null) return false;
            var visualProperty = (VisualSettingsProperty) linkedControls.VisualProperty;
            var controlTypeName = (string) linkedControls.GetControlTypeName(txt);

            int defaultNumber, holdNumber;

            defaultNumber = 0;
            // Text that is not a number, such as "ab", shows a warning and returns false, leaving
            // the box text as typed.
            if (!int.TryParse(txt.Text, out defaultNumber))
            {
                Dialogs.ShowWarningDialog("", Resources.GetResource("AlertDialog.Validation.INVALIDTIME"), false, false);
                return false;
            }

            // Clamping example: "30" in the hours box gives Min(30, 23) = 23 and Max(0, 23) = 23,
            // shown as "23". "-5" in the minutes box gives Min(-5, 59) = -5, then Max(0, -5) = 0,
            // shown as "00". A box with any other name is limited to 0.
            int maxNumber;
            if (controlTypeName.IsIn("txtMinutes", "txtSeconds")) maxNumber = 59;
            else if (controlTypeName == "txtHours") maxNumber = 23;
            else maxNumber = 0;

            holdNumber = Math.Min(defaultNumber, maxNumber);
            defaultNumber = Math.Max(0, holdNumber);
            txt.Text = defaultNumber.ToString("00");

            // The clamped text has already been written back, so even without a property the box
            // shows a valid two-digit number.
            if (visualProperty == null) return false;

            var txtHours = linkedControls.FindControl("txtHours") as TextBox;
            var txtMinutes = linkedControls.FindControl("txtMinutes") as TextBox;
            var txtSeconds = linkedControls.FindControl("txtSeconds") as TextBox;

            // All three boxes are needed to build the time. If one cannot be found, false is
            // returned after clamping.
            if (txtHours != null && txtMinutes != null && txtSeconds != null)
            {
                string timeString;
                // The three texts are joined through a format resource and checked with
                // ValidateUtil.IsTime before they are converted. If the check fails, false is
                // returned and the property keeps its old value.
                if (ValidateUtil.IsTime(timeString = String.Format(Resources.GetResource("Gui.VisualSettings.PropertyControl.TimeSpanPropertyControl.Format"),  txtHours.Text, txtMinutes.Text, txtSeconds.Text)))
                {
                    var hours = Convert.ToInt32(txtHours.Text);
                    var minutes = Convert.ToInt32(txtMinutes.Text);
                    var seconds = Convert.ToInt32(txtSeconds.Text);

                    var newTime = new TimeSpan(hours, minutes, seconds);
                    visualProperty.SetValue(newTime);
                    window.CallPropertyChanged(visualProperty.Name, false, false);

                    // Reads the value back and shows it, so the boxes display what the property
                    // holds after the set, not only what was typed.
                    var time = (TimeSpan) visualProperty.GetValue();
                    txtHours.Text = time.Hours.ToString("00");
                    txtMinutes.Text = time.Minutes.ToString("00");
                    txtSeconds.Text = time.Seconds.ToString("00");
                    return true;
                }
            }

            return false;
        }

        private string FormatTime(TimeSpan time)
        {
            return String.Format(Resources.GetResource("Gui.VisualSettings.PropertyControl.TimeSpanPropertyControl.BigFormat"), time.Hours, time.Minutes, time.Seconds);
        }

        #region
        /// <summary>
        ///     Event wird ausgelöst wenn eine Taste gedrückt wird.
        /// </summary>
        /// <param name="sender">Das TextBox-Control.</param>
        /// <param name="e">KeyEventArgs</param>
        private void OnTextBoxKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Only Enter is acted on; every other key reaches the box unchanged.
            if (e.Key != Key.Return) return;

            // The change is attempted first, and focus then moves on whether or not it succeeded:
            // hours to minutes, minutes to seconds, and seconds back to hours, so Enter cycles
            // within the row.
            DoPropertyChange(sender);

            var linkedControls = (sender as TextBox).Tag as LinkedControls;
            if (linkedControls == null) return;
            var controlTypeName = (string) linkedControls.GetControlTypeName(sender as TextBox);

            if (controlTypeName == "txtHours")
            {
                var txtMinutes = linkedControls.FindControl("txtMinutes") as TextBox;
                if (txtMinutes != null) txtMinutes.Focus();
            }
            else if (controlTypeName == "txtMinutes")
            {
                var txtSeconds = linkedControls.FindControl("txtSeconds") as TextBox;
                if (txtSeconds != null) txtSeconds.Focus();
            }
            else if (controlTypeName == "txtSeconds")
            {
                var txtHours = linkedControls.FindControl("txtHours") as TextBox;
                if (txtHours != null) txtHours.Focus();
            }
            else
            {
                // A box with an unknown name passes focus to the next element through WindowUtil.
                WindowUtil.FocusToNextElement(null);
            }
        }

        /// <summary>
        ///     Event wird ausgelöst wenn das TextBox-Control den Fokus verliert.
        /// </summary>
        /// <param name="sender">Das Eingabefeld.</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnTextBoxLostFocusHandler(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;

            // When the change succeeds, focus leaves normally. Otherwise the text is selected
            // again, focus is returned to the box and the event is marked handled, which keeps the
            // user in the box until the input is accepted.
            if (DoPropertyChange(sender)) return;

            textBox.SelectAll();
            textBox.Focus();
            e.Handled = true;
        }
        #endregion
    }
}
