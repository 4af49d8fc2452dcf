/*
 * Edits integer-typed visual settings with a text box and, for properties flagged as sliders, a
 * slider next to it. A single shared instance serves every row and keeps no per-row fields; each
 * text box holds its property in Tag, and each slider holds its text box in Tag. Typing updates
 * only the text, while Return, losing focus or releasing the slider writes the parsed value back
 * to the property and notifies the window.
 */
using EVDELIX.Core;
using System;
using System.Drawing.Text;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EVDELIX.Gui.VisualSettings.PropertyControl
{
	internal class IntegerPropertyControl : PropertyControlBase
	{
		/// <summary>
		/// Created lazily on first read of Instance, because the constructor is private.
		/// </summary>
		private static IntegerPropertyControl instance;

		public static IntegerPropertyControl Instance
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				if (instance == null)
				{
					instance = new IntegerPropertyControl();
				}
				return instance;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private IntegerPropertyControl()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool onSupportsProperty(VisualSettingsProperty visualProperty)
		{
			return visualProperty.Property.PropertyType == typeof(int);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool onAddPropertyControl(VisualSettingsProperty visualProperty, Grid grid, ref int top)
		{
			TextBox textBox2 = new TextBox();
			textBox2.HorizontalAlignment = HorizontalAlignment.Left;
			textBox2.VerticalAlignment = VerticalAlignment.Top;
			// The box sits 2 units below the row's top and the slider 4 below it; with top 0 they
			// land at 2 and 4, and the next row starts at 22.
			textBox2.Margin = new Thickness(350.0, top + 2, 0.0, 0.0);
			textBox2.Tag = visualProperty;
			textBox2.Text = visualProperty.GetValue().ToString();
			textBox2.Width = 80.0;
			TextBox textBox = textBox2;

			textBox.KeyDown += OnTextBoxChangedHandler;
			textBox.PreviewTextInput += OnTextBoxCheckHandler;
			// Selecting everything on focus lets a typed number replace the old one instead of
			// being added to it.
			textBox.GotFocus += (sender, e) => (sender as TextBox).SelectAll();
			textBox.LostFocus += OnTextBoxLostFocusHandler;
			grid.Children.Add(textBox);

			if (visualProperty.Slider)
			{
				Slider slider2 = new Slider();
				slider2.HorizontalAlignment = HorizontalAlignment.Left;
				slider2.VerticalAlignment = VerticalAlignment.Top;
				slider2.Margin = new Thickness(440.0, top + 4, 0.0, 0.0);
				slider2.Width = 200.0;
				// The slider points at its text box rather than at the property, so the handlers
				// reach the property through the box's Tag.
				slider2.Tag = textBox;
				slider2.Minimum = visualProperty.RangeMin;
				slider2.Maximum = visualProperty.RangeMax;
				// The unboxing cast holds because onSupportsProperty admits only int properties.
				slider2.Value = (int)visualProperty.GetValue();
				Slider slider = slider2;

				slider.PreviewMouseUp += OnSliderValueChangedHandler;
				slider.PreviewMouseMove += OnSliderValueChangingHandler;
				grid.Children.Add(slider);
			}

			top += 22;
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool onDoPropertyChange(object sender, VisualSettingsWindow window)
		{
			TextBox textBox = sender as TextBox;
			if (textBox == null)
			{
				return false;
			}
			VisualSettingsProperty visualSettingsProperty = (VisualSettingsProperty)textBox.Tag;
			if (visualSettingsProperty == null)
			{
				return false;
			}
			int value;
			if (int.TryParse(textBox.Text, out value))
			{
				visualSettingsProperty.SetValue(value);
				window.CallPropertyChanged(visualSettingsProperty.Name, false, false);
				// Reading the value back shows what the property holds after SetValue, not just
				// what was typed.
				textBox.Text = visualSettingsProperty.GetValue().ToString();
				return true;
			}
			// On text that does not parse, such as "" or "12a", the user is warned and the box
			// reverts to the stored value; returning false makes the lost-focus handler keep focus
			// in the box.
			Dialogs.ShowWarningDialog("", global::EVDELIX.Core.Messages.ValueMustBeWholeNumber, false, false);
			textBox.Text = visualSettingsProperty.GetValue().ToString();
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnSliderValueChangingHandler(object sender, MouseEventArgs e)
		{
			Slider slider = sender as Slider;
			TextBox textBox = (TextBox)slider.Tag;
			if (textBox == null)
			{
				return;
			}
			// While dragging, only the text follows the slider, for example 37.6 becomes "38"; the
			// property is written on mouse-up.
			textBox.Text = Math.Round(slider.Value, 0).ToString();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnSliderValueChangedHandler(object sender, MouseButtonEventArgs e)
		{
			Slider slider = sender as Slider;
			TextBox textBox = (TextBox)slider.Tag;
			if (textBox == null)
			{
				return;
			}
			int value = (int)Math.Round(slider.Value, 0);
			textBox.Text = value.ToString();
			VisualSettingsProperty visualSettingsProperty = (VisualSettingsProperty)textBox.Tag;
			VisualSettingsWindow window = GetWindow(textBox);
			if (visualSettingsProperty == null)
			{
				return;
			}
			if (window == null)
			{
				return;
			}
			visualSettingsProperty.SetValue(value);
			window.CallPropertyChanged(visualSettingsProperty.Name, false, false);
			textBox.Text = visualSettingsProperty.GetValue().ToString();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnTextBoxLostFocusHandler(object sender, RoutedEventArgs e)
		{
			// If the change fails, focus goes back to the box with its text selected, so the user
			// stays in that box.
			if (DoPropertyChange(sender))
			{
				return;
			}
			TextBox textBox = sender as TextBox;
			textBox.SelectAll();
			textBox.Focus();
			e.Handled = true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnTextBoxCheckHandler(object sender, TextCompositionEventArgs e)
		{
			// When the typed text matches the pattern, the input is marked handled and so never
			// reaches the box.
			e.Handled = Regex.IsMatch(e.Text, global::EVDELIX.Common.Constants.RegExDigitsOnly);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnTextBoxChangedHandler(object sender, KeyEventArgs e)
		{
			// Only the Return key commits; other keys go on as normal typing.
			if (e.Key != System.Windows.Input.Key.Return)
			{
				return;
			}
			DoPropertyChange(sender);
			TextBox textBox = sender as TextBox;
			textBox.SelectAll();
			textBox.Focus();
		}
	}
}
