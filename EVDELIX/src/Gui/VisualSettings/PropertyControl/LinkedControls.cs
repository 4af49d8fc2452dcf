using System;
using System.Collections.Generic;
using System.Windows;


namespace EVDELIX.Gui.VisualSettings.PropertyControl
{
	internal class LinkedControls
	{
		/// <summary>
		/// Property this control is linked to
		/// </summary>
		public VisualSettingsProperty VisualProperty { get; private set; }

		/// <summary>
		/// List of all controls within this linked control container
		/// </summary>
		public List<FrameworkElement> Controls		{ get; private set; }

		public LinkedControls(VisualSettingsProperty visualProperty)
		{ 
			Controls = new List<FrameworkElement>();
			VisualProperty = visualProperty;
		}

		/// <summary>
		/// Adds a linked (additional) control
		/// </summary>
		/// <param name="control">Control to link</param>
		/// <param name="typeName">Name of the type that defines the display view</param>
		public void AddControl(FrameworkElement control, string typeName)
		{
			if (control != null)
			{
				// A null control or an empty type name is ignored silently, so the control is
				// never added.
				if (string.IsNullOrEmpty(typeName))
					return;

				// The name is the property name, an underscore and the type name; FindControl and
				// GetControlTypeName rebuild this same pattern to match.
				control.Name = VisualProperty.Name + "_" + typeName;
				Controls.Add(control);
				return;
			}
		}

		/// <summary>
		/// Gets the name of the control without the property prefix
		/// </summary>
		/// <param name="control">Control to check</param>
		public string GetControlTypeName(FrameworkElement control)
		{
			if (control == null)
				return "<error>";
			// Removes every occurrence of the prefix, not just a leading one, so a type name that
			// itself contains "PropertyName_" comes back shortened.
			return control.Name.Replace(VisualProperty.Name + "_", "");
		}

		/// <summary>
		/// Finds a control by the name of their type that defines its display view
		/// </summary>
		/// <param name="name">Name of the type to find the linked control for</param>
		public FrameworkElement FindControl(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			// Returns the first match, so with duplicate type names the earlier control wins.
			return Controls.Find(c => c.Name == VisualProperty.Name + "_" + name);
		}
	}
}
