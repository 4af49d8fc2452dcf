using System.Windows;
using System.Windows.Controls;
using DataTable = System.Data.DataTable;
using NinjaTrader.Gui.Tools;
using EVDELIX.Core.License.ResponseObjects;
using EVDELIX.Core.License.RequestObjects;
using EVDELIX.Util;

namespace EVDELIX.Core.License
{
    internal partial class LicenseManagerWindow : NTWindow
    {
    }
}
