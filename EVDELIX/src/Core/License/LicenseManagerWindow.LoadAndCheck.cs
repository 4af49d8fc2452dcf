/*
 * Starts background loads of user licenses, unregistered products and registered computers through
 * ActionWorker, and fetches the licenses linked to a computer identifier with two API requests in
 * a row. Grid updates from that fetch go through Dispatcher.Invoke. The Check methods then set
 * button enablement, label text and grid visibility from shared fields such as userLicenses,
 * unregisteredProducts and registeredComputers, so their result depends on what the loads last
 * stored there.
 */
using EVDELIX.Common;
using EVDELIX.Core.License.ResponseObjects;
using NinjaTrader.Gui.Tools;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EVDELIX.Core.License
{
    internal partial class LicenseManagerWindow : NTWindow
    {
        /// <summary>
        /// Writes the chosen license type into the first row of dgUnregisteredProducts, whichever
        /// combo box raised the event, then may show confirmation and info dialogs for a
        /// subscription request.
        /// </summary>
        private void RequestLicense_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (!(sender is ComboBox cb))
                return;

            // A hard cast: a selection that is null or of another type throws here or on
            // item.LicenseType.
            var item = (LicenseTypeComboboxItem)cb.SelectedItem;

            ((DataRowView)dgUnregisteredProducts.Items[0]).Row["ReqLicenseType"] = item.LicenseType;

            // Runs before the dialogs, so the send button reflects the new choice even if the user
            // later answers No; the chosen type stays in the row either way.
            CheckSendRegisterRequests();

            // Dialogs appear only when the row allows subscription and Subscr was picked; for
            // example, Subscr on a row with AllowSubscr false returns here silently.
            if (!(bool)((DataRowView)dgUnregisteredProducts.Items[0]).Row["AllowSubscr"] || item.LicenseType != LicenseType.Subscr)
                return;

            var product = (Product)((DataRowView)dgUnregisteredProducts.Items[0]).Row["ProdID"];

            // Products other than the three listed cases get no dialog and just fall out of the
            // switch.
            switch (product)
            {
                case Product.CLS_ForexExpert:

                    // Answering anything but Yes leaves the method before the follow-up message is
                    // shown.
                    if (MessageBox.Show(EvdelixVariables.Instance.GetVariableValue<string>(Constants.Lang_Window_License_Confirm_RegisterForexExpertDemo, null), Constants.Lang_Common_Confirmation, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        return;

                    MessageBox.Show(EvdelixVariables.Instance.GetVariableValue<string>(Constants.Lang_WindowAddOn_License_Confirm_RequestTrial, null));

                    break;

                // Expert and SatchmoIndicator share the same demo confirmation and
                // free-registration message.
                case Product.Expert:
                case Product.SatchmoIndicator:

                    if (MessageBox.Show(EvdelixVariables.Instance.GetVariableValue<string>(Constants.Lang_Window_License_Confirm_RegisterDemo, null), Constants.Lang_Common_Confirmation, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        return;

                    MessageBox.Show(EvdelixVariables.Instance.GetVariableValue<string>(Constants.Lang_Window_License_Confirm_RegisterFree, null));

                    break;
            }
        }

        private void LoadUserLicenses()
        {
            // Nothing runs unless PrepareAction returns an AsyncAction; results are handled by
            // CompletedLoadUserLicenses.
            if (ActionWorker.PrepareAction(
                    Constants.Event_LoadUserLicenses,
                    DoLoadUserLicenses,
                    CompletedLoadUserLicenses) is AsyncAction act)
            {
                // Username and password are read here, at the moment the action is prepared.
                act.SetParameters(new object[] { tbUsername.Text, pbPassword.Password });

                ActionWorker.RunAction(ref act);
            }
        }

        private void LoadUnregisteredProducts(bool afterSendRegisterRequests = false)
        {
            // Clearing the source first leaves the grid empty while the background load runs.
            dgUnregisteredProducts.ItemsSource = null;
            dgUnregisteredProducts.Items.Refresh();

            if (ActionWorker.PrepareAction(
                        Constants.Event_LoadUnregisteredProducts,
                        DoLoadUnregisteredProducts,
                        CompletedLoadUnregisteredProducts) is AsyncAction act)
            {
                // The flag is passed through to DoLoadUnregisteredProducts unchanged.
                act.SetParameters(afterSendRegisterRequests);

                ActionWorker.RunAction(ref act);
            }
        }

        private void LoadRegisteredComputers()
        {
            if (ActionWorker.PrepareAction(
                        Constants.Event_LoadRegisteredComputers,
                        DoLoadRegisteredComputers,
                        CompletedLoadRegisteredComputers) is AsyncAction act)
                ActionWorker.RunAction(ref act);
        }

        /// <summary>
        /// Each response is read from api.CurrentRequest after its request, so each read must
        /// directly follow its own call. If the API is not available, the grids keep their current
        /// content.
        /// </summary>
        private void LoadLinkedLicenses(string cuid)
        {
            var api = EvdelixLicenseManager.Instance.API;

            if (api == null)
                return;

            APICommandRequests.GetAssignedLicenses(cuid);

            var response = api.CurrentRequest.Response;

            // An error only clears the assigned grid; the available-licenses request below still
            // runs.
            if (response.HasError)
            {
                Dispatcher.Invoke(() => ClearAssignedLicensesGrid());
            }
            else
            {
                if (response.ResponseObject is LinkedLicenses)
                {
                    assignedLicenses = (LinkedLicenses)response.ResponseObject;
                }
                else
                {
                    // A response of another type reuses the existing object, created if null and
                    // emptied, so the grid gets an empty list rather than null.
                    if (assignedLicenses == null)
                        assignedLicenses = new LinkedLicenses(null);

                    ((LinkedLicenses)assignedLicenses).Clear();
                }

                Dispatcher.Invoke(() => UpdateGridSource(assignedLicenses));
            }

            APICommandRequests.GetAvailableLicenses(cuid);

            response = api.CurrentRequest.Response;

            if (response.HasError)
            {
                Dispatcher.Invoke(() => ClearAvailableLicensesGrid());

                // An error here stops the method after clearing only the available grid.
                return;
            }

            if (response.ResponseObject is LinkedLicenses)
            {
                availableLicenses = (LinkedLicenses)response.ResponseObject;
            }
            else
            {
                if (availableLicenses == null)
                    availableLicenses = new LinkedLicenses(null);

                ((LinkedLicenses)availableLicenses).Clear();
            }

            Dispatcher.Invoke(() => UpdateGridSource(availableLicenses));
        }

        /// <summary>
        /// Unlike ClearAvailableLicensesGrid, this also disables the copy and paste buttons, which
        /// act on assigned licenses.
        /// </summary>
        private void ClearAssignedLicensesGrid()
        {
            dgAssignedLicenses.ItemsSource = null;
            dgAssignedLicenses.CommitEdit();

            btnCopyAssigned.IsEnabled = false;
            btnPasteAssigned.IsEnabled = false;
        }

        private void ClearAvailableLicensesGrid()
        {
            dgAvailableProducts.ItemsSource = null;
            dgAvailableProducts.CommitEdit();
        }

        private void LoadUserName()
        {
            // Loads stored add-on data from file into userAddons.
            userAddons.LoadFromFile();
        }

        private void UsernameChangedHandler(object sender, TextChangedEventArgs e)
        {
            CheckLoginStatus();
        }

        private void PasswordChangedHandler(object sender, RoutedEventArgs args)
        {
            CheckLoginStatus();
        }

        private void CheckLoginStatus()
        {
            // Leaves the login button unchanged while either control is still null.
            if (tbUsername == null || pbPassword == null)
                return;

            // Both fields must be non-empty; whitespace-only text still counts as filled.
            this.btnLogin.IsEnabled = !string.IsNullOrEmpty(tbUsername.Text) && !string.IsNullOrEmpty(pbPassword.Password);
        }

        private void CheckLicensesCount()
        {
            // The grid and the info label are shown in opposite cases: no licenses shows the
            // label, one or more shows the grid. Hidden keeps their layout space.
            dgProducts.Visibility = (userLicenses != null && ((ProductLicenses)userLicenses).Licenses.Count > 0) ? Visibility.Visible : Visibility.Hidden;
            lblLicenseInfo.Visibility = (userLicenses == null || ((ProductLicenses)userLicenses).Licenses.Count == 0) ? Visibility.Visible : Visibility.Hidden;
        }

        private void CheckSendExtendLicenseRequests()
        {
            if (dgProducts == null)
                return;

            var state = false;

            // Enables the button as soon as one row has a period type other than Unknown; rows
            // Unknown, Unknown, then any other type give true on the third row. An empty grid
            // leaves it disabled.
            foreach (DataRowView row in dgProducts.Items)
            {
                if ((LicenseType)row.Row["LicensePeriodType"] == LicenseType.Unknown)
                    continue;

                state = true;

                break;
            }

            btnSendExtendLicenseRequests.IsEnabled = state;
        }

        private void CheckUnregisteredProducts()
        {
            // Same complementary visibility as CheckLicensesCount, for the unregistered products
            // list.
            dgUnregisteredProducts.Visibility = (unregisteredProducts != null && unregisteredProducts.Count > 0) ? Visibility.Visible : Visibility.Hidden;
            lblUnregisteredProductsInfo.Visibility = (unregisteredProducts == null || unregisteredProducts.Count == 0) ? Visibility.Visible : Visibility.Hidden;
        }

        private void CheckSendRegisterRequests()
        {
            if (dgUnregisteredProducts == null)
                return;

            var state = false;

            // Same rule as CheckSendExtendLicenseRequests, applied to the requested type chosen
            // per row.
            foreach (DataRowView row in dgUnregisteredProducts.Items)
            {
                if ((LicenseType)row.Row["ReqLicenseType"] == LicenseType.Unknown)
                    continue;

                state = true;

                break;
            }

            btnSendRegisterRequests.IsEnabled = state;
        }

        private void CheckRegisterCurrentComputer()
        {
            var api = EvdelixLicenseManager.Instance.API;

            if (api == null || btnRegisterCurrentComputer == null)
                return;

            var state = false;

            // With no computer list loaded, the button stays disabled.
            if (registeredComputers != null)
            {
                // Enabled only when there is room and this computer is not listed; with a limit of
                // 3 and 2 registered entries, it is enabled unless one entry's Name equals
                // ComputerUID.
                state = registeredComputers.Computers.Count < maximumAllowedComputers;

                if (state)
                {
                    foreach (var computer in registeredComputers.Computers)
                    {
                        if (computer.Name != EvdelixLicenseManager.Instance.ComputerUID)
                            continue;

                        state = false;

                        break;
                    }
                }
            }

            btnRegisterCurrentComputer.IsEnabled = state;
        }

        private void CheckDefaultUserButton()
        {
            if (btnDefaultUser == null)
                return;

            // Tag holds a boxed int; 0 shows the plain name with the unset option, 1 appends the
            // current-user text in red with the set option. Any other value changes nothing, and a
            // non-int Tag throws on the cast.
            if ((int)btnDefaultUser.Tag == 0)
            {
                lblUserFullname.Content = loggedUser.Name;
                lblUserFullname.Foreground = (Brush)textBrush;
                btnDefaultUser.Content = Constants.Lang_License_UnsetDefaultUser;
                btnDefaultUser.ToolTip = Constants.Lang_License_UnsetDefaultUserTooltip;
            }

            if ((int)btnDefaultUser.Tag == 1)
            {
                lblUserFullname.Content = loggedUser.Name + Constants.Lang_License_UserCurrent;
                lblUserFullname.Foreground = Brushes.Red;
                btnDefaultUser.Content = Constants.Lang_License_SetDefaultUser;
                btnDefaultUser.ToolTip = Constants.Lang_License_SetDefaultUserTooltip;
            }
        }
    }
}
