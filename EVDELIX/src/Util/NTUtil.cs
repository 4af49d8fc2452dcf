/*
 * Static helpers that read NinjaTrader's global state: the active workspace name, whether a live
 * or playback connection exists, and the login of the default Gmail share service. They keep no
 * state of their own and can be called in any order.
 */
#region Using declarations

using System.Reflection;
using System.Runtime.CompilerServices;
using EVDELIX.Common;
using NinjaTrader.Cbi;
using NinjaTrader.Core;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.ShareServices;

#endregion

namespace EVDELIX.Util {
  // Checks whether Ninja is connected to a data provider
  internal class NTUtil {

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetActiveWorkspaceName() {
      return NinjaTrader.Core.Globals.ActiveWorkspace;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsConnectedLiveData() {
      if (Connection.Connections == null) return false;
      // The collection is locked while its count is read, and a null collection counts as not
      // connected.
      lock (Connection.Connections) return Connection.Connections.Count > 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsConnectedPlayback() {
      if (Connection.PlaybackConnection == null) return false;
      lock (Connection.PlaybackConnection) return Connection.PlaybackConnection != null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetSharedServiceEmailAddress() {
      foreach (ShareService ss in NinjaTrader.Core.Globals.GeneralOptions.ShareServices) {
        // The full type name must match exactly, so subclasses are skipped; the first configured
        // default Gmail service wins, and no match returns an empty string.
        if (ss.GetType().FullName != "NinjaTrader.NinjaScript.ShareServices.GmailShareService") continue;
        if (!ss.IsConfigured) continue;
        if (!ss.IsDefault) continue;
        return (string)Binding.GetProperty(ss, "Login") ?? "";
      }
      return "";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetMPKey() {
      return EVDELIX.Common.Constants.PackageProductName;
    }

  }
}
