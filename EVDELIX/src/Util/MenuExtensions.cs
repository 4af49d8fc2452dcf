/*
 * Extension helpers that reach chart UI pieces from a plain object: one searches the owning chart
 * window's visual tree for the toolbar panel by name, and the other reads an element's context
 * menu.
 */
#region Using declarations
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NinjaTrader;
using NinjaTrader.Gui.NinjaScript;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;
using NinjaTrader.Cbi;
#endregion

namespace EVDELIX.Util
{
    internal static class MenuExtensions
    {
        public static ToolBarPanel GetChartToolBarPanel(this object chartControl)
        {
          // The argument must be a ChartControl, because the search starts from its owner chart.
          return GuiUtil.FindVisualChildByName<ToolBarPanel> ((chartControl as ChartControl).OwnerChart, "ChartToolBarPanel");
        }
        
         public static ContextMenu GetContextMenu(this object chartControl)
        {
          return ((System.Windows.FrameworkElement)chartControl).ContextMenu;
        }
    }
}
