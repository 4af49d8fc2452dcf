/*
 * Sets up the license manager window once its content tree exists: it locates the named controls,
 * fills in the computer ID, machine name, version and server labels, and attaches the event
 * handlers that drive login, license requests and computer/product assignment. InitControls runs
 * the steps in a fixed order: it loads stored user data, finds the controls, applies the loading
 * state, builds the extra grid columns, and wires events before it sets focus.
 * ProductsGridInitColumns is called from InitControls and adds a per-row ComboBox column to the
 * products grid. Any exception during setup is shown in an error dialog instead of being rethrown.
 */
using static EVDELIX.Common.ComponentModel.Converter;
using static EVDELIX.Common.Features;
using NinjaTrader.Gui.Tools;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace EVDELIX.Core.License
{
    internal partial class LicenseManagerWindow : NTWindow
    {
        /// <summary>
        /// Builds the window's control fields from the logical tree under content and wires them
        /// up. The controlsInitialized flag is set to false before setup and to true only after
        /// every step has succeeded. An exception therefore leaves it false, and the steps after
        /// the failing one are skipped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitControls(DependencyObject content)
        {
            string stage;
            // With no content there is nothing to search, so the method returns early. The fields
            // and controlsInitialized keep whatever values they had.
            if (content == null)
            {
                return;
            }
            this.controlsInitialized = false;
            try
            {
                // The stored username loaded here decides later whether the remember checkbox is
                // ticked and which box receives focus.
                this.userAddons = new UserAddons();
                this.userAddons.LoadFromFile();
                // These are static events, so each call to InitControls adds one more subscription
                // for this window.
                ActionWorker.ActionStarted += new ActionStartedEventHandler(this.StartAction);
                ActionWorker.ActionStopped += new ActionStoppedEventHandler(this.StopAction);
                // FindResource throws if the key is missing, and that exception is caught below.
                // If the resource exists but is not a SolidColorBrush, the as-cast yields null
                // instead.
                this.textBrush = Application.Current.FindResource("sbBrushText") as SolidColorBrush;
                // FindLogicalNode matches by element Name and returns null when no node has that
                // name. The as-cast also gives null for a control of another type, which is why
                // most fields below are null-checked before use.
                this.gridMain = LogicalTreeHelper.FindLogicalNode(content, "GridMain") as Grid;
                this.tbUsername = LogicalTreeHelper.FindLogicalNode(content, "TbUsername") as TextBox;
                this.pbPassword = LogicalTreeHelper.FindLogicalNode(content, "PbPassword") as PasswordBox;
                this.btnLogin = LogicalTreeHelper.FindLogicalNode(content, "BtnLogin") as Button;
                this.chbRememberUsername = LogicalTreeHelper.FindLogicalNode(content, "ChbRememberUsername") as CheckBox;
                this.tbPCID = LogicalTreeHelper.FindLogicalNode(content, "TbPCID") as TextBox;
                this.tbPCName = LogicalTreeHelper.FindLogicalNode(content, "TbPCName") as TextBox;
                this.tcMain = LogicalTreeHelper.FindLogicalNode(content, "TcMain") as TabControl;
                this.lblLicenseInfo = LogicalTreeHelper.FindLogicalNode(content, "lblLicenseInfo") as Label;
                this.dgProducts = LogicalTreeHelper.FindLogicalNode(content, "DgProducts") as DataGrid;
                // This is one of the few lookups used without a null check, so a missing
                // DgProducts throws here and lands in the catch.
                this.dgProducts.Background = Brushes.Transparent;
                this.btnSendExtendLicenseRequests = LogicalTreeHelper.FindLogicalNode(content, "BtnSendExtendLicenseRequests") as Button;
                this.dgUnregisteredProducts = LogicalTreeHelper.FindLogicalNode(content, "DgUnregisteredProducts") as DataGrid;
                this.lblUnregisteredProductsInfo = LogicalTreeHelper.FindLogicalNode(content, "LblUnregisteredProductsInfo") as Label;
                this.btnSendRegisterRequests = LogicalTreeHelper.FindLogicalNode(content, "BtnSendRegisterRequests") as Button;
                this.lblUserFullname = LogicalTreeHelper.FindLogicalNode(content, "lblUserFullname") as Label;
                this.btnRegisterCurrentComputer = LogicalTreeHelper.FindLogicalNode(content, "BtnRegisterCurrentComputer") as Button;
                this.dgComputers = LogicalTreeHelper.FindLogicalNode(content, "DgComputers") as DataGrid;
                this.dgAssignedLicenses = LogicalTreeHelper.FindLogicalNode(content, "DgAssignedLicenses") as DataGrid;
                this.dgAvailableProducts = LogicalTreeHelper.FindLogicalNode(content, "DgAvailableProducts") as DataGrid;
                this.btnAddAssignedProduct = LogicalTreeHelper.FindLogicalNode(content, "BtnAddAssignedProduct") as Button;
                this.btnRemoveAssignedProduct = LogicalTreeHelper.FindLogicalNode(content, "BtnRemoveAssignedProduct") as Button;
                this.lblUsername = LogicalTreeHelper.FindLogicalNode(content, "LblUsername") as Label;
                this.btnDefaultUser = LogicalTreeHelper.FindLogicalNode(content, "BtnDefaultUser") as Button;
                this.btnCopyAssigned = LogicalTreeHelper.FindLogicalNode(content, "BtnCopyAssigned") as Button;
                this.btnPasteAssigned = LogicalTreeHelper.FindLogicalNode(content, "BtnPasteAssigned") as Button;
                this.lblAssignedStored = LogicalTreeHelper.FindLogicalNode(content, "LblAssignedStored") as Label;
                this.lblAction = LogicalTreeHelper.FindLogicalNode(content, "LblAction") as Label;
                this.pbAction = LogicalTreeHelper.FindLogicalNode(content, "PbAction") as ProgressBar;
                this.lblVersion = LogicalTreeHelper.FindLogicalNode(content, "lblVersion") as Label;
                this.lblServer = LogicalTreeHelper.FindLogicalNode(content, "lblServer") as Label;
                this.lblNewVersion = LogicalTreeHelper.FindLogicalNode(content, "lblNewVersion") as Label;
                if (this.lblVersion != null)
                {
                    this.lblVersion.Content = String.Format("({0} version: {1})", EVDELIX.Common.Constants.ApplicationName,
                                                            EVDELIX.Common.Constants.ApplicationVersion.ToString(3));
                }
                if (this.tcMain != null)
                {
                    this.tcMain.Background = Brushes.Transparent;
                }
                if (this.tbPCID != null)
                {
                    this.tbPCID.Text = EvdelixLicenseManager.Instance.ComputerUID;
                }
                if (this.tbPCName != null)
                {
                    this.tbPCName.Text = Environment.MachineName;
                }
                if (this.tcMain != null)
                {
                    // The tabs stay disabled and the orange loading message stays shown while
                    // setup runs.
                    this.tcMain.IsEnabled = false;
                }
                if (this.lblLicenseInfo != null)
                {
                    this.lblLicenseInfo.Foreground = Brushes.Orange;
                    this.lblLicenseInfo.Visibility = Visibility.Visible;
                    this.lblLicenseInfo.Content = EVDELIX.Common.Constants.LicenseManagerLoadingMessage;
                }
                if (this.chbRememberUsername != null)
                {
                    this.chbRememberUsername.IsEnabled = false;
                }
                // This branch runs only when a non-empty username was stored. The checkbox is
                // therefore always ticked inside it. The username is prefilled and the password
                // box is emptied.
                if (this.userAddons != null && !String.IsNullOrEmpty(this.userAddons.Username) && this.chbRememberUsername != null)
                {
                    this.chbRememberUsername.IsChecked = !String.IsNullOrEmpty(this.userAddons.Username);
                    this.tbUsername.Text = this.userAddons.Username;
                    this.pbPassword.Password = string.Empty;
                }
                // The computer limit is fixed at 2 each time the controls are initialized, before
                // CheckLicensesCount runs.
                this.maximumAllowedComputers = 2;
                this.CheckLicensesCount();

                // The grid columns are built before any grid event is wired. An error inside these
                // calls, such as a bad column index, goes to the same catch.
                this.ProductsGridInitColumns();
                this.UnregisteredProductsGridInitColumns();
                this.RegisteredComputersGridInitColumns();

                if (this.tbUsername != null)
                {
                    this.tbUsername.TextChanged += new TextChangedEventHandler(this.UsernameChangedHandler);
                    this.tbUsername.KeyDown += new KeyEventHandler(this.UsernameKeyDown);
                }
                if (this.pbPassword != null)
                {
                    this.pbPassword.PasswordChanged += new RoutedEventHandler(this.PasswordChangedHandler);
                    this.pbPassword.GotFocus += new RoutedEventHandler(this.PasswordGotFocus);
                    this.pbPassword.KeyDown += new KeyEventHandler(this.PasswordKeyDown);
                }
                if (this.btnLogin != null)
                {
                    this.btnLogin.Click += new RoutedEventHandler(this.ButtonLoginClick);
                }
                if (this.btnSendExtendLicenseRequests != null)
                {
                    this.btnSendExtendLicenseRequests.Click += new RoutedEventHandler(this.SendExtendLicenseRequestsClick);
                }
                if (this.tcMain != null)
                {
                    this.tcMain.SelectionChanged += new SelectionChangedEventHandler(this.TabControlSelectionChanged);
                }
                if (this.btnSendRegisterRequests != null)
                {
                    this.btnSendRegisterRequests.Click += new RoutedEventHandler(this.SendRegisterRequestsClick);
                }
                if (this.btnRegisterCurrentComputer != null)
                {
                    this.btnRegisterCurrentComputer.Click += new RoutedEventHandler(this.ButtonRegisterCurrentComputerClick);
                }
                if (this.dgComputers != null)
                {
                    this.dgComputers.SelectionChanged += new SelectionChangedEventHandler(this.RegisteredComputersSelectionChanged);
                }
                if (this.btnAddAssignedProduct != null)
                {
                    this.btnAddAssignedProduct.Click += new RoutedEventHandler(this.ButtonAddAssignedProductClick);
                    // The add and remove buttons and both license grids share
                    // AssignedButtonsFocusHandler for LostFocus, so focus leaving any of the four
                    // is handled in one place.
                    this.btnAddAssignedProduct.LostFocus += new RoutedEventHandler(this.AssignedButtonsFocusHandler);
                }
                if (this.btnRemoveAssignedProduct != null)
                {
                    this.btnRemoveAssignedProduct.Click += new RoutedEventHandler(this.ButtonRemoveAssignedProductClick);
                    this.btnRemoveAssignedProduct.LostFocus += new RoutedEventHandler(this.AssignedButtonsFocusHandler);
                }
                if(this.dgAssignedLicenses != null)
                {
                    this.dgAssignedLicenses.GotFocus += new RoutedEventHandler(this.AssignedLicensesGotFocus);
                    this.dgAssignedLicenses.LostFocus += new RoutedEventHandler(this.AssignedButtonsFocusHandler);
                }
                if(this.dgAvailableProducts != null)
                {
                    this.dgAvailableProducts.GotFocus += new RoutedEventHandler(this.AvailableProductsGotFocus);
                    this.dgAvailableProducts.LostFocus += new RoutedEventHandler(this.AssignedButtonsFocusHandler);
                }
                if (this.btnDefaultUser != null)
                {
                    this.btnDefaultUser.Click += new RoutedEventHandler(this.ButtonDefaultUserClick);
                }
                if (this.btnCopyAssigned != null)
                {
                    this.btnCopyAssigned.Click += new RoutedEventHandler(this.ButtonCopyAssignedClick);
                }
                if (this.btnPasteAssigned != null)
                {
                    this.btnPasteAssigned.Click += new RoutedEventHandler(this.ButtonPasteAssignedClick);
                }

                if (this.lblServer != null)
                {
                    string url = EvdelixLicenseManager.Instance.API.ServerAddress;
                    // The fixed prefix is removed and only the text before the first slash is
                    // shown. An address with no slash after the prefix is shown in full.
                    stage = url.Replace("UNREADABLE_PREFIX", "").Split('/')[0];
                    this.lblServer.Content = stage;
                }
                // The extend-request check runs after all handlers are attached, and
                // controlsInitialized turns true only once that check returns.
                this.CheckSendExtendLicenseRequests();
                this.controlsInitialized = true;
                // With no stored username the cursor starts in the username box. Otherwise it
                // starts in the password box, since the username is already filled in.
                if (this.userAddons == null || String.IsNullOrEmpty(this.userAddons.Username))
                {
                    this.tbUsername.Focus();
                }
                else
                {
                    this.pbPassword.Focus();
                }
                if (this.lblNewVersion != null)
                {
                    // Hidden keeps the label's layout space when no newer version is reported, so
                    // the surrounding layout does not shift.
                    this.lblNewVersion.Visibility = EVDELIX.Util.VariousUtil.IsNewVersionAvailable() ? Visibility.Visible : Visibility.Hidden;
                }
            }
            catch (Exception exception)
            {
                // The error is only shown in a dialog, and the window stays open with whatever
                // state was reached before the failure.
                Gui.Dialogs.ShowErrorDialog(exception.Message, "", true, false);
            }
        }

        /// <summary>
        /// Adds an "End Date" column whose cells are each a ComboBox bound to the row item. Each
        /// ComboBox gets its items from IsTrial, its enabled state from Status and its visibility
        /// from HasBaseLicense. Every generated ComboBox reports selection changes to
        /// ExtendLicense_Selected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProductsGridInitColumns()
        {
            DataGridTemplateColumn column = new DataGridTemplateColumn();
            column.Header = "End Date";
            DataTemplate dataTemplate = new DataTemplate();
            FrameworkElementFactory cb = new FrameworkElementFactory(typeof(ComboBox));
            Binding bind;
            // Status is passed through InverseBoolConverter before it reaches IsEnabled on each
            // ComboBox.
            bind = new Binding("Status");
            bind.Converter = new InverseBoolConverter();
            Binding bindVisible;
            bindVisible = new Binding("HasBaseLicense");
            // The visibility binding is declared TwoWay, with BoolToVisibilityConverter mapping
            // the HasBaseLicense flag.
            bindVisible.Mode = BindingMode.TwoWay;
            bindVisible.Converter = new BoolToVisibilityConverter();
            Binding bindLicenseType;
            bindLicenseType = new Binding("IsTrial");
            bindLicenseType.Mode = BindingMode.OneWay;
            // The converter is created with false and turns IsTrial into the list of license-type
            // items. OneWay means a selection never writes back to IsTrial.
            bindLicenseType.Converter = new ProductTypeToComboBoxLicenseTypeItemsConverter(false);

            // Factory property values must match the property type exactly, so these are double
            // literals; an int such as 150 would be rejected.
            cb.SetValue(ComboBox.WidthProperty, 150.0);
            cb.SetValue(ComboBox.HeightProperty, 23.0);
            cb.SetValue(ComboBox.VerticalContentAlignmentProperty, VerticalAlignment.Center);
            cb.SetValue(ComboBox.PaddingProperty, new Thickness(10, 0, 0, 0));
            cb.SetValue(ComboBox.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            cb.SetValue(ComboBox.VerticalAlignmentProperty, VerticalAlignment.Center);
            cb.SetValue(ComboBox.ItemsSourceProperty, bindLicenseType);
            // The handler is attached through the factory, so each row's generated ComboBox calls
            // the same ExtendLicense_Selected method.
            cb.AddHandler(ComboBox.SelectionChangedEvent, new SelectionChangedEventHandler(ExtendLicense_Selected));
            cb.SetBinding(IsEnabledProperty, bind);
            cb.SetValue(ComboBox.ToolTipProperty, "Select an extend license type");
            cb.SetBinding(VisibilityProperty, bindVisible);
            dataTemplate.VisualTree = cb;
            column.CellTemplate = dataTemplate;
            // The column width equals the ComboBox width of 150, so the centered ComboBox fills
            // the cell.
            column.Width = 150;
            column.IsReadOnly = false;
            // Inserting at index 6 places this column seventh and needs at least six existing
            // columns. With fewer, Insert throws ArgumentOutOfRangeException, which InitControls
            // catches.
            dgProducts.Columns.Insert(6, column);
        }
    }
}
