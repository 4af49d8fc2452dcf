using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NinjaTrader.Gui.Tools;
using EVDELIX.Core.License.ResponseObjects;
using EVDELIX.Common;
using EVDELIX.Gui;

namespace EVDELIX.Core.License
{
    /// <summary>
    /// LicenseManagerWindow - Represents the NinjaTrader AddOn window.
    /// </summary>
    partial class LicenseManagerWindow : NTWindow
    {
        #region Variables

        private int extend_count = 0;
        private UserAddons userAddons = null;
        private LoggedUser loggedUser = null;
        /// <summary>
        /// Last licenses fetched from the server; reset to null before each fetch, so it stays null
        /// if that fetch fails.
        /// </summary>
        private ProductLicenses userLicenses = null;
        /// <summary>
        /// Table built from userLicenses; DoLoadUnregisteredProducts reads its rows to drop
        /// products the user already holds.
        /// </summary>
        private DataTable dtProdcuts = null;
        /// <summary>
        /// Reused across loads: it is cleared and refilled rather than replaced.
        /// </summary>
        private EvdelixProducts unregisteredProducts = null;
        private object currentTabItem = null;
        private RegisteredComputers registeredComputers = null;
        private int maximumAllowedComputers = 0;
        private object assignedLicenses = null;
        private object availableLicenses = null;
        private AssignedProductsCache assignedCache = null;

        //UI
        bool controlsInitialized = false;
        Grid gridMain = null;
        TextBox tbUsername = null;
        PasswordBox pbPassword = null;
        Button btnLogin = null;
        CheckBox chbRememberUsername = null;
        TextBox tbPCID = null;
        TextBox tbPCName = null;
        TabControl tcMain = null;
        Label lblLicenseInfo = null;
        DataGrid dgProducts = null;
        Button btnSendExtendLicenseRequests = null;
        DataGrid dgUnregisteredProducts = null;
        Label lblUnregisteredProductsInfo = null;
        Button btnSendRegisterRequests;
        Label lblUserFullname = null;
        Button btnRegisterCurrentComputer = null;
        DataGrid dgComputers = null;
        DataGrid dgAssignedLicenses = null;
        DataGrid dgAvailableProducts = null;
        Button btnAddAssignedProduct = null;
        Button btnRemoveAssignedProduct = null;
        Label lblUsername = null;
        Button btnDefaultUser = null;
        Button btnCopyAssigned = null;
        Button btnPasteAssigned = null;
        Label lblAssignedStored = null;
        Label lblAction = null;
        ProgressBar pbAction = null;
        Label lblVersion = null;
        SolidColorBrush textBrush = null;
        Label lblServer = null;

        //New Version        
        Label lblNewVersion = null;

        #endregion

        #region Progress Control Methods

        /// <summary>
        /// Returns without doing anything if the progress label or bar has not been created yet.
        /// Otherwise it sets the wait cursor, shows the message with an indeterminate bar and
        /// disables controls through SwitchControls(false). Each call should be matched by
        /// StopAction, or the cursor and the disabled controls stay that way.
        /// </summary>
        private void StartAction(string action)
        {
            if (lblAction == null)
                return;

            if (pbAction == null)
                return;

            Mouse.OverrideCursor = Cursors.Wait;
            lblAction.Content = action;
            lblAction.Visibility = Visibility.Visible;
            pbAction.Visibility = Visibility.Visible;
            pbAction.IsIndeterminate = true;
            SwitchControls(false);
        }

        /// <summary>
        /// Undoes StartAction: clears and hides the label and bar, restores the arrow cursor and
        /// re-enables controls.
        /// </summary>
        private void StopAction()
        {
            if (lblAction == null)
                return;

            if (pbAction == null)
                return;

            lblAction.Content = string.Empty;
            lblAction.Visibility = Visibility.Hidden;
            pbAction.IsIndeterminate = false;
            pbAction.Visibility = Visibility.Hidden;
            Mouse.OverrideCursor = Cursors.Arrow;
            SwitchControls(true);
        }

        #endregion

        #region Login

        /// <summary>
        /// The argument is an object array holding the username at index 0 and the password at
        /// index 1. The result is left null when there is no engine or the request fails, so
        /// CompletedLogin stops early in those cases.
        /// </summary>
        private void DoLogin(object sender, DoWorkEventArgs e)
        {
            var apiEngine = GetAPIEngine();
            if (apiEngine == null)
                return;

            object[] credentials = (object[])e.Argument;
            APICommandRequests.LoginUser((string)credentials[0], (string)credentials[1]);
            e.Result = null;

            var response = apiEngine.CurrentRequest.Response;
            if (response.HasError)
            {
                Logger.Instance.Log("", "" + response.Error.ToString());
                // Only an error of level 3 gets the connection dialog; other errors are just
                // logged.
                if (response.Error.Level == 3)
                    Dialogs.ShowErrorDialog("Can't connect to license server. Please check your internet connection or contact support.", "", false, true);
                return;
            }

            loggedUser = (LoggedUser)response.ResponseObject;
            e.Result = loggedUser;
        }

        /// <summary>
        /// A null result means DoLogin already failed. A LoggedUser with Error set is a rejected
        /// login: each known error type is logged and shown as a warning, then the method returns.
        /// Types not listed in the switch return silently.
        /// </summary>
        private void CompletedLogin(object sender, RunWorkerCompletedEventArgs e)
        {
            string caption = "";

            if (e.Result == null)
                return;

            if (loggedUser.Error)
            {
                switch (loggedUser.ErrorType)
                {
                    case LoginError.RegistrationIncomplete:
                        Logger.Instance.Log("", "");
                        Dialogs.ShowWarningDialog("", caption, false, true);
                        break;
                    case LoginError.InvalidPassword:
                        Logger.Instance.Log("", "");
                        Dialogs.ShowWarningDialog("", caption, false, true);
                        break;
                    case LoginError.UserBlocked:
                        Logger.Instance.Log("", "");
                        Dialogs.ShowWarningDialog("", caption, false, true);
                        break;
                    case LoginError.UserNotFound:
                        Logger.Instance.Log("", "" + tbUsername.Text + "");
                        Dialogs.ShowWarningDialog("" + tbUsername.Text + "", caption, false, true);
                        break;
                }
                return;
            }

            // After a successful login the credential fields and login button are locked and the
            // tabs are enabled.
            tbUsername.IsEnabled = false;
            pbPassword.IsEnabled = false;
            btnLogin.IsEnabled = false;
            tcMain.IsEnabled = true;
            chbRememberUsername.IsEnabled = true;
            lblLicenseInfo.Foreground = Brushes.Black;
            lblLicenseInfo.Content = "";
            GetDefaultUser();

            // Falls back to the typed username when the server returns an empty name.
            if (loggedUser.Name.Length == 0)
                loggedUser.Name = tbUsername.Text;

            btnDefaultUser.Visibility = Visibility.Visible;
            // The Tag value is 1 when userAddons has addons and 0 otherwise; userAddons is read
            // after GetDefaultUser has run.
            btnDefaultUser.Tag = 0;
            if (userAddons != null && userAddons.HasAddons)
                btnDefaultUser.Tag = 1;

            CheckDefaultUserButton();
            // Makes WPF re-evaluate the CanExecute state of commands now that the login state has
            // changed.
            CommandManager.InvalidateRequerySuggested();
            LoadUserLicenses();
        }

        #endregion

        #region Loading

        private void DoLoadLinkedLicenses(object sender, DoWorkEventArgs e)
        {
            object[] args = (object[])e.Argument;
            LoadLinkedLicenses((string)args[0]);
        }

        private void CompletedLoadLinkedLicenses(object sender, RunWorkerCompletedEventArgs e)
        {
            CheckPasteButton();
        }

        /// <summary>
        /// Can run on a worker or be called directly with null arguments from
        /// DoLoadUnregisteredProducts, hence the null check on e. It does nothing when there is no
        /// engine or its Ticket is empty, that is, before a login.
        /// </summary>
        private void DoLoadUserLicenses(object sender, DoWorkEventArgs e)
        {
            var apiEngine = GetAPIEngine();
            if (apiEngine == null)
                return;

            if (string.IsNullOrEmpty(apiEngine.Ticket))
                return;

            userLicenses = null;
            APICommandRequests.GetUserLicenses();

            var response = apiEngine.CurrentRequest.Response;
            if (response.HasError)
                Dialogs.ShowErrorDialog("" + response.Error.Message, "", true, true);
            else if (response.HasData)
            {
                userLicenses = (ProductLicenses)response.ResponseObject;
                maximumAllowedComputers = userLicenses.MaximumAllowedComputers;
                dtProdcuts = userLicenses.GetDataTable();
            }

            if (e != null)
                e.Result = userLicenses;
        }

        private void CompletedLoadUserLicenses(object sender, RunWorkerCompletedEventArgs e)
        {
            // Binds only after a successful fetch. The license checks below run either way.
            if (e.Result != null)
                dgProducts.ItemsSource = dtProdcuts.DefaultView;

            CheckSendExtendLicenseRequests();
            CheckLicensesCount();
        }

        /// <summary>
        /// The argument selects whether licenses are fetched again first, synchronously, so that
        /// dtProdcuts is current for the filtering below.
        /// </summary>
        private void DoLoadUnregisteredProducts(object sender, DoWorkEventArgs e)
        {
            bool reloadLicenses = (bool)e.Argument;

            var apiEngine = GetAPIEngine();
            if (apiEngine == null)
                return;

            EvdelixProducts localProducts = EvdelixProducts.GetEvdelixIndicators();

            if (unregisteredProducts == null)
                unregisteredProducts = new EvdelixProducts();
            unregisteredProducts.Clear();

            if (reloadLicenses)
                DoLoadUserLicenses(null, null);

            AuthorizedProducts authorizedProducts = null;
            APICommandRequests.GetAuthorizedProducts();

            var response = apiEngine.CurrentRequest.Response;
            // When the server reports an error or returns no data, the local list is emptied, so
            // no product is offered for registration.
            if (response.HasError)
                localProducts.Products.Clear();
            else if (!response.HasData)
                localProducts.Products.Clear();
            else
            {
                authorizedProducts = (AuthorizedProducts)response.ResponseObject;

                // Keys are collected first and removed in a second loop, which avoids changing the
                // collection while it is being enumerated.
                List<string> notAuthorized = new List<string>();
                foreach (KeyValuePair<string, EvdelixProduct> product in localProducts.Products)
                    if (!authorizedProducts.IsAuthorized(product.Key))
                        notAuthorized.Add(product.Key);

                foreach (string key in notAuthorized)
                    localProducts.Products.Remove(key);
            }

            // Drops products that already appear in the user's license table. For example, with
            // local A, B and C, authorized A and B, and A licensed, only B remains at this point.
            if (dtProdcuts != null)
                foreach (DataRow row in dtProdcuts.Rows)
                    if (localProducts.Products.ContainsKey((string)row[""]))
                        localProducts.Products.Remove((string)row[""]);

            // Passed by ref, so this call may change the local list before it is copied.
            APICommandRequests.GetRegisterRequests(ref localProducts);

            foreach (KeyValuePair<string, EvdelixProduct> product in localProducts.Products)
                unregisteredProducts.Add(product.Value);
        }

        #endregion
    }
}
