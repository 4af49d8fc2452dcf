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

        private const string ViewMarkup =
            "<Page xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'><DockPanel Name='GridMain' Margin='8'>" +
            "<StackPanel DockPanel.Dock='Top' Orientation='Horizontal'><Label Content='User'/><TextBox Name='TbUsername' Width='180'/><Label Content='Password'/><PasswordBox Name='PbPassword' Width='140'/>" +
            "<Button Name='BtnLogin' Content='Login' IsEnabled='False' Margin='4,0'/><CheckBox Name='ChbRememberUsername' Content='Remember me' VerticalAlignment='Center'/>" +
            "<Label Name='lblVersion'/><Label Name='lblServer'/><Label Name='lblNewVersion' Content='New version available' Foreground='Red'/></StackPanel>" +
            "<StackPanel DockPanel.Dock='Top' Orientation='Horizontal'><Label Content='Computer ID'/><TextBox Name='TbPCID' IsReadOnly='True' Width='260'/><Label Content='Name'/><TextBox Name='TbPCName' IsReadOnly='True' Width='160'/>" +
            "<Label Name='lblUserFullname'/><Label Name='LblUsername'/><Button Name='BtnDefaultUser' Visibility='Collapsed'/></StackPanel>" +
            "<StackPanel DockPanel.Dock='Bottom' Orientation='Horizontal'><Label Name='LblAction' Visibility='Hidden'/><ProgressBar Name='PbAction' Width='200' Height='12' Visibility='Hidden'/></StackPanel>" +
            "<TabControl Name='TcMain'>" +
            "<TabItem Header='Account'><DockPanel><Label DockPanel.Dock='Top' Name='lblLicenseInfo'/><Button DockPanel.Dock='Bottom' Name='BtnSendExtendLicenseRequests' Content='Send extend requests' HorizontalAlignment='Right'/>" +
            "<DataGrid Name='DgProducts' AutoGenerateColumns='False' CanUserAddRows='False'><DataGrid.Columns><DataGridTextColumn Header='Product' Binding='{Binding [Product Name]}'/><DataGridTextColumn Header='License' Binding='{Binding [License Name]}'/>" +
            "<DataGridTextColumn Header='Start' Binding='{Binding [License Date]}'/><DataGridTextColumn Header='Expires' Binding='{Binding [Expire Date]}'/><DataGridTextColumn Header='Days' Binding='{Binding [Days To Expire]}'/><DataGridTextColumn Header='State' Binding='{Binding [License State]}'/></DataGrid.Columns></DataGrid></DockPanel></TabItem>" +
            "<TabItem Header='Products'><DockPanel><Label DockPanel.Dock='Top' Name='LblUnregisteredProductsInfo' Content='No unregistered products.'/><Button DockPanel.Dock='Bottom' Name='BtnSendRegisterRequests' Content='Send register requests' HorizontalAlignment='Right'/>" +
            "<DataGrid Name='DgUnregisteredProducts' AutoGenerateColumns='False' CanUserAddRows='False'><DataGrid.Columns><DataGridTextColumn Header='Product' Binding='{Binding Value.Name}'/></DataGrid.Columns></DataGrid></DockPanel></TabItem>" +
            "<TabItem Header='Registered Computers'><DockPanel><StackPanel DockPanel.Dock='Top' Orientation='Horizontal'><Button Name='BtnRegisterCurrentComputer' Content='Register this computer'/>" +
            "<Button Name='BtnCopyAssigned' Content='Copy'/><Button Name='BtnPasteAssigned' Content='Paste'/><Label Name='LblAssignedStored' Content='Licenses copied'/></StackPanel>" +
            "<DataGrid DockPanel.Dock='Left' Name='DgComputers' CanUserAddRows='False' Width='380'/><StackPanel DockPanel.Dock='Left' VerticalAlignment='Center'><Button Name='BtnAddAssignedProduct' Content='&lt;'/><Button Name='BtnRemoveAssignedProduct' Content='&gt;'/></StackPanel>" +
            "<DataGrid DockPanel.Dock='Left' Name='DgAssignedLicenses' CanUserAddRows='False' Width='280'/><DataGrid Name='DgAvailableProducts' CanUserAddRows='False'/></DockPanel></TabItem>" +
            "</TabControl></DockPanel></Page>";

        private void InitializeComponent()
        {
            Content = WindowUtil.LoadContent(ViewMarkup);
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
