/*
 * Provides a dialog for editing one CustomLevelAlert or LinkedLevelAlert. The constructor loads
 * the XAML content, looks up each named control and wires its handlers. Setting Alert then copies
 * the alert's values into those controls. The user edits the form, and pressing OK writes the
 * values back into the same alert object before closing with a true DialogResult; Escape closes
 * with false and writes nothing. The engine's InstrumentPrice formats and parses every price
 * shown, and the tooltip handlers use it to preview range edges and placeholder text live.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using NinjaTrader.Gui.Tools;
using EVDELIX.Core;
using EVDELIX.Common;
using EVDELIX.Common.Condition;
using EVDELIX.Common.CustomLevel;
using EVDELIX.Util;

namespace EVDELIX.Gui.CustomLevel
{
	internal class CustomLevelAlertWindow : NTWindow
	{
		#region Fields

		/// <summary>
		/// Application-level brush painted onto the price box; it stays null when the resource key
		/// is not found.
		/// </summary>
		private Brush disabledControlBrush;
		/// <summary>
		/// The alert being edited; OK mutates this same instance in place rather than building a
		/// new one.
		/// </summary>
		private CustomLevelAlert alert;

		private Button btnOk;
		private Grid gridMain;
		private CheckBox chbActive;
		private ComboBox cbAttachedTo;
		private TextBox tbPrice;
		private TextBox tbPriceRangeUpper;
		private TextBox tbPriceRangeLower;
		private TextBox tbMessage;
		private TextBox tbSoundFileName;
		private Button btnGetFileName;
		private CheckBox chbSendEmail;
		private TextBox tbEmailAddress;
		private TextBox tbEmailSubject;
		private TextBox tbEmailBody;
		private Label lblRangeAbove;
		private Label lblRangeBelow;
		private Label lblRangeDistanceType;
		private ComboBox cbRangeDistanceType;
		private ComboBox cbResetType;
		private TextBox tbResetInterval;
		private Label lblResetInterval;

		/// <summary>
		/// Supplies InstrumentPrice for price formatting and parsing, and is passed to the alert
		/// when placeholder previews are built.
		/// </summary>
		private IEngine engine;

		#endregion

		#region Properties

		/// <summary>
		/// Must be set after construction, because the controls it fills are only found in the
		/// constructor.
		/// </summary>
		public CustomLevelAlert Alert
		{
			get
			{
				return alert;
			}
			set
			{
				// The field is assigned before LoadAlert runs because selecting a value in
				// cbAttachedTo during loading fires AttachedToSelectionChanged, and GetAlertPrice
				// reads this field.
				alert = value;

				// Set window caption according to alert type
				Caption = "EVDELIX - Edit alert";

				if (alert is LinkedLevelAlert)
				{
					Caption = "EVDELIX - Edit linked alert";
				}

				LoadAlert(value);
			}
		}
		
		#endregion

		#region Initialization

		public CustomLevelAlertWindow(IEngine engine)
		{
			this.engine = engine;

			Caption = "EVDELIX - Alert";
			Name = "CustomLevelAlertWindow";
			// InitControls finds every control by name in this loaded content, so a name missing
			// from the XAML leaves that field null and its wiring is skipped.
			Content = WindowUtil.LoadContent("CustomLevelAlertWindow.xaml");

			InitControls(Content as DependencyObject);

			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			Topmost = true;
			SizeToContent = SizeToContent.WidthAndHeight;
		}
		
		/// <summary>
		/// Each lookup is cast with "as", so a control that is missing or of another type becomes
		/// null. Each handler is attached only when its control was found.
		/// </summary>
		private void InitControls(DependencyObject content)
		{
			if (content == null)
			{
				return;
			}

			// Get resources from Application scope
			disabledControlBrush = Application.Current.TryFindResource("NTScrollPaneBorderBrushKey") as SolidColorBrush;

			gridMain = LogicalTreeHelper.FindLogicalNode(content, "gridMain") as Grid;

			btnOk = LogicalTreeHelper.FindLogicalNode(content, "btnOk") as Button;
			chbActive = LogicalTreeHelper.FindLogicalNode(content, "chbActive") as CheckBox;
			cbAttachedTo = LogicalTreeHelper.FindLogicalNode(content, "cbAttachedTo") as ComboBox;
			tbPrice = LogicalTreeHelper.FindLogicalNode(content, "tbPrice") as TextBox;
			tbPriceRangeUpper = LogicalTreeHelper.FindLogicalNode(content, "tbPriceRangeUpper") as TextBox;
			tbPriceRangeLower = LogicalTreeHelper.FindLogicalNode(content, "tbPriceRangeLower") as TextBox;
			tbMessage = LogicalTreeHelper.FindLogicalNode(content, "tbMessage") as TextBox;
			tbSoundFileName = LogicalTreeHelper.FindLogicalNode(content, "tbSoundFileName") as TextBox;
			btnGetFileName = LogicalTreeHelper.FindLogicalNode(content, "btnGetFileName") as Button;
			chbSendEmail = LogicalTreeHelper.FindLogicalNode(content, "chbSendEmail") as CheckBox;
			tbEmailAddress = LogicalTreeHelper.FindLogicalNode(content, "tbEmailAddress") as TextBox;
			tbEmailSubject = LogicalTreeHelper.FindLogicalNode(content, "tbEmailSubject") as TextBox;
			tbEmailBody = LogicalTreeHelper.FindLogicalNode(content, "tbEmailBody") as TextBox;
			lblRangeAbove = LogicalTreeHelper.FindLogicalNode(content, "lblRangeAbove") as Label;
			lblRangeBelow = LogicalTreeHelper.FindLogicalNode(content, "lblRangeBelow") as Label;
			lblRangeDistanceType = LogicalTreeHelper.FindLogicalNode(content, "lblRangeDistanceType") as Label;
			cbRangeDistanceType = LogicalTreeHelper.FindLogicalNode(content, "cbRangeDistanceType") as ComboBox;
			cbResetType = LogicalTreeHelper.FindLogicalNode(content, "cbResetType") as ComboBox;
			tbResetInterval = LogicalTreeHelper.FindLogicalNode(content, "tbResetInterval") as TextBox;
			lblResetInterval = LogicalTreeHelper.FindLogicalNode(content, "lblResetInterval") as Label;

			if (tbPrice != null && disabledControlBrush != null)
			{
				// Gives the price box the disabled look, since its text is filled from the alert
				// or its parent level rather than typed.
				tbPrice.Background = disabledControlBrush;
			}

			#region Add event handlers

			if (btnOk != null)
			{
				btnOk.Click += ButtonOKClick;
			}

			if (chbSendEmail != null)
			{
				chbSendEmail.Click += SendEmailChanged;
			}

			if (tbMessage != null)
			{
				tbMessage.ToolTip = "Alert message";
				tbMessage.ToolTipOpening += MessageToolTipOpening;
			}

			if (tbPriceRangeUpper != null)
			{
				// The Tag text is compared in PriceRangeToolTipOpening to choose the tick
				// direction, and it is also shown in that tooltip.
				tbPriceRangeUpper.Tag = "Upper";
				tbPriceRangeUpper.ToolTip = "Upper range price";
				tbPriceRangeUpper.ToolTipOpening += PriceRangeToolTipOpening;
				// Both range boxes and the reset interval accept digits only. Typed input is
				// filtered first, and the whole text is checked again when focus leaves.
				tbPriceRangeUpper.PreviewTextInput += IntValueCheck;
				tbPriceRangeUpper.PreviewLostKeyboardFocus += IntValueLostFocus;
			}

			if (tbPriceRangeLower != null)
			{
				tbPriceRangeLower.Tag = "Lower";
				tbPriceRangeLower.ToolTip = "Lower range price";
				tbPriceRangeLower.ToolTipOpening += PriceRangeToolTipOpening;
				tbPriceRangeLower.PreviewTextInput += IntValueCheck;
				tbPriceRangeLower.PreviewLostKeyboardFocus += IntValueLostFocus;
			}

			if (tbResetInterval != null)
			{
				tbResetInterval.PreviewTextInput += IntValueCheck;
				tbResetInterval.PreviewLostKeyboardFocus += IntValueLostFocus;
			}

			if (tbEmailSubject != null)
			{
				tbEmailSubject.ToolTip = "Email subject";
				tbEmailSubject.ToolTipOpening += SubjectToolTipOpening;
			}

			if (tbEmailBody != null)
			{
				tbEmailBody.ToolTip = "Email body";
				tbEmailBody.ToolTipOpening += BodyToolTipOpening;
			}

			if (btnGetFileName != null)
			{
				btnGetFileName.Click += GetFileNameClick;
			}

			if (cbAttachedTo != null)
			{
				cbAttachedTo.SelectionChanged += AttachedToSelectionChanged;
			}

			if (cbResetType != null)
			{
				cbResetType.SelectionChanged += ResetTypeChanged;
			}

			// Attached as a preview handler on the window itself, so Escape is seen before any
			// child control can consume it.
			PreviewKeyDown += FormKeyDown;

			#endregion
		}

		#endregion
		
		#region Private methods

		/// <summary>
		/// Load specified alert into visual components
		/// </summary>
		/// <param name="alert"></param>
		private void LoadAlert(CustomLevelAlert alert)
		{
			if (cbAttachedTo != null)
			{
				// The enum values are assigned before any selection is made, so SelectedValue can
				// match the alert's BaseLevel below.
				cbAttachedTo.ItemsSource = Enum.GetValues(typeof(CustomLevelAlertBaseType));
			}

			// Runs once here so that the email boxes follow the checkbox even when no alert is
			// given. It runs again after the checkbox is set from the alert.
			CheckEmailControls();

			if (alert == null)
			{
				return;
			}

			// Fill alert's properties to forms' components
			if (chbActive != null)
			{
				chbActive.IsChecked = alert.IsEnabled;
			}

			if (cbAttachedTo != null)
			{
				// Changing the selection fires AttachedToSelectionChanged, which writes the parent
				// level's price into tbPrice. The next step then overwrites it with the alert's
				// own BasePrice.
				cbAttachedTo.SelectedValue = alert.BaseLevel;
			}

			if (tbPrice != null)
			{
				tbPrice.Text = engine.InstrumentPrice.FormatPrice(alert.BasePrice, true);
			}

			if (tbPriceRangeUpper != null)
			{
				tbPriceRangeUpper.Text = alert.ZoneRangeUpper.ToString();
			}

			if (tbPriceRangeLower != null)
			{
				tbPriceRangeLower.Text = alert.ZoneRangeLower.ToString();
			}

			if (tbMessage != null)
			{
				tbMessage.Text = alert.Message;
			}

			if (tbSoundFileName != null)
			{
				tbSoundFileName.Text = alert.SoundFile;
			}

			if (chbSendEmail != null)
			{
				chbSendEmail.IsChecked = alert.SendEmail;
			}

			CheckEmailControls();

			if (tbEmailAddress != null)
			{
				// The address box is always cleared on load; no alert value is read into it, and
				// it is not written back in StoreFormDataToAlert.
				tbEmailAddress.Text = "";
			}

			if (tbEmailSubject != null)
			{
				tbEmailSubject.Text = alert.EmailSubject;
			}

			if (tbEmailBody != null)
			{
				tbEmailBody.Text = alert.EmailMessage;
			}

			// Show distance type for linked alerts
			if (alert is LinkedLevelAlert)
			{
				// The distance type controls are shown only for linked alerts. For plain alerts
				// they keep whatever visibility the XAML gives them.
				lblRangeDistanceType.Visibility = System.Windows.Visibility.Visible;
				cbRangeDistanceType.Visibility = System.Windows.Visibility.Visible;

				if (cbRangeDistanceType != null)
				{
					cbRangeDistanceType.ItemsSource = Enum.GetValues(typeof(LinkedLevelDistanceType));

					// Select appropriate distance type
					cbRangeDistanceType.SelectedValue = (alert as LinkedLevelAlert).DistanceType;
				}
			}

			if (cbResetType != null)
			{
				cbResetType.ItemsSource = Enum.GetValues(typeof(AlertResetType));
				// Selecting a value fires ResetTypeChanged, which shows or hides the interval
				// controls to match the loaded reset type.
				cbResetType.SelectedValue = alert.ResetType;
			}

			tbResetInterval.Text = alert.ResetInterval.ToString();

			// Range labels are set only here, so they reflect the distance type the alert had when
			// it was loaded.
			RefreshRangeLabels();
		}

		/// <summary>
		/// Copy values from GUI components into alert
		/// </summary>
		private void StoreFormDataToAlert()
		{
			// Check if there is anything to store
			if (alert == null)
			{
				return;
			}

			// Assignments run in order, so a failure such as non-numeric range text stops partway.
			// Fields set before that point keep their new values, and the message box shows the
			// exception text.
			try
			{
				alert.IsEnabled = chbActive.IsChecked.Value;
				alert.BaseLevel = (CustomLevelAlertBaseType)cbAttachedTo.SelectedValue;

				if (alert is LinkedLevelAlert)
				{
					(alert as LinkedLevelAlert).DistanceType = (LinkedLevelDistanceType)cbRangeDistanceType.SelectedValue;
				}

				alert.ZoneRangeUpper = Convert.ToInt32(tbPriceRangeUpper.Text);
				alert.ZoneRangeLower = Convert.ToInt32(tbPriceRangeLower.Text);
				alert.Message = tbMessage.Text;
				alert.SoundFile = tbSoundFileName.Text;
				alert.SendEmail = chbSendEmail.IsChecked.Value;
				alert.EmailSubject = tbEmailSubject.Text;
				alert.EmailMessage = tbEmailBody.Text;
				alert.ResetType = (AlertResetType)cbResetType.SelectedValue;

				// When the reset type is not AfterInterval, the stored interval is forced to 10
				// whatever the text box holds. The box text is only parsed for AfterInterval.
				if ((AlertResetType)cbResetType.SelectedValue != AlertResetType.AfterInterval)
				{
					alert.ResetInterval = 10;
				}
				else
				{
					alert.ResetInterval = Convert.ToInt32(tbResetInterval.Text);
				}
			}
			catch (Exception e)
			{
				String st = e.Message;
				MessageBox.Show(st);
			}
		}

		private void FormKeyDown(Object sender, KeyEventArgs e)
		{
			// permit Escape close for all
			if (e.Key == Key.Escape)
			{
				e.Handled = true;
				// A false result tells the caller the edit was cancelled, and the alert is left
				// untouched.
				DialogResult = false;
				this.Close();
			}
		}

		#endregion
		
		#region Event handlers

		private void ButtonOKClick(Object sender, RoutedEventArgs e)
		{
			// The store step catches its own exceptions, so the dialog still closes with a true
			// result after an error message.
			StoreFormDataToAlert();

			DialogResult = true;
			this.Close();
		}

		private void ResetTypeChanged(Object sender, SelectionChangedEventArgs e)
		{
			// Hide/Show reset interval fields
			if ((AlertResetType)cbResetType.SelectedItem == AlertResetType.AfterInterval)
			{
				lblResetInterval.Visibility = System.Windows.Visibility.Visible;
				tbResetInterval.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				lblResetInterval.Visibility = System.Windows.Visibility.Hidden;
				tbResetInterval.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		/// <summary>
		/// Builds the tooltip from the current box text each time it opens. For example, with "4"
		/// in the upper box, the price parsed from tbPrice is shifted by +4 ticks through AddTicks,
		/// and the result is shown as "Upper price: " followed by the formatted price.
		/// </summary>
		private void PriceRangeToolTipOpening(Object sender, ToolTipEventArgs e)
		{
			TextBox tb = sender as TextBox;

			if (engine == null || alert == null)
			{
				return;
			}

			try
			{
				Double price = 0;
				Int32 tickCount = Convert.ToInt32(tb.Text);

				// Zero gets a hint instead of a price; for the lower box this reads "Insert lower
				// range in ticks".
				if (tickCount <= 0)
				{
					tb.ToolTip = "Insert " + tb.Tag.ToString().ToLower() + " range in ticks";
					return;
				}

				if (tb.Tag.ToString() == "Upper")
				{
					price = engine.InstrumentPrice.AddTicks(engine.InstrumentPrice.GetPrice(tbPrice.Text), tickCount).Price;
				}

				if (tb.Tag.ToString() == "Lower")
				{
					// The lower edge uses the same tick count negated, so the range extends below
					// the base price.
					price = engine.InstrumentPrice.AddTicks(engine.InstrumentPrice.GetPrice(tbPrice.Text), -tickCount).Price;
				}

				tb.ToolTip = string.Format("{0} price: {1}", tb.Tag, engine.InstrumentPrice.FormatPrice(price, true));
			}
			catch (Exception)
			{
				// Empty or non-numeric box text makes Convert.ToInt32 throw, and so does a price
				// that cannot be parsed; both end here.
				tb.ToolTip = "Cannot calculate price";
			}
		}

		private Boolean isTextIntValue(String text)
		{
			// Matches one or more ASCII digits and nothing else, so an empty string, a sign or a
			// decimal point all fail.
			return Regex.IsMatch(text, @"^[0-9]+$");
		}

		private void IntValueCheck(Object sender, TextCompositionEventArgs e)
		{
			// Marking the event handled drops the typed characters, so any keystroke that is not a
			// digit never reaches the box.
			e.Handled = !isTextIntValue((string)e.Text);
		}

		private void IntValueLostFocus(Object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			// An empty box is turned into "0" so that the later Convert.ToInt32 in
			// StoreFormDataToAlert has a number to read.
			if((sender as TextBox).Text.Length == 0)
			{
				(sender as TextBox).Text = "0";
				return;
			}

			if(!isTextIntValue((String)(sender as TextBox).Text))
            {
				Dialogs.ShowWarningDialog("", "Not valid character!", false, false);
				(sender as TextBox).SelectAll();
				// Handling the preview lost-focus event cancels the focus change, so the user
				// stays in the box with its text selected until it is fixed.
				e.Handled = true;
            }
		}

		private void MessageToolTipOpening(Object sender, ToolTipEventArgs e)
		{
			if (alert == null || engine == null)
			{
				return;
			}

			// The preview runs the typed text through the alert's placeholder parser, using the
			// engine and the price currently shown in tbPrice.
			tbMessage.ToolTip = tbMessage.Text.Length > 0 
				? "Preview: " + alert.ParsePlaceholders(engine, (String)tbMessage.Text, engine.InstrumentPrice.GetPrice(tbPrice.Text))
				: "Insert alert's message you would like to receive when alert will be fired";
		}

		private void SubjectToolTipOpening(Object sender, ToolTipEventArgs e)
		{
			if (alert == null || engine == null)
			{
				return;
			}

			// Same preview scheme as the message box, applied to the email subject.
			tbEmailSubject.ToolTip = tbEmailSubject.Text.Length > 0 
				? "Preview: " + alert.ParsePlaceholders(engine, (String)tbEmailSubject.Text, engine.InstrumentPrice.GetPrice(tbPrice.Text))
				: "Insert email's Subject field you would like to receive when alert will be fired";
		}

		private void BodyToolTipOpening(Object sender, ToolTipEventArgs e)
		{
			if (alert == null || engine == null)
			{
				return;
			}

			// Same preview scheme as the message box, applied to the email body.
			tbEmailBody.ToolTip = tbEmailBody.Text.Length > 0 
				? "Preview: " + alert.ParsePlaceholders(engine, (String)tbEmailBody.Text, engine.InstrumentPrice.GetPrice(tbPrice.Text))
				: "Insert email's body you would like to receive when alert will be fired";
		}
			
		private void AttachedToSelectionChanged(Object sender, SelectionChangedEventArgs e)
		{
			// Refresh alert's price regarding new base level
			GetAlertPrice();
		}

		private void GetFileNameClick(Object sender, RoutedEventArgs e)
		{
			// Check if Sound ui elements are correctly initialized
			if(tbSoundFileName == null)
            {
				return;
            }			

			// A WinForms file dialog filtered to .wav files and opened in the sounds folder under
			// the NinjaTrader install directory. Only a confirmed choice replaces the text, with
			// the full path of the chosen file.
			System.Windows.Forms.OpenFileDialog dlgSoundFile = new System.Windows.Forms.OpenFileDialog();

			// Setup dialog for sound files
			dlgSoundFile.DefaultExt = ".wav";
			dlgSoundFile.Filter = "Wav Files (*.wav)|*.wav";
			dlgSoundFile.Title = "Select alert's sound file";
			dlgSoundFile.InitialDirectory = NinjaTrader.Core.Globals.InstallDir + @"/sounds";

			// Show dialog
			if (dlgSoundFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				tbSoundFileName.Text = dlgSoundFile.FileName;
			}
		}

		private void SendEmailChanged(Object sender, RoutedEventArgs e)
		{
			CheckEmailControls();
		}

		private void CheckEmailControls()
		{
			if (chbSendEmail != null)
			{
				if (tbEmailAddress != null)
				{
					// IsChecked.Value is read directly, so the checkbox is expected to hold true
					// or false, not null.
					tbEmailAddress.IsEnabled = chbSendEmail.IsChecked.Value;
				}

				if (tbEmailSubject != null)
				{
					tbEmailSubject.IsEnabled = chbSendEmail.IsChecked.Value;
				}

				if (tbEmailBody != null)
				{
					tbEmailBody.IsEnabled = chbSendEmail.IsChecked.Value;
				}
			}
		}
		#endregion
		

		/// <summary>
		/// Help method to show actual price of the level edge selected as alert's base
		/// </summary>
		private void GetAlertPrice()
		{
			if (cbAttachedTo == null)
			{
				return;
			}

			if (alert == null)
			{
				return;
			}
			
			// Check if alert is attached to a level
			if (alert.Parent == null)
			{
				return;
			}

			// Component is probably not initialized properly - skip task
			if (cbAttachedTo.SelectedValue == null)
			{
				return;
			}

			// Get value from combo box
			CustomLevelAlertBaseType type = (CustomLevelAlertBaseType) cbAttachedTo.SelectedValue;

			// Maps the chosen base to the parent level's price. For example, ZoneUpperEdge shows
			// Parent.ZonePriceHigh. Any other enum value leaves the box as it is.
			switch (type)
			{
				case CustomLevelAlertBaseType.ZoneLowerEdge:
					tbPrice.Text = engine.InstrumentPrice.FormatPrice(alert.Parent.ZonePriceLow, true);
					break;
				case CustomLevelAlertBaseType.ZoneUpperEdge:
					tbPrice.Text = engine.InstrumentPrice.FormatPrice(alert.Parent.ZonePriceHigh, true);
					break;
				case CustomLevelAlertBaseType.Level:
					tbPrice.Text = engine.InstrumentPrice.FormatPrice(alert.Parent.Price, true);
					break;
				default:
					return;
			}
		}

		/// <summary>
		/// Refresh use basic level and distance type description
		/// </summary>
		private void RefreshRangeLabels()
		{
			// Both labels start from the same default. Only a linked alert whose distance type is
			// PercentFromBaseLevel gets the two wordings that tell the upper and lower ranges
			// apart.
			if (alert == null || lblRangeAbove == null || lblRangeBelow == null)
			{
				return;
			}

			// Set default text
			lblRangeAbove.Content = "price level";
			lblRangeBelow.Content = "price level";

			// Alert is linked alert with percentage distance - update labels content accordingly
			if (alert is LinkedLevelAlert && (alert as LinkedLevelAlert).DistanceType == LinkedLevelDistanceType.PercentFromBaseLevel)
			{
				lblRangeAbove.Content = "level reached by price";
				lblRangeBelow.Content = "level reached by percentage of price";
			}
		}
	}
}
