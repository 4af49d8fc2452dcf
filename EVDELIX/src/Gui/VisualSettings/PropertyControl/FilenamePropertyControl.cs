/*
 * Lets a user edit string properties marked as filenames in a settings grid, with a text box plus
 * a small "Select" button per property. The value is committed when Enter is pressed, when the box
 * loses focus, or when a CSV file is picked in the file dialog. Each of these routes calls the
 * base DoPropertyChange with the text box. The text box's Tag carries its property and the
 * button's Tag carries its text box, so one shared instance's handlers can serve every row.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EVDELIX.Gui.VisualSettings.PropertyControl
{
	/// <summary>
	/// Provides a control for a filename property
	/// </summary>
	internal class FilenamePropertyControl : PropertyControlBase
	{
		#region Singleton

		/// <summary>
		/// Created on first read of Instance and reused afterwards, so every filename row is wired
		/// to this one object's handlers.
		/// </summary>
		private static FilenamePropertyControl instance = null;

		/// <summary>
		/// Returns the single instance
		/// </summary>
		public static FilenamePropertyControl Instance 
		{
			get 
			{
				if (instance == null) 
				{
						instance = new FilenamePropertyControl();
				}

				return instance;
			}
		}

		/// <summary>
		/// Private so that Instance is the only way to obtain the control.
		/// </summary>
		private FilenamePropertyControl() : base()
		{ }

		#endregion

		#region PropertyControlBase

		/// <summary>See base class</summary>
		protected override bool onSupportsProperty(VisualSettingsProperty visualProperty)
		{
			// Requiring a string-typed property matches onDoPropertyChange, which writes the raw
			// text back through SetValue.
			return visualProperty.ExtendedType == VisualSettingsExtendedType.Filename 
				&& visualProperty.Property.PropertyType == typeof (string);
		}

		/// <summary>See base class</summary>
		protected override bool onAddPropertyControl(VisualSettingsProperty visualProperty, Grid grid, ref int top)
		{
			// Textbox
			TextBox textbox = new TextBox();
			textbox.HorizontalAlignment = HorizontalAlignment.Left;
			textbox.VerticalAlignment = VerticalAlignment.Top;
			// The box starts 350 from the grid's left and is 300 wide, so it ends at 650, just
			// left of the button at 652.
			textbox.Margin = new Thickness(350, top + 2, 0, 0);
			// onDoPropertyChange reads this Tag to find which property the box edits.
			textbox.Tag = visualProperty;
			textbox.Text = visualProperty.GetValue().ToString();
			textbox.Width = 300;
			
			// Button
			Button button = new Button();
			button.HorizontalAlignment = HorizontalAlignment.Left;
			button.VerticalAlignment = VerticalAlignment.Top;
			button.Margin = new Thickness(652, top + 2, 0, 0);
			// The click handler reads this Tag to find which text box to fill.
			button.Tag = textbox;
			button.Content = "Select";
			button.MinWidth = 24;
			button.MaxWidth = 24;
			button.MinHeight = 21;
			button.MaxHeight = 21;
			button.Width = 24;
			button.Padding = new Thickness();

			textbox.GotFocus			+= (s, args) => (s as TextBox).SelectAll();
			textbox.LostFocus 			+= OnTextBoxLostFocusHandler;
			textbox.KeyDown				+= OnTextBoxKeyDownHandler;
			
			
			button.Click				+= OnButtonClickedHandler;

			// Add new controls to grid
			grid.Children.Add(textbox);
			grid.Children.Add(button);
			// Moves the caller's row offset by 22, so a row at top 0 leaves the next row starting
			// at 22.
			top += 22;

			return true;
		}

		/// <summary>See base class</summary>
		protected override bool onDoPropertyChange(object sender, VisualSettingsWindow window)
		{
			TextBox textbox = sender as TextBox;
			
			if (textbox != null) 
			{
				VisualSettingsProperty visualProperty = (VisualSettingsProperty)textbox.Tag;
			
				if (visualProperty != null)
				{
					// Update property
					visualProperty.SetValue(textbox.Text);
				}
				else
				{
					return false;
				}
				
				// Notify window via callback
				window.CallPropertyChanged(visualProperty.Name, false, false);

				// Restore visual property value
				textbox.Text = visualProperty.GetValue().ToString();
				return true;
			}

			// Senders that are not text boxes report failure without touching any property.
			return false;
		}
		#endregion

		private void OnTextBoxKeyDownHandler(object sender, KeyEventArgs e)
		{
			TextBox textbox;
			
			textbox = sender as TextBox;
			if (e.Key == Key.Return)
			{
				// Enter commits at once and keeps focus with the text selected, ready for the next
				// value.
				this.DoPropertyChange(sender);
				textbox.SelectAll();
				textbox.Focus();
			}
		}

		private void OnTextBoxLostFocusHandler(object sender, RoutedEventArgs e)
		{
			TextBox textbox;
			
			textbox = sender as TextBox;
			{
				// A refused change pulls focus back into the box and marks the event handled,
				// keeping the user on the invalid entry.
				if (!this.DoPropertyChange(sender)){
					textbox.SelectAll();
					textbox.Focus();
					e.Handled = true;
				}}
		}

		private void OnButtonClickedHandler(object sender, RoutedEventArgs e)
		{
			Button button;
			TextBox textBox;
			System.Windows.Forms.OpenFileDialog openFileDialog;
			
			button = sender as Button;
			textBox = (TextBox)button.Tag;
			if (textBox == null)
				return;

			openFileDialog = new System.Windows.Forms.OpenFileDialog();
			
			openFileDialog.DefaultExt = "*.csv";
			// Create a Filter so the user is only allowed to select the right filetypes
			openFileDialog.Filter = "Multiple File Types (*.csv)|*.csv";
			openFileDialog.Title = "Please select a *.csv file";
			try
			{
				// Opens in the folder of the current path. Empty text gives no start folder, and
				// Path.GetDirectoryName may throw ArgumentException on bad path text, which also
				// falls back to none.
				openFileDialog.InitialDirectory = textBox.Text.Length > 0 ? Path.GetDirectoryName(textBox.Text) : "";
			}
			catch (System.ArgumentException)
			{
				openFileDialog.InitialDirectory = "";
			}

			// Only OK writes and commits the chosen path. Cancelling leaves the text and property
			// unchanged.
			if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				textBox.Text = openFileDialog.FileName;
				this.DoPropertyChange(textBox);
			}
		}
	}
}
