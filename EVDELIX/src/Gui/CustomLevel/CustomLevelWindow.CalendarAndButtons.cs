/*
 * Event handlers for the custom level editor window. They load and save templates, run the pop-up
 * calendars behind the from and to date text boxes, and add, edit and remove the level's alerts
 * and linked levels through modal dialogs and two data grids. The handlers share the window's
 * currentLevel, the loading flag and currentDisplayedCalendar, which records the one calendar now
 * open. After any change to the level's alerts or linked levels, the matching grid table is
 * rebuilt and callPropertyChanged runs, so the grid and listeners see the new state.
 */
using EVDELIX.Common;
using EVDELIX.Common.CustomLevel;
using EVDELIX.Core;
using NinjaTrader.Cbi;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using System;
using System.Data;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Point = System.Drawing.Point;

namespace EVDELIX.Gui.CustomLevel
{
    internal partial class CustomLevelWindow : NTWindow
    {
        #region Events Implementation

        /// <summary>
        /// Opens the template picker as a modal dialog. Nothing on the level changes unless the
        /// dialog returns true.
        /// </summary>
        private void ButtonTemplateLoadClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var templateWindow = new TemplatesWindow(engine);
            templateWindow.DialogType = TemplateDialogType.LoadDialog;
            templateWindow.ShowDialog();
            if (templateWindow.DialogResult == true)
            {
                // The form fields are stored first, so the template's values win over them, and
                // the form is then reloaded from the level.
                StoreFormDataToCustomLevel();
                CustomLevelManager.Instance.LoadTemplate(currentLevel, templateWindow.TemplateFilename);
                LoadCurrentLevel(currentLevel);
                callPropertyChanged();
            }
        }

        /// <summary>
        /// Hides the open calendar rather than removing it, so it can be shown again. Clearing
        /// currentDisplayedCalendar makes later close or pick calls do nothing until a calendar is
        /// opened again.
        /// </summary>
        private void CloseCalendar()
        {
            if (currentDisplayedCalendar == null) { return; }
            currentDisplayedCalendar.Visibility = System.Windows.Visibility.Hidden;
            currentDisplayedCalendar = null;
        }

        /// <summary>
        /// Shared by double-click and Enter on a calendar. It acts on currentDisplayedCalendar
        /// rather than on the event sender, so it works only for a calendar opened through
        /// OpenFromDateCalendar or OpenToDateCalendar.
        /// </summary>
        private void GetDateAndCloseCalendar()
        {
            if (currentDisplayedCalendar == null)
            { return; }

            var calendarTemp = currentDisplayedCalendar;
            // Tag holds the text box that receives the chosen date; a calendar without a tag only
            // closes, and so does one on which no date is selected.
            if (calendarTemp.Tag != null && calendarTemp.SelectedDate.HasValue)
            {
                (calendarTemp.Tag as TextBox).Text = calendarTemp.SelectedDate.Value.ToShortDateString();
                (calendarTemp.Tag as TextBox).Focus();
            }
            CloseCalendar();
        }

        /// <summary>
        /// Copies each new selection into the tagged text box at once, but leaves the calendar
        /// open; only a double-click or Enter closes it.
        /// </summary>
        private void CalendarSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            var calendartemp = sender as Calendar;

            if (calendartemp.Tag == null)
            {
                // Releasing mouse capture lets the next click elsewhere reach other controls
                // instead of the calendar that captured the mouse on selection.
                Mouse.Capture(null);
                return;
            }

            (calendartemp.Tag as TextBox).Text = calendartemp.SelectedDate.Value.ToShortDateString();
            Mouse.Capture(null);
        }

        /// <summary>
        /// Shows the from-date calendar and makes it the current one. The null check covers the
        /// text box before the window content exists, and the loading check stops the calendar from
        /// opening while the form is being filled from a level.
        /// </summary>
        private void OpenFromDateCalendar()
        {
            if (tbFromDate == null)
                return;

            if (loading)
                return;

            // Must be set before the calendar can be picked from or closed, since
            // GetDateAndCloseCalendar and CloseCalendar read only this field.
            currentDisplayedCalendar = calFromDate;

            calFromDate.Visibility = System.Windows.Visibility.Visible;
            if (!string.IsNullOrEmpty(tbFromDate.Text.Trim()))
            {
                // DateTime.TryParse uses the current culture, matching the ToShortDateString text
                // written back into the box. Text it cannot parse leaves the selection as it is.
                if (DateTime.TryParse(tbFromDate.Text, out DateTime fromDate))
                    calFromDate.SelectedDate = fromDate.AddDays(0);
            }

            // Focus goes to the calendar so that Enter reaches CalednarKeyDown.
            calFromDate.Focus();
        }

        /// <summary>
        /// Mirrors OpenFromDateCalendar for the to-date text box and calendar, with the same guards
        /// and parsing.
        /// </summary>
        private void OpenToDateCalendar()
        {
            if (tbToDate == null)
                return;

            if (loading)
                return;

            currentDisplayedCalendar = calToDate;

            calToDate.Visibility = System.Windows.Visibility.Visible;
            if (!string.IsNullOrEmpty(tbToDate.Text.Trim()))
            {
                if (DateTime.TryParse(tbToDate.Text, out DateTime toDate))
                    calToDate.SelectedDate = toDate.AddDays(0);
            }

            calToDate.Focus();
        }

        private void CalendarDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GetDateAndCloseCalendar();
        }

        private void CalednarKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
                GetDateAndCloseCalendar();
        }

        /// <summary>
        /// Only a confirmed save dialog writes the level to the chosen template file; a cancelled
        /// dialog still leaves the form stored into the level.
        /// </summary>
        private void ButtonTemplateSaveClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The form is committed first so unsaved edits go into the template.
            StoreFormDataToCustomLevel();
            var templateWindow = new TemplatesWindow(engine);
            templateWindow.DialogType = TemplateDialogType.SaveDialog;
            templateWindow.ShowDialog();
            if (templateWindow.DialogResult == true)
            {
                CustomLevelManager.Instance.SaveTemplate(currentLevel, templateWindow.TemplateFilename);
                callPropertyChanged();
            }
        }

        /// <summary>
        /// The alert is created empty and filled in by the dialog before it joins the level. A
        /// cancelled dialog discards it, and the level stays as it was.
        /// </summary>
        private void ButtonAddAlertClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {            
            CustomLevelAlert alert = new CustomLevelAlert();

            CustomLevelAlertWindow customLevelAlertWindow = new CustomLevelAlertWindow(engine);
            customLevelAlertWindow.Alert = alert;
            customLevelAlertWindow.ShowDialog();
            
            if (customLevelAlertWindow.DialogResult == true)
            {
                currentLevel.AddAlert(alert);

                // Rebuilds the alerts grid source so the new alert shows as a row.
                GetAlertsDataTable();

                callPropertyChanged();
            }
        }
        
        /// <summary>
        /// Does nothing without a selection. The confirmation defaults to No, so pressing Enter on
        /// the prompt keeps the alerts.
        /// </summary>
        private void ButtonRemoveAlertClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (dgAlerts.SelectedItems.Count == 0)
                return;

            MessageBoxResult response = MessageBox.Show(this, "Would you like to remove all selected alerts from your custom level?", "Remove Alerts", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (response != MessageBoxResult.Yes)
                return;

            // The row's CustomLevelAlert column holds the alert object itself, so removal passes
            // that same object to the level.
            CustomLevelAlert linkedLevel = (CustomLevelAlert)(((DataRowView)dgAlerts.SelectedItems[0]).Row)["CustomLevelAlert"];
            if (linkedLevel == null)
                return;

            currentLevel.RemoveAlert(linkedLevel);

            GetAlertsDataTable();
            callPropertyChanged();
        }

        /// <summary>
        /// Linked levels exist only on ChartLevel, so for any other level type the button does
        /// nothing.
        /// </summary>
        private void ButtonAddLinkedLevelClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (currentLevel is ChartLevel == false)
                return;

            var linkedLevel = new LinkedLevel();
            // A fresh Guid is set before the dialog opens, so the new linked level already has its
            // identity while it is edited.
            linkedLevel.Guid = Guid.NewGuid();
            LinkedLevelWindow LinkedLevelWindow = new LinkedLevelWindow(engine);
            LinkedLevelWindow.LinkedLevel = linkedLevel;
            // Edits in the dialog are reported through LinkeLevelPropertyValueChanged while it is
            // open, before OK or Cancel is chosen.
            LinkedLevelWindow.OnPropertyValueChanged += LinkeLevelPropertyValueChanged;
            LinkedLevelWindow.ShowDialog();
            if (LinkedLevelWindow.DialogResult == true)
            {
                (currentLevel as ChartLevel).AddLinkedLevel(linkedLevel);
                GetLinkedLevelsDataTable();
                callPropertyChanged();
            }
        }

        private void ButtonRemoveLinkedLevelClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBoxResult response;
            if (currentLevel is ChartLevel == false)
                return;

            if (dgLinkedLevels.SelectedItems.Count == 0) { return; }

            response = MessageBox.Show(this, "Would you like to remove all selected linked levels from this chart?", "Remove Linked Levels", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (response != MessageBoxResult.Yes) { return; }

            // The LinkedLevel column of the row holds the linked level object that is passed to
            // RemoveLinkedLevel.
            var linkedLevel = (LinkedLevel)(((DataRowView)dgLinkedLevels.SelectedItems[0]).Row)["LinkedLevel"];
            if (linkedLevel == null) { return; }

            if (currentLevel is ChartLevel)
                (currentLevel as ChartLevel).RemoveLinkedLevel(linkedLevel);

            GetLinkedLevelsDataTable();
            callPropertyChanged();
        }

        /// <summary>
        /// Opens the editor only on a double-click with a row selected, for the alert stored in the
        /// first selected row.
        /// </summary>
        private void AlertEdit(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount != 2)
                return;

            if (dgAlerts.SelectedItems.Count == 0)
                return;

            CustomLevelAlert alert = (CustomLevelAlert)(((DataRowView)dgAlerts.SelectedItems[0]).Row)["CustomLevelAlert"];
            CustomLevelAlertWindow customLevelAlertWindow = new CustomLevelAlertWindow(engine);
            customLevelAlertWindow.Alert = alert;
            customLevelAlertWindow.ShowDialog();

            // The grid is rebuilt whatever the dialog result, so it reflects any change the dialog
            // made to the alert.
            GetAlertsDataTable();
        }

        private void AlertsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CheckAlertButtons();
        }

        /// <summary>
        /// Double-click editing of the linked level in the first selected row, following the same
        /// pattern as AlertEdit.
        /// </summary>
        private void LinkedLevelEdit(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount != 2)
                return;

            if (dgLinkedLevels.SelectedItems.Count == 0)
                return;

            LinkedLevel linkedLevel = (LinkedLevel)(((DataRowView)dgLinkedLevels.SelectedItems[0]).Row)["LinkedLevel"];
            LinkedLevelWindow linkedLevelWindow = new LinkedLevelWindow(engine);
            linkedLevelWindow.LinkedLevel = linkedLevel;
            linkedLevelWindow.OnPropertyValueChanged += LinkeLevelPropertyValueChanged;
            linkedLevelWindow.ShowDialog();

            // Rebuilt whatever the dialog result, as in AlertEdit.
            GetLinkedLevelsDataTable();

        }

        private void LinkedLevelSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CheckLinkedLevelsButtons();
        }

        /// <summary>
        /// Skipped while loading, so filling the combo box from a level does not write the value
        /// back through UpdateValues.
        /// </summary>
        private void LineStyleChanged(object sender, SelectionChangedEventArgs e)
        {
            if (loading)
                return;

            UpdateValues(cbLineStyle);
        }

        private void DataGridLostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Selecting all the text lets typing replace the whole date instead of inserting into it.
        /// </summary>
        private void DateTimeGotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }
                
        /// <summary>
        /// Enter moves focus to the text box held in Tag, giving keyboard movement from one date
        /// field to the next.
        /// </summary>
        private void DateTimeKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                if ((sender as TextBox).Tag != null)
                {
                    ((TextBox)(sender as TextBox).Tag).Focus();
                }
            }
        }

        #endregion
    }


}
