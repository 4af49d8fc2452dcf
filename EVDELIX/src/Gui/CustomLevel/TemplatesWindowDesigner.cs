/*
 * Declares an internal static class with no members inside the custom-level GUI namespace.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace EVDELIX.Gui.CustomLevel
{
	internal static class TemplatesWindowDesigner
	{
	}
}
