/*
 * Holds one indicator menu: the item definitions, the built menu item objects, the keyboard input
 * bindings, and routed handlers for opening and clicking. The constructor starts all three lists
 * empty and both handlers null. Clear returns an instance to that same state. The collection
 * setters are private and are only called by the constructor, so the lists stay the same objects
 * for the life of the instance.
 */
namespace EVDELIX.Gui
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// This class defines the Indicator Menus.
    /// </summary>
    internal class MenuDef
    {
        public object IndicatorId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public ICollection<MenuItemDef> ItemsDef { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        
        public ICollection<Object> MenuItems { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public ICollection<InputBinding> InputBindings { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public RoutedEventHandler OpenEventHandler { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public RoutedEventHandler ClickEventHandler { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MenuDef()
        {
            ItemsDef = new List<MenuItemDef>();
            MenuItems = new List<Object>();
            InputBindings = new List<InputBinding>();
            OpenEventHandler = null;
            ClickEventHandler =  null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear() 
        {
            // Clear empties the existing lists in place rather than creating new ones. Any
            // reference a caller holds to ItemsDef, MenuItems or InputBindings therefore sees the
            // emptied state.
            ItemsDef.Clear();
            OpenEventHandler = null;
            MenuItems.Clear();
            InputBindings.Clear();           
            ClickEventHandler = null;
        }
    }
}
