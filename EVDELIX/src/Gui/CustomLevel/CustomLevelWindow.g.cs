namespace EVDELIX.Gui.CustomLevel
{
	using NinjaTrader.Gui.Tools;
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Controls;
    using System.Windows.Shapes;
	using EVDELIX.Common.CustomLevel;
    
    /// <summary>
    /// XAML code behind class for custom level window
    /// </summary>
    internal partial class CustomLevelWindow : NTWindow
    {
        #region xaml side
        
        /// <summary>
        /// Initialize controls that are defined in XAML
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitControls(DependencyObject content)
        {
            if (content == null)
            {
                return;
            }

            InitDataTables();
            this.KeyDown += new KeyEventHandler(this.FormKeyDown);
            this.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(this.FormFocusChangedHandler);
            this.MouseDown += new MouseButtonEventHandler(this.FormMouseDown);
            this.GotFocus += new RoutedEventHandler(this.AnyFormControlGotFocus);
            this.Closed += new EventHandler(this.FormClosed);

            System.Windows.Media.Color color = ((System.Windows.Media.Color)(ColorConverter.ConvertFromString(("#FFF0F0F0"))));
            defaultCaptionBorderColor = new SolidColorBrush(color);
            defaultCaptionColor = new SolidColorBrush(color);

            btnOk = LogicalTreeHelper.FindLogicalNode(content, "btnOk") as Button;
            gridMain = LogicalTreeHelper.FindLogicalNode(content, "gridMain") as Grid;
            lblType = LogicalTreeHelper.FindLogicalNode(content, "lblType") as Label;
            btnConvertToCustomLevel = LogicalTreeHelper.FindLogicalNode(content, "btnConvertToCustomLevel") as Button;
            tbCaption = LogicalTreeHelper.FindLogicalNode(content, "tbCaption") as TextBox;
            tbPrice = LogicalTreeHelper.FindLogicalNode(content, "tbPrice") as TextBox;
            tbPriceRangeUpper = LogicalTreeHelper.FindLogicalNode(content, "tbPriceRangeUpper") as TextBox;
            tbPriceRangeLower = LogicalTreeHelper.FindLogicalNode(content, "tbPriceRangeLower") as TextBox;
            chbValidFrom = LogicalTreeHelper.FindLogicalNode(content, "chbValidFrom") as CheckBox;
            chbValidTo = LogicalTreeHelper.FindLogicalNode(content, "chbValidTo") as CheckBox;
            tbFromDate = LogicalTreeHelper.FindLogicalNode(content, "tbFromDate") as TextBox;
            tbFromHours = LogicalTreeHelper.FindLogicalNode(content, "tbFromHours") as TextBox;
            tbFromMinutes = LogicalTreeHelper.FindLogicalNode(content, "tbFromMinutes") as TextBox;
            tbFromSeconds = LogicalTreeHelper.FindLogicalNode(content, "tbFromSeconds") as TextBox;
            tbToDate = LogicalTreeHelper.FindLogicalNode(content, "tbToDate") as TextBox;
            tbToHours = LogicalTreeHelper.FindLogicalNode(content, "tbToHours") as TextBox;
            tbToMinutes = LogicalTreeHelper.FindLogicalNode(content, "tbToMinutes") as TextBox;
            tbToSeconds = LogicalTreeHelper.FindLogicalNode(content, "tbToSeconds") as TextBox;
            lblLeftAbove = LogicalTreeHelper.FindLogicalNode(content, "lblLeftAbove") as Label;
            cpLeftAbove = LogicalTreeHelper.FindLogicalNode(content, "cpLeftAbove") as Rectangle;
            lblLeft = LogicalTreeHelper.FindLogicalNode(content, "lblLeft") as Label;
            cpLeft = LogicalTreeHelper.FindLogicalNode(content, "cpLeft") as Rectangle;
            lblLeftBelow = LogicalTreeHelper.FindLogicalNode(content, "lblLeftBelow") as Label;
            cpLeftBelow = LogicalTreeHelper.FindLogicalNode(content, "cpLeftBelow") as Rectangle;
            lblCenterAbove = LogicalTreeHelper.FindLogicalNode(content, "lblCenterAbove") as Label;
            cpCenterAbove = LogicalTreeHelper.FindLogicalNode(content, "cpCenterAbove") as Rectangle;
            lblCenter = LogicalTreeHelper.FindLogicalNode(content, "lblCenter") as Label;
            cpCenter = LogicalTreeHelper.FindLogicalNode(content, "cpCenter") as Rectangle;
            lblCenterBelow = LogicalTreeHelper.FindLogicalNode(content, "lblCenterBelow") as Label;
            cpCenterBelow = LogicalTreeHelper.FindLogicalNode(content, "cpCenterBelow") as Rectangle;
            lblRightAbove = LogicalTreeHelper.FindLogicalNode(content, "lblRightAbove") as Label;
            cpRightAbove = LogicalTreeHelper.FindLogicalNode(content, "cpRightAbove") as Rectangle;
            lblRight = LogicalTreeHelper.FindLogicalNode(content, "lblRight") as Label;
            cpRight = LogicalTreeHelper.FindLogicalNode(content, "cpRight") as Rectangle;
            lblRightBelow = LogicalTreeHelper.FindLogicalNode(content, "lblRightBelow") as Label;
            cpRightBelow = LogicalTreeHelper.FindLogicalNode(content, "cpRightBelow") as Rectangle;
            pnlLineColor = LogicalTreeHelper.FindLogicalNode(content, "pnlLineColor") as Grid;
            cbLineStyle = LogicalTreeHelper.FindLogicalNode(content, "cbLineStyle") as ComboBox;
            tbLineWidth = LogicalTreeHelper.FindLogicalNode(content, "tbLineWidth") as TextBox;
            tbLevelID = LogicalTreeHelper.FindLogicalNode(content, "tbLevelID") as TextBox;
            cbFileName = LogicalTreeHelper.FindLogicalNode(content, "cbFileName") as ComboBox;
            chbShowInAllWorkspaces = LogicalTreeHelper.FindLogicalNode(content, "chbShowInAllWorkspaces") as CheckBox;
            dgAlerts = LogicalTreeHelper.FindLogicalNode(content, "dgAlerts") as DataGrid;
            btnAddAlert = LogicalTreeHelper.FindLogicalNode(content, "btnAddAlert") as Label;
            btnRemoveAlert = LogicalTreeHelper.FindLogicalNode(content, "btnRemoveAlert") as Label;
            gridLinkedLevels = LogicalTreeHelper.FindLogicalNode(content, "gridLinkedLevels") as Grid;
            lblLinkedLevels = LogicalTreeHelper.FindLogicalNode(content, "lblLinkedLevels") as Label;
            dgLinkedLevels = LogicalTreeHelper.FindLogicalNode(content, "dgLinkedLevels") as DataGrid;
            btnAddLinkedLevel = LogicalTreeHelper.FindLogicalNode(content, "btnAddLinkedLevel") as Label;
            btnRemoveLinkedLevel = LogicalTreeHelper.FindLogicalNode(content, "btnRemoveLinkedLevel") as Label;
            calFromDate = LogicalTreeHelper.FindLogicalNode(content, "calFromDate") as Calendar;
            calToDate = LogicalTreeHelper.FindLogicalNode(content, "calToDate") as Calendar;
            btnTemplates = LogicalTreeHelper.FindLogicalNode(content, "btnTemplates") as Label;
            lblArrows = LogicalTreeHelper.FindLogicalNode(content, "lblArrows") as Label;
            btnTemplateSave = LogicalTreeHelper.FindLogicalNode(content, "btnTemplateSave") as Label;
            btnTemplateLoad = LogicalTreeHelper.FindLogicalNode(content, "btnTemplateLoad") as Label;
            btnRemoveLevel = LogicalTreeHelper.FindLogicalNode(content, "btnRemoveLevel") as Button;

            if (tbCaption != null)
            {
                borderBrush = new SolidColorBrush(color);
                fontBrush = this.tbCaption.Foreground;
                tbCaption.ToolTipOpening += new ToolTipEventHandler(this.CaptionToolTipOpening);
            }
            if (btnOk != null)
            {
                btnOk.Click += new RoutedEventHandler(this.ButtonOKClick);
            }
            if (cpLeftAbove != null)
            {
                cpLeftAbove.Tag = CustomLevelCaptionPosition.LeftAbove;
                cpLeftAbove.MouseLeftButtonDown += new MouseButtonEventHandler(this.CaptionPositionClick);
            }
            if (cpLeft != null)
            {
                cpLeft.Tag = CustomLevelCaptionPosition.Left;
                cpLeft.MouseLeftButtonDown += new MouseButtonEventHandler(this.CaptionPositionClick);
            }
            if (cpLeftBelow != null)
            {
                cpLeftBelow.Tag = CustomLevelCaptionPosition.LeftBelow;
                cpLeftBelow.MouseLeftButtonDown += new MouseButtonEventHandler(this.CaptionPositionClick);
            }
            if (cpCenterAbove != null)
            {
                cpCenterAbove.Tag = CustomLevelCaptionPosition.CenterAbove;
                cpCenterAbove.MouseLeftButtonDown += new MouseButtonEventHandler(this.CaptionPositionClick);
            }
            if (cpCenter != null)
            {
                cpCenter.Tag = CustomLevelCaptionPosition.Center;
                cpCenter.MouseLeftButtonDown += new MouseButtonEventHandler(this.CaptionPositionClick);
            }
            if (cpCenterBelow != null)
            {
                cpCenterBelow.Tag = CustomLevelCaptionPosition.CenterBelow;
                cpCenterBelow.MouseLeftButtonDown += new MouseButtonEventHandler(this.CaptionPositionClick);
            }
            if (cpRightAbove != null)
            {
                cpRightAbove.Tag = CustomLevelCaptionPosition.RightAbove;
                cpRightAbove.MouseLeftButtonDown += new MouseButtonEventHandler(this.CaptionPositionClick);
            }
            if (cpRight != null)
            {
                cpRight.Tag = CustomLevelCaptionPosition.Right;
                cpRight.MouseLeftButtonDown += new MouseButtonEventHandler(this.CaptionPositionClick);
            }
            if (cpRightBelow != null)
            {
                cpRightBelow.Tag = CustomLevelCaptionPosition.RightBelow;
                cpRightBelow.MouseLeftButtonDown += new MouseButtonEventHandler(this.CaptionPositionClick);
            }
            if (tbPriceRangeUpper != null)
            {
                tbPriceRangeUpper.Tag = "PriceRangeUpper";
                tbPriceRangeUpper.Text = "6";
                tbPriceRangeUpper.ToolTipOpening += new ToolTipEventHandler(this.PriceRangeToolTipOpening);
                tbPriceRangeUpper.PreviewTextInput += new TextCompositionEventHandler(this.IntValueCheck);
                tbPriceRangeUpper.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.RangeValueLostFocus);
            }
            if (tbPriceRangeLower != null)
            {
                tbPriceRangeLower.Tag = "PriceRangeLower";
                tbPriceRangeLower.Text = "1";
                tbPriceRangeLower.ToolTipOpening += new ToolTipEventHandler(this.PriceRangeToolTipOpening);
                tbPriceRangeLower.PreviewTextInput += new TextCompositionEventHandler(this.IntValueCheck);
                tbPriceRangeLower.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.RangeValueLostFocus);
            }
            if (chbValidFrom != null)
            {
                chbValidFrom.Tag = "ValidFrom";
                chbValidFrom.Checked += new RoutedEventHandler(this.CheckBoxChanged);
                chbValidFrom.Unchecked += new RoutedEventHandler(this.CheckBoxChanged);
            }
            if (chbValidTo != null)
            {
                chbValidTo.Tag = "ValidTo";
                chbValidTo.Checked += new RoutedEventHandler(this.CheckBoxChanged);
                chbValidTo.Unchecked += new RoutedEventHandler(this.CheckBoxChanged);
            }
            if (pnlLineColor != null)
            {
                pnlLineColor.MouseLeftButtonDown += new MouseButtonEventHandler(this.ColorPanelClick);
            }
            if (dgAlerts != null)
            {
                dgAlerts.SelectionChanged += new SelectionChangedEventHandler(this.AlertsSelectionChanged);
                dgAlerts.MouseDoubleClick += new MouseButtonEventHandler(this.AlertEdit);
                dgAlerts.LostFocus += new RoutedEventHandler(this.DataGridLostFocus);
            }
            if (btnAddAlert != null)
            {
                btnAddAlert.MouseEnter += new MouseEventHandler(this.ButtonMouseEnter);
                btnAddAlert.MouseLeave += new MouseEventHandler(this.ButtonMouseLeave);
                btnAddAlert.MouseLeftButtonDown += new MouseButtonEventHandler(this.ButtonAddAlertClick);
            }
            if (btnRemoveAlert != null)
            {
                btnRemoveAlert.MouseEnter += new MouseEventHandler(this.ButtonMouseEnter);
                btnRemoveAlert.MouseLeave += new MouseEventHandler(this.ButtonMouseLeave);
                btnRemoveAlert.MouseLeftButtonDown += new MouseButtonEventHandler(this.ButtonRemoveAlertClick);
            }
            if (tbFromDate != null)
            {
                tbFromDate.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.FromDateClick);
                tbFromDate.Tag = tbFromHours;
                tbFromDate.PreviewKeyDown += new KeyEventHandler(this.DateTimeKeyDown);
                tbFromDate.GotFocus += new RoutedEventHandler(this.DateTimeGotFocus);
                tbFromDate.IsReadOnly = true;
            }
            if (tbFromHours != null)
            {
                tbFromHours.PreviewTextInput += new TextCompositionEventHandler(this.HoursValueCheck);
                tbFromHours.Tag = tbFromMinutes;
                tbFromHours.PreviewKeyDown += new KeyEventHandler(this.DateTimeKeyDown);
                tbFromHours.GotFocus += new RoutedEventHandler(this.DateTimeGotFocus);
                tbFromHours.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.HoursValueLostFocus);
            }
            if (tbFromMinutes != null)
            {
                tbFromMinutes.PreviewTextInput += new TextCompositionEventHandler(this.MorSValueCheck);
                tbFromMinutes.Tag = tbFromSeconds;
                tbFromMinutes.PreviewKeyDown += new KeyEventHandler(this.DateTimeKeyDown);
                tbFromMinutes.GotFocus += new RoutedEventHandler(this.DateTimeGotFocus);
                tbFromMinutes.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.MorSValueLostFocus);
            }
            if (tbFromSeconds != null)
            {
                tbFromSeconds.PreviewTextInput += new TextCompositionEventHandler(this.MorSValueCheck);
                tbFromSeconds.Tag = tbFromDate;
                tbFromSeconds.PreviewKeyDown += new KeyEventHandler(this.DateTimeKeyDown);
                tbFromSeconds.GotFocus += new RoutedEventHandler(this.DateTimeGotFocus);
                tbFromSeconds.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.MorSValueLostFocus);
            }
            if (tbToDate != null)
            {
                tbToDate.Tag = tbToHours;
                tbToDate.PreviewKeyDown += new KeyEventHandler(this.DateTimeKeyDown);
                tbToDate.GotFocus += new RoutedEventHandler(this.DateTimeGotFocus);
                tbToDate.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.ToDateClick);
                tbToDate.IsReadOnly = true;
            }
            if (tbToHours != null)
            {
                tbToHours.PreviewTextInput += new TextCompositionEventHandler(this.HoursValueCheck);
                tbToHours.Tag = tbToMinutes;
                tbToHours.PreviewKeyDown += new KeyEventHandler(this.DateTimeKeyDown);
                tbToHours.GotFocus += new RoutedEventHandler(this.DateTimeGotFocus);
                tbToHours.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.HoursValueLostFocus);
            }
            if (tbToMinutes != null)
            {
                tbToMinutes.PreviewTextInput += new TextCompositionEventHandler(this.MorSValueCheck);
                tbToMinutes.Tag = tbToSeconds;
                tbToMinutes.PreviewKeyDown += new KeyEventHandler(this.DateTimeKeyDown);
                tbToMinutes.GotFocus += new RoutedEventHandler(this.DateTimeGotFocus);
                tbToMinutes.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.MorSValueLostFocus);
            }
            if (tbToSeconds != null)
            {
                tbToSeconds.PreviewTextInput += new TextCompositionEventHandler(this.MorSValueCheck);
                tbToSeconds.Tag = tbToDate;
                tbToSeconds.PreviewKeyDown += new KeyEventHandler(this.DateTimeKeyDown);
                tbToSeconds.GotFocus += new RoutedEventHandler(this.DateTimeGotFocus);
                tbToSeconds.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.MorSValueLostFocus);
            }
            if (tbLineWidth != null)
            {
                tbLineWidth.PreviewTextInput += new TextCompositionEventHandler(this.IntValueCheck);
                tbLineWidth.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.WidthValueLostFocus);
            }
            if (tbPrice != null)
            {
                tbPrice.PreviewTextInput += new TextCompositionEventHandler(this.DoubleValueCheck);
                tbPrice.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.PriceValueLostFocus);
                tbPrice.TextChanged += new TextChangedEventHandler(this.PriceTextChanged);
            }
            if (dgLinkedLevels != null)
            {
                dgLinkedLevels.SelectionChanged += new SelectionChangedEventHandler(this.LinkedLevelSelectionChanged);
                dgLinkedLevels.MouseDoubleClick += new MouseButtonEventHandler(this.LinkedLevelEdit);
                dgLinkedLevels.LostFocus += new RoutedEventHandler(this.DataGridLostFocus);
            }
            if (btnAddLinkedLevel != null)
            {
                btnAddLinkedLevel.MouseEnter += new MouseEventHandler(this.ButtonMouseEnter);
                btnAddLinkedLevel.MouseLeave += new MouseEventHandler(this.ButtonMouseLeave);
                btnAddLinkedLevel.MouseLeftButtonDown += new MouseButtonEventHandler(this.ButtonAddLinkedLevelClick);
            }
            if (btnRemoveLinkedLevel != null)
            {
                btnRemoveLinkedLevel.MouseEnter += new MouseEventHandler(this.ButtonMouseEnter);
                btnRemoveLinkedLevel.MouseLeave += new MouseEventHandler(this.ButtonMouseLeave);
                btnRemoveLinkedLevel.MouseLeftButtonDown += new MouseButtonEventHandler(this.ButtonRemoveLinkedLevelClick);
            }
            this.AlertsGridInitColumns();
            if (calFromDate != null)
            {
                calFromDate.MouseDoubleClick += new MouseButtonEventHandler(this.CalendarDoubleClick);
                calFromDate.Tag = tbFromDate;
                calFromDate.SelectedDatesChanged += CalendarSelectedDateChanged;
                calFromDate.KeyDown += new KeyEventHandler(this.CalednarKeyDown);
            }
            if (calToDate != null)
            {
                calToDate.MouseDoubleClick += new MouseButtonEventHandler(this.CalendarDoubleClick);
                calToDate.Tag = tbToDate;
                calToDate.SelectedDatesChanged += CalendarSelectedDateChanged;
                calToDate.KeyDown += new KeyEventHandler(this.CalednarKeyDown);
            }
            if (btnTemplates != null)
            {
                btnTemplates.MouseEnter += new MouseEventHandler(this.ButtonMouseEnter);
                btnTemplates.MouseLeave += new MouseEventHandler(this.ButtonMouseLeave);
                btnTemplates.MouseLeftButtonDown += new MouseButtonEventHandler(this.ButtonTemplatesClick);
            }
            if (btnTemplateSave != null)
            {
                btnTemplateSave.MouseEnter += new MouseEventHandler(this.ButtonMouseEnter);
                btnTemplateSave.MouseLeave += new MouseEventHandler(this.ButtonMouseLeave);
                btnTemplateSave.MouseLeftButtonDown += new MouseButtonEventHandler(this.ButtonTemplateSaveClick);
            }
            if (btnTemplateLoad != null)
            {
                btnTemplateLoad.MouseEnter += new MouseEventHandler(this.ButtonMouseEnter);
                btnTemplateLoad.MouseLeave += new MouseEventHandler(this.ButtonMouseLeave);
                btnTemplateLoad.MouseLeftButtonDown += new MouseButtonEventHandler(this.ButtonTemplateLoadClick);
            }
            if (btnRemoveLevel != null)
            {
                btnRemoveLevel.Click += new RoutedEventHandler(this.ButtonRemoveLevel);
            }
            if (cbLineStyle != null)
            {
                cbLineStyle.SelectionChanged += new SelectionChangedEventHandler(this.LineStyleChanged);
            }
        }
        #endregion
    }
}
