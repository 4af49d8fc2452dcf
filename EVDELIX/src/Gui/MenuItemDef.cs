/*
 * Describes one menu entry, or a whole menu tree, as plain data: a tag, a text, checkable,
 * separator and header flags, optional tooltip, icon and open and click handlers, and a list of
 * child definitions. All constructors chain down to the four-argument one, so only their defaults
 * differ.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using System.Diagnostics;

namespace EVDELIX.Gui
{
	/// <summary> Menu/MenuItem generica descritta a dati </summary>
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	internal class MenuItemDef
	{
		public string Tag { get; private set; }
		public string Text { get; private set; }
		public bool IsSeparator { get; private set; }
		public bool IsCheckable { get; set; }

		public bool IsDynamic { get; set; }
		public bool StaysOpenOnClick { get; set; } = false;
		public string ToolTip { get; set; } = "";
		public object Icon { get; set; } = null;
		public bool IsHeader { get; set; } = false;
		public bool IsRadio { get; set; }
		/// <summary>
		/// Starts as an empty list so leaf entries have no null children; the array constructor
		/// replaces it with a new list holding the given items.
		/// </summary>
		public ICollection<MenuItemDef> Items { get; set; } = new List<MenuItemDef>();
		public RoutedEventHandler OpenEventHandler { get; set; } = null;
		public RoutedEventHandler ClickEventHandler { get; set; } = null;
		private string DebuggerDisplay => IsSeparator ? "-" : $"{Tag} [{Text}]: IsCheckable={IsCheckable}, IsHeader={IsHeader}";

		public MenuItemDef(string tag, string text, bool isCheckable, bool isSeparator) { Tag = tag; Text = text; IsCheckable = isCheckable; IsSeparator = isSeparator; }
		public MenuItemDef(string tag, string text, bool isCheckable, MenuItemDef[] items) : this(tag, text, isCheckable, false) { Items = new List<MenuItemDef>(items); }
		/// <summary>
		/// Submenus built this way get a null tag.
		/// </summary>
		public MenuItemDef(string text, bool isCheckable, params MenuItemDef[] items) : this(null, text, isCheckable, items) { }
		public MenuItemDef(string tag, string text, bool isCheckable) : this(tag, text, isCheckable, false) { }
		/// <summary>
		/// The tag-and-text and text-only forms default to checkable.
		/// </summary>
		public MenuItemDef(string tag, string text) : this(tag, text, true, false) { }
		public MenuItemDef(string text) : this(null, text, true, false) { }
		/// <summary>
		/// With no arguments the entry is a separator with empty tag and text.
		/// </summary>
		public MenuItemDef() : this("", "", false, true) { }
	}
}
