/*
 * Turns MenuDef/MenuItemDef definition trees into NinjaTrader menu controls, then walks those
 * controls to remove them or to set their checked, enabled and visible state by tag. Helper
 * factories build MenuItemDef nodes from enums, collections and dictionaries, with ids made as
 * prefix + ".Id" + a per-value suffix. CreateIndicatorMenu turns a MenuDef's ItemsDef into
 * controls in its MenuItems by calling CreateMenuItem recursively. The status setters and
 * FindMenuItemWithTag read MenuItems, so they only affect controls after CreateIndicatorMenu has
 * filled it. They match NTMenuItem controls by their string Tag and skip separators.
 */
using EVDELIX.Gui;
using NinjaTrader.Gui.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Util
{
    /// <summary>
    /// Holds only static members and keeps no state between calls apart from the name prefix.
    /// </summary>
    internal class MenuUtil
    {
        /// <summary>
        /// Starts every control name built by CreateName, so a menu's controls can be told apart
        /// from other controls by name alone.
        /// </summary>
        private static string MenuItemPrefix = "MenuItem_";
    

        /// <summary>
        /// Every control built for one menu gets this same name, made from the IndicatorId, so
        /// RemoveIndicatorMenu can later find all of them in a shared menu. A null or empty id
        /// gives the prefix plus "Container"; any other id is lowercased after the substrings are stripped.
        /// </summary>
        private static String CreateName(Object name)
        {
            // The id is stripped first and lowercased after, so the removals match
            // case-sensitively against the id as given. An id of "Abc" becomes MenuItemPrefix +
            // "abc".
            return MenuItemPrefix + (String.IsNullOrEmpty(name as string) ? "Container" : name.ToString()
                .Replace("ActIndP&L", "")
                .Replace("Allmycharts", "")
                .Replace("Ma", "")
                .ToLower()
            );
        }

        /// <summary>
        /// Builds one control for a definition, and recursively for its children, so the whole
        /// subtree carries the same name from the owning MenuDef. Returns null when either argument
        /// is null.
        /// </summary>
        private static Control CreateMenuItem(Object menuItem, Object menu)
        {
            if (menuItem == null || menu == null)
            {
                return null;
            }

            // All controls of this menu get this one name, including separators and the "Empty"
            // placeholder, so RemoveIndicatorMenu can match any of them.
            String a = CreateName(((MenuDef)menu).IndicatorId.ToString());
            if (((MenuItemDef)menuItem).IsSeparator)
            {
                // A separator keeps only the shared name; text, tag, handlers and children of its
                // definition are ignored.
                System.Windows.Controls.Separator item_ = new System.Windows.Controls.Separator() { Name = a }; return item_;
            }

            NTMenuItem item = new NTMenuItem();
            item.Name = a;
            item.Header = ((MenuItemDef)menuItem).Text;
            // The Tag is the key that the Set*Status methods and FindMenuItemWithTag look up, so
            // it must be a string for them to match this item.
            item.Tag = ((MenuItemDef)menuItem).Tag;
            item.StaysOpenOnClick = ((MenuItemDef)menuItem).StaysOpenOnClick;
            item.Icon = ((MenuItemDef)menuItem).Icon;
            // TryFindResource returns null when the style is not present, which leaves the item
            // with its default style instead of throwing.
            item.Style = (System.Windows.Application.Current.TryFindResource("MenuItemStyleHeaderEx") as System.Windows.Style);

            // A header is shown with a light green background and disabled, and gets no click or
            // radio handling, though its children are still built below.
            if (((MenuItemDef)menuItem).IsHeader)
            {
                item.Background = DrawingUtil.GetFrozenBrush(Brushes.LightGreen);
                item.IsEnabled = false;
            }
            else
            {
                item.IsCheckable = ((MenuItemDef)menuItem).IsCheckable;
                // Radio items: checking one unchecks its siblings.
                if (((MenuItemDef)menuItem).IsRadio)
                {
                    // The parent is read when the event fires, not when the item is built, because
                    // the item has no parent yet at this point. Only MenuItem siblings are
                    // unchecked, so separators in the same list are skipped, and with no parent
                    // nothing happens.
                    item.Checked += (s, e) => { foreach (object o in ((item.Parent as ItemsControl)?.Items ?? (System.Collections.IEnumerable)new object[0])) if (o != item && o is MenuItem m) m.IsChecked = false; };
                }
                // The item's own click handler wins; the menu-wide handler is only the fallback,
                // so exactly one of the two is attached.
                if (((MenuItemDef)menuItem).ClickEventHandler != null)
                {
                    item.Click += ((MenuItemDef)menuItem).ClickEventHandler;
                }
                else if (((MenuDef)menu).ClickEventHandler != null)
                {
                    item.Click += ((MenuDef)menu).ClickEventHandler;
                }
            }

            // A plain leaf returns here without an open handler; only items with children or
            // marked dynamic get one.
            if (((MenuItemDef)menuItem).Items.Count <= 0 && !((MenuItemDef)menuItem).IsDynamic)
            {
                return item;
            }
            // Same precedence as the click handlers: the item's own open handler first, then the
            // menu-wide one.
            if (((MenuItemDef)menuItem).OpenEventHandler != null)
            {
                item.SubmenuOpened += ((MenuItemDef)menuItem).OpenEventHandler;
            }
            else if (((MenuDef)menu).OpenEventHandler != null)
            {
                item.SubmenuOpened += ((MenuDef)menu).OpenEventHandler;
            }
            using (var enumerator = ((MenuItemDef)menuItem).Items.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var current = enumerator.Current;
                    // Children are built with the same MenuDef, so they inherit its name and its
                    // fallback handlers.
                    item.Items.Add(CreateMenuItem(current, menu));
                }
            }
            // A dynamic item with no children gets a disabled "Empty" child, so it still shows a
            // submenu that can be opened and can raise SubmenuOpened, where its real content can
            // be filled in.
            if (((MenuItemDef)menuItem).IsDynamic && item.Items.Count == 0)
            {
                item.Items.Add(new NTMenuItem() { Header = "Empty", Name = a, IsEnabled = false });
            }
            return item;
        }

        /// <summary>
        /// Returns one flat definition per enum value, in Enum.GetValues order; a null or non-enum
        /// type gives an empty array rather than null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ICollection<MenuItemDef> CreateEnumItems(object prefix, System.Type enumType, bool isCheckable, Func<Enum, string> prefixFunc = null, Func<Enum, string> textFunc = null)
        {
            if (enumType == null || enumType.IsEnum == false)
            {
                return new MenuItemDef[0];
            }
            if (prefixFunc == null)
            {
                // By default the id suffix is the numeric value, so value 2 under prefix "Mode"
                // gives the id "Mode.Id2".
                prefixFunc = (Enum x) => Convert.ToInt32(x).ToString();
            }
            if (textFunc == null)
            {

                textFunc = (Enum x) => x.GetLabel();
            }

            // EnumValuesCount only sets the starting capacity; the loop below decides how many
            // entries there are.
            List<MenuItemDef> result = new List<MenuItemDef>(enumType.EnumValuesCount());
            foreach (Enum enumValue in Enum.GetValues(enumType))
            {
                result.Add(new MenuItemDef(
                    System.String.Concat((string)prefix, ".Id", prefixFunc.Invoke(enumValue)), textFunc.Invoke(enumValue), isCheckable));

            }
            return result;
        }

        /// <summary>
        /// Wraps the enum items from CreateEnumItems in one parent definition that is not
        /// checkable; it returns null, not an empty parent, for a null or non-enum type.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MenuItemDef CreateItemWithEnum(object prefix, object text, System.Type enumType, bool isCheckable = false, Func<Enum, string> prefixFunc = null, Func<Enum, string> textFunc = null, bool useRadioButtons = false)
        {
            if (enumType == null || enumType.IsEnum == false)
            {
                return null;
            }
            if (prefixFunc == null)
            {
                prefixFunc = (Enum x) => Convert.ToInt32(x).ToString();
            }
            if (textFunc == null)
            {

                textFunc = (Enum x) => x.GetLabel();
            }

            MenuItemDef item = new MenuItemDef(((string)prefix), ((string)text), false);
            // Radio items are forced checkable so a click can check them, which raises the Checked
            // handler that CreateMenuItem attaches to clear their siblings.
            foreach (MenuItemDef menuItemDef in CreateEnumItems(prefix, enumType, isCheckable || useRadioButtons, prefixFunc, textFunc))
            {
                menuItemDef.IsRadio = useRadioButtons;
                item.Items.Add(menuItemDef);
            }
            return item;
        }

        /// <summary>
        /// Replaces the children of an existing control, typically when its submenu opens, building
        /// each child through CreateMenuItem so it gets the menu's name and handlers. The call is a
        /// no-op when parent, menu, data or textFunc is null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void CreateDynamicMenuItemsFromCollection<T>(object parent, object menu, object prefix, ICollection<T> data, bool isCheckable, Func<T, string> prefixFunc, Func<T, string> textFunc)
        {
            if (parent == null || menu == null || data == null || textFunc == null)
            {
                return;
            }

            String parentName = CreateName(((MenuDef)menu).IndicatorId.ToString());
            List<MenuItemDef> items = new List<MenuItemDef>(data.Count);
            foreach (T item in data)
            {
                // Without prefixFunc the suffix is the element's ToString, so two elements with
                // the same text get the same id.
                items.Add(new MenuItemDef(((string)prefix) + ".Id" + (prefixFunc == null ? item.ToString() : prefixFunc(item)), textFunc(item), isCheckable));
            }
            ((ItemsControl)parent).Items.Clear();
            foreach (MenuItemDef menuItem in items)
            {
                ((ItemsControl)parent).Items.Add(CreateMenuItem(menuItem, menu));
            }

            // An empty collection leaves one disabled "Empty" entry named like the parent rather
            // than an empty submenu.
            if (((ItemsControl)parent).Items.Count == 0)
            {
                ((ItemsControl)parent).Items.Add(new NTMenuItem() { Header = "Empty", Name = ((System.Windows.FrameworkElement)parent).Name, IsEnabled = false });
            }
        }

        /// <summary>
        /// Builds a parent definition with one child per element; empty or null data, or a null
        /// textFunc, gives null instead of an empty parent.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MenuItemDef CreateItemWithCollection<T>(object prefix, object text, ICollection<T> data, bool isCheckable, Func<T, string> prefixFunc, Func<T, string> textFunc)
        {
            if (data == null || data.Count == 0 || textFunc == null)
            {
                return null;
            }
            MenuItemDef item = new MenuItemDef(((string)prefix), ((string)text), false);
            int num = 0;
            foreach (T t in data)
            {
                // Without prefixFunc the suffix is the element's position, so data [A, B] under
                // prefix "P" gives ids "P.Id0" and "P.Id1".
                item.Items.Add(new MenuItemDef(((string)prefix) + ".Id" + ((prefixFunc == null) ? num.ToString() : prefixFunc(t)), textFunc(t), isCheckable));
                num++;
            }
            if (item.Items.Count <= 0)
            {
                return null;
            }
            return item;
        }

        /// <summary>
        /// Same as the overload above, but skips elements found in exclude and returns null when
        /// every element is excluded.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MenuItemDef CreateItemWithCollection<T>(object prefix, object text, ICollection<T> data, ICollection<T> exclude, bool isCheckable, Func<T, string> prefixFunc, Func<T, string> textFunc)
        {
            if (data == null || data.Count == 0 || textFunc == null)
            {
                return null;
            }
            MenuItemDef item = new MenuItemDef(((string)prefix), ((string)text), false);
            int num = 0;
            foreach (T t in data)
            {
                if (exclude == null || !exclude.Contains(t))
                {
                    item.Items.Add(new MenuItemDef(((string)prefix) + ".Id" + ((prefixFunc == null) ? num.ToString() : prefixFunc(t)), textFunc(t), isCheckable));
                }
                // The position counter also advances for skipped elements, so ids keep the
                // position in the full data: data [A, B, C] with B excluded gives "P.Id0" and
                // "P.Id2".
                num++;
            }
            if (item.Items.Count <= 0)
            {
                return null;
            }
            return item;
        }

        /// <summary>
        /// Unlike the collection overloads, prefixFunc is required here because no positional
        /// default is used; children follow the dictionary's enumeration order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MenuItemDef CreateItemWithDictionary<K, V>(object prefix, object text, Dictionary<K, V> data, bool isCheckable, Func<K, V, string> prefixFunc, Func<K, V, string> textFunc)
        {
            if (data == null || data.Count == 0 || prefixFunc == null || textFunc == null)
            {
                return null;
            }
            MenuItemDef item = new MenuItemDef(((string)prefix), ((string)text), false);
            foreach (KeyValuePair<K, V> keyValuePair in data)
            {
                item.Items.Add(new MenuItemDef(((string)prefix) + ".Id" + prefixFunc(keyValuePair.Key, keyValuePair.Value),
                    textFunc(keyValuePair.Key, keyValuePair.Value), isCheckable));
            }
            return item;
        }

        /// <summary>
        /// Rebuilds the menu's top-level controls from its definitions; returns false without
        /// touching MenuItems when menu or ItemsDef is null, true otherwise.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool CreateIndicatorMenu(object menu)
        {
            if (menu == null)
            {
                return false;
            }
            if (((MenuDef)menu).ItemsDef == null)
            {
                return false;
            }
            ((MenuDef)menu).MenuItems.Clear();
            foreach (MenuItemDef menuItemDef in ((MenuDef)menu).ItemsDef)
            {
                ((MenuDef)menu).MenuItems.Add(CreateMenuItem(menuItemDef, menu));
            }
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RemoveIndicatorMenu(object menu, object menuDef)
        {
            if (menu == null || menuDef == null)
            {
                return;
            }
            // The name is rebuilt from the same IndicatorId, so it only matches while the
            // IndicatorId is unchanged since the menu was created.
            String parentName = CreateName(((MenuDef)menuDef).IndicatorId.ToString());
            List<Control> excluded = new List<Control>();
            for (int i = 0; i < ((System.Windows.Controls.ItemsControl)menu).Items.Count; ++i)
            {
                object menuItem = ((System.Windows.Controls.ItemsControl)menu).Items[i];
                // Only NTMenuItem and Separator entries are considered, the two control types
                // CreateMenuItem produces.
                if (!(menuItem is NTMenuItem) && !(menuItem is System.Windows.Controls.Separator))
                {
                    continue;
                }
                Control control = (Control)menuItem;
                if ((control.Name == null) || (control.Name != parentName))
                {
                    continue;
                }
                // Matches are collected first and removed in a second loop, because removing
                // inside the index loop would shift later items down and skip one after each
                // removal.
                excluded.Add(control);
            }
            for (int j = 0; j < excluded.Count; ++j)
            {
                ((System.Windows.Controls.ItemsControl)menu).Items.Remove(excluded[j]);
            }
        }

        /// <summary>
        /// Sets IsChecked on every checkable, tagged NTMenuItem in the tree from the dictionary
        /// keyed by tag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetCheckedStatus(object menu, Dictionary<String, bool> checkedStatus)
        {
            if (menu == null || ((MenuDef)menu).MenuItems == null || checkedStatus == null)
            {
                return;
            }

            foreach (object child in (((MenuDef)menu).MenuItems))
            {
                if (child is NTMenuItem)
                {
                    SetCheckedStatus(((NTMenuItem)child), checkedStatus);
                }
            }
        }

        private static void SetCheckedStatus(NTMenuItem item, Dictionary<String, bool> checkedStatus)
        {
            if (item == null || checkedStatus == null)
            {
                return;
            }

            String tag = item.Tag as string;
            if (!String.IsNullOrEmpty(tag) && (item.IsCheckable))
            {
                // A missing key means unchecked, so a dictionary holding only true entries still
                // clears every other checkable item.
                item.IsChecked = checkedStatus.ContainsKey(tag) ? checkedStatus[tag] : false;
            }

            if (item.Items != null && item.Items.Count > 0)
            {
                foreach (object child in item.Items)
                {
                    if (child is NTMenuItem)
                    {
                        SetCheckedStatus(((NTMenuItem)child), checkedStatus);
                    }
                }
            }
        }

        /// <summary>
        /// Sets IsEnabled on every tagged NTMenuItem in the tree from the dictionary keyed by tag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetEnabledStatus(object menu, Dictionary<String, bool> enabledStatus)
        {
            if (menu == null || ((MenuDef)menu).MenuItems == null || enabledStatus == null)
            {
                return;
            }

            foreach (object child in (((MenuDef)menu).MenuItems))
            {
                if (child is NTMenuItem)
                {
                    SetEnabledStatus(((NTMenuItem)child), enabledStatus);
                }
            }
        }

        private static void SetEnabledStatus(NTMenuItem item, Dictionary<String, bool> enabledStatus)
        {
            if (item == null || enabledStatus == null)
            {
                return;
            }


            String tag = item.Tag as string;
            // Items without a string tag, such as disabled headers, keep their current state.
            if (!String.IsNullOrEmpty(tag))
            {
                // A missing key means enabled, the opposite default of SetCheckedStatus, so only
                // false entries need to be listed.
                item.IsEnabled = enabledStatus.ContainsKey(tag) ? enabledStatus[tag] : true;
            }


            if (item.Items != null && item.Items.Count > 0)
            {
                foreach (object child in item.Items)
                {
                    if (child is NTMenuItem)
                    {
                        SetEnabledStatus(((NTMenuItem)child), enabledStatus);
                    }
                }
            }
        }

        /// <summary>
        /// Shows or hides every tagged NTMenuItem in the tree from the dictionary keyed by tag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetVisibleStatus(object menu, Dictionary<String, bool> visibleStatus)
        {
            if (menu == null || ((MenuDef)menu).MenuItems == null || visibleStatus == null)
            {
                return;
            }

            foreach (object child in (((MenuDef)menu).MenuItems))
            {
                if (child is NTMenuItem)
                {
                    SetVisibleStatus(((NTMenuItem)child), visibleStatus);
                }
            }
        }

        private static void SetVisibleStatus(NTMenuItem item, Dictionary<String, bool> visibleStatus)
        {
            if (item == null || visibleStatus == null)
            {
                return;
            }


            String tag = item.Tag as string;
            if (!String.IsNullOrEmpty(tag))
            {
                bool isVisible = visibleStatus.ContainsKey(tag) ? visibleStatus[tag] : true;
                // Collapsed rather than Hidden, so a hidden item takes no space in the menu; a
                // missing key means visible.
                item.Visibility = (isVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            }

            // Children are still visited when their parent is hidden, so their own state is kept
            // up to date.
            if (item.Items != null && item.Items.Count > 0)
            {
                foreach (object child in item.Items)
                {
                    if (child is NTMenuItem)
                    {
                        SetVisibleStatus(((NTMenuItem)child), visibleStatus);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first NTMenuItem whose Tag equals name, searching each top-level item and
        /// its subtree in order, or null when there is no match or name is null or empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static object FindMenuItemWithTag(object menu, object name)
        {
            if (menu == null || ((MenuDef)menu).MenuItems == null)
            {
                return null;
            }
            if (!((MenuDef)menu).MenuItems.Any() || String.IsNullOrEmpty(name as string))
            {
                return null;
            }

            foreach (object currentMenuItem in (((MenuDef)menu).MenuItems))
            {
                // Non-NTMenuItem entries such as separators become null here, and the private
                // overload returns null for them.
                NTMenuItem item = FindMenuItemWithTag((currentMenuItem as NTMenuItem), name);
                if (item != null)
                {
                    return item;
                }
            }
            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static NTMenuItem FindMenuItemWithTag(NTMenuItem menuItem, object name)
        {
            if (menuItem == null || String.IsNullOrEmpty(name as string))
            {
                return null;
            }

            // Both sides are compared as strings by value.
            if (((String)menuItem.Tag) == (String)name)
            {
                return menuItem;
            }

            NTMenuItem foundMenuItem = null;
            foreach (object currentMenuItem in menuItem.Items)
            {
                if (currentMenuItem == null)
                {
                    continue;
                }
                foundMenuItem = FindMenuItemWithTag((currentMenuItem as NTMenuItem), name);
                if (foundMenuItem != null)
                {
                    // Stops at the first child subtree that contains a match; otherwise
                    // foundMenuItem stays null from the last child checked.
                    break;
                }
            }

            return foundMenuItem;
        }
    }
}
