/*
 * Adds grid columns built in code, loads tab and license data when the user changes tabs or
 * selected computers, and starts login and license-request work through ActionWorker. Each
 * background task follows the same order: PrepareAction with a status message plus work and
 * completion delegates, a stop if it returns null, then SetParameters and RunAction. The handlers
 * share the partial class's state, including the grids, currentTabItem, userAddons and the API
 * object from EvdelixLicenseManager.Instance.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Xml.Serialization;
using static EVDELIX.Common.ComponentModel.Converter;
using EVDELIX.Core.License.RequestObjects;
using NinjaTrader.Gui.Tools;


namespace EVDELIX.Core.License
{
	/// <summary> Window to manage EVDELIX license created from a NinjaTrader NTWindow.
	/// </summary>
	internal partial class LicenseManagerWindow : NTWindow
	{
		private void UnregisteredProductsGridInitColumns()
		{
			// The combo box's Visibility follows each row's IsRequestSend value through
			// InverseBoolToVisibilityConverter, and the TwoWay binding runs through that same
			// converter.
			Binding  isRequestSendBinding = new Binding("IsRequestSend") { Mode = BindingMode.TwoWay, Converter = new InverseBoolToVisibilityConverter() };
			// The item list comes from each row's ProductType through the converter, and the
			// OneWay mode means picking an item never writes back to ProductType.
			Binding requestComboboxBinding = new Binding("ProductType") { Mode = BindingMode.OneWay, Converter = new ProductTypeToComboBoxLicenseTypeItemsConverter(true) };
			// A FrameworkElementFactory describes the cell's visual tree, so each row builds its
			// own ComboBox from it, and each one gets the SelectionChanged handler added below.
			var requestCombobox = new FrameworkElementFactory(typeof(ComboBox));
			requestCombobox.SetValue(WidthProperty, 150d);
			requestCombobox.SetValue(HeightProperty, 23d);
			requestCombobox.SetValue(VisibilityProperty, isRequestSendBinding);
			requestCombobox.SetValue(PaddingProperty, new Thickness(10, 0, 0, 0));
			requestCombobox.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
			requestCombobox.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
			requestCombobox.SetValue(VerticalContentAlignmentProperty, VerticalAlignment.Center);
			requestCombobox.SetBinding(ItemsControl.ItemsSourceProperty, requestComboboxBinding);
			requestCombobox.SetValue(ToolTipProperty, "Double click to remove item");
			requestCombobox.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(RequestLicense_Selected));
			DataTemplate fullVerTemplate = new DataTemplate();
			fullVerTemplate.VisualTree = requestCombobox;
			// Insert at index 1 makes this the second column, so dgUnregisteredProducts must
			// already have at least one column or Insert throws.
			var dataGridColumn = new DataGridTemplateColumn { Header = "Request", CellTemplate = fullVerTemplate, MinWidth = 150, IsReadOnly = false };
			((DataGrid)dgUnregisteredProducts).Columns.Insert(1, dataGridColumn);
		}
		private void RegisteredComputersGridInitColumns()
		{
			// Each row gets a small "x" button that calls ButtonDeleteRegisteredComputerClick, and
			// it is added as the last column of dgComputers.
			var cbItem = new FrameworkElementFactory(typeof(Button));
			cbItem.SetValue(PaddingProperty, new Thickness(0, 0, 0, 0));
			cbItem.SetValue(MinWidthProperty, 10d);
			cbItem.SetValue(MinHeightProperty, 10d);
			cbItem.SetValue(WidthProperty, 15d);
			cbItem.SetValue(HeightProperty, 15d);
			cbItem.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
			cbItem.SetValue(VerticalContentAlignmentProperty, VerticalAlignment.Center);
			cbItem.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
			cbItem.SetValue(ToolTipProperty, "Remove linked computer from account");

			cbItem.SetValue(FontSizeProperty, 8d);
			cbItem.SetValue(ContentProperty, "x");
			cbItem.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonDeleteRegisteredComputerClick));

			DataTemplate comboBoxTemplate = new DataTemplate();
			comboBoxTemplate.VisualTree = cbItem;

			// MinWidth 28 leaves room for the 15-pixel button with its zero padding.
			var dataGridColumn = new DataGridTemplateColumn { Header = "", CellTemplate = comboBoxTemplate, MinWidth = 28, IsReadOnly = false };
			((DataGrid)dgComputers).Columns.Add(dataGridColumn);
		}
		private void TabControlSelectionChanged(object sender, SelectionChangedEventArgs args)
		{
			if (sender is TabControl) 
			{
				var tabControl = sender as TabControl;

				if (tabControl != null && tabControl.SelectedItem != null)
				{
					var tbItem = tabControl.SelectedItem as TabItem;

					// SelectionChanged events from selectors inside a tab bubble up to this
					// handler while SelectedItem stays the same, and comparing with currentTabItem
					// keeps those events from reloading data.
					if (tbItem != null && tbItem != currentTabItem) 
					{
						currentTabItem = tbItem;

						// The cast throws if a tab header isn't a string, and the branches below
						// match the exact header text, so renaming a tab stops its data from
						// loading.
						var header = (string)tbItem.Header;

						if (header == "Products")
						{
							LoadUnregisteredProducts(false);
						}
						else if (header == "Account")
						{
							LoadUserLicenses();
						}
						else if (header == "Registered Computers")
						{
							LoadRegisteredComputers();
						}
					}
				}
			}
		}
		private void RegisteredComputersSelectionChanged(object sender, SelectionChangedEventArgs args)
		{
			if (dgComputers == null) return;

			var m = EvdelixLicenseManager.Instance.API;
			if (m == null) return;
			// When no computer is selected, both license grids are cleared and nothing is loaded.
			if (((DataGrid)dgComputers).SelectedItems.Count == 0)
			{
				ClearAssignedLicensesGrid();
				ClearAvailableLicensesGrid();
				return;
			}
			AsyncAction loadLinkedLicenses = ActionWorker.PrepareAction(@"Loading licenses connected to this computer ... ", DoLoadLinkedLicenses, CompletedLoadLinkedLicenses);
			if (loadLinkedLicenses == null) return;
			// Only the first selected row's computerUniqueId is passed, and the string cast throws
			// if that cell holds DBNull.
			loadLinkedLicenses.SetParameters(new object[] {(string)((DataRowView)((DataGrid)dgComputers).SelectedItems[0]).Row["computerUniqueId"] });
			ActionWorker.RunAction (ref loadLinkedLicenses);
		}
		private void ButtonLoginClick(object sender, RoutedEventArgs e) 
		{
			AsyncAction login = ActionWorker.PrepareAction (@"Logging in EVDELIX. Please wait ... ", DoLogin, CompletedLogin);
			if (login == null) return;
			// The username and password are read at click time and handed to DoLogin as an object
			// array.
			login.SetParameters(new object[] {((TextBox)tbUsername).Text, ((PasswordBox)pbPassword).Password});
			ActionWorker.RunAction (ref login);
		}
		private void GetDefaultUser()
		{
			var m = EvdelixLicenseManager.Instance.API;
			if (m == null) return;
			if (userAddons != null)
			{
				// Copies the API's current default user into userAddons so ButtonDefaultUserClick
				// can compare the two later.
				userAddons.DefaultUserTicket = m.DefaultUser;
			}
		}
		
		private void ButtonDefaultUserClick(object sender, RoutedEventArgs e) 
		{
			var m = EvdelixLicenseManager.Instance.API;
			if (m == null) return;
			if (userAddons == null) return;
			// btnDefaultUser.Content holds an int that serves as state, and the casts throw if it
			// holds anything else. When the ticket already matches, a count above 1 goes up by one
			// (for example 2 becomes 3), and a count of 1 or less stays as it is.
			if (userAddons.DefaultUserTicket.Equals(m.DefaultUser))
			{
				if ((int)((Button)btnDefaultUser).Content > 1) ((Button)btnDefaultUser).Content = (int)((Button)btnDefaultUser).Content + 1;
				return;
			}			
			
			// When Content is 1, the ticket becomes the default user. Any other value clears the
			// default to an empty string and resets Content to 0.
			if ((int)((Button)btnDefaultUser).Content == 1)
			{
				m.DefaultUser = userAddons.DefaultUserTicket;
				CheckDefaultUserButton();
			}
			else
			{
				m.DefaultUser = "";
				((Button)btnDefaultUser).Content = 0;
			}
		}
		private void SendExtendLicenseRequestsClick(object sender, RoutedEventArgs e) 
		{
		    var productRequests = new ProductRequests();
		    foreach (var selectedProduct in ((DataGrid)dgProducts).SelectedItems)
		    {
		        // Rows whose licenseType is Unknown are skipped. If every selected row is skipped,
		        // an empty ProductRequests is still sent, and the cast throws unless the cell
		        // holds a boxed LicenseType.
		        if ((LicenseType)((DataRowView)selectedProduct).Row["licenseType"] == LicenseType.Unknown)
		        {
		            continue;
		        }
		        productRequests.Add(new ProductRequest(((DataRowView)selectedProduct).Row["productId"].ToString(),
		            (LicenseType)((DataRowView)selectedProduct).Row["licenseType"]));
		    }
			AsyncAction sendExtendLicenseRequests = ActionWorker.PrepareAction (@"Sending extend license request(s) ... ", DoSendExtendLicenseRequests, CompletedSendExtendLicenseRequests);
			if (sendExtendLicenseRequests == null) return;
		    // Unlike the login and computer actions, the ProductRequests object is passed directly
		    // rather than inside an object array.
		    sendExtendLicenseRequests.SetParameters(productRequests);
			ActionWorker.RunAction (ref sendExtendLicenseRequests);
		}
		private void SendRegisterRequestsClick(object sender, RoutedEventArgs e) 
		{
			var productRequests = new ProductRequests();
			foreach(var selectedProduct in ((DataGrid)dgUnregisteredProducts).SelectedItems)
			{
				// Uses the same filtering as the extend request, but reads from
				// dgUnregisteredProducts and sends through DoSendRegisterRequests.
				if ((LicenseType)((DataRowView)selectedProduct).Row ["licenseType"] == LicenseType.Unknown)
				{
					continue;
				}
				productRequests.Add(new ProductRequest(((DataRowView)selectedProduct).Row ["productId"].ToString(), (LicenseType)((DataRowView)selectedProduct).Row ["licenseType"]));
			}
			AsyncAction sendRegisterRequests = ActionWorker.PrepareAction (@"Sending register license request(s) ... ", DoSendRegisterRequests, CompletedSendRegisterRequests);
			if (sendRegisterRequests == null) return;
			sendRegisterRequests.SetParameters(productRequests);
			ActionWorker.RunAction (ref sendRegisterRequests);
		}
	}
}
