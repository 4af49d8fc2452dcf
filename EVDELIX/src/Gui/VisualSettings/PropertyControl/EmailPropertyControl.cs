/*
 * Edits string settings marked as email addresses in the visual settings window. It adds a text
 * box for each such property, and it saves the text when Return is pressed or when focus is about
 * to leave. onDoPropertyChange accepts empty text or text that ValidateUtil.IsEmailAddress
 * accepts, writes it to the property, tells the window, and shows the stored value back in the
 * box. Rejected text opens an error message, and focus stays in the box. Instance hands out one
 * shared object, so every box it creates uses the same handlers and the same isShowingError flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EVDELIX.Util;
using VisualSettingsProperty = EVDELIX.Gui.VisualSettings.VisualSettingsProperty;
using VisualSettingsExtendedType = EVDELIX.Gui.VisualSettings.VisualSettingsExtendedType;
using VisualSettingsWindow = EVDELIX.Gui.VisualSettings.VisualSettingsWindow;

namespace EVDELIX.Gui.VisualSettings.PropertyControl
{
    sealed class EmailPropertyControl : PropertyControlBase
    {
        /// <summary>
        /// Built on the first read of Instance and cast back to EmailPropertyControl there.
        /// </summary>
        static object instance;

        /// <summary>
        /// Set while the invalid address message is open. The message takes the focus, which
        /// would otherwise run the check again and open the message once more.
        /// </summary>
        bool isShowingError;

        #region Properties

        public static EmailPropertyControl Instance
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Later reads return the object made here, so all boxes share one control.
                if (instance == null)
                    instance = new EmailPropertyControl();
                return (EmailPropertyControl)instance;
            }
        }

        #endregion

        #region Private Methods

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        EmailPropertyControl() : base() { }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool onSupportsProperty(VisualSettingsProperty visualProperty)
        {
            // Both tests must pass: the property must be tagged Email and also be typed string,
            // since the box reads and writes plain text.
            return visualProperty.ExtendedType == VisualSettingsExtendedType.Email
                    && visualProperty.Property.PropertyType == typeof(string);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool onAddPropertyControl(VisualSettingsProperty visualProperty, Grid grid, ref int top)
        {
            // Tag carries the property, so the handlers can find it from the sender alone. The
            // left margin of 350 places the box in the value column.
            TextBox textBox = new TextBox
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(350, top + 2, 0, 0),
                Tag = visualProperty,
                Text = visualProperty.GetValue().ToString(),
                Width = 300
            };

            textBox.KeyDown += EmailPropertyChanged;
            textBox.PreviewLostKeyboardFocus += EmailPropertyLostFocus;

            textBox.GotFocus += (sender, e) => {
                TextBox box = sender as TextBox;
                box.SelectAll();
            };

            grid.Children.Add(textBox);

            // Moves the row down for the next control; with top at 0 this box sits at 2 and the
            // next row starts at 22.
            top += 22;
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool onDoPropertyChange(object sender, VisualSettingsWindow window)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                // Tag was set to the property when the box was added.
                VisualSettingsProperty visualProperty = (VisualSettingsProperty)textBox.Tag;
                if (visualProperty != null)
                {
                    // Empty text passes without the address check, so an address can be cleared.
                    if (String.IsNullOrEmpty(textBox.Text) || ValidateUtil.IsEmailAddress(textBox.Text))
                    {
                        visualProperty.SetValue(textBox.Text);
                        window.CallPropertyChanged(visualProperty.Name, false, false);
                        // Reloads the box from the property, so it shows what was actually stored.
                        textBox.Text = visualProperty.GetValue().ToString();
                        return true;
                    }

                    isShowingError = true;
                    NinjaTrader.Gui.NTMessageBox.Show(window, EVDELIX.Common.Constants.EMAIL_VALIDATE, EVDELIX.Common.Constants.MSG_EMAIL_FAIL, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    isShowingError = false;
                    return false;
                }
            }
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void EmailPropertyChanged(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // After Return, the whole text is selected and focus is kept, so the value can be
                // typed over at once.
                DoPropertyChange(sender);
                TextBox box = sender as TextBox;
                box.SelectAll();
                box.Focus();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void EmailPropertyLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Runs before focus actually leaves, so a failed save can still keep the caret in this
            // box. Focus that moves to the open error message is let go.
            if (isShowingError)
                return;
            // Marking the event handled cancels the focus move, so the rejected text stays
            // selected for correction.
            if (!DoPropertyChange(sender))
            {
                TextBox box = sender as TextBox;
                box.SelectAll();
                box.Focus();
                e.Handled = true;
            }
        }

        #endregion
    }
}
