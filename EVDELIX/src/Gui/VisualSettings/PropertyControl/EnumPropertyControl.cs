/*
 * Provides one shared editor that shows enum-typed visual settings as combo boxes on a settings
 * grid. onAddPropertyControl places a ComboBox at the running vertical offset, stores the property
 * in its Tag and fills it with the enum's names or labels. A selection change maps the chosen text
 * back to an enum value, writes it to the property and notifies the owning window. Up and Down
 * keys cycle the selection, which in turn raises that selection handler.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Gui.VisualSettings.PropertyControl
{
    internal class EnumPropertyControl : PropertyControlBase
    {
        /// <summary>
        /// Created lazily on the first read of Instance, with no locking in the getter.
        /// </summary>
        private static EnumPropertyControl instance;

        public static EnumPropertyControl Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new EnumPropertyControl();
                }

                return instance;
            }
        }

        private EnumPropertyControl() { }

        protected override bool onSupportsProperty(VisualSettingsProperty visualProperty)
        {
            return visualProperty.Property.PropertyType.IsEnum;
        }   

        protected override bool onAddPropertyControl(VisualSettingsProperty visualProperty, Grid grid, ref int top)
        {  
            ComboBox comboBox = new ComboBox(); 
            comboBox.HorizontalAlignment = HorizontalAlignment.Left;
            comboBox.VerticalAlignment = VerticalAlignment.Top;
            // The left margin of 350 puts every box in the same column; top plus 2 sets its height
            // in the stack.
            comboBox.Margin = new Thickness(350, top + 2, 0, 0);
            comboBox.Tag = visualProperty;
            comboBox.Width = 300;
            comboBox.SelectionChanged += OnComboBoxSelectionChangedHandler;
            comboBox.KeyDown += OnComboBoxKeyDownHandler;
            EnumToComboBoxItems(comboBox, visualProperty);
            grid.Children.Add(comboBox);
            // Advances the shared offset for the next control: with top at 0, this box sits at 2
            // and the next row starts at 23.
            top += 23;

            return true;
        }

        private void OnComboBoxSelectionChangedHandler(object sender, SelectionChangedEventArgs args)
        {
            ComboBox comboBox = sender as ComboBox;   

            // The Tag set in onAddPropertyControl is how the handler finds its property.
            VisualSettingsProperty visualProperty = (VisualSettingsProperty)comboBox.Tag;
            VisualSettingsWindow window = GetWindow(comboBox);
            if (visualProperty == null || window == null)
            {
                return;
            }

            // The selected item is a name or label string, turned back into a value of the
            // property's own enum type.
            object enumValue = EnumUtil.GetEnumValueFromNameOrLabel((string)comboBox.SelectedItem, visualProperty.Property.PropertyType);
            visualProperty.SetValue(enumValue);

            window.CallPropertyChanged(visualProperty.Name, true, false);

            comboBox.Focus();
        }

        private void OnComboBoxKeyDownHandler(object sender, KeyEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;

            int index;
            if (e.Key == Key.Up)
            {
                index = comboBox.SelectedIndex - 1;
                // Up from the first item, or from -1 when nothing is selected, wraps to the last
                // item.
                if (index < 0)
                {
                    index = comboBox.Items.Count - 1;
                }
                comboBox.SelectedIndex = index;
                comboBox.Focus();
            }
            else if (e.Key == Key.Down)
            {
                index = comboBox.SelectedIndex + 1;
                // Down past the last item wraps to the first, and from -1 it lands on index 0.
                if (index >= comboBox.Items.Count)
                {
                    index = 0;
                }
                comboBox.SelectedIndex = index;
                comboBox.Focus();
            }
        }

        private static void EnumToComboBoxItems(object comboBox, object visualProperty)
        {
            ComboBox box = (ComboBox)comboBox;
            if (box == null) return;

            if (visualProperty == null) return;

            box.Items.Clear();

            // The current value must be non-null, since its runtime type supplies the enum whose
            // values fill the list.
            object value = ((VisualSettingsProperty)visualProperty).GetValue();
            EnumUtil.GetEnumValuesOrLabels(value.GetType()).ForEach(item => box.Items.Add(item));
            box.SelectedItem = ((System.Enum)value).GetLabel();
        }
    }
}
