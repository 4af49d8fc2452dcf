/*
 * Supplies helper members for the license manager window: loading its XAML content, reaching the
 * shared license API, bolding a selected button, and refreshing the license grid that a given data
 * source belongs to.
 */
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
        private static bool aab;

        private void InitializeComponent()
        {
            Content = WindowUtil.LoadContent("LicenseManagerWindow.xaml");
        }

        private APIEngine GetAPIEngine()
        {
            return EvdelixLicenseManager.Instance.API;
        }

        private void Button_GotFocusSelect(Button button, bool selected)
        {
            if (button != null)
                button.FontWeight = selected ? FontWeights.Bold : FontWeights.Normal;
        }

        private void UpdateGridSource(object licenses)
        {
            // This is a reference comparison, so any source other than assignedLicenses refreshes
            // the available-licenses grid.
            if (licenses == assignedLicenses)
            {
                RefreshAssignedLicensesData();
                UpdateAssignedLicensesSelection();
            }
            else
            {
                RefreshAvailableLicensesData();
                UpdateAvailableProductsSelection();
            }
        }
    }
}
