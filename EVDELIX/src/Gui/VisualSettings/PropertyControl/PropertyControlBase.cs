/*
 * Base class for property editors that checks its inputs before calling the derived hooks.
 * SupportsProperty and AddPropertyControl reject a null property or grid before the on* overrides
 * run. DoPropertyChange finds the owning VisualSettingsWindow from an event sender and only then
 * lets a subclass apply the edit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EVDELIX.Gui.VisualSettings.PropertyControl
{
    internal abstract class PropertyControlBase : IPropertyControl
    {
        protected abstract bool onSupportsProperty(VisualSettingsProperty visualProperty);
        public bool SupportsProperty(VisualSettingsProperty visualProperty)
        {
            // The null check runs first, so derived onSupportsProperty implementations can
            // dereference visualProperty without checking it themselves.
            return visualProperty != null && onSupportsProperty(visualProperty);
        }
        protected abstract bool onAddPropertyControl(VisualSettingsProperty visualProperty, Grid grid, ref int top);

        public bool AddPropertyControl(VisualSettingsProperty visualProperty, Grid grid, ref int top)
        {
            // Returning false here leaves top unchanged, so a caller laying out rows sees no space
            // used for an unsupported or ungridded property.
            if (!SupportsProperty(visualProperty) || grid == null)
            {
                return false;
            }
            return onAddPropertyControl(visualProperty, grid, ref top);
        }
        protected virtual bool onDoPropertyChange(object sender, VisualSettingsWindow window)
        {
			return true;
		}

        /// <summary>
        /// Gives null for a null sender or any sender that is not a FrameworkElement, so
        /// DoPropertyChange reports failure instead of throwing.
        /// </summary>
        protected VisualSettingsWindow GetWindow(object sender)
        {
            if (sender == null)
            {
                return null;
            }
            else if ((sender is FrameworkElement) == false)
            {
                return null;
            }
            FrameworkElement element	                                       = sender as FrameworkElement;
            return VisualSettingsWindow.GetVisualSettingsWindowFromControl(element);
        }

        protected bool DoPropertyChange(object sender)
        {
			VisualSettingsWindow window    = GetWindow(sender);
			if (window == null)
			{
				return false;
			}
            
			// The default onDoPropertyChange accepts every change; overrides decide success only
			// once a window has been found.
			return onDoPropertyChange(sender, window);
		}
    }
}
