using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using EVDELIX.Core.License.RequestObjects;
using EVDELIX.Core.License.ResponseObjects;
using NinjaTrader.Gui.Tools;

namespace EVDELIX.Core.License
{
    internal partial class LicenseManagerWindow : NTWindow
    {
        /// <summary>
        /// Return TRUE if LicenseManagerWindow is open
        /// </summary>
        public static bool WindowDisplayed
        {
            get { return aab; }
            set { aab = value; }
        }


        public LicenseManagerWindow()
        {
            InitializeComponent();

            Width = 1100;
            MinWidth = 650;
            MaxWidth = 1100;
            Height = 490;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Title = EVDELIX.Common.Constants.ApplicationName + EVDELIX.Common.Constants.Copyright;

            this.InitControls(this.Content as DependencyObject);
        }

        public void Show()
        {
            WindowDisplayed = true;

            base.Show();
        }


        /// <summary>
        /// Drives the paste button and the "stored" label from the copied assignments cache and the
        /// selected computer row.
        /// </summary>
        private void CheckPasteButton()
        {
            string name = "";

            this.lblAssignedStored.Visibility = Visibility.Hidden;

            // The label shows whenever the cache holds entries, even when pasting is not allowed.
            if (assignedCache != null && assignedCache.Count > 0)
            {
                this.lblAssignedStored.Visibility = Visibility.Visible;
            }

            if (this.dgComputers.SelectedItems.Count > 0)
            {
                // Only the first selected row is used; its COMPUTERNAME is compared with the cache
                // Tag.
                DataRowView selected_row = (DataRowView)dgComputers.SelectedItems[0];
                name = (string)selected_row.Row["COMPUTERNAME"];
            }

            // Si n'y a rien dans le stockage
            // pas de paste
            // pas de ligne dans computer
            // Si on selectionne la ligne déjà coller 
            this.btnPasteAssigned.IsEnabled = assignedCache != null && assignedCache.Count > 0 && this.dgComputers.SelectedItems.Count > 0 && !String.IsNullOrEmpty(assignedCache.FromCUID) && assignedCache.FromCUID != name;
        }

      
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.
        /// </param>
        private void PasswordKeyDown(object sender, KeyEventArgs e)
        {
            // Enter submits the login only when both username and password are filled; otherwise
            // the key does nothing here.
            if (e.Key == Key.Return)
            {
                if (!String.IsNullOrEmpty(tbUsername.Text) && !String.IsNullOrEmpty(pbPassword.Password))
                {
                    // Passing null as the event args reuses the button handler, so that handler
                    // must not read its e argument.
                    this.ButtonLoginClick(this.btnLogin, null);
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.
        /// </param>
        private void UsernameKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter with an empty username keeps focus in the field instead of moving on.
                if (!String.IsNullOrEmpty(tbUsername.Text))
                {
                    EVDELIX.Util.WindowUtil.FocusToNextElement(e);
                }
            }
        }

        /// <param name="enabled">
        /// if set to <c>true</c> [enabled].
        /// </param>
        private void SwitchControls(bool enabled)
        {
            // Controls are only toggled while a user is logged in; before login the call leaves
            // them as they are.
            if (loggedUser != null && loggedUser.Logged)
            {
                btnDefaultUser.IsEnabled = enabled;

                chbRememberUsername.IsEnabled = enabled;

                tcMain.IsEnabled = enabled;
            }
        }


        private void UpdateAvailableProductsSelection()
        {
            // Adding is possible only when at least one free license is listed.
            this.btnAddAssignedProduct.IsEnabled = this.dgAvailableProducts.Items.Count > 0;

            if (dgAvailableProducts.Items.Count > 0)
            {
                // On selectionne la première ligne explicitement par ce que on a besoin de copier la donnée
                dgAvailableProducts.SelectedIndex = 0;
            }
        }

        private void UpdateAssignedLicensesSelection()
        {
            // Removing is possible only when at least one assigned license is listed.
            this.btnRemoveAssignedProduct.IsEnabled = this.dgAssignedLicenses.Items.Count > 0;

            if (dgAssignedLicenses.Items.Count > 0)
            {
                // On selectionne la première ligne explicitement par ce que on a besoin de copier la donnée
                dgAssignedLicenses.SelectedIndex = 0;
            }
        }

        private void RefreshAssignedLicensesData()
        {
            // Assumes assignedLicenses is a LinkedLicenses; any other type makes the cast null and
            // throws here.
            this.dgAssignedLicenses.ItemsSource = (assignedLicenses as LinkedLicenses).GetDataTable().DefaultView;
            // Copy stays disabled for a computer with no assigned licenses, so an empty set is
            // never cached.
            this.btnCopyAssigned.IsEnabled = (assignedLicenses as LinkedLicenses).GetDataTable().Rows.Count > 0;
        }

        private void ClearAssignedLicensesData()
        {
            ClearAssignedLicensesGrid();
        }

        private void RefreshAvailableLicensesData()
        {
            this.dgAvailableProducts.ItemsSource = (availableLicenses as LinkedLicenses).GetDataTable().DefaultView;
        }

        private void ClearAvailableLicensesData()
        {
            ClearAvailableLicensesGrid();
        }
    }
}
