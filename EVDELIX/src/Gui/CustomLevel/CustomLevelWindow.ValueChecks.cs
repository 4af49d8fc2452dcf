/*
 * Event handlers for the custom level window that check numeric input, keep the price text
 * trimmed, switch the valid-from and valid-to fields, build tooltips and pick the line color. When
 * a lost-focus check fails, the handler shows a warning, selects the text and marks the event
 * handled. The handlers share the window's currentLevel, engine, loading and changing fields.
 * currentLevel is cast to BasicCustomLevel for its price and line. loading stops resets and
 * UpdateValues calls while the form is being filled.
 */
namespace EVDELIX.Gui.CustomLevel {
	internal partial class CustomLevelWindow : NinjaTrader.Gui.Tools.NTWindow {
		
		private void RangeValueLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) {
			// An empty box is reset to "25" and accepted. Any other text must pass isTextIntValue,
			// or the warning is shown.
			if (((sender as System.Windows.Controls.TextBox)?.Text.Length) == 0) {
				((sender as System.Windows.Controls.TextBox)).Text = "25";
				return;
			}
			if (isTextIntValue(((sender as System.Windows.Controls.TextBox)?.Text))) {
				return;
			}
			Dialogs.ShowWarningDialog("", @"This value is incorrect.", false, false);
			((sender as System.Windows.Controls.TextBox)).SelectAll();
			e.Handled = true;
		}
		
		private void WidthValueLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) {
			// An empty box falls back to "25", and so does one already holding "25". Any other
			// text that fails the integer check brings up the warning.
			if (((sender as System.Windows.Controls.TextBox)?.Text.Length) == 0 || ((sender as System.Windows.Controls.TextBox)?.Text) == "25") {
				((sender as System.Windows.Controls.TextBox)).Text = "25";
			} else if (!isTextIntValue(((sender as System.Windows.Controls.TextBox)?.Text))) {
				Dialogs.ShowWarningDialog("", @"This value is incorrect.", false, false);
				((sender as System.Windows.Controls.TextBox)).SelectAll();
				e.Handled = true;
			}
		}
		
		private void PriceTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
			// Assigning Text below raises TextChanged again, so the changing flag stops the
			// handler from running itself recursively.
			if (changing) {
				return;
			}
			changing = true;
			// Assigning Text moves the caret, so its position is saved before trimming and
			// restored afterwards.
			int selectionStart = ((tbPrice).SelectionStart);
			string val = ((tbPrice).Text.Trim());
			(tbPrice).Text = val;
			(tbPrice).SelectionStart = selectionStart;
			changing = false;
		}
		
		private bool isTextDoubleValue(string text) {
			// The pattern needs at least one character made of digits or the current culture's
			// decimal separator. It does not count separators; DoubleValueCheck limits typing to
			// one.
			string decimalSep = (System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
			return System.Text.RegularExpressions.Regex.IsMatch(text, @"^[0-9" + decimalSep + @"]+$");
		}
		
		/// <summary>
		/// Setting Handled to true rejects the typed characters before they reach the box.
		/// </summary>
		private void DoubleValueCheck(object sender, System.Windows.Input.TextCompositionEventArgs e) {
			string newText = ((e)?.Text.Trim());
			
			string decimalSep = (System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
			
			// A second separator is rejected, for example typing "." into "3.5" under a culture
			// that uses ".".
			if (((sender as System.Windows.Controls.TextBox)?.Text.IndexOf(decimalSep)) >= 0 && newText == decimalSep) {
				e.Handled = true;
				return;
			}
			
			// Otherwise the input passes only if it is digits or separators. A minus sign, a
			// letter or empty input fails the pattern.
			e.Handled = !System.Text.RegularExpressions.Regex.IsMatch(newText, @"^[0-9" + decimalSep + @"]+$");
		}
		
		private void PriceValueLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) {
			// Unlike the integer handlers, there is no default here: empty text is treated as an
			// error.
			if (((sender as System.Windows.Controls.TextBox)?.Text.Length) == 0 || !isTextDoubleValue(((sender as System.Windows.Controls.TextBox)?.Text))) {
				Dialogs.ShowWarningDialog("", @"This value is incorrect.", false, false);
				((sender as System.Windows.Controls.TextBox)).SelectAll();
				e.Handled = true;
			}
		}
		
		private void ColorPanelClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			ColorPickerDialog dialog;
			dialog = new ColorPickerDialog();

			(dialog).InitialColor = ((sender as System.Windows.Controls.Grid)?.Background as System.Windows.Media.SolidColorBrush).Color;
			(dialog).Show();
			
			// Only a confirmed dialog takes effect. The new brush goes to both the panel and the
			// level's line color, then callPropertyChanged reports the change.
			if ((dialog).DialogResult.HasValue && (dialog).DialogResult.Value) {
				((sender as System.Windows.Controls.Grid)).Background = new System.Windows.Media.SolidColorBrush((dialog).SelectedColor);
				((EVDELIX.Common.CustomLevel.BasicCustomLevel)currentLevel).Line.Color = ((sender as System.Windows.Controls.Grid)).Background;
				callPropertyChanged();
			}
		}
		
		/// <summary>
		/// One handler serves both checkboxes, and the two blocks mirror each other. The date and
		/// time fields are enabled only when the box is checked and the level is a ChartLevel.
		/// </summary>
		private void CheckBoxChanged(object sender, System.Windows.RoutedEventArgs e) {
			System.Windows.Controls.CheckBox cb = (sender as System.Windows.Controls.CheckBox);
			bool? val = (cb.IsChecked);
			bool value = (val.Value);
			
			bool isDrawing = (currentLevel is EVDELIX.Common.CustomLevel.ChartLevel);
			
			if (cb == chbValidFrom) {
				// An empty date gets today's short date. An existing date is cleared only for a
				// ChartLevel on a user toggle.
				if (((tbFromDate).Text.Length) == 0) {
					((tbFromDate)).Text = (System.DateTime.Now.ToShortDateString());
				} else if (isDrawing && !loading) {
					((tbFromDate)).Clear();
				}
				// The time parts are reset to 0 only on user toggles, so values loaded into the
				// form are kept.
				if (!loading) {
					((tbFromHours)).Text = "0";
					((tbFromMinutes)).Text = "0";
					((tbFromSeconds)).Text = "0";
				}
				((tbFromDate)).IsEnabled = (value & isDrawing);
				((tbFromHours)).IsEnabled = (value & isDrawing);
				((tbFromMinutes)).IsEnabled = (value & isDrawing);
				((tbFromSeconds)).IsEnabled = (value & isDrawing);
				if (isDrawing) {
					if (value) {
						((tbFromDate)).Focus();
					}
					if (!loading) {
						UpdateValues(tbFromDate);
					}
				}
			}
			
			if (cb == chbValidTo) {
				// This block mirrors the from block, but its default date is tomorrow.
				if (((tbToDate).Text.Length) == 0) {
					((tbToDate)).Text = (System.DateTime.Now.AddDays(1).ToShortDateString());
				} else if (isDrawing && !loading) {
					((tbToDate)).Clear();
				}
				if (!loading) {
					((tbToHours)).Text = "0";
					((tbToMinutes)).Text = "0";
					((tbToSeconds)).Text = "0";
				}
				((tbToDate)).IsEnabled = (value & isDrawing);
				((tbToHours)).IsEnabled = (value & isDrawing);
				((tbToMinutes)).IsEnabled = (value & isDrawing);
				((tbToSeconds)).IsEnabled = (value & isDrawing);
				if (isDrawing) {
					if (value) {
						((tbToDate)).Focus();
					}
					if (!loading) {
						UpdateValues(tbToDate);
					}
				}
			}
		}
		
		/// <summary>
		/// The tooltip shows the price reached by the tick offset: added for Tag "high" and
		/// subtracted for "low". For example, price 100, tick size 0.25 and 4 ticks under "high"
		/// give 101.
		/// </summary>
		private void PriceRangeToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e) {
			if (currentLevel == null || engine == null) {
				return;
			}
			
			var control = (sender as System.Windows.Controls.TextBox);
			
			try {
				double price = 0;
				int ticks = (System.Int32.Parse(control.Text));
				// A zero or negative count shows the upper-cased tag, for example "(HIGH tick)".
				if (ticks <= 0) {
					control.ToolTip = @"(" + control.Tag.ToString().ToUpper() + @" tick)";
				} else {
					if (control.Tag.ToString() == "high") {
						price = ((EVDELIX.Common.CustomLevel.BasicCustomLevel)currentLevel).Price + ticks * engine.InstrumentPrice.TickSize;
					}
					if (control.Tag.ToString() == "low") {
						price = ((EVDELIX.Common.CustomLevel.BasicCustomLevel)currentLevel).Price - ticks * engine.InstrumentPrice.TickSize;
					}
					
					EVDELIX.Common.InstrumentPrice tm = engine.InstrumentPrice;
					control.ToolTip = string.Format(@"{0}: {1}", control.Tag, tm.FormatPrice(price, true));
				}
			} catch ( System.Exception ) {
				control.ToolTip = @"This value is incorrect.";
			}
		}
		
		private void CaptionToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e) {
			if (currentLevel == null || engine == null) {
				return;
			}
			
			(tbCaption).ToolTip = (((tbCaption).Text.Length) > 0 ? (@"The value will replaced (if it has macro) on: " + ((EVDELIX.Common.CustomLevel.BasicCustomLevel)currentLevel).ParsePlaceholders(engine, ((tbCaption).Text), engine.InstrumentPrice.GetPrice((tbPrice).Text))) : @"");
		}
		
		private void CaptionPositionClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			if (sender == null) {
				return;
			}
			
			// Each caption position rectangle carries its CustomLevelCaptionPosition in Tag.
			setCaptionPosition(((EVDELIX.Common.CustomLevel.CustomLevelCaptionPosition)((sender as System.Windows.Shapes.Rectangle).Tag)), false);
		}

		/// <summary>
		/// Labels used as buttons turn bold while hovered and go back to normal when the mouse
		/// leaves.
		/// </summary>
		private void ButtonMouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
			((sender as System.Windows.Controls.Label)).FontWeight = System.Windows.FontWeights.Bold;
		}

		private void ButtonMouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
			((sender as System.Windows.Controls.Label)).FontWeight = System.Windows.FontWeights.Normal;
		}
	}
	
}
