/*
 * Edits hotkey settings as text: it accepts only properties marked as hotkeys whose type is
 * string, and adds a text box to the settings grid for each one. An edit is committed when Enter
 * is pressed or when focus is about to leave the box. A commit checks the text with
 * ValidateUtil.IsHotKey, stores it, notifies the window and redisplays the stored value. A
 * rejected commit keeps focus in the box with its text selected. One shared instance is created
 * lazily.
 */
using EVDELIX.Util;
using NinjaTrader.Gui;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EVDELIX.Gui.VisualSettings.PropertyControl
{
    internal class HotKeyPropertyControl : PropertyControlBase
    {
        private static HotKeyPropertyControl instance;

        /// <summary>
        /// Every caller gets the same object, so the handlers keep no per-box state; each box's Tag
        /// tells them which setting it edits.
        /// </summary>
        public static HotKeyPropertyControl Instance
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                if (instance == null)
                {
                    instance = new HotKeyPropertyControl();
                }

                return instance;
            }
        }

        /// <summary>
        /// Being private, the constructor leaves Instance as the only way to get the control.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private HotKeyPropertyControl()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool onSupportsProperty(VisualSettingsProperty visualProperty)
        {
            // Both checks must hold: the setting is marked as a hotkey and the underlying property
            // is a string holding the key gesture.
            return visualProperty.ExtendedType == VisualSettingsExtendedType.HotKey
                && ((PropertyInfo)visualProperty.Property).PropertyType == typeof(string);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool onAddPropertyControl(VisualSettingsProperty visualProperty, Grid grid, ref int top)
        {
            var textBox = new TextBox()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(350, top + 2, 0, 0),
                Tag = visualProperty,
                Text = visualProperty.GetValue().ToString(),
                Width = 300
            };

            textBox.KeyDown += new KeyEventHandler(OnTextBoxKeyDownHandler);
            textBox.PreviewLostKeyboardFocus += new KeyboardFocusChangedEventHandler(OnTextBoxLostFocusHandler);
            // Selecting everything on focus lets typing replace the whole key gesture.
            textBox.GotFocus += delegate (object sender, RoutedEventArgs a) { ((TextBox)sender).SelectAll(); };

            grid.Children.Add(textBox);

            top += 22;
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool onDoPropertyChange(object sender, VisualSettingsWindow window)
        {
            TextBox textBox = sender as TextBox;

            if (textBox == null)
            {
                return false;
            }

            VisualSettingsProperty visualProperty = (VisualSettingsProperty)textBox.Tag;

            if (visualProperty == null)
            {
                return false;
            }

            // Invalid text shows a message and returns false, and the stored value is not changed.
            if (ValidateUtil.IsHotKey(textBox.Text) == false)
            {
                NTMessageBox.Show(
                    window,
                    NinjaTrader.Core.Globals.GetResourceString(EVDELIX.Util.Resource.InvalidValueMessage),
                    NinjaTrader.Core.Globals.GetResourceString(EVDELIX.Util.Resource.GuiFormatPropertyName),
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);

                return false;
            }

            visualProperty.SetValue(textBox.Text);

            window.CallPropertyChanged(
                (string)visualProperty.Name,
                false,
                false);

            // After a successful commit the box shows the value as read back from the property,
            // not the raw typed text.
            textBox.Text = visualProperty.GetValue().ToString();

            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnTextBoxKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Only Enter commits; other keys edit the text normally.
            if (e.Key != Key.Return)
            {
                return;
            }

            DoPropertyChange(sender);

            TextBox textBox = sender as TextBox;

            // Commit by Enter keeps the box focused and selected, so another gesture can be typed
            // at once.
            textBox.SelectAll();
            textBox.Focus();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnTextBoxLostFocusHandler(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When the commit succeeds, focus is allowed to move on.
            if (DoPropertyChange(sender))
            {
                return;
            }

            TextBox textBox = sender as TextBox;

            textBox.SelectAll();
            textBox.Focus();
            // Handling the preview event cancels the focus change, so the user cannot leave the
            // box while its text is rejected.
            e.Handled = true;
        }
    }
}
