/*
 * Builds and handles a time-of-day editor for DateTime settings marked as a time, using three
 * two-digit text boxes for hours, minutes and seconds on one grid row. One LinkedControls object
 * per row is stored in each box's Tag, so the shared handlers on the single instance can find that
 * row's property and sibling boxes. Pressing Return or leaving a box clamps the typed number into
 * its range and rebuilds a DateTime from all three boxes. It then writes the property, notifies
 * the window and re-reads the value into the boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Gui.VisualSettings.PropertyControl
{
    internal class TimePropertyControl : PropertyControlBase
    {
        private static TimePropertyControl instance;
        /// <summary>
        /// Created on first access and reused afterwards; per-row state lives in each row's
        /// LinkedControls, not in this object.
        /// </summary>
        public static TimePropertyControl Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TimePropertyControl();
                }
                return instance;
            }
        }
        private TimePropertyControl() { }

        /// <summary>
        /// Both conditions must hold: a DateTime property without the Time extended type, or a
        /// Time-marked property of another type, is not handled here.
        /// </summary>
        protected override bool onSupportsProperty(VisualSettingsProperty visualProperty)
        {
            return visualProperty.ExtendedType == VisualSettingsExtendedType.Time &&
                   visualProperty.Property.PropertyType == typeof(DateTime);
        }

        protected override bool onAddPropertyControl(VisualSettingsProperty visualProperty, Grid grid, ref int top)
        {
            // The cast expects the current value to be a non-null DateTime, which the support
            // check above establishes for the property type.
            DateTime value = (DateTime)visualProperty.GetValue();

            LinkedControls controls = new LinkedControls(visualProperty);

            // The boxes sit at x 350, 373 and 396: each is 22 wide with a 1-unit gap, so hours,
            // minutes and seconds line up side by side on the same row.
            TextBox hoursTextBox = new TextBox
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(350, top + 2, 0, 0),
                Padding = new Thickness(1, 2, 0, 2),
                Tag = controls,
                Text = value.Hour.ToString("D2"),
                Width = 22,
                MaxLength = 2,
            };
            hoursTextBox.KeyDown += OnTextBoxKeyDownHandler;
            hoursTextBox.LostFocus += OnTextBoxLostFocusHandler;
            // Selecting all on focus lets a new two-digit value replace the old one without
            // deleting it first.
            hoursTextBox.GotFocus += (sender, e) => ((TextBox)sender).SelectAll();
            controls.AddControl(hoursTextBox, "HoursTextBox");
            grid.Children.Add(hoursTextBox);

            TextBox minutesTextBox = new TextBox
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(373, top + 2, 0, 0),
                Padding = new Thickness(1, 2, 0, 2),
                Tag = controls,
                Text = value.Minute.ToString("D2"),
                Width = 22,
                MaxLength = 2,
            };
            minutesTextBox.KeyDown += OnTextBoxKeyDownHandler;
            minutesTextBox.LostFocus += OnTextBoxLostFocusHandler;
            minutesTextBox.GotFocus += (sender, e) => ((TextBox)sender).SelectAll();
            controls.AddControl(minutesTextBox, "MinutesTextBox");
            grid.Children.Add(minutesTextBox);

            TextBox secondsTextBox = new TextBox
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(396, top + 2, 0, 0),
                Padding = new Thickness(1, 2, 0, 2),
                Tag = controls,
                Text = value.Second.ToString("D2"),
                Width = 22,
                MaxLength = 2,
            };
            secondsTextBox.KeyDown += OnTextBoxKeyDownHandler;
            secondsTextBox.LostFocus += OnTextBoxLostFocusHandler;
            secondsTextBox.GotFocus += (sender, e) => ((TextBox)sender).SelectAll();
            controls.AddControl(secondsTextBox, "SecondsTextBox");
            grid.Children.Add(secondsTextBox);

            // Advances the shared layout offset by one row height so the next property control is
            // placed below these boxes.
            top += 22;

            return true;
        }

        protected override bool onDoPropertyChange(object sender, VisualSettingsWindow window)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
            {
                return false;
            }
            // The Tag was set to the row's LinkedControls when the boxes were created, which is
            // how a shared handler finds the right property and siblings.
            LinkedControls controls = (LinkedControls)textBox.Tag;
            if (controls == null)
            {
                return false;
            }
            VisualSettingsProperty visualProperty = (VisualSettingsProperty)controls.VisualProperty;
            string controlName = controls.GetControlTypeName(textBox);

            int value = 0;
            // On a non-number the text is left as typed and false is returned, so the lost-focus
            // handler puts the user back in the box.
            if (!int.TryParse(textBox.Text, out value))
            {
                Dialogs.ShowWarningDialog("", "Please enter a valid number.", false, false);
                return false;
            }

            int minValue = 0;
            int maxValue;
            if (controlName.IsIn("MinutesTextBox", "SecondsTextBox"))
            {
                maxValue = 59;
            }
            else if (controlName == "HoursTextBox")
            {
                maxValue = 23;
            }
            else
            {
                maxValue = 0;
            }
            // Clamps into the box's range, e.g. hours "30" becomes 23, minutes "-5" becomes 0, and
            // a box with any other name is forced to 0; the clamped value is written back
            // zero-padded, e.g. 7 as "07".
            value = Math.Max(minValue, Math.Min(value, maxValue));
            textBox.Text = value.ToString("D2");

            if (visualProperty == null)
            {
                return false;
            }

            TextBox hoursTextBox = controls.FindControl("HoursTextBox") as TextBox;
            TextBox minutesTextBox = controls.FindControl("MinutesTextBox") as TextBox;
            TextBox secondsTextBox = controls.FindControl("SecondsTextBox") as TextBox;
            if (hoursTextBox == null || minutesTextBox == null || secondsTextBox == null)
            {
                return false;
            }

            // Joins the three boxes as "HH:MM:SS", e.g. "09:05:30", and stops without changing the
            // property if that string fails the time check.
            string timeText = string.Format("{0}:{1}:{2}", hoursTextBox.Text, minutesTextBox.Text, secondsTextBox.Text);
            if (!ValidateUtil.IsTime(timeText))
            {
                return false;
            }

            // Only the time of day is kept; the date part is fixed at 1 January of year 1, so any
            // date in the previous value is not carried over.
            DateTime time = new DateTime(1, 1, 1, Convert.ToInt32(hoursTextBox.Text), Convert.ToInt32(minutesTextBox.Text), Convert.ToInt32(secondsTextBox.Text));

            visualProperty.SetValue(time);
            window.CallPropertyChanged(visualProperty.Name, false, false);

            // Reads the value back after setting and notifying so the boxes show what the property
            // actually holds afterwards, not only what was typed.
            time = (DateTime)visualProperty.GetValue();
            hoursTextBox.Text = time.Hour.ToString("D2");
            minutesTextBox.Text = time.Minute.ToString("D2");
            secondsTextBox.Text = time.Second.ToString("D2");

            return true;
        }

        /// <summary>
        /// Produces "HH:mm:ss" with two-digit fields, e.g. 9:05:30 becomes "09:05:30".
        /// </summary>
        private string FormatTime(DateTime time)
        {
            return $"{time.Hour:D2}:{time.Minute:D2}:{time.Second:D2}";
        }

        private void OnTextBoxKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }

            // Applies the edit first, so focus moves on even when the change was rejected.
            DoPropertyChange(sender);

            LinkedControls controls = (LinkedControls)(sender as TextBox)?.Tag;
            if (controls == null)
            {
                return;
            }
            string controlName = controls.GetControlTypeName(sender as TextBox);

            // Return cycles focus hours to minutes to seconds and back to hours; focusing the next
            // box also fires this box's LostFocus handler.
            if (controlName == "HoursTextBox")
            {
                TextBox minutesTextBox = controls.FindControl("MinutesTextBox") as TextBox;
                if (minutesTextBox != null)
                {
                    minutesTextBox.Focus();
                }
            }
            else if (controlName == "MinutesTextBox")
            {
                TextBox secondsTextBox = controls.FindControl("SecondsTextBox") as TextBox;
                if (secondsTextBox != null)
                {
                    secondsTextBox.Focus();
                }
            }
            else if (controlName == "SecondsTextBox")
            {
                TextBox hoursTextBox = controls.FindControl("HoursTextBox") as TextBox;
                if (hoursTextBox != null)
                {
                    hoursTextBox.Focus();
                }
            }
            else
            {
                WindowUtil.FocusToNextElement(null);
            }
        }

        private void OnTextBoxLostFocusHandler(object sender, RoutedEventArgs e)
        {
            // When the change is not applied, the text is reselected and focus is pulled back so
            // the user must correct the entry before moving on.
            if (!DoPropertyChange(sender))
            {
                TextBox textBox = sender as TextBox;
                textBox.SelectAll();
                textBox.Focus();
                e.Handled = true;
            }
        }
    }
}
