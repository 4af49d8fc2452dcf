/*
 * Fills the custom level editing window from one level object and keeps that object as the
 * window's current level. Each control's text, check state, visibility and enabled state comes
 * from the level's type, times, caption, line style, alerts and linked levels. Chart levels get
 * editable validity check boxes, a file list and linked levels. SyroVex levels get locked price,
 * ID and file name fields and a window without the linked levels area. License checks decide
 * whether the convert and remove buttons appear or are enabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EVDELIX.Common;
using EVDELIX.Common.CustomLevel;
using NinjaTrader.Gui.Tools;

namespace EVDELIX.Gui.CustomLevel
{
	internal partial class CustomLevelWindow : NTWindow
	{
		/// <summary>
		/// Fills the date box with the current culture's short date and the hour, minute and second
		/// boxes each formatted with the UsDigitGrouping resource string.
		/// </summary>
		private void UpdateFromDateTimeControls(DateTime fromTime)
		{
			tbFromDate.Text = fromTime.ToShortDateString();
			tbFromHours.Text = fromTime.Hour.ToString(EVDELIX.Properties.Resources.UsDigitGrouping);
			tbFromMinutes.Text = fromTime.Minute.ToString(EVDELIX.Properties.Resources.UsDigitGrouping);
			tbFromSeconds.Text = fromTime.Second.ToString(EVDELIX.Properties.Resources.UsDigitGrouping);
		}

		/// <summary>
		/// Same fill as the start time, applied to the end-time boxes.
		/// </summary>
		private void UpdateToDateTimeControls(DateTime toTime)
		{
			tbToDate.Text = toTime.ToShortDateString();
			tbToHours.Text = toTime.Hour.ToString(EVDELIX.Properties.Resources.UsDigitGrouping);
			tbToMinutes.Text = toTime.Minute.ToString(EVDELIX.Properties.Resources.UsDigitGrouping);
			tbToSeconds.Text = toTime.Second.ToString(EVDELIX.Properties.Resources.UsDigitGrouping);
		}

		private void LoadCurrentLevel(CustomLevelBase currentLevel)
		{
			// A null level returns before anything changes, so the loading flag and every control
			// keep their prior state.
			if (currentLevel == null)
				return;
			this.currentLevel = currentLevel;
			this.currentLevel.Caption = currentLevel.Caption;
			this.currentLevel.Line = currentLevel.Line;

			loading = true;

			if (lblType != null)
				lblType.Content = this.currentLevel.Type.ToString();

			if (btnConvertToCustomLevel != null)
			{
				btnConvertToCustomLevel.Visibility = Visibility.Hidden;
				// The convert button is shown only for SyroVex levels and only when the custom
				// levels license verifies; in every other case it stays hidden.
				if (this.currentLevel.Type == LevelType.SyroVex && EVDELIX.Core.License.EvdelixLicenseManager.Instance.SimplyVerifyLicense(Product.CustomLevels))
				{
					btnConvertToCustomLevel.Visibility = Visibility.Visible;
					// The handler is attached on every load of a SyroVex level, so loading twice
					// into the same window runs the conversion more than once per click.
					btnConvertToCustomLevel.Click += ButtonConvertToCustomLevelClick;
				}
			}

			if (tbPrice != null)
			{
				// The price is formatted by the instrument; SyroVex level prices are locked.
				tbPrice.Text = engine.InstrumentPrice.FormatPrice(currentLevel.Price, true);
				if (currentLevel is SyroVexLevel)
					tbPrice.IsEnabled = false;
			}
			if (tbPriceRangeUpper != null)
				tbPriceRangeUpper.Text = currentLevel.ZoneRangeUpper.ToString();
			if (tbPriceRangeLower != null)
				tbPriceRangeLower.Text = currentLevel.ZoneRangeLower.ToString();

			if (this.currentLevel != null)
			{
				DateTime fromTime = this.currentLevel.StartTime;
				DateTime toTime = this.currentLevel.EndTime;
				// Only chart levels may edit their validity window; for any other level both check
				// boxes end up disabled and unchecked.
				bool timeAware = currentLevel is ChartLevel;
				// MinValue and MaxValue mean an open start or end, so those boxes keep their
				// previous text and the matching check box stays unchecked. For example, a chart
				// level with StartTime MinValue and a set EndTime fills only the To boxes and
				// checks only chbValidTo.
				if (fromTime != DateTime.MinValue)
					UpdateFromDateTimeControls(fromTime);
				if (toTime != DateTime.MaxValue)
					UpdateToDateTimeControls(toTime);
				if (chbValidFrom != null)
				{
					chbValidFrom.IsEnabled = timeAware;
					chbValidFrom.IsChecked = timeAware && fromTime != DateTime.MinValue;
				}
				if (chbValidTo != null)
				{
					chbValidTo.IsEnabled = timeAware;
					chbValidTo.IsChecked = timeAware && toTime != DateTime.MaxValue;
				}
			}

			if (tbCaption != null)
			{
				tbCaption.Text = currentLevel.Caption.Text;
				tbCaption.ToolTip = Localization.GetString(Localization.LevelTitles.CustomLevel);
			}
			setCaptionPosition(currentLevel.Caption.Position, true);

			if (pnlLineColor != null)
				pnlLineColor.Background = new SolidColorBrush(((SolidColorBrush) currentLevel.Line.Color).Color);
			if (cbLineStyle != null)
			{
				// The style list is rebuilt from every LineDashStyle value on each load, and only
				// then is the level's own style selected in it.
				cbLineStyle.ItemsSource = Enum.GetValues(typeof(EVDELIX.Drawing.LineDashStyle));
				cbLineStyle.SelectedItem = currentLevel.Line.DashStyle;
			}
			if (tbLineWidth != null)
				tbLineWidth.Text = currentLevel.Line.Width.ToString();
			if (tbLevelID != null)
			{
				tbLevelID.Text = this.currentLevel.LevelId;
				tbLevelID.IsEnabled = !(this.currentLevel is SyroVexLevel);
			}

			if (cbFileName != null)
			{
				if (this.currentLevel is ChartLevel)
				{
					LoadCustomLevelFiles(cbFileName);
					cbFileName.SelectedItem = currentLevel.FileName;
				}
				// SyroVex levels show their file name as text, locked, without loading the file
				// list.
				if (this.currentLevel is SyroVexLevel)
				{
					cbFileName.IsEnabled = false;
					cbFileName.Text = currentLevel.FileName;
				}
			}

			if (chbShowInAllWorkspaces != null)
			{
				if (this.currentLevel is ChartLevel)
					chbShowInAllWorkspaces.IsChecked = ((ChartLevel) currentLevel).ShowInAllWorkspaces;
				if (this.currentLevel is SyroVexLevel)
					chbShowInAllWorkspaces.Visibility = Visibility.Hidden;
			}

			// The alerts table is built before it is bound to the grid, and the alert buttons are
			// refreshed only after binding.
			GetAlertsDataTable();
			if (dgAlerts != null)
				dgAlerts.ItemsSource = alertsDataTable.DefaultView;
			CheckAlertButtons();

			if (this.currentLevel is ChartLevel)
			{
				GetLinkedLevelsDataTable();
				if (dgLinkedLevels != null)
					dgLinkedLevels.ItemsSource = linkedLevelsDataTable.DefaultView;
				CheckLinkedLevelsButtons();
			}
			else
			{
				gridLinkedLevels.Visibility = Visibility.Collapsed;
				lblLinkedLevels.Visibility = Visibility.Collapsed;
				dgLinkedLevels.Visibility = Visibility.Collapsed;
				btnAddLinkedLevel.Visibility = Visibility.Collapsed;
				btnRemoveLinkedLevel.Visibility = Visibility.Collapsed;
				// With the linked levels area collapsed, the OK and remove buttons move up and the
				// window resizes to fit what remains.
				btnOk.Margin = new Thickness(0, 450, 9, 10);
				btnRemoveLevel.Margin = new Thickness(73, 450, 0, 0);
				SizeToContent = SizeToContent.WidthAndHeight;
			}

			calFromDate.UpdateLayout();
			calToDate.UpdateLayout();
			if (tbPrice != null)
				tbPrice.Focus();

			// Removal is allowed only for chart levels in the custom levels edition, or for SyroVex
			// levels in the SyroVex edition whose date is today.
			btnRemoveLevel.IsEnabled = false;
			if (currentLevel.Type == LevelType.Chart && EVDELIX.Core.License.EvdelixLicenseManager.Instance.SimplyVerifyLicense(Product.CustomLevels))
				btnRemoveLevel.IsEnabled = true;
			if (currentLevel.Type == LevelType.SyroVex && EVDELIX.Core.License.EvdelixLicenseManager.Instance.SimplyVerifyLicense(Product.SyroVex))
			{
				SyroVexLevel syroVexLevel = (SyroVexLevel) currentLevel;
				// A SyroVex level can be removed only when its start date equals today's local
				// date; one that started yesterday leaves the button disabled.
				if (syroVexLevel.StartTime.Date == DateTime.Now.Date)
					btnRemoveLevel.IsEnabled = true;
			}

			// This is reached only after every control has been filled; the early null return
			// never sets the flag.
			loading = false;
		}
	}
}
