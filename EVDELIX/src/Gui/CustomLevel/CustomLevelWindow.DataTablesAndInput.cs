/*
 * Handles the dialog's OK and remove buttons, builds the two DataTables behind the alerts and
 * linked-levels grids, fills them from currentLevel, keeps the remove buttons in step with grid
 * selection, and filters typed text for time, day and integer fields. InitDataTables must run
 * before either fill method, since both clear and refill the shared tables and would otherwise
 * find them null. Prices shown in the rows are formatted through engine.InstrumentPrice.
 * Keystrokes that fail a pattern are rejected as typed, and whole time values are padded or
 * flagged when the box loses focus.
 */
#region

using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;
using EVDELIX.Common;
using EVDELIX.Common.CustomLevel;
using EVDELIX.Util;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using Binding = System.Windows.Data.Binding;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using Cursors = System.Windows.Input.Cursors;
using DataGrid = System.Windows.Controls.DataGrid;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using TextBox = System.Windows.Controls.TextBox;
using NinjaTrader.Gui.Tools;
using System.Windows.Data;
#endregion


namespace EVDELIX.Gui.CustomLevel
{
    internal partial class CustomLevelWindow : NTWindow
    {
        #region button click event

        private void ButtonOKClick(object sender, RoutedEventArgs e)
        {
            // The form is written back into the level before closing, so edits are kept only on
            // OK; the remove handler skips this step.
            StoreFormDataToCustomLevel();
            windowResult = CustomLevelWindowResult.Ok;
            Close();
        }

        private void ButtonRemoveLevel(object sender, RoutedEventArgs e)
        {
            // Unlike OK, nothing from the form is stored; only the result is set before closing.
            windowResult = CustomLevelWindowResult.Remove;
            Close();
        }

        private void InitDataTables()
        {
            // Rows are added by position in GetAlertsDataTable, so any column added, removed or
            // reordered here must be matched there; the first column holds the alert object
            // itself.
            alertsDataTable = new DataTable();

            // alert
            alertsDataTable.Columns.Add("CustomLevelAlert", typeof(CustomLevelAlert));

            // enabled
            alertsDataTable.Columns.Add("Enabled", typeof(bool));

            // Symbol 
            alertsDataTable.Columns.Add("Symbol", typeof(string));

            // Level
            alertsDataTable.Columns.Add("Level", typeof(string));

            // Zone
            alertsDataTable.Columns.Add("Zone", typeof(string));

            // SoundFile
            alertsDataTable.Columns.Add("SoundFile", typeof(bool));

            // BubbleAlert
            alertsDataTable.Columns.Add("BubbleAlert", typeof(bool));

            // color
            alertsDataTable.Columns.Add("color", typeof(SolidColorBrush));

            // background
            alertsDataTable.Columns.Add("background", typeof(SolidColorBrush));

            // GetLinkedLevelsDataTable also fills these columns by position: "Zone Y 1" receives
            // the bottom zone text, "Level" the level text and "Zone" the top zone text.
            linkedLevelsDataTable = new DataTable();

            // linked level
            linkedLevelsDataTable.Columns.Add("LinkedLevel", typeof(LinkedLevel));

            // PaintModeString
            linkedLevelsDataTable.Columns.Add("PaintMode", typeof(string));

            // zone y1
            linkedLevelsDataTable.Columns.Add("Zone Y 1", typeof(string));

            // level y
            linkedLevelsDataTable.Columns.Add("Level", typeof(string));

            // zone y2
            linkedLevelsDataTable.Columns.Add("Zone", typeof(string));

            // level color
            linkedLevelsDataTable.Columns.Add("levelColor", typeof(SolidColorBrush));

            // color
            linkedLevelsDataTable.Columns.Add("textColor", typeof(SolidColorBrush));
        }

        private void GetAlertsDataTable()
        {
            if (currentLevel == null)
            {
                return;
            }

            // Clear drops the rows but keeps the columns built in InitDataTables.
            alertsDataTable.Clear();

            foreach (CustomLevelAlert alert in ((BasicCustomLevel)currentLevel).Alerts)
            {
                string symbol;
                // Each base type maps to a marker glyph for the Symbol column; any other value
                // leaves it empty.
                switch (alert.BaseLevel)
                {
                    case CustomLevelAlertBaseType.Level:
                        symbol = "✱";
                        break;
                    case CustomLevelAlertBaseType.ZoneLowerEdge:
                        symbol = "▼";
                        break;
                    case CustomLevelAlertBaseType.ZoneUpperEdge:
                        symbol = "▲";
                        break;
                    default:
                        symbol = "";
                        break;
                }

                // The "Level" column shows the upper zone and the "Zone" column the lower one; a
                // range of 0 gives empty text, while a range of 5 gives "5 @ " followed by the
                // formatted price.
                var level = (alert.ZoneRangeUpper == 0) ? "" : alert.ZoneRangeUpper + " @ " + engine.InstrumentPrice.FormatPrice(alert.ZonePriceUpper, true);
                var zone = (alert.ZoneRangeLower == 0) ? "" : alert.ZoneRangeLower + " @ " + engine.InstrumentPrice.FormatPrice(alert.ZonePriceLower, true);

                // An alert counts as having sound only when its SoundFile is non-empty. The
                // "color" column reflects sound and the "background" column reflects the bubble
                // (e-mail) state.
                SolidColorBrush textColor = (alert.SoundFile.Length > 0) ? primaryTextColor : inactiveTextColor;
                SolidColorBrush backColor = (alert.SendEmail) ? primaryTextColor : inactiveTextColor;

                // Values follow the column order from InitDataTables; the SoundFile column gets
                // the same non-empty test used for the text colour.
                alertsDataTable.Rows.Add(alert, alert.IsEnabled, symbol, level, zone, (alert.SoundFile.Length > 0), alert.SendEmail, textColor, backColor);
            }
        }

        private void GetLinkedLevelsDataTable()
        {
            if (currentLevel == null)
            {
                return;
            }

            // Level types other than SyroVex and Chart return before Clear, so the table keeps
            // whatever rows it held.
            if ((((BasicCustomLevel)currentLevel).Type != LevelType.SyroVex) && (((BasicCustomLevel)currentLevel).Type != LevelType.Chart))
            {
                return;
            }

            linkedLevelsDataTable.Clear();

            // A SyroVex level ends with an empty linked table, because only Chart levels carry
            // linked levels.
            if (((BasicCustomLevel)currentLevel).Type != LevelType.Chart)
            {
                return;
            }

            // A Chart type is taken to be a ChartLevel here.
            ChartLevel chartLevel = currentLevel as ChartLevel;

            foreach (LinkedLevel linkedLevel in chartLevel.LinkedLevels)
            {
                // This brush goes into the "textColor" column and marks whether the linked level
                // uses advanced features.
                SolidColorBrush color = (linkedLevel.UseAdvancedFeatures) ? primaryTextColor : inactiveTextColor;

                var levelY = (linkedLevel.Distance == 0) ? "" : linkedLevel.Distance + " @ " + engine.InstrumentPrice.FormatPrice(linkedLevel.Price, true);
                var zoneTop = (linkedLevel.ZoneRangeUpper == 0) ? "" : linkedLevel.ZoneRangeUpper + " @ " + engine.InstrumentPrice.FormatPrice(linkedLevel.ZonePriceHigh, true);
                // The bottom zone text is built even when its range is 0, unlike the level and top
                // zone, which go empty at 0.
                var zoneBottom = linkedLevel.ZoneRangeLower + " @ " + engine.InstrumentPrice.FormatPrice(linkedLevel.ZonePriceLow, true);

                // zoneBottom, levelY and zoneTop land in "Zone Y 1", "Level" and "Zone" in that
                // order, next to the line colour and the feature brush.
                linkedLevelsDataTable.Rows.Add(linkedLevel, linkedLevel.GetLevelCaption(engine), zoneBottom, levelY, zoneTop, linkedLevel.Line.Color, color);
            }
        }
        #endregion

        #region control enableness

        private void CheckAlertButtons()
        {
            // Returns quietly if either control is still null.
            if (dgAlerts == null || btnRemoveAlert == null)
            {
                return;
            }

            // SelectedIndex is -1 when no row is selected, which disables removal.
            btnRemoveAlert.IsEnabled = dgAlerts.SelectedIndex > -1;
        }

        private void CheckLinkedLevelsButtons()
        {
            if (btnRemoveLinkedLevel == null || dgLinkedLevels == null)
            {
                return;
            }

            btnRemoveLinkedLevel.IsEnabled = dgLinkedLevels.SelectedIndex > -1;
        }
        #endregion

        #region key down

        private bool isTextHoursValue(string text)
        {
            // Accepts 0 to 23 with an optional leading zero below 10: "7", "07" and "23" match,
            // while "24" and "007" do not.
            return Regex.IsMatch(text, @"^(2[0-3]|[01]?[0-9])$");
        }

        private void HoursValueLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox tb;

            tb = sender as TextBox;
            e.Handled = false;
            if (string.IsNullOrEmpty(tb.Text))
            {
                // An empty box is treated as 0, so it passes the check and becomes "00".
                tb.Text = "0";
            }

            if (isTextHoursValue(tb.Text))
            {
                // A valid value is padded to two digits, so "7" becomes "07".
                tb.Text = Convert.ToInt32(tb.Text).ToString(@"00");
                return;
            }

            // On an invalid value a warning is shown, focus goes back to the box and the event is
            // marked handled.
            Dialogs.ShowWarningDialog("", Resource.DialogHoursError, false, false);
            tb.Focus();
            e.Handled = true;
        }

        private void HoursValueCheck(object sender, TextCompositionEventArgs e)
        {
            // e.Text holds only the newly typed text, not the whole box, so the full range is
            // checked again in HoursValueLostFocus.
            e.Handled = !isTextHoursValue(e.Text);
        }

        private bool isTextMorSValue(string text)
        {
            // Accepts 0 to 59 with an optional leading zero, so "5", "05" and "59" match but "60"
            // does not.
            return Regex.IsMatch(text, @"^([0-5]?[0-9])$");
        }

        private void MorSValueCheck(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !isTextMorSValue(e.Text);
        }

        private void MorSValueLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox tb;

            tb = sender as TextBox;
            e.Handled = false;
            if (string.IsNullOrEmpty(tb.Text))
            {
                tb.Text = "0";
            }

            if (isTextMorSValue(tb.Text))
            {
                tb.Text = Convert.ToInt32(tb.Text).ToString(@"00");
                return;
            }

            // Minutes and seconds reuse the hours error text for their warning.
            Dialogs.ShowWarningDialog("", Resource.DialogHoursError, false, false);
            tb.Focus();
            e.Handled = true;
        }

        private bool isTextDateValue(string text)
        {
            // Accepts a day from 1 to 31 with an optional leading zero, without checking it
            // against any month.
            return Regex.IsMatch(text, @"^(0?[1-9]|[12][0-9]|3[01])$");
        }

        private bool isTextIntValue(string text)
        {
            // Needs one or more digits with no sign or separator, so an empty string fails.
            return Regex.IsMatch(text, @"^[0-9]+$");
        }

        private void IntValueCheck(object sender, TextCompositionEventArgs e)
        {
            // Cancels any typed text that contains a non-digit character.
            e.Handled = !isTextIntValue(e.Text);
        }

        #endregion
    }
}
