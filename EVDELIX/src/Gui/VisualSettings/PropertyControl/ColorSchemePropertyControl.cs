using EVDELIX.Common;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace EVDELIX.Gui.VisualSettings.PropertyControl
{
	internal class ColorSchemePropertyControl : PropertyControlBase
	{
		/// <summary>
		/// Created on first access and shared by every settings window; the getter has no locking.
		/// </summary>
		private static ColorSchemePropertyControl instance;

		public static ColorSchemePropertyControl Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new ColorSchemePropertyControl();
				}
				// Each row is 23 units tall, so the caller's next row starts below this one.
				return instance;
			}
		}

		private ColorSchemePropertyControl() : base()
		{
		}

		protected override bool onSupportsProperty(VisualSettingsProperty visualProperty)
		{
			// Only string properties marked as a coloring scheme get this control; other
			// properties are left to other controls.
			return (visualProperty.ExtendedType == VisualSettingsExtendedType.ColorScheme && visualProperty.Property.PropertyType == typeof(string));
		}

		protected override bool onAddPropertyControl(VisualSettingsProperty visualProperty, Grid grid, ref int top)
		{
			// Create comboxbox
			ComboBox cbx = new ComboBox()
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(350, top + 2, 0, 0),
				Tag = visualProperty,
				Width = 300,
				IsEnabled = true
			};

			// Add items
			string[] collection = Directory.GetFiles(Constants.Path_Templates_OrderFlowChart_ColoringScheme, "*.xml");
			// One dropdown entry per .xml file in the coloring-scheme template folder, shown by
			// file name without extension; an empty folder gives an empty list.
			for (int ind = 0; ind < collection.Length; ind++)
			{
				string colorSchemeFilename = collection[ind];
				cbx.Items.Add(Path.GetFileNameWithoutExtension(colorSchemeFilename));
			}

			// Set selected value
			cbx.SelectedItem = visualProperty.GetValue().ToString();

			// Create colors button
			Button btn = new Button()
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(652, top + 2, 0, 0),
				Tag = cbx,
				Content = "...",
				MinWidth = 24,
				MaxWidth = 24,
				MinHeight = 21,
				MaxHeight = 21,
				Width = 24,
				Padding = new Thickness(0),
				IsEnabled = false,
			};

			// Event for property change
			cbx.SelectionChanged += new SelectionChangedEventHandler(OnComboBoxSelectionChangedHandler);

			// Combo box
			grid.Children.Add(cbx);

			// Button for color scheme
			grid.Children.Add(btn);

			// Update location
			top = top + 23;

			// Tell caller we have handled the event
			return true;
		}

		protected override bool onDoPropertyChange(object sender, VisualSettingsWindow window)
		{
			return base.onDoPropertyChange(sender, window);
		}

		private void OnComboBoxSelectionChangedHandler(object sender, SelectionChangedEventArgs args)
		{
			ComboBox cbx = sender as ComboBox;
			VisualSettingsProperty visualProperty = (VisualSettingsProperty)cbx.Tag;
			// The value is stored only while the combo box sits in a settings window, so the
			// change and its notification always go together.
			VisualSettingsWindow vsw = GetWindow(cbx);
			if (visualProperty != null)
			{
				// Tell parent that we canged this property now
				if (vsw != null)
				{
					// The selected item is the file name string, so this stores the template name,
					// not an index.
					visualProperty.SetValue(cbx.SelectedItem);
					vsw.CallPropertyChanged(visualProperty.Name, true, true);
				}
			}
		}
	}
}
