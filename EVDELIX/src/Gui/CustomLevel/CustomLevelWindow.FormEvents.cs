/*
 * Event handlers for the custom level editor window that copy the form's text boxes, check boxes
 * and combo boxes into the level being edited and answer keyboard, focus and mouse events.
 * Pressing Return, or moving keyboard focus onto a text box or data grid, runs
 * StoreFormDataToCustomLevel and then callPropertyChanged, unless the loading flag is set. Closing
 * the window passes windowResult and CurrentLevel to callCloseForm, and an unset result is first
 * turned into Abort. Escape closes an open calendar before it can close the window. The alert grid
 * gets a Print check box column whose clicks write straight into the row's alert object.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EVDELIX.Core;
using EVDELIX.Common;
using EVDELIX.Common.CustomLevel;
using EVDELIX.Drawing;
using NinjaTrader.Gui.Tools;


namespace EVDELIX.Gui.CustomLevel
{
    partial class CustomLevelWindow : NTWindow
    {
        /// <summary>
        /// Copies the form into currentLevel. A parse or conversion failure is logged and stops the
        /// copy there, so fields set before the failing one keep their new values and later fields
        /// keep their old ones.
        /// </summary>
        private void StoreFormDataToCustomLevel()
        {
            if (currentLevel == null)
                return;
            if (loading)
                return;

            try
            {
                currentLevel.Price = engine.InstrumentPrice.GetPrice(tbPrice.Text.Trim());
                ChartLevel chartLevel = null;

                if (currentLevel.Type == LevelType.Chart)
                {
                    // Only chart levels carry caption text, the workspace flag, file name and
                    // validity times; for any other type chartLevel stays null and those fields
                    // are skipped below.
                    chartLevel = currentLevel as ChartLevel;
                    chartLevel.Caption.Text = tbCaption.Text.Trim();
                }

                // Writing the parsed price back reformats whatever the user typed into the
                // instrument's own price format.
                tbPrice.Text = engine.InstrumentPrice.FormatPrice(currentLevel.Price, true);

                currentLevel.LevelId = tbLevelID.Text.Trim();
                if (chartLevel != null)
                    chartLevel.ShowInAllWorkspaces = (bool)chbShowInAllWorkspaces.IsChecked;

                currentLevel.Caption.Position = captionPosition;
                
                currentLevel.Line.Color = pnlLineColor.Background;
                currentLevel.Line.DashStyle = (EVDELIX.Drawing.LineDashStyle)cbLineStyle.SelectedItem;
                // Convert.ToInt32 throws on blank or non-numeric width text, which ends the copy
                // in the catch block.
                currentLevel.Line.Width = Convert.ToInt32(tbLineWidth.Text.Trim());

                if (chartLevel != null)
                    chartLevel.FileName = (string)cbFileName.SelectedItem;

                // An empty zone range means no zone on that side.
                if (tbPriceRangeLower.Text.Trim().Length > 0)
                    currentLevel.ZoneRangeLower = Convert.ToInt32(tbPriceRangeLower.Text.Trim());
                else
                    currentLevel.ZoneRangeLower = 0;

                // The upper range follows the same rule: text such as " 5 " trims to 5, and blank
                // text gives 0.
                if (tbPriceRangeUpper.Text.Trim().Length > 0)
                    currentLevel.ZoneRangeUpper = Convert.ToInt32(tbPriceRangeUpper.Text.Trim());
                else
                    currentLevel.ZoneRangeUpper = 0;

                bool? valid;
                if (chartLevel != null)
                {
                    valid = chbValidFrom.IsChecked;
                    // A start time is stored only when the box is checked and a date is typed;
                    // otherwise the start falls back to DateTime.MinValue.
                    if ((bool)valid && tbFromDate.Text.Trim().Length > 0)
                    {
                        DateTime d = DateTime.Parse(tbFromDate.Text.Trim(), System.Globalization.CultureInfo.CurrentCulture);
                        // The day comes from the date text parsed in the current culture and the
                        // time from the three boxes, so a parsed day with hours 14, minutes 30 and
                        // seconds 0 gives that day at 14:30:00.
                        chartLevel.StartTime = new DateTime(d.Year, d.Month, d.Day, Convert.ToInt32(tbFromHours.Text), Convert.ToInt32(tbFromMinutes.Text), Convert.ToInt32(tbFromSeconds.Text));
                        // Redisplays the date and time controls from the value just stored.
                        UpdateFromDateTimeControls(chartLevel.StartTime);
                    }
                    else
                        chartLevel.StartTime = DateTime.MinValue;

                    valid = chbValidTo.IsChecked;
                    if ((bool)valid && tbToDate.Text.Trim().Length > 0)
                    {
                        DateTime d = DateTime.Parse(tbToDate.Text.Trim(), System.Globalization.CultureInfo.CurrentCulture);
                        chartLevel.EndTime = new DateTime(d.Year, d.Month, d.Day, Convert.ToInt32(tbToHours.Text), Convert.ToInt32(tbToMinutes.Text), Convert.ToInt32(tbToSeconds.Text));
                        UpdateToDateTimeControls(chartLevel.EndTime);
                    }
                    else
                        chartLevel.EndTime = DateTime.MaxValue;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Instance.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Puts a 50-wide Print column ahead of any existing columns; each cell is a centered 12 by
        /// 12 check box, two-way bound to the row's AlertPrint and wired to AlertCheckBoxClick.
        /// Nothing happens if the grid does not exist yet.
        /// </summary>
        private void AlertsGridInitColumns()
            {
            if (dgAlerts == null)
                return;

            // print column
            var bindingPrint = new System.Windows.Data.Binding("AlertPrint") { Mode = BindingMode.TwoWay };
            var templatePrint = new DataTemplate();
            var factoryPrint = new FrameworkElementFactory(typeof(CheckBox));

            factoryPrint.AddHandler(CheckBox.ClickEvent, new RoutedEventHandler(AlertCheckBoxClick));
            factoryPrint.SetBinding(ToggleButton.IsCheckedProperty, bindingPrint);
            factoryPrint.SetValue(FrameworkElement.HeightProperty, (double)12);
            factoryPrint.SetValue(FrameworkElement.WidthProperty, (double)12);
            factoryPrint.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            factoryPrint.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            factoryPrint.SetValue(Control.PaddingProperty, new Thickness(0, 0, 0, 0));

            templatePrint.VisualTree = factoryPrint;

            var columnPrint = new DataGridTemplateColumn();

            columnPrint.Header = "Print";
            columnPrint.CellTemplate = templatePrint;
            columnPrint.Width = 50.0;
            columnPrint.IsReadOnly = false;

            dgAlerts.Columns.Insert(0, columnPrint);
        }

        private void FormClosed(object sender, System.EventArgs e)
        {
            // Any close without a chosen result is reported as Abort.
            if (windowResult == CustomLevelWindowResult.Unknown)
                windowResult = CustomLevelWindowResult.Abort;

            callCloseForm(windowResult, CurrentLevel);
        }

        private void UpdateValues(System.Windows.IInputElement element)
        {
            if (loading)
                return;
            if (element == null)
                return;

            // The type test is exact, so only a plain TextBox or DataGrid triggers a store;
            // subclasses of either do not match.
            if (element.GetType().Equals(typeof(System.Windows.Controls.TextBox)) || element.GetType().Equals(typeof(System.Windows.Controls.DataGrid)))
            {
                StoreFormDataToCustomLevel();
                callPropertyChanged();
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree: each child is tested before its own children, the
        /// first match in that order is returned, and null is returned if there is none.
        /// </summary>
        private static T GetFirstDescendantOfType<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var found = child as T ?? GetFirstDescendantOfType<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Escape with no open calendar aborts and closes the window; with a calendar open it
        /// focuses the calendar's first text box and closes only the calendar. Return stores from
        /// the focused control without moving focus.
        /// </summary>
        private void FormKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                if (currentDisplayedCalendar == null)
                {
                    formClosing = true;
                    e.Handled = true;
                    // FormClosed then reports this Abort result to callCloseForm.
                    windowResult = CustomLevelWindowResult.Abort;
                    this.Close();
                }
                else
                {
                    System.Windows.Controls.TextBox tb = GetFirstDescendantOfType<System.Windows.Controls.TextBox>(currentDisplayedCalendar);
                    if (tb != null)
                        tb.Focus();
                    CloseCalendar();
                    e.Handled = true;
                }
            }
            else if (e.Key == System.Windows.Input.Key.Return)
            {
                System.Windows.IInputElement focusobj = System.Windows.Input.Keyboard.FocusedElement;
                UpdateValues(focusobj);
            }
        }

        private void FormFocusChangedHandler(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // The store runs for the newly focused element, so it fires when focus lands on a text
            // box or grid, not when focus leaves one.
            UpdateValues(e.NewFocus);
        }


        private void FormControlGotFocusHandler(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Any focus change closes an open calendar; a text box that gains focus has all its
            // text selected so typing replaces it.
            if (currentDisplayedCalendar != null)
                CloseCalendar();

            if (!e.NewFocus.GetType().Equals(typeof(System.Windows.Controls.TextBox)))
                return;

            (e.NewFocus as System.Windows.Controls.TextBox).SelectAll();
        }

        private void AnyFormControlGotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
        }
        private void FormMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void ButtonConvertToCustomLevelClick(object sender, System.Windows.RoutedEventArgs e)
        {
            string message = "Do you wish to convert the SyroVex Level to a Regular Level?";

            // No is the default button, so pressing Enter declines the conversion.
            MessageBoxResult result = NinjaTrader.Gui.NTMessageBox.Show(this, message, "EVDELIX CustomLevel", MessageBoxButton.YesNo, MessageBoxImage.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2, true);

            if (result == MessageBoxResult.Yes)
            {
                // Only Yes sets this result and closes, so FormClosed hands ConvertSyroVexToChart
                // to callCloseForm.
                windowResult = CustomLevelWindowResult.ConvertSyroVexToChart;
                this.Close();
            }
        }

        private void AlertCheckBoxClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The alert object is read from the CustomLevelAlert column of the row that owns the
            // clicked box. Without a row, nothing is written.
            var row = (sender as System.Windows.Controls.CheckBox).DataContext as System.Data.DataRowView;
            if (row != null)
            {
                CustomLevelAlert alert = (CustomLevelAlert)(row.Row)["CustomLevelAlert"];
                // The box's state goes straight into the alert object held in the row.
                alert.AlertPrint = (sender as System.Windows.Controls.CheckBox).IsChecked.Value;
            }
        }

        private void FromDateClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (calFromDate == null)
                return;

            // Opens the from-date calendar only once calFromDate exists.
            OpenFromDateCalendar();
        }

        private void ToDateClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (calFromDate == null)
                return;

            OpenToDateCalendar();
        }

        /// <summary>
        /// Toggles the template controls: collapsing moves btnTemplates to left 460 and hides the
        /// arrow label and the Save and Load buttons; expanding moves it to left 366 and shows
        /// them.
        /// </summary>
        private void ButtonTemplatesClick(object sender, MouseButtonEventArgs e)
        {
            if (btnTemplates == null)
                return;

            if (templatesExpanded == true)
            {
                btnTemplates.Margin = new Thickness(460, 10, 0, 0);
                lblArrows.Visibility = Visibility.Hidden;
                btnTemplateSave.Visibility = Visibility.Hidden;
                btnTemplateLoad.Visibility = Visibility.Hidden;
            }
            else
            {
                btnTemplates.Margin = new Thickness(366, 10, 0, 0);
                lblArrows.Visibility = Visibility.Visible;
                btnTemplateSave.Visibility = Visibility.Visible;
                btnTemplateLoad.Visibility = Visibility.Visible;
            }

            // The flag flips after the layout change, so it describes the state just applied.
            templatesExpanded = !templatesExpanded;
        }
    }

}
