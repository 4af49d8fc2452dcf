/*
 * Defines an internal static class whose static constructor calls an empty Initialize method once,
 * before the class is first used.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using EVDELIX.Gui.CustomLevel;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.NinjaScript;

namespace EVDELIX.Gui.CustomLevel
{
  internal static class CustomLevelAlertWindowDesigner
  {
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static CustomLevelAlertWindowDesigner()
    {
      // The first outside call to Initialize triggers this constructor first, so the empty body
      // runs twice on that call. Since it does nothing, repeat calls are harmless.
      Initialize();
    }


    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static void Initialize()
    {
    }


  }
}
