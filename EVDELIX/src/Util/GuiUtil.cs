/*
 * Produces diagnostic views of WPF element trees: the nearest ancestor of a given type, the first
 * descendant with a given name, and indented text dumps of the visual tree and of menu item
 * hierarchies. Each method recurses depth-first; the search methods return null when nothing
 * matches, while the dump methods build a string and pass an increasing indent or level to each
 * nested call.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Util
{
    class GuiUtil
    {
        /// <summary>
        /// Dig upwards until the desired parent is found.
        /// </summary>
        public static T FindVisualParent<T>(object child) where T : DependencyObject
        {
            // The argument must be a DependencyObject or the cast throws; recursion ends at the
            // root, where GetParent returns null.
            var parentObject = VisualTreeHelper.GetParent((DependencyObject)child);
            // we've reached the end of the tree
            if (parentObject == null) return null;
            // check if the parent matches the type we're looking for
            var parent = parentObject as T;
            // The search starts at the parent, so the child itself is never returned even if it is
            // a T.
            if (parent != null)
                return parent;
            else
                return FindVisualParent<T>(parentObject);
        }

        /// <summary>
        /// Dig down until we find the child object.
        /// </summary>
        public static T FindVisualChildByName<T>(object parent, object name) where T : DependencyObject
        {
            // Depth-first pre-order: each child's name is checked before its subtree, so a match
            // in an earlier branch wins over a shallower one later.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount((DependencyObject)parent); i++)
            {
                var child = VisualTreeHelper.GetChild((DependencyObject)parent, i);
                string controlName = child.GetValue(Control.NameProperty) as string;
                if (controlName == (string)name)
                {
                    // If the named element is not a T, null is returned here rather than
                    // continuing the search.
                    return child as T;
                }
                else
                {
                    T result = FindVisualChildByName<T>(child, name);
                    if (result != null)
                        return result;
                }
            }
            return null;
        }

        public static string ListVisualChild(object parent, int indent = 1)
        {
            string result = "";
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount((DependencyObject)parent); i++)
            {
                var child = (DependencyObject)VisualTreeHelper.GetChild((DependencyObject)parent, i);
                string controlName = child.GetValue(FrameworkElement.NameProperty) as string;
                result += "".Repeat(indent) + controlName + " : " + "[" + child.GetType().Name + "]";
                // Each nested call adds one to the indent, so the output depth follows the tree
                // depth.
                result += ListVisualChild(child, indent + 1);
            }
            return result;
        }

        public static string ListMenuItems(object items, int level)
        {
            string result = "";
            if (items == null) return "";
            // The argument must be a CollectionView, such as a menu's Items collection, or this
            // cast throws.
            if (((CollectionView)items).Count == 0)
            {
                result = "";
            }
            else
            {
                foreach (object item in (IEnumerable)items)
                {
                    if (item == null) continue;
                    if (item is MenuItem)
                    {
                        MenuItem mi = item as MenuItem;
                        // Indent is two spaces per level, so level 1 gives two spaces and level 2
                        // gives four.
                        result += new string(' ', level * 2) +
                                    mi.Name +
                                    " : " +
                                    (mi.HasHeader ? mi.Header : "") +
                                    " : " +
                                    mi.GetType() +
                                    "\r\n";
                        if (mi.Items == null) continue;
                        if (mi.Items.Count > 0)
                        {
                            result += ListMenuItems(mi.Items, level + 1);
                        }
                    }
                    else
                    {
                        // Entries that are not MenuItem are listed only by type and are not
                        // descended into.
                        result += new string(' ', level * 2) + "[" + item.GetType() + "]" + "\r\n";
                    }
                }
            }
            return result;
        }

        public GuiUtil()
        {
        }
    }
}
