/*
 * Declares a control that says whether it handles a settings property and adds its rows to a grid,
 * with top passed by reference so it can be advanced.
 */
using System.Windows.Controls;

namespace EVDELIX.Gui.VisualSettings.PropertyControl
{
    interface IPropertyControl
    {
        bool SupportsProperty(VisualSettingsProperty visualProperty);
        bool AddPropertyControl(VisualSettingsProperty visualProperty, Grid grid, ref int top);
    }
}
