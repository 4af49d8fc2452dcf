/*
 * Lists the template files in the custom level templates folder and returns the path of one to
 * load or a typed name to save. The constructor loads the XAML content and wires its named
 * controls, and the DialogType setter then sets the caption, the button text and whether the name
 * box is editable. On load, the folder is read into the grid, and picking a row copies its name
 * into the text box. Load or Save fills TemplateFilename, sets DialogResult to true and closes.
 */
#pragma warning disable 1591

namespace EVDELIX.Gui.CustomLevel {
	using EVDELIX.Common;
	using EVDELIX.Core;
	using EVDELIX.Util;

	using System;
	using System.Data;
	using System.IO;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	class TemplatesWindow : NinjaTrader.Gui.Tools.NTWindow {

		private TemplateDialogType dialogType;
		/// <summary>
		/// Assigning a value reconfigures the caption and controls at once through SetDialogType.
		/// </summary>
		public TemplateDialogType DialogType {
			get { return dialogType; }
			set {
				dialogType = value;
				SetDialogType(value);
			}
		}

		/// <summary>
		/// Full path made of the templates folder, the typed name and the template extension; it is
		/// set only just before the dialog closes with a true result.
		/// </summary>
		public string TemplateFilename {
			get;
			private set;
		}

		private TextBox tbFilename;

		private Button btnAction;

		private Button btnCancel;

		private DataGrid dgFiles;

		private MenuItem miRemoveFile;

		private IEngine engine;


		/// <summary>
		/// Controls are found by their XAML names, and any that are missing stay null and get no
		/// handler.
		/// </summary>
		private void InitControls(DependencyObject content) {

			if (content != null) {

				PreviewKeyDown += FormKeyDown;
				Loaded += FormLoaded;

				tbFilename = LogicalTreeHelper.FindLogicalNode(content, "tbFilename") as TextBox;

				btnAction = LogicalTreeHelper.FindLogicalNode(content, "btnAction") as Button;

				btnCancel = LogicalTreeHelper.FindLogicalNode(content, "btnCancel") as Button;

				dgFiles = LogicalTreeHelper.FindLogicalNode(content, "dgFiles") as DataGrid;

				miRemoveFile = LogicalTreeHelper.FindLogicalNode(content, "miRemoveFile") as MenuItem;

				if (btnAction != null) {
					btnAction.Click += ButtonActionClick;
				}

				if (btnCancel != null) {
					btnCancel.Click += ButtonCancelClick;
				}

				if (tbFilename != null) {
					tbFilename.TextChanged += FilenameChanged;

					tbFilename.KeyDown += FilenameKeydown;
				}

				if (dgFiles != null) {
					dgFiles.SelectionChanged += FilesSelectionChanged;

					dgFiles.MouseDoubleClick += FilesDoubleClick;

					if (tbFilename != null) {
						dgFiles.Background = tbFilename.Background;

						dgFiles.RowBackground = tbFilename.Background;
					}
				}

				if (miRemoveFile != null) {
					miRemoveFile.Click += MenuItemRemoveFileClick;
				}
            }
		}


		private void FormKeyDown(object sender, KeyEventArgs e) {

			// Escape closes the window with a false result and is marked handled so it goes no
			// further.
			if (e.Key == Key.Escape) {
				e.Handled = true;

				DialogResult = false;

				this.Close();
            }
		}

		private void FormLoaded(object sender, RoutedEventArgs e) {

			// Only the save dialog focuses the name box, because in load mode the box is not
			// focusable.
			if (DialogType == TemplateDialogType.SaveDialog) {
				tbFilename.Focus();
			}

			LoadTemplateFiles();
		}

		private void MenuItemRemoveFileClick(object sender, RoutedEventArgs e) {

			MessageBox.Show("Function not available yet");
		}

		private void FilesDoubleClick(object sender, MouseButtonEventArgs e) {
			if (DialogType == TemplateDialogType.LoadDialog) {
				LoadTemplate();
			}
		}

		private void FilesSelectionChanged(object sender, SelectionChangedEventArgs e) {
			// An empty selection leaves the text box unchanged.
			if (dgFiles.SelectedItems.Count == 0)
				return;

			// Rows carry leading tabs for display, so Trim turns a row back into the bare name.
			tbFilename.Text = (((DataRowView)dgFiles.SelectedItems[0]).Row["FilenameWithoutExt"] as string).Trim();
		}

		private void FilenameKeydown(object sender, KeyEventArgs e) {
			if (DialogType == TemplateDialogType.SaveDialog) {
				if (e.Key == Key.Return) {
					SaveTemplate();
				}
			}
		}

		private void ButtonActionClick(object sender, RoutedEventArgs e) {
			if (this.DialogType == TemplateDialogType.LoadDialog) {
				LoadTemplate();
			} else if (this.DialogType == TemplateDialogType.SaveDialog) {
				SaveTemplate();
			}
		}

		private void ButtonCancelClick(object sender, RoutedEventArgs e) {

			DialogResult = false;

			this.Close();
        }

		private void FilenameChanged(object sender, TextChangedEventArgs e) {
			CheckActionButton();
		}


		private void SetDialogType(TemplateDialogType dialogType) {

			this.dialogType = dialogType;

			if (dialogType == TemplateDialogType.SaveDialog) {
				this.Caption = "Save template";
				
				if (tbFilename != null) {
					tbFilename.IsReadOnly = false;
					tbFilename.Focusable = true;
				}

				if (btnAction != null) {
					btnAction.Content = "Save";
                }
            } else {
				this.Caption = "Load template";
				
				// In load mode the name can come only from a grid selection.
				if (tbFilename != null) {
					tbFilename.Focusable = false;
					tbFilename.IsReadOnly = true;
                }

				if (btnAction != null) {
					btnAction.Content = "Load";
				}
			}
		}


		private void LoadTemplateFiles() {

			DataTable dtFiles = null;

			try {

				// The folder is created when it is absent, so the first use shows an empty list.
				if (!Directory.Exists(Constants.Path_Templates_CustomLevel)) {

					Directory.CreateDirectory(Constants.Path_Templates_CustomLevel);

				}

				dtFiles = new DataTable();

				dtFiles.Columns.Add("FilenameWithoutExt", typeof(string));

				string[] arrFiles = Directory.GetFiles(Constants.Path_Templates_CustomLevel, "*" + Constants.Templates_File_Extension);
				string filename;

				for (int i = 0; i < arrFiles.Length; i++) {

					filename = arrFiles[i];

					// For example, a file named a plus the template extension shows as the tabs
					// followed by a, and the extension is not shown.
					dtFiles.Rows.Add("			" + Path.GetFileNameWithoutExtension(filename));
				}

				dgFiles.ItemsSource = dtFiles.DefaultView;

			} catch (Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		private void CheckActionButton() {

			if (btnAction == null)
				return;

			// An empty name disables the action button, and any typed character enables it.
			btnAction.IsEnabled = tbFilename.Text.Length > 0;
		}

		private void SaveTemplate() {

			try {

				string templateFile = Constants.Path_Templates_CustomLevel + tbFilename.Text + Constants.Templates_File_Extension;

				string msg;

				// The prompt defaults to No; declining returns without closing, and accepting
				// deletes the existing file before the path is handed back.
				if (File.Exists(templateFile)) {
					msg = "The template already exists. Do you want to overwrite it?";

					if (NinjaTrader.Gui.NTMessageBox.Show(this, msg, "Overwrite", MessageBoxButton.YesNo, MessageBoxImage.Question,
						System.Windows.Forms.MessageBoxDefaultButton.Button2, true) != MessageBoxResult.Yes) {
						return;
					} else {
						File.Delete(templateFile);
					}
				}
			
				TemplateFilename = templateFile;

				DialogResult = true;

				this.Close();

			} catch (Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		private void LoadTemplate() {

			// No check is made that the file exists.
			TemplateFilename = Constants.Path_Templates_CustomLevel + tbFilename.Text + Constants.Templates_File_Extension;

			DialogResult = true;

			this.Close();
		}
		
		
		
		/// <summary>
		/// Width is fixed at 333 and height has no maximum, so the window can only grow taller.
		/// </summary>
		public TemplatesWindow(IEngine engine) {
			this.Width = 333;
			this.MinWidth = 333;
			this.MinHeight = 333;
			this.Height = 333;
			this.MaxWidth = 333;
			this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
			this.Topmost = true;
			this.Caption = "Templates";
			this.Name = ("TemplatesWindow");		
			this.Content = WindowUtil.LoadContent("TemplatesWindow.xaml");

			// This must follow loading Content, or no controls would be found.
			InitControls(this.Content as DependencyObject);

			this.engine = engine;
        }
	}
}
#pragma warning restore 1591
