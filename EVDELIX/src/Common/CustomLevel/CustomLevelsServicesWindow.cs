/*
 * A settings window that lists the services held by the CustomLevelsServices singleton, with each
 * service's files shown as checkboxes, and edits the download interval. The constructor loads XAML
 * content, and InitControls finds the named controls, fills the singleton with service data and
 * builds the checkbox list. Each checkbox keeps its CustomLevelsFile in Tag, which is how
 * ButtonOkClick writes the ticked states back to the files under the singleton's UpdatingLock,
 * saves them and starts downloads. The interval text box is checked on Enter and on focus loss
 * through DoPropertyChange.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Windows.Media;
using EVDELIX.Core.License;
using EVDELIX.Core.License.ResponseObjects;
using EVDELIX.Gui;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using NinjaTrader.Gui.Tools;
using Label = System.Windows.Controls.Label;


namespace EVDELIX.Common.CustomLevel
{
	internal class CustomLevelsServicesWindow : NTWindow
	{
	    
	    private Button							btnOk;
		private Button							btnStorno;
		private Grid							gridMain;
		private Grid							gridServices;
		private TextBox							tbDownloadInterval; 
	    private Label							lblServices;
		
		private System.Windows.Media.Brush		textBrush;

		/// <summary>
		/// Set to false by Escape or Storno and to true after OK; it stays null when the window is
		/// closed any other way.
		/// </summary>
		public bool?							DialogResult { get; set; }

		
		public CustomLevelsServicesWindow()
		{
			Caption						= "Market Profit Pack 5 - Custom Levels, Services";
			Name						= "CustomLevelsServices";
			Topmost						= true;
            WindowStartupLocation		= WindowStartupLocation.CenterScreen;
			SizeToContent				= SizeToContent.WidthAndHeight;
			
			Content						= Util.WindowUtil.LoadContent("CustomLevelsServicesWindow.xaml");
            textBrush					= Application.Current.TryFindResource("FontControlBrush") as SolidColorBrush;

            // If Content is not a DependencyObject this passes null, InitControls returns at once
            // and no handlers are attached.
            InitControls((Content as DependencyObject));
		}
		
		private void InitControls(DependencyObject content)
		{
            if (content == null)
            {
                return;
            }
			PreviewKeyDown		+= FormKeyDown;

			// Lookups go by the control names in the XAML; a name that is not found yields null,
			// and the checks below skip wiring for that control.
			gridMain			= LogicalTreeHelper.FindLogicalNode(content, "gridMain") as Grid;
			gridServices		= LogicalTreeHelper.FindLogicalNode(content, "gridServices") as Grid;
			btnOk				= LogicalTreeHelper.FindLogicalNode(content, "btnLevelsDialogOk") as Button;
            btnStorno			= LogicalTreeHelper.FindLogicalNode(content, "btnLevelsDialogStorno") as Button;
            tbDownloadInterval  = LogicalTreeHelper.FindLogicalNode(content, "tbDownloadInterval") as TextBox;
            lblServices         = LogicalTreeHelper.FindLogicalNode(content, "lblServices") as Label;

            if (btnOk != null)
            {
                btnOk.Click += ButtonOkClick;
            }
			if (btnStorno != null)
			{
				btnStorno.Click		+= ButtonStornoClick;
			}

            // These calls fill the singleton before CreateServices reads Services and before the
            // text box reads DownloadIntervalInMinutes.
            CustomLevelsServices.Instance.GetCustomLevelsFilesURL();
            CustomLevelsServices.Instance.GetCustomLevelsServices();
            CustomLevelsServices.Instance.LoadXMLSettings();
            CreateServices();

			if (tbDownloadInterval != null)
			{
                tbDownloadInterval.Text     = CustomLevelsServices.Instance.DownloadIntervalInMinutes.ToString();
                // Enter commits the value, minus signs are blocked while typing, focus selects all
                // text, and losing focus validates again.
                tbDownloadInterval.KeyDown += OnTextBoxChangedHandler;
                tbDownloadInterval.PreviewTextInput += OnTextBoxCheckHandler;
                tbDownloadInterval.GotFocus += delegate (object sender, RoutedEventArgs a) { (((sender as TextBox))).SelectAll(); };
                tbDownloadInterval.LostFocus += OnTextBoxLostFocusHandler;
			}
		}

        /// <summary>
        /// Stacks one checkbox per file at x = 50, moving y down 25 per row. Because y and rows are
        /// passed by ref, the caller's layout continues below. For example, with y = 25 and two
        /// files, the boxes land at 25 and 50, and y ends at 75.
        /// </summary>
        private void CreateFilesCheckBoxes(List<CustomLevelsFile> data, ref int y, ref int rows)
        {
            foreach (var item in data)
            {
                CheckBox cb                     = new CheckBox()
                {
                    HorizontalAlignment         = HorizontalAlignment.Left,
                    VerticalAlignment           = VerticalAlignment.Top,
                    Margin                      = new Thickness(50, y, 0, 0),
                    Content                     = item.Name,
                    Tag                         = (CustomLevelsFile) item,
                    Width                       = 194,
                    IsChecked                   = item.Active
                };
                cb.Click                        += OnServiceCheckBoxClickHandler;
                gridServices.Children.Add(cb);
                rows++;
                y += 25;
            }
        }

        /// <summary>
        /// y collects the total content height, which sets the height of gridMain at the end. For
        /// example, two services with one file each give a label at 0 and a box at 25, then a 12
        /// gap, a label at 62 and a box at 87, so y ends at 112.
        /// </summary>
        private void CreateServices()
        {
            int a                       = 0;
            int y                       = 0;

            if (gridServices == null)
            {
                return;
            }

            // With no services, the placeholder label is shown and 25 is reserved so the grid
            // height is not zero.
            if (CustomLevelsServices.Instance.Services.Count == 0)
            {
                if (lblServices != null)
                {
                    lblServices.Visibility      = Visibility.Visible;
                }
                y                       = 25;
            }
            else
            {
                if (lblServices != null)
                {
                    lblServices.Visibility = Visibility.Hidden;
                }
                bool first              = true;
                foreach (var item in CustomLevelsServices.Instance.Services)
                {
                    // The 12 gap goes before every entry after the first. first is cleared before
                    // the default-key check, so a skipped entry still adds a gap.
                    if (!first)
                    {
                        y               += 12;
                    }
                    first               = false;

                    // Entries keyed by the default Product get no label and no checkboxes.
                    if (item.Key == default(Product))
                    {
                        continue;
                    }

                    Label lbl           = new Label()
                    {
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment   = VerticalAlignment.Top,
                        Margin              = new Thickness(30, y, 0, 0),
                        Content             = item.Key.GetLabel(),
                        Width               = 194,
                        FontWeight          = FontWeights.Bold,
                        Foreground          = textBrush
                    };
                    gridServices.Children.Add(lbl);
                    a++;
                    y                   += 25;
                    CreateFilesCheckBoxes(item.Value.CustomLevelsFiles, ref y, ref a);
                }
            }
            // Setting MinHeight equal to MaxHeight fixes gridMain to the content height plus the
            // grid's top and bottom margins.
            gridMain.MaxHeight      = y + gridServices.Margin.Top + gridServices.Margin.Bottom;
            gridMain.MinHeight      = gridMain.MaxHeight;
        }

        /// <summary>
        /// A click changes nothing at once; checkbox states are only read back in ButtonOkClick.
        /// </summary>
        private void OnServiceCheckBoxClickHandler(object sender, RoutedEventArgs e)
		{
	
		}

		/// <summary>
		/// Attached to PreviewKeyDown on the window, so Escape closes the dialog whichever child
		/// has focus. Marking it Handled stops the key from going further.
		/// </summary>
		private void FormKeyDown(object sender, KeyEventArgs e)
		{
            if (e.Key == Key.Escape)
            {
                e.Handled           = true;
                DialogResult        = false;
                Close();
            }
		}
		



 
        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            // The interval is read from the text box again here, apart from the Enter and
            // focus-loss handlers.
            CustomLevelsServices.Instance.DownloadIntervalInMinutes     = Convert.ToInt32(tbDownloadInterval.Text);

            CheckBox cb                 = null;
            bool timeChanged            = false;
            bool new_on                 = false;
            // With the lockTaken pattern, Exit runs only if Enter actually took the lock. Holding
            // UpdatingLock keeps the Active updates, saving and download from interleaving with
            // other code that locks the same object.
            var lockObj                 = CustomLevelsServices.Instance.UpdatingLock;
            bool lockTaken              = false;
            CustomLevelsFile new_file;

            try
            {
                System.Threading.Monitor.Enter(lockObj, ref lockTaken);

                // Labels drop out at the cast. timeChanged becomes true if any box differs from
                // its file's Active flag, and new_on becomes true if any box is ticked.
                foreach (var obj in gridServices.Children)
                {
                    cb                  = obj as CheckBox;

                    if (cb != null)
                    {
                        new_file        = cb.Tag as CustomLevelsFile;
                        timeChanged     |= !(new_file.Active == cb.IsChecked.Value);
                        new_on          |= cb.IsChecked.Value;
                        new_file.Active = cb.IsChecked.Value;
                    }
                }
                // Settings are saved before the server check, so the choices persist even when the
                // check fails.
                CustomLevelsServices.Instance.SaveXMLSettings();
                if (!CustomLevelsServices.Instance.CheckCustomLevelsServer())
                {
                    Logger.Instance.Error("CustomLevelsServer URL does not match", (Exception)null);
                    Gui.Dialogs.ShowErrorDialog("CustomLevelsServer URL does not match", "", true, false);
                }
                else
                {
                    CustomLevelsServices.Instance.DownloadCustomLevelsFiles();

                    // A reload happens only when something changed and nothing is ticked. For
                    // example, two active files both unticked give timeChanged = true and new_on =
                    // false, so levels reload; if one stays ticked, there is no reload.
                    if ((timeChanged) && (false == new_on))
                    {
                        CustomLevelManager.Instance.LoadAllLevelsFromXml("123456");
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(lockObj);
                }
            }
            // Runs after the lock is released, and also when the server check failed.
            DialogResult    = true;
            Close();

        }


        private void ButtonStornoClick(object sender, RoutedEventArgs e)
        {
            DialogResult    = false;
            Close();
        }

        /// <summary>
        /// Returns false if sender is not a TextBox. On a parse failure it warns, puts back the
        /// stored interval and returns false. On success it stores the value and rewrites the text
        /// from it, so " 015" becomes "15".
        /// </summary>
        private bool DoPropertyChange(object sender)
        {
            TextBox dt                              = sender as TextBox;

            if (dt == null)
            {
                return false;
            }

            int value;
            if (!int.TryParse(dt.Text,out value))
            {
                Gui.Dialogs.ShowWarningDialog("", "Invalid numeric value.", false, false);
                dt.Text                             = CustomLevelsServices.Instance.DownloadIntervalInMinutes.ToString();
                return false;

            }
            else
            {
                CustomLevelsServices.Instance.DownloadIntervalInMinutes        = value;
                dt.Text                             = CustomLevelsServices.Instance.DownloadIntervalInMinutes.ToString(); 
            }

            return true;
        }
        

        /// <summary>
        /// After a failed parse, focus returns to the box with its text selected, keeping the user
        /// in the field.
        /// </summary>
        private void OnTextBoxLostFocusHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            if (false == DoPropertyChange(sender))
            {
                 TextBox txtCol     = sender as TextBox;
                 txtCol.SelectAll();
                 txtCol.Focus();
                 e.Handled          = true;
            }
        }

        private void OnTextBoxCheckHandler(object sender, TextCompositionEventArgs e)
        {
            // Typed text containing a minus is swallowed by marking it handled. Other characters,
            // letters included, get through and are caught by DoPropertyChange.
            e.Handled       = System.Text.RegularExpressions.Regex.IsMatch(e.Text, "-");
        }

        /// <summary>
        /// The result is ignored because DoPropertyChange already restores the text on failure;
        /// either way the box stays focused with everything selected.
        /// </summary>
        private void OnTextBoxChangedHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                DoPropertyChange(sender);
                TextBox txtCol = sender as TextBox;
                txtCol.SelectAll();
                txtCol.Focus();
            }
        }
      

	}
}
