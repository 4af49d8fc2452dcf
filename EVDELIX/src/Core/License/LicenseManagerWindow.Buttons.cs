/*
 * Handles the license manager window's button, combo box and focus events, turning grid selections
 * into API requests. The register, delete, assign and remove paths fetch an APIEngine through
 * GetAPIEngine on the dispatcher thread and stop quietly when it is null. They read HardwareKey
 * and MasterProductID from the first selected DataRowView of the grids. Assign and remove post
 * their requests from a background action prepared by ActionWorker, and refresh the product grids
 * when it completes. Copy and paste share assignedCache, which holds one computer's assigned
 * product IDs until they are pasted onto the selected computer.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.ComponentModel;
using NinjaTrader.Gui.Tools;
using EVDELIX.Common;

namespace EVDELIX.Core.License
{
	internal partial class LicenseManagerWindow : NTWindow
	{
		#region Private Methods

		/// <summary>
		/// Removes every tab, then returns the Base64 form of the UTF-8 bytes. For example, "ab\tc"
		/// becomes "abc", which is bytes 61 62 63 in hex, which gives "YWJj".
		/// </summary>
		private string ObfuscateString(string input)
		{
			//clean tabs
			input = input.Replace("\t", "");
			byte[] b = Encoding.UTF8.GetBytes(input);
			string s = Convert.ToBase64String(b);
			return s;
		}
		#endregion

		#region Event Handlers
		#region Main Buttons
		private void ButtonRegisterCurrentComputerClick(object sender, RoutedEventArgs e)
		{
			string licenseKey;
			string hardwareKey;
			// Only a Button sender goes on. Raising this handler from code with another sender
			// does nothing.
			if (!(sender is Button)) return; // not sending by an ui action
			// GetAPIEngine runs through the Dispatcher, so it executes on the UI thread. A null
			// engine ends the handler without a message.
			var engine = (APIEngine)Dispatcher.Invoke(new Func<APIEngine>(GetAPIEngine));
			if (engine == null) return; // can't connect cancel
			// The user name and machine name are sent in their encoded form as the two request
			// arguments.
			licenseKey = ObfuscateString(Environment.UserName);
			hardwareKey = ObfuscateString(Environment.MachineName);
			try
			{
				// If the request succeeds, the computer list reloads and its grid takes focus. An
				// exception from the request or the reload is logged through Logger instead of
				// being thrown on.
				engine.PostRequest(APICommands.AuthorizedCommands.RegisterCurrentComputer, licenseKey, hardwareKey);
				LoadRegisteredComputers();
				dgComputers.Focus();
			}
			catch (Exception ex)
			{
				Logger.Instance.LogAndError("License Manager", "Call '" + APICommands.AuthorizedCommands.RegisterCurrentComputer + "' error :" + ex.Message, ex);
			}
		}

		private void ButtonDeleteRegisteredComputerClick(object sender, RoutedEventArgs e)
		{
			var engine = (APIEngine)Dispatcher.Invoke(new Func<APIEngine>(GetAPIEngine));
			if (engine == null) return;// no engine
			// The default button is No, so only an explicit Yes continues.
			if (MessageBox.Show("Are you sure?", "Delete Computer", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes) return;
			try
			{
				// The HardwareKey of the first selected computer row names the computer to remove.
				engine.PostRequest(APICommands.AuthorizedCommands.RemoveRegisteredComputer, (string)((DataRowView)dgComputers.SelectedItems[0])["HardwareKey"]);
				LoadRegisteredComputers();
			}
			catch (Exception ex)
			{
				Logger.Instance.LogAndError("License Manager", "Call '" + APICommands.AuthorizedCommands.RemoveRegisteredComputer + "' error :" + ex.Message, ex);
			}
		}
		#endregion

		#region Assign Buttons
		private void ButtonAddAssignedProductClick(object sender, RoutedEventArgs e)
		{
			dgAvailableProducts.Focus();
			// Both an available product and a computer must be selected, or no action is queued.
			if (dgAvailableProducts.SelectedItems.Count == 0) return;//no items
			if (dgComputers.SelectedItems.Count == 0) return;

			var act = ActionWorker.PrepareAction(Properties.Resources.MsgWindowPleaseWait, DoAddAssignedProduct, CompletedAddAssignedProduct);
			if (act == null) return;
			// The hardware key is at index 0 and the product ID is at index 1.
			// DoAddAssignedProduct reads them back from e.Argument in that order.
			act.SetParameters(new object[] { (string)((DataRowView)dgComputers.SelectedItems[0])["HardwareKey"], (int)((DataRowView)dgAvailableProducts.SelectedItems[0])["MasterProductID"] });
			ActionWorker.RunAction(ref act);
		}

		private void DoAddAssignedProduct(Object sender, DoWorkEventArgs e)
		{
			// This runs as background work, so the engine is fetched on the UI thread through
			// Dispatcher.Invoke.
			var engine = (APIEngine)Dispatcher.Invoke(new Func<APIEngine>(GetAPIEngine));
			if (engine == null) return;// no engine
			var pars = (object[])e.Argument;
			// The product ID is sent as text, so 42 becomes "42". The linked licenses then reload
			// for the same hardware key.
			engine.PostRequest(APICommands.AuthorizedCommands.AssignLicense, (string)pars[0], pars[1].ToString());
			LoadLinkedLicenses((string)pars[0]);
		}

		private void CompletedAddAssignedProduct(Object sender, RunWorkerCompletedEventArgs e)
		{
			// The refresh is marshalled to the UI thread so that both grids redraw after the
			// worker finishes.
			Dispatcher.Invoke(new Action(delegate
			{
				dgAvailableProducts.Items.Refresh();
				dgAssignedLicenses.Items.Refresh();
			}));
		}

		private void ButtonRemoveAssignedProductClick(object sender, RoutedEventArgs e)
		{
			dgAssignedLicenses.Focus();
			if (dgAssignedLicenses.SelectedItems.Count == 0) return;//no items
			if (dgComputers.SelectedItems.Count == 0) return;
			var act = ActionWorker.PrepareAction(Properties.Resources.MsgWindowPleaseWait, DoRemoveAssignedProduct, CompletedRemoveAssignedProduct);
			if (act == null) return;
			// Uses the same array layout as the add path, with hardware key first and product ID
			// second.
			act.SetParameters(new object[] { (string)((DataRowView)dgComputers.SelectedItems[0])["HardwareKey"], (int)((DataRowView)dgAssignedLicenses.SelectedItems[0])["MasterProductID"] });
			ActionWorker.RunAction(ref act);

		}

		private void DoRemoveAssignedProduct(Object sender, DoWorkEventArgs e)
		{
			var engine = (APIEngine)Dispatcher.Invoke(new Func<APIEngine>(GetAPIEngine));
			if (engine == null) return;// no engine
			var pars = (object[])e.Argument;
			engine.PostRequest(APICommands.AuthorizedCommands.RemoveAssignedLicense, (string)pars[0], pars[1].ToString());
			LoadLinkedLicenses((string)pars[0]);
		}


		private void CompletedRemoveAssignedProduct(Object sender, RunWorkerCompletedEventArgs e)
		{
			Dispatcher.Invoke(new Action(delegate
			{
				dgAvailableProducts.Items.Refresh();
				dgAssignedLicenses.Items.Refresh();
			}));
		}

		private void ButtonCopyAssignedClick(Object sender, RoutedEventArgs e)
		{
			// Reuses an existing cache, so a new copy replaces the earlier one instead of merging
			// with it.
			if (assignedCache == null)
			{
				assignedCache = new AssignedProductsCache();
			}
			else
			{
				assignedCache.Clear();
			}
			assignedCache.FromCUID = (string)((DataRowView)dgComputers.SelectedItems[0])["HardwareKey"];

			// Collects every row in the assigned grid, not only the selected rows.
			foreach (DataRowView v in dgAssignedLicenses.Items)
			{
				assignedCache.Add((int)v["MasterProductID"]);
			}
			// disable paste button if the copy screen has no items
			CheckPasteButton();
		}


		private void ButtonPasteAssignedClick(Object sender, RoutedEventArgs e)
		{
			if (assignedCache == null) return; // no cache has been initialized
			if (assignedCache.Count == 0) return; // no items on cache to paste
			// Asks for confirmation only when the selected computer already has licenses. A No
			// answer cancels the paste.
			if (dgAssignedLicenses.Items.Count > 0) // if the destination has no items then is not necessary to ask to override the items at destination
			{
				if (MessageBox.Show("Paste will override the existing licenses, are you sure?", "Paste", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.No) return;
			}
			// After ProcessPaste, its ResultMessage is shown and the cache is emptied so the same
			// paste cannot repeat. The licenses then reload for the destination computer.
			assignedCache.ProcessPaste((string)((DataRowView)dgComputers.SelectedItems[0])["HardwareKey"]);
			MessageBox.Show(assignedCache.ResultMessage);
			assignedCache.Clear();
			CheckPasteButton();
			LoadLinkedLicenses((string)((DataRowView)dgComputers.SelectedItems[0])["HardwareKey"]);
		}
		#endregion Assign Buttons
		private void PasswordGotFocus(object sender, RoutedEventArgs e)
		{
			// Selects the whole password on focus so that typing replaces it.
			if (sender is PasswordBox)
				((PasswordBox)sender).SelectAll();
		}

		#region Click events for ComboBoxes
		private void ExtendLicense_Selected(object sender, SelectionChangedEventArgs e)
		{
			if (!(sender is ComboBox)) return; // do nothing 
			// Stores the chosen item's LicenseType, cast to int, in the LicenseDays column of the
			// first selected product row, then rechecks the extend request state.
			var cB = (ComboBox)sender;
			((DataRowView)dgProducts.SelectedItems[0])["LicenseDays"] = (int)((LicenseTypeComboboxItem)cB.SelectedItem).LicenseType;
			CheckSendExtendLicenseRequests();
		}
		#endregion

		private void AssignedLicensesGotFocus(object sender, RoutedEventArgs e)
		{
			// The button that acts on the focused grid gets true, and the other button gets false.
			Button_GotFocusSelect(btnAddAssignedProduct, false);
			Button_GotFocusSelect(btnRemoveAssignedProduct, true);
		}

		private void AvailableProductsGotFocus(object sender, RoutedEventArgs e)
		{
			Button_GotFocusSelect(btnAddAssignedProduct, true);
			Button_GotFocusSelect(btnRemoveAssignedProduct, false);
		}

		private void AssignedButtonsFocusHandler(object sender, RoutedEventArgs e)
		{
			var focused = FocusManager.GetFocusedElement(this);
			// When focus is on neither button, both are cleared, and the grid checks below
			// reselect the button for a focused grid. When focus is on one of the buttons, their
			// states stay unchanged.
			if (focused != btnRemoveAssignedProduct && focused != btnAddAssignedProduct)
			{
				Button_GotFocusSelect(btnAddAssignedProduct, false);
				Button_GotFocusSelect(btnRemoveAssignedProduct, false);
			}
			if (focused == dgAssignedLicenses)
			{
				Button_GotFocusSelect(btnAddAssignedProduct, false);
				Button_GotFocusSelect(btnRemoveAssignedProduct, true);
			}
			if (focused == dgAvailableProducts)
			{
				Button_GotFocusSelect(btnAddAssignedProduct, true);
				Button_GotFocusSelect(btnRemoveAssignedProduct, false);
			}
		}

		#endregion
	}
}
