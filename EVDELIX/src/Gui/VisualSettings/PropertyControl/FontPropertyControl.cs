/*
 * Builds a row of WPF editors for a SimpleFont property in a visual settings grid: a family combo
 * box, a size combo box, and bold and italic check boxes. onSupportsProperty accepts a property
 * only when its extended type is Font and its type is SimpleFont. onAddPropertyControl then places
 * the four editors at fixed left margins on the row given by top and moves top down one row. Each
 * editor keeps the property in its Tag, so the one shared instance can serve many rows. Each
 * handler reads the current font, changes one field, stores it with SetValue and notifies the
 * owning window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EVDELIX.Util.Comparer;
using NinjaTrader.Gui.Tools;

namespace EVDELIX.Gui.VisualSettings.PropertyControl
{
	/// <summary>
	/// A PropertyControl to edit font properties
	/// </summary>
	internal class FontPropertyControl : PropertyControlBase
	{
		/// <summary>
		/// The lazy creation is not locked, so the first access
		/// is expected on the UI thread.
		/// </summary>
		private static FontPropertyControl instance;

		/// <summary>
		/// A single instance of this PropertyControl
		/// </summary>
		public static FontPropertyControl Instance
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				// The first call creates the instance and every later call returns that same
				// object.
				if (instance == null)
					instance = new FontPropertyControl();

				return instance;
			}
		}

		/// <summary>
		/// Initializes a new instance of the FontPropertyControl
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private FontPropertyControl()
		{
		}

		/// <summary>
		/// Determines if this PropertyControl supports the specified property
		/// </summary>
		/// <param name="visualProperty"></param>
		/// <returns></returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override bool onSupportsProperty(VisualSettingsProperty visualProperty)
		{
			// Both tests must pass, so a Font-tagged property of another type is rejected and the
			// SimpleFont casts below only see properties declared as SimpleFont.
			return visualProperty.ExtendedType == VisualSettingsExtendedType.Font && (visualProperty.Property.PropertyType == typeof(SimpleFont));
		}

		/// <summary>
		/// Adds the PropertyControl to the supplied container
		/// </summary>
		/// <param name="visualProperty"></param>
		/// <param name="grid"></param>
		/// <param name="top"></param>
		/// <returns></returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override bool onAddPropertyControl(VisualSettingsProperty visualProperty, Grid grid, ref int top)
		{
			#region Initialize Labels, Buttons & Checkbox

			List<System.Windows.Media.FontFamily> fonts = System.Windows.Media.Fonts.SystemFontFamilies.ToList<System.Windows.Media.FontFamily>();
			// The system families are copied into a list and sorted with FontFamilyComparer, so
			// the drop-down order is whatever that comparer defines.
			fonts.Sort(new FontFamilyComparer() as IComparer<System.Windows.Media.FontFamily>);

			ComboBox fontFamilies = new ComboBox();
			fontFamilies.HorizontalAlignment = HorizontalAlignment.Left;
			fontFamilies.VerticalAlignment = VerticalAlignment.Top;
			// The columns sit at 350, 485, 550 and 600 pixels; with widths 130 and 60 this leaves
			// 5-pixel gaps (350+130=480 to 485, 485+60=545 to 550), and top + 2 aligns the
			// controls with the current row.
			fontFamilies.Margin = new System.Windows.Thickness(350, top + 2, 0, 0);
			// The Tag carries the edited property to the handlers, because this shared instance
			// keeps no per-row state.
			fontFamilies.Tag = visualProperty;
			fontFamilies.Width = 130;
			fontFamilies.ItemsSource = fonts;
			fontFamilies.SelectedItem = ((SimpleFont)visualProperty.GetValue()).Family;

			ComboBox fontSizes = new ComboBox();
			fontSizes.HorizontalAlignment = HorizontalAlignment.Left;
			fontSizes.VerticalAlignment = VerticalAlignment.Top;
			fontSizes.Margin = new System.Windows.Thickness(485, top + 2, 0, 0);
			fontSizes.Tag = visualProperty;
			fontSizes.Width = 60;

			// Adds 64 entries, from 7 to 70, each formatted with a trailing space, e.g. size 12
			// becomes "12 ".
			for (int size = 7; size <= 70; ++size)
				fontSizes.Items.Add(size + " ");

			// The size is cut to an int and formatted like the items so the string matches an
			// entry, e.g. 12.7 gives "12 "; a size outside 7–70 matches no entry.
			fontSizes.SelectedItem = (int)((SimpleFont)visualProperty.GetValue()).Size + " ";

			CheckBox boldToggle = new CheckBox();
			boldToggle.HorizontalAlignment = HorizontalAlignment.Left;
			boldToggle.VerticalAlignment = VerticalAlignment.Top;
			boldToggle.Margin = new System.Windows.Thickness(550, top + 3, 0, 0);
			boldToggle.Tag = visualProperty;
			boldToggle.IsChecked = ((SimpleFont)visualProperty.GetValue()).Bold;
			boldToggle.Content = "bold";

			CheckBox italicToggle = new CheckBox();
			italicToggle.HorizontalAlignment = HorizontalAlignment.Left;
			italicToggle.VerticalAlignment = VerticalAlignment.Top;
			italicToggle.Margin = new System.Windows.Thickness(600, top + 3, 0, 0);
			italicToggle.Tag = visualProperty;
			italicToggle.IsChecked = ((SimpleFont)visualProperty.GetValue()).Italic;
			italicToggle.Content = "italic";

			// Handlers are attached only after the initial selections and check states are set, so
			// filling in the current values does not write them back to the property.
			fontFamilies.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(OnFontFamilyChangedHandler);
			fontSizes.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(OnFontSizeChangedHandler);
			boldToggle.Click += new System.Windows.RoutedEventHandler(OnFontBoldChangedHandler);
			italicToggle.Click += new System.Windows.RoutedEventHandler(OnFontItalicChangedHandler);

			grid.Children.Add(fontFamilies);
			grid.Children.Add(fontSizes);
			grid.Children.Add(boldToggle);
			grid.Children.Add(italicToggle);

			// Advances the shared row offset by 23 pixels so the next property control is placed
			// below this row.
			top += 23;
			#endregion

			return true;
		}

		#region EventHandlers

		/// <summary>
		/// Called when the font of a property has changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnFontFamilyChangedHandler(object sender, SelectionChangedEventArgs args)
		{
			var target = sender as System.Windows.Controls.ComboBox;
			VisualSettingsProperty property = (VisualSettingsProperty)target.Tag;
			// GetWindow finds the owning VisualSettingsWindow from the control; if the property or
			// window is missing the handler leaves the font unchanged.
			VisualSettingsWindow window = GetWindow(target);
			if (property == null) return;
			if (window == null) return;

			// Only the family is replaced; size, bold and italic keep their current values before
			// the font is stored and the window is told the property changed.
			SimpleFont font = (SimpleFont)property.GetValue();
			font.Family = (System.Windows.Media.FontFamily)target.SelectedItem;
			property.SetValue(font);
			window.CallPropertyChanged(property.Name, true, true);
		}

		/// <summary>
		/// Called when the font of a property has changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnFontSizeChangedHandler(object sender, SelectionChangedEventArgs args)
		{
			var target = sender as System.Windows.Controls.ComboBox;
			VisualSettingsProperty property = (VisualSettingsProperty)target.Tag;
			VisualSettingsWindow window = GetWindow(target);
			if (property == null) return;
			if (window == null) return;

			SimpleFont font = (SimpleFont)property.GetValue();
			// The selected string is split at the space and parsed, e.g. "12 " gives "12" and then
			// 12.0.
			font.Size = Convert.ToDouble(((string)target.SelectedItem).Split(new char[] { ' ' })[0]);
			property.SetValue(font);
			window.CallPropertyChanged(property.Name, true, true);
		}

		/// <summary>
		/// Called when the font of a property has changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnFontBoldChangedHandler(object sender, System.Windows.RoutedEventArgs e)
		{
			var target = sender as System.Windows.Controls.CheckBox;
			VisualSettingsProperty property = (VisualSettingsProperty)target.Tag;
			VisualSettingsWindow window = GetWindow(target);
			if (property == null) return;
			if (window == null) return;

			SimpleFont font = (SimpleFont)property.GetValue();
			// IsChecked is nullable; the Value is read directly, which relies on the check box
			// being in a checked or unchecked state.
			font.Bold = target.IsChecked.Value;
			property.SetValue(font);
			window.CallPropertyChanged(property.Name, true, true);
		}

		/// <summary>
		/// Called when the font of a property has changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnFontItalicChangedHandler(object sender, System.Windows.RoutedEventArgs e)
		{
			var target = sender as System.Windows.Controls.CheckBox;
			VisualSettingsProperty property = (VisualSettingsProperty)target.Tag;
			VisualSettingsWindow window = GetWindow(target);
			if (property == null) return;
			if (window == null) return;

			SimpleFont font = (SimpleFont)property.GetValue();
			// Same pattern as bold: only Italic changes before the font is stored and the window
			// is notified by property name.
			font.Italic = target.IsChecked.Value;
			property.SetValue(font);
			window.CallPropertyChanged(property.Name, true, true);
		}
		#endregion
	}
}
