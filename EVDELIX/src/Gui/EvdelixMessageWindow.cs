using EVDELIX.Util;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EVDELIX.Gui
{
    /// <summary>
    /// Provides the Message Box materialized as WPF window.
    /// </summary>
    internal class EvdelixMessageWindow : NinjaTrader.Gui.Tools.NTWindow
    {

        #region Fields

        private DialogType dialogType;      // Specifies the type (kind) of this message box.

        private Label lblType;              // Holds the type of dialog.
        private Label lblTitle;             // Holds the Headline of this message box.
        private TextBlock tbText;           // Holds the text for the window.
        private Button btnOk;               // Holds the Button for this window.

        private object gridMain;            // Holds the grid with the contents of this window.

        /// <summary>
        /// The brush is looked up once when the window is created. If the resource is missing or is
        /// not a solid brush, the field is null and the text and headline get a null foreground.
        /// </summary>
        private Brush textBrush = Application.Current.TryFindResource("EVDELIX.TextBrush") as SolidColorBrush;     // Holds the Brush for standard text.

        #endregion

        #region Properties

        public DialogType DialogType
        {
            get { return dialogType; }
            set
            {
                // The field is stored before the refresh because the refresh reads the field, not
                // the value.
                dialogType = value;
                RefreshDialogType();
            }
        }

        /// <summary>
        /// Gets or sets the text for the message window.
        /// </summary>
        public string Message
        {
            // Without a message block the message reads as an empty string and assignments are
            // ignored.
            get { return tbText == null ? "" : tbText.Text; }
            set
            {
                if (tbText != null) tbText.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the headline for the message window.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public string Headline
        {
            // Without a headline label the headline reads as an empty string and assignments are
            // ignored.
            get { return lblTitle == null ? "" : lblTitle.Content.ToString(); }
            set
            {
                if (lblTitle != null) lblTitle.Content = value;
            }
        }

        #endregion

        #region Constructor

        public EvdelixMessageWindow()
        {
            Caption = "MarketProfitPack";
            Name = "EvdelixMessageWindow";

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            SizeToContent = SizeToContent.WidthAndHeight;

            // The controls are found by name in this loaded content, so the names in it must match
            // those used in InitControls.
            Content = WindowUtil.LoadContent("MessageWindowContent");
            // The field is set directly, so the caption and symbol are not refreshed until the
            // DialogType property is assigned.
            dialogType = DialogType.Information;

            InitControls(Content as DependencyObject);

            Topmost = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the controls.
        /// </summary>
        private void InitControls(DependencyObject content)
        {
            // Content that is not a dependency object leaves every control field null, and the
            // window has no OK handler or focus handler.
            if (content == null) return;
            lblType = LogicalTreeHelper.FindLogicalNode(content, "MessageType") as Label;
            lblTitle = LogicalTreeHelper.FindLogicalNode(content, "MessageTitle") as Label;
            tbText = LogicalTreeHelper.FindLogicalNode(content, "MessageText") as TextBlock;
            btnOk = LogicalTreeHelper.FindLogicalNode(content, "ButtonOk") as Button;
            gridMain = LogicalTreeHelper.FindLogicalNode(content, "MainGrid") as Grid;

            if (btnOk != null) btnOk.Click += ButtonOkClick;

            if (tbText != null) tbText.Foreground = textBrush;
            if (lblTitle != null) lblTitle.Foreground = textBrush;

            // The OK button is focused only after loading, once it can take keyboard focus.
            Loaded += FormLoaded;
        }

        private void FormLoaded(object sender, RoutedEventArgs e)
        {
            if (btnOk != null) btnOk.Focus();
        }

        /// <summary>
        /// Closes the message box.
        /// </summary>
        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Displays the information depending on the message type.
        /// </summary>
        private void RefreshDialogType()
        {
            // Each type sets the window caption and the symbol's font, style, colour and glyph
            // together. An error shows its symbol in red; the other types use the theme text
            // brush.
            switch (dialogType)
            {
                case DialogType.Information:
                    Caption = "Information";
                    if (lblType != null)
                    {
                        lblType.FontFamily = new FontFamily("WingDings");
                        lblType.FontStyle = FontStyles.Italic;
                        lblType.Foreground = textBrush;
                        lblType.Content = "*";
                    }
                    break;
                case DialogType.Warning:
                    Caption = "Warning";
                    if (lblType != null)
                    {
                        lblType.FontFamily = new FontFamily("Wingdings");
                        lblType.FontStyle = FontStyles.Normal;
                        lblType.Foreground = textBrush;
                        lblType.Content = "!";
                    }

                    break;
                case DialogType.Error:
                    Caption = "Error";
                    if (lblType != null)
                    {
                        lblType.FontFamily = new System.Windows.Media.FontFamily("Wingdings");
                        lblType.FontStyle = FontStyles.Normal;
                        lblType.Foreground = Brushes.Red;
                        lblType.Content = "!";
                    }
                    break;
            }
        }

        /// <summary>
        /// Measures the size of a string using the text's font.
        /// </summary>
        /// <param name="text">Text to measure</param>
        /// <returns>The size in pixel</returns>
        private Size MeasureString(string text)
        {
            // Without the message block there is no font to measure with, so the size is zero.
            if (tbText == null) return new Size(0, 0);
            // The measurement uses the message block's own font family, style, weight, stretch and
            // size, so it matches what the block will render. The brush does not affect the size.
            FormattedText formattedText = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                              new Typeface((FontFamily)tbText.FontFamily,
                                                           tbText.FontStyle,
                                                           tbText.FontWeight,
                                                           tbText.FontStretch),
                                              tbText.FontSize, Brushes.Black);

            return new Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// Adjusts the width of the message text by calculating the 
        /// width of the longest line.
        /// </summary>
        private void AdjustWindow(string message)
        {
            if (tbText == null) return;
            // The message is split on line feeds only, so each line is measured alone and the
            // widest one decides the width.
            string[] aLines = message.Split('\n');
            int newWidth = 0;

            for (int i = 0; i < aLines.Length; i++)
            {
                string szLine = aLines[i];
                Size size = MeasureString(szLine);
                if (size.Width <= 0) continue;
                // Keeps the widest line, rounded to whole pixels; lines of 120.4 and 310.6 give
                // 311, and the text block becomes 341 wide with the 30 pixel allowance.
                newWidth = (int)Math.Round(Math.Max(newWidth, size.Width), 0);
            }

            // The width is set only when some line measured wider than zero, so an empty message
            // keeps the layout's own width.
            if (newWidth > 0)
            {
                tbText.Width = (30 + newWidth);
            }

            // A headline with no text moves the message up to a top margin of 4; any headline
            // keeps a top margin of 30 so the text sits below it.
            if (((string)lblTitle.Content).Length <= 0)
            {
                tbText.Margin = new Thickness(45, 4, 4, 50);
                return;
            }
                
            tbText.Margin = new Thickness(45, 30, 4, 50);
        }

        /// <summary>
        /// Shows a message box and waits for user interaction.
        /// </summary>
        /// <param name="showAsDialog">True, if the message box should be shown with
        ///                            "windows-modal"</param>
        public void Show(bool showAsDialog = false)
        {
            // Topmost is set again on each show, as well as in the constructor.
            Topmost = true;

            // ShowDialog blocks until the window closes; the other branch returns at once.
            if (showAsDialog) ShowDialog();
            else base.Show();
        }

        #endregion
    }
}
