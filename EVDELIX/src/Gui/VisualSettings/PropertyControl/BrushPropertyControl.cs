using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EVDELIX.Gui.VisualSettings.PropertyControl;
using EVDELIX.Util.Extensions;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Indicators;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace EVDELIX.Gui.VisualSettings.PropertyControl {
    // Helper property control for rendering property control for the properties of type 'System.Windows.Media.Brush'
    internal class BrushPropertyControl : PropertyControlBase {
        #region Singleton

        // Instance of the class
        private static BrushPropertyControl instance;

        // Get's the instance of the class (singleton)
        public static BrushPropertyControl Instance {
            get {
                // Lazily created on first access; the check is not guarded against concurrent
                // access.
                if (instance == null)
                    instance = new BrushPropertyControl();
                return instance;
            }
        }

        #endregion

        #region Properties

        // The indicator for which the property is shown for
        public NinjaTrader.NinjaScript.Indicators.Indicator Indicator { get; set; }

        // Checkerboard brush for drawing the checkerboard behind property (if on transparent background)
        public DrawingBrush CheckerBrush { get; set; }

        // The brush for text
        public Brush TextBrush { get; set; }

        #endregion

        /// <summary>
        ///     Gets whether the control supports the given property
        /// </summary>
        /// <param name="visualProperty">The property in question</param>
        /// <returns>true if the control supports the property, false otherwise</returns>
        protected override bool onSupportsProperty(VisualSettingsProperty visualProperty) {
            // Only properties declared exactly as Brush match; a property typed as a Brush
            // subclass is not supported.
            return visualProperty.Property.PropertyType == typeof (Brush);
        }

        /// <summary>
        ///     Adds all visual controls for a given property to the backing grid
        /// </summary>
        /// <param name="visualProperty">The the visual property for which the visual controls should be added</param>
        /// <param name="grid">The grid to add the property controls to</param>
        /// <param name="top">Top pixel position where the next property should be stacked to (currently calculcated position)</param>
        /// <returns>true if the control was added, false otherwise</returns>
        protected override bool onAddPropertyControl(VisualSettingsProperty visualProperty, Grid grid, ref int top) {
            // Create a label to show the selected color currently associated with the property
            Label lblColorName = new Label {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(386, top, 0, 0),
                Content = ((Brush) visualProperty.GetValue()).ToString(),
                Foreground = TextBrush
            };

            // Create the color panel
            ColorPanel colorPanel = new ColorPanel {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(351, top + 3, 0, 0),
                Tag = visualProperty,
                Background = CheckerBrush ?? (Indicator != null && Indicator.ChartControl != null ? Indicator.ChartControl.Properties.ChartBackground : Brushes.Gray),
                Color = new SolidColorBrush(((Brush) visualProperty.GetValue()).ToColor()),
                Width = 30,
                Height = 19,
                LinkedLabel = lblColorName,
            };
            // The swatch reacts to any mouse button, not only the left one.
            colorPanel.MouseDown += OnColorPanelMouseDownHandler;

            // Add controls to the backing grid
            grid.Children.Add(colorPanel);
            // Both controls share the same top offset, so the label sits to the right of the
            // swatch on one row.
            grid.Children.Add(lblColorName);

            // Advances the stacking position by one row height so the next property is placed
            // below; the swatch is 19 pixels tall plus a 3 pixel offset.
            top += 22;

            return true;
        }

        /// <summary>
        ///     Handles clicks on a color panel and shows a ColorPickerDialog (brush)
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">The event args</param>
        private void OnColorPanelMouseDownHandler(object sender, MouseButtonEventArgs e) {
            // The cast assumes the handler is only attached to ColorPanel instances, as done in
            // onAddPropertyControl; any other sender yields null here.
            ColorPanel panel = sender as ColorPanel;
            VisualSettingsWindow window = GetWindow(panel);
            if (window == null) return;

            // Create the dialog, and init/configure it
            ColorPickerDialog dlg = new ColorPickerDialog();
            dlg.ChartColor = Brushes.White;
            if (Indicator != null && Indicator.ChartControl != null)
                dlg.ChartColor = Indicator.ChartControl.Properties.ChartBackground;
            // Only solid colors are supported; the swatch brush is always created as a
            // SolidColorBrush when the control is added or updated, so this cast holds.
            dlg.InitialColor = ((SolidColorBrush) panel.Color).Color;

            // Show the dialog, set the new color if the dialog was closed using OK button
            dlg.Show();
            // Show() is expected to block until the dialog closes, so DialogResult is read only
            // after the user has confirmed or cancelled.
            bool? dialogResult = dlg.DialogResult;
            // A null result (closed without a choice) is treated the same as Cancel: nothing is
            // changed.
            if (dialogResult != null && dialogResult.Value) {
                // The swatch, label and backing property each get a new brush built from the same
                // selected color.
                panel.Color = new SolidColorBrush(dlg.SelectedColor);
                panel.InvalidateVisual();
                if (panel.LinkedLabel != null)
                    panel.LinkedLabel.Content = dlg.SelectedColor.ToString();

                // Also update the backing property
                VisualSettingsProperty vsp = panel.Tag as VisualSettingsProperty;
                // Tag holds the VisualSettingsProperty set when the panel was created; if it is
                // missing, only the swatch and label change.
                if (vsp != null) {
                    vsp.SetValue(new SolidColorBrush(dlg.SelectedColor));
                    // The settings window is told the property name so it can react; the two flags
                    // are passed as they stand.
                    window.CallPropertyChanged(vsp.Name, false, true);
                }
            }
        }
    }
}
