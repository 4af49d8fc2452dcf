/*
 * Edits one linked level in a WPF dialog whose controls are loaded from markup and found by name.
 * Construct it with an engine, then assign LinkedLevel; the setter copies the level's values into
 * the controls, and engine.InstrumentPrice does all price parsing, formatting, comparison and tick
 * arithmetic. Key and text-input handlers filter what may be typed. Values are written back to the
 * level on Return, on loss of focus or on OK, and the price and distance boxes are kept in step
 * relative to the parent level's price. Alerts are listed through a DataTable that is rebuilt
 * after each add, edit or removal, and every committed change raises OnPropertyValueChanged.
 */
using System;
using System.Windows;
using NinjaTrader.Gui.Tools;
using System.Windows.Controls;
using EVDELIX.Common.CustomLevel;
using System.Windows.Media;
using System.Windows.Shapes;
using Rectangle = System.Windows.Shapes.Rectangle;
using EVDELIX.Drawing;
using EVDELIX.Core;
using EVDELIX.Util;
using System.Windows.Input;
using System.Data;
using System.Windows.Data;

namespace EVDELIX.Gui.CustomLevel
{
    /// <summary>
    /// Window with a form for a new/existing linked level
    /// </summary>
    internal partial class LinkedLevelWindow : NTWindow
    {
        /// <summary>
        /// Backing delegate for OnPropertyValueChanged. The event accessors replace it atomically,
        /// and CallPropertyChanged invokes it.
        /// </summary>
        private CustomLevelWindow.PropertyValueChangedHandler onPropertyValueChanged;
        /// <summary>
        /// The level being edited. Assigning it through the LinkedLevel property fills the form.
        /// The store and price/distance handlers read this level and its Parent.
        /// </summary>
        private LinkedLevel linkedLevel;
        /// <summary>
        /// Created once by InitDataTables and refilled by GetAlertsDataTable. The alerts grid shows
        /// its DefaultView, so refilling the table refreshes the grid.
        /// </summary>
        private DataTable alertsDataTable;
        /// <summary>
        /// Captured from the loaded markup in InitControls. Both caption defaults come from the
        /// LeftAbove label and rectangle, and DefaultCaptionPosition applies them to all nine
        /// positions.
        /// </summary>
        private Brush borderBrush, defaultCaptionColor, defaultCaptionBorderColor;
        /// <summary>
        /// Foreground of the caption text box. setCaptionPosition uses it to highlight the selected
        /// position's label and rectangle.
        /// </summary>
        private Brush fontBrush;
        /// <summary>
        /// Re-entrancy guard for PriceTextChanged. That handler sets tbPrice.Text, which raises
        /// TextChanged again.
        /// </summary>
        private bool changing;
        /// <summary>
        /// Set by StoreFormDataToLinkedLevel when storing throws. ButtonOKClick clears it before
        /// storing and keeps the window open if it gets set.
        /// </summary>
        private bool storeFailed;
        private Brush disabledControlBrush;

        /// <summary>
        /// Currently selected caption position. setCaptionPosition writes it to the level at once,
        /// and StoreFormDataToLinkedLevel writes it again.
        /// </summary>
        private CustomLevelCaptionPosition captionPosition;

        /// <summary>
        /// Each control field is looked up by name in InitControls. A lookup yields null when the
        /// name is absent or the type differs, which is why most uses check for null.
        /// </summary>
        private Button btnOk;
        private TextBox tbDistance, tbPrice, tbPriceRangeUpper, tbPriceRangeLower, tbCaption;
        private Label lblLeftAbove, lblLeft, lblLeftBelow;
        private Label lblCenterAbove, lblCenter, lblCenterBelow;
        private Label lblRightAbove, lblRight, lblRightBelow;
        /// <summary>
        /// Clickable caption-position targets. Each Tag holds its CustomLevelCaptionPosition value,
        /// which CaptionPositionClick reads back.
        /// </summary>
        private Rectangle cpLeftAbove, cpLeft, cpLeftBelow;
        private Rectangle cpCenterAbove, cpCenter, cpCenterBelow;
        private Rectangle cpRightAbove, cpRight, cpRightBelow;
        private TextBox tbLevelID;
        private Grid pnlLineColor;
        private ComboBox cbLineStyle;
        private TextBox tbLineWidth;
        private DataGrid dgAlerts;
        /// <summary>
        /// Labels that act as buttons: they turn bold on hover and react to MouseDown.
        /// </summary>
        private Label btnAddAlert, btnRemoveAlert;

        /// <summary>
        /// Assigned last in the constructor. LoadLinkedLevel and the handlers use it only after
        /// construction has finished.
        /// </summary>
        private IEngine engine;

        /// <summary>
        /// Event called when the value of a property has changed
        /// </summary>
        public event CustomLevelWindow.PropertyValueChangedHandler OnPropertyValueChanged
        {
            // Lock-free subscribe. Read the current delegate, try to swap in the combined one, and
            // retry if another thread changed the field in between.
            add
            {
                CustomLevelWindow.PropertyValueChangedHandler handlerToChange = onPropertyValueChanged, _new;

                do
                {
                    _new = handlerToChange;

                    // CompareExchange returns the value it found. If that differs from _new, the
                    // swap did not happen and the loop retries with the newer delegate. Delegates
                    // are immutable, so _new + value builds a new instance and never alters the
                    // shared one.
                    handlerToChange = System.Threading.Interlocked.CompareExchange(ref onPropertyValueChanged, _new + value, handlerToChange);
                } while (handlerToChange != _new);
            }
            // Lock-free unsubscribe, using the same retry loop as add. Removing a handler that was
            // never added leaves the delegate as it was.
            remove
            {
                CustomLevelWindow.PropertyValueChangedHandler handlerToChange = onPropertyValueChanged, _new;

                do
                {
                    _new = handlerToChange;

                    // _new - value removes the last occurrence of value from the invocation list.
                    // If value is absent, the same list comes back and the swap still succeeds.
                    handlerToChange = System.Threading.Interlocked.CompareExchange(ref onPropertyValueChanged, _new - value, handlerToChange);
                } while (handlerToChange != _new);
            }
        }

        /// <summary>
        /// Linked level displayed in the window
        /// </summary>
        public LinkedLevel LinkedLevel
        {
            get => linkedLevel;
            // Assigning a level reloads every control from it, so this is the only way to fill the
            // form. The engine must already be set, which the constructor ensures.
            set
            {
                linkedLevel = value;
                LoadLinkedLevel();
            }
        }

        /// <summary>
        /// Initialize all controls of the window
        /// </summary>
        /// <param name="content"></param>
        private void InitControls(DependencyObject content)
        {
            // Without content there are no controls to find. The data table is not created either,
            // so the form stays empty.
            if (content == null)
                return;

            // The table is created first, so that later loading and the checkbox column can rely
            // on it existing.
            InitDataTables();

            // Preview handlers on the window see keys and focus changes from every child control.
            // This lets Return and focus loss commit whichever field is active.
            PreviewKeyDown += FormKeyDown;
            PreviewLostKeyboardFocus += FormFocusChangedHandler;

            // Names must match the markup exactly. A renamed element silently leaves its field
            // null and disables the behaviour that depends on it.
            btnOk = LogicalTreeHelper.FindLogicalNode(content, "ButtonOK") as Button;
            tbDistance = LogicalTreeHelper.FindLogicalNode(content, "TextBoxDistance") as TextBox;
            tbPrice = LogicalTreeHelper.FindLogicalNode(content, "TextBoxPrice") as TextBox;
            tbPriceRangeUpper = LogicalTreeHelper.FindLogicalNode(content, "TextBoxPriceRangeUpper") as TextBox;
            tbPriceRangeLower = LogicalTreeHelper.FindLogicalNode(content, "TextBoxPriceRangeLower") as TextBox;
            tbCaption = LogicalTreeHelper.FindLogicalNode(content, "TextBoxCaption") as TextBox;
            lblLeftAbove = LogicalTreeHelper.FindLogicalNode(content, "LabelLeftAbove") as Label;
            cpLeftAbove = LogicalTreeHelper.FindLogicalNode(content, "CaptionPositionLeftAbove") as Rectangle;
            lblLeft = LogicalTreeHelper.FindLogicalNode(content, "LabelLeft") as Label;
            cpLeft = LogicalTreeHelper.FindLogicalNode(content, "CaptionPositionLeft") as Rectangle;
            lblLeftBelow = LogicalTreeHelper.FindLogicalNode(content, "LabelLeftBelow") as Label;
            cpLeftBelow = LogicalTreeHelper.FindLogicalNode(content, "CaptionPositionLeftBelow") as Rectangle;
            lblCenterAbove = LogicalTreeHelper.FindLogicalNode(content, "LabelCenterAbove") as Label;
            cpCenterAbove = LogicalTreeHelper.FindLogicalNode(content, "CaptionPositionCenterAbove") as Rectangle;
            lblCenter = LogicalTreeHelper.FindLogicalNode(content, "LabelCenter") as Label;
            cpCenter = LogicalTreeHelper.FindLogicalNode(content, "CaptionPositionCenter") as Rectangle;
            lblCenterBelow = LogicalTreeHelper.FindLogicalNode(content, "LabelCenterBelow") as Label;
            cpCenterBelow = LogicalTreeHelper.FindLogicalNode(content, "CaptionPositionCenterBelow") as Rectangle;
            lblRightAbove = LogicalTreeHelper.FindLogicalNode(content, "LabelRightAbove") as Label;
            cpRightAbove = LogicalTreeHelper.FindLogicalNode(content, "CaptionPositionRightAbove") as Rectangle;
            lblRight = LogicalTreeHelper.FindLogicalNode(content, "LabelRight") as Label;
            cpRight = LogicalTreeHelper.FindLogicalNode(content, "CaptionPositionRight") as Rectangle;
            lblRightBelow = LogicalTreeHelper.FindLogicalNode(content, "LabelRightBelow") as Label;
            cpRightBelow = LogicalTreeHelper.FindLogicalNode(content, "CaptionPositionRightBelow") as Rectangle;
            tbLevelID = LogicalTreeHelper.FindLogicalNode(content, "TextBoxLevelID") as TextBox;
            pnlLineColor = LogicalTreeHelper.FindLogicalNode(content, "LineColor") as Grid;
            cbLineStyle = LogicalTreeHelper.FindLogicalNode(content, "LineStyle") as ComboBox;
            tbLineWidth = LogicalTreeHelper.FindLogicalNode(content, "LineWidth") as TextBox;
            dgAlerts = LogicalTreeHelper.FindLogicalNode(content, "Alerts") as DataGrid;
            btnAddAlert = LogicalTreeHelper.FindLogicalNode(content, "LabelAddAlert") as Label;
            btnRemoveAlert = LogicalTreeHelper.FindLogicalNode(content, "LabelRemoveAlert") as Label;

            if (btnOk != null)
            {
                btnOk.Click += ButtonOKClick;
            }
            if (tbDistance != null)
            {
                // The distance box takes a signed integer, so the linked level can lie above or
                // below its parent. Its value is validated on focus loss and applied on Return.
                tbDistance.PreviewTextInput += SIntValueCheck;
                tbDistance.PreviewLostKeyboardFocus += DistanceValueLostFocus;
                tbDistance.KeyDown += DistanceKeyDown;
            }
            if (tbPrice != null)
            {
                // The price box filters characters as typed, normalises the text on every change,
                // and recomputes the distance on focus loss or Return.
                tbPrice.PreviewTextInput += DoubleValueCheck;
                tbPrice.PreviewLostKeyboardFocus += PriceValueLostFocus;
                tbPrice.PreviewKeyDown += PriceKeyDown;
                tbPrice.TextChanged += PriceTextChanged;
            }
            if (tbPriceRangeUpper != null)
            {
                // The Tag string tells PriceRangeToolTipOpening which edge this box holds, and it
                // is also inserted into the tooltip text.
                tbPriceRangeUpper.Tag = "CLLWPriceRangeUpper";
                tbPriceRangeUpper.ToolTip = Resource.CLLWPriceRangeUpperToolTip;
                tbPriceRangeUpper.ToolTipOpening += PriceRangeToolTipOpening;
                tbPriceRangeUpper.PreviewTextInput += IntValueCheck;
                tbPriceRangeUpper.PreviewLostKeyboardFocus += RangeValueLostFocus;
            }
            if (tbPriceRangeLower != null)
            {
                tbPriceRangeLower.Tag = "CLLWPriceRangeLower";
                tbPriceRangeLower.ToolTip = Resource.CLLWPriceRangeLowerToolTip;
                tbPriceRangeLower.ToolTipOpening += PriceRangeToolTipOpening;
                tbPriceRangeLower.PreviewTextInput += IntValueCheck;
                tbPriceRangeLower.PreviewLostKeyboardFocus += RangeValueLostFocus;
            }
            if (tbCaption != null)
            {
                // Captured before any position is highlighted, so these are the markup's original
                // brushes.
                borderBrush = tbCaption.BorderBrush;
                fontBrush = tbCaption.Foreground;
                tbCaption.ToolTipOpening += CaptionToolTipOpening;
            }
            if (lblLeftAbove != null)
            {
                // Only the LeftAbove label supplies the default colour. The other eight labels are
                // reset to the same brush.
                defaultCaptionColor = lblLeftAbove.Foreground;
            }
            if (cpLeftAbove != null)
            {
                defaultCaptionBorderColor = cpLeftAbove.Stroke;
                // The enum value is stored in Tag, so one shared click handler can tell the nine
                // rectangles apart.
                cpLeftAbove.Tag = CustomLevelCaptionPosition.LeftAbove;
                cpLeftAbove.MouseDown += CaptionPositionClick;
            }
            if (cpLeft != null)
            {
                cpLeft.MouseDown += CaptionPositionClick;
                cpLeft.Tag = CustomLevelCaptionPosition.Left;
            }
            if (cpLeftBelow != null)
            {
                cpLeftBelow.MouseDown += CaptionPositionClick;
                cpLeftBelow.Tag = CustomLevelCaptionPosition.LeftBelow;
            }
            if (cpCenterAbove != null)
            {
                cpCenterAbove.MouseDown += CaptionPositionClick;
                cpCenterAbove.Tag = CustomLevelCaptionPosition.CenterAbove;
            }
            if (cpCenter != null)
            {
                cpCenter.MouseDown += CaptionPositionClick;
                cpCenter.Tag = CustomLevelCaptionPosition.Center;
            }
            if (cpCenterBelow != null)
            {
                cpCenterBelow.MouseDown += CaptionPositionClick;
                cpCenterBelow.Tag = CustomLevelCaptionPosition.CenterBelow;
            }
            if (cpRightAbove != null)
            {
                cpRightAbove.MouseDown += CaptionPositionClick;
                cpRightAbove.Tag = CustomLevelCaptionPosition.RightAbove;
            }
            if (cpRight != null)
            {
                cpRight.MouseDown += CaptionPositionClick;
                cpRight.Tag = CustomLevelCaptionPosition.Right;
            }
            if (cpRightBelow != null)
            {
                cpRightBelow.MouseDown += CaptionPositionClick;
                cpRightBelow.Tag = CustomLevelCaptionPosition.RightBelow;
            }
            if (pnlLineColor != null)
            {
                pnlLineColor.MouseDown += ColorPanelClick;
            }
            if (dgAlerts != null)
            {
                dgAlerts.SelectionChanged += AlertsSelectionChanged;
                // Edits are opened on a double click; AlertEdit checks ClickCount on this event.
                dgAlerts.MouseLeftButtonDown += AlertEdit;
            }
            if (btnAddAlert != null)
            {
                btnAddAlert.MouseEnter += ButtonMouseEnter;
                btnAddAlert.MouseLeave += ButtonMouseLeave;
                btnAddAlert.MouseDown += ButtonAddAlertClick;
            }
            if (btnRemoveAlert != null)
            {
                btnRemoveAlert.MouseEnter += ButtonMouseEnter;
                btnRemoveAlert.MouseLeave += ButtonMouseLeave;
                btnRemoveAlert.MouseDown += ButtonRemoveAlertClick;
            }

            // The checkbox column is added after the handlers are wired, because its template
            // refers to AlertCheckBoxClick.
            AlertsGridInitColumns();
        }

        /// <summary>
        /// Initialize the alerts data grid.
        /// </summary>
        private void AlertsGridInitColumns()
        {
            if (dgAlerts == null)
                return;

            // The path names the IsChecked column of alertsDataTable. Each grid row is a
            // DataRowView, so the binding resolves against that column.
            Binding binding = new Binding("IsChecked") { Mode = BindingMode.TwoWay };

            FrameworkElementFactory CheckBoxFactory = new FrameworkElementFactory(typeof(CheckBox));

            CheckBoxFactory.SetValue(CheckBox.WidthProperty, 12.0D);
            CheckBoxFactory.SetValue(CheckBox.HeightProperty, 12.0D);
            CheckBoxFactory.SetValue(CheckBox.PaddingProperty, new Thickness(0, 0, 0, 0));
            CheckBoxFactory.SetValue(CheckBox.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            CheckBoxFactory.SetValue(CheckBox.VerticalAlignmentProperty, VerticalAlignment.Center);
            CheckBoxFactory.SetValue(CheckBox.IsCheckedProperty, binding);
            // The binding only updates the DataRow. This click handler copies the new state onto
            // the alert object itself.
            CheckBoxFactory.AddHandler(CheckBox.ClickEvent, new RoutedEventHandler(AlertCheckBoxClick));

            // The template builds one fixed-size, centred checkbox per cell from the factory
            // configured above.
            DataTemplate CheckBoxTempalte = new DataTemplate();
            CheckBoxTempalte.VisualTree = CheckBoxFactory;

            DataGridTemplateColumn CheckBoxColumn = new DataGridTemplateColumn();
            CheckBoxColumn.Header = "IsChecked";
            CheckBoxColumn.CellTemplate = CheckBoxTempalte;
            CheckBoxColumn.Width = 50;
            CheckBoxColumn.CanUserResize = false;

            // Index 0 puts the checkbox column in front of any columns defined in the markup.
            dgAlerts.Columns.Insert(0, CheckBoxColumn);
        }

        /// <summary>
        /// Loads the linked level values into the form.
        /// </summary>
        private void LoadLinkedLevel()
        {
            if (linkedLevel == null)
                return;

            if (tbDistance != null)
                tbDistance.Text = linkedLevel.Distance.ToString();
            // Prices are shown through the engine's formatter, the same one used when writing back
            // in StoreFormDataToLinkedLevel.
            if (tbPrice != null)
                tbPrice.Text = engine.InstrumentPrice.FormatPrice(linkedLevel.Price, true);
            if (tbPriceRangeUpper != null)
                tbPriceRangeUpper.Text = linkedLevel.ZoneRangeUpper.ToString();
            if (tbPriceRangeLower != null)
                tbPriceRangeLower.Text = linkedLevel.ZoneRangeLower.ToString();
            if (tbCaption != null)
            {
                tbCaption.Text = linkedLevel.Caption.Text;
                tbCaption.ToolTip = Resource.CaptionPriceValueToolTip;
            }
            // Passing loading = true highlights the stored position without moving focus.
            // setCaptionPosition still raises the property-changed event during load.
            setCaptionPosition(linkedLevel.Caption.Position, true);
            if (tbLevelID != null)
                tbLevelID.Text = linkedLevel.LevelId;
            if (pnlLineColor != null)
                pnlLineColor.Background = linkedLevel.Line.Color;
            if (cbLineStyle != null)
            {
                // The item source is reset on every load. Selecting the boxed enum value works
                // because enum values compare equal by value.
                cbLineStyle.ItemsSource = Enum.GetValues(typeof(LineDashStyle));
                cbLineStyle.SelectedItem = linkedLevel.Line.DashStyle;
            }
            if (tbLineWidth != null)
                tbLineWidth.Text = linkedLevel.Line.Width.ToString();

            // Rebuilt before the grid is bound, so the first view already holds the level's
            // alerts.
            GetAlertsDataTable();

            if (dgAlerts != null)
            {
                dgAlerts.ItemsSource = alertsDataTable.DefaultView;
            }

            // Nothing is selected after a load, so the remove button is disabled.
            CheckAlertButtons();
        }

        /// <summary>
        /// Saves window values to the linkedLevel.
        /// </summary>
        private void StoreFormDataToLinkedLevel()
        {
            if (linkedLevel == null)
                return;

            try
            {
                // Distance takes priority. Only when the distance text matches the stored distance
                // is a changed price turned into a new distance from the parent's price. For
                // example, the stored distance is 5, the box says 5, and the price box differs
                // from the stored price: the distance is recomputed from that price.
                if (linkedLevel.Distance != Convert.ToInt32(tbDistance.Text))
                {
                    linkedLevel.Distance = Convert.ToInt32(tbDistance.Text);
                } else if (!engine.InstrumentPrice.EqualPrices(linkedLevel.Price, engine.InstrumentPrice.GetPrice(tbPrice.Text)))
                {
                    linkedLevel.Distance = engine.InstrumentPrice.Distance(engine.InstrumentPrice.GetPrice(tbPrice.Text), linkedLevel.Parent.Price);
                }
                // Both boxes are rewritten from the level, so they show the level's own values in
                // the engine's price format after every store.
                tbDistance.Text = linkedLevel.Distance.ToString();
                tbPrice.Text = engine.InstrumentPrice.FormatPrice(linkedLevel.Price, true);
                // Assignments run in order. If Convert.ToInt32 throws on non-numeric or
                // overflowing text, the fields assigned before it already hold the new values and
                // the rest keep the old ones.
                linkedLevel.ZoneRangeUpper = Convert.ToInt32(tbPriceRangeUpper.Text);
                linkedLevel.ZoneRangeLower = Convert.ToInt32(tbPriceRangeLower.Text);
                linkedLevel.LevelId = tbLevelID.Text;
                linkedLevel.Caption.Text = tbCaption.Text;
                linkedLevel.Caption.Position = captionPosition;
                linkedLevel.Line.Color = pnlLineColor.Background;
                // The cast assumes a LineDashStyle item is selected, as LoadLinkedLevel arranges.
                linkedLevel.Line.DashStyle = (LineDashStyle)cbLineStyle.SelectedItem;
                linkedLevel.Line.Width = Convert.ToInt32(tbLineWidth.Text);
            } catch (Exception ex)
            {
                // The flag lets ButtonOKClick keep the dialog open. Other callers go on to raise
                // the property-changed event anyway.
                storeFailed = true;
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Create and initialize the alerts data table.
        /// </summary>
        private void InitDataTables()
        {
            // Column order matters: GetAlertsDataTable adds rows positionally in exactly this
            // order.
            alertsDataTable = new DataTable();
            // The All column holds the alert object itself, so handlers can get back the alert
            // behind any grid row.
            alertsDataTable.Columns.Add("All", typeof(CustomLevelAlert));
            alertsDataTable.Columns.Add("IsChecked", typeof(Boolean));
            alertsDataTable.Columns.Add(Resource.CLLWAlertNameColumn, typeof(string));
            alertsDataTable.Columns.Add(Resource.CLLWAlertDistanceColumn, typeof(string));
            alertsDataTable.Columns.Add(Resource.CLLWAlertSoundColumn, typeof(string));
            alertsDataTable.Columns.Add(Resource.CLLWAlertPlayColumn, typeof(bool));
            alertsDataTable.Columns.Add(Resource.CLLWAlertEmailColumn, typeof(bool));
            // The brush columns carry per-row colours derived from the sound and email settings.
            alertsDataTable.Columns.Add("BackColor", typeof(SolidColorBrush));
            alertsDataTable.Columns.Add("ForeColor", typeof(SolidColorBrush));
        }

        /// <summary>
        /// Fills the alerts data table with the alerts of the linked level.
        /// </summary>
        private void GetAlertsDataTable()
        {
            if (linkedLevel == null)
                return;

            // Clear drops the rows but keeps the columns, so the grid's bound view stays valid.
            alertsDataTable.Clear();

            foreach (var alert in linkedLevel.Alerts)
            {
                String lvl;
                // Marks the base level: "" for the level itself, "-" for the lower zone edge, "+"
                // for the upper one.
                switch (alert.BaseLevel)
                {
                    case CustomLevelAlertBaseType.Level:
                        lvl = "";
                        break;
                    case CustomLevelAlertBaseType.ZoneLowerEdge:
                        lvl = "-";
                        break;
                    case CustomLevelAlertBaseType.ZoneUpperEdge:
                        lvl = "+";
                        break;
                    default:
                        lvl = "";
                        break;
                }

                String unit = "";
                // A percent-based distance gets a "%" suffix in the range texts.
                if ((alert as LinkedLevelAlert).DistanceType == LinkedLevelDistanceType.PercentFromBaseLevel)
                    unit = "%";

                // A zero range gives an empty cell. For example, ZoneRangeUpper 5 with percent
                // type and ZonePriceUpper 1.25 gives "5%~1.25".
                string upper = alert.ZoneRangeUpper != 0
                    ? alert.ZoneRangeUpper.ToString() + unit + "~" + alert.ZonePriceUpper.ToString()
                    : "";
                string lower = alert.ZoneRangeLower != 0
                    ? alert.ZoneRangeLower.ToString() + unit + "~" + alert.ZonePriceLower.ToString()
                    : "";

                // Black brushes mark an alert that has a sound file or sends email; transparent
                // ones hide the marker otherwise.
                SolidColorBrush bc = alert.SoundFile.Length > 0 ? Brushes.Black : Brushes.Transparent;
                SolidColorBrush fc = alert.SendEmail ? Brushes.Black : Brushes.Transparent;

                // The values are positional and must follow the column order set in
                // InitDataTables.
                alertsDataTable.Rows.Add(alert, alert.IsEnabled, lvl, upper, lower, alert.SoundFile.Length > 0, alert.SendEmail, bc, fc);
            }
        }

        /// <summary>
        /// Call method to update window values.
        /// </summary>
        /// <param name="element">Control that calls the event</param>
        private void UpdateValues(IInputElement element)
        {
            // The price and distance boxes commit through their own focus and key handlers, which
            // keep the two values in step. They are skipped here so a plain store cannot overwrite
            // one with the other.
            if ((element == tbPrice) || (element == tbDistance))
                return;

            // Only labels and text boxes commit here. Changes in other controls, such as the line
            // style combo box, reach the level on the next store.
            if (element is Label || element is TextBox)
            {
                StoreFormDataToLinkedLevel();
                CallPropertyChanged();
            }
        }
        #region EventHandlers
        /// <summary>
        /// Handler of keydown event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                // Escape cancels the dialog with a false result and keeps the key from reaching
                // the focused control.
                this.DialogResult = false;
                Close();
            }
            if (e.Key == Key.Return)
            {
                // Return commits the field that has focus. It does not close the window.
                UpdateValues(Keyboard.FocusedElement);
            }
        }

        private void FormFocusChangedHandler(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Runs as focus leaves an element, so the element that had focus is the one committed.
            UpdateValues(e.OldFocus);
        }

        private void ButtonOKClick(object sender, RoutedEventArgs e)
        {
            // Reset before storing, so a failure from an earlier store does not block OK.
            storeFailed = false;
            StoreFormDataToLinkedLevel();
            if (storeFailed)
                return;

            // Reached only when every field converted, so the caller sees true only after a full
            // store.
            DialogResult = true;
            Close();
        }

        private void ButtonAddAlertClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The new alert is linked to this level and enabled, but is added to the level only if
            // the alert dialog is confirmed.
            var alert = new LinkedLevelAlert();

            alert.Parent = linkedLevel;
            alert.IsEnabled = true;

            CustomLevelAlertWindow alertWindow = new CustomLevelAlertWindow(engine);
            alertWindow.Alert = alert;

            // Modal: the code below runs after the alert window closes.
            alertWindow.ShowDialog();

            // A cancelled or closed dialog leaves the level's alert list unchanged.
            if ((alertWindow.DialogResult.HasValue) && alertWindow.DialogResult.Value)
            {
                linkedLevel.AddAlert(alert);
                GetAlertsDataTable();
            }
        }

        private void ButtonRemoveAlertClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (dgAlerts.SelectedItems.Count == 0)
                return;

            // The confirmation defaults to No, so pressing Enter does not delete.
            var result = MessageBox.Show(this, Resource.CLLWAlertRemoveQuestion, Resource.CLLWAlertRemoveCaption, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

            if (result != MessageBoxResult.Yes)
                return;

            // Only the first selected row is removed, even when several are selected.
            LinkedLevelAlert alert = (LinkedLevelAlert)(((System.Data.DataRowView)dgAlerts.SelectedItems[0]).Row["All"]);

            if (alert != null)
            {
                linkedLevel.RemoveAlert(alert);
                GetAlertsDataTable();
            }
        }

        private void AlertCheckBoxClick(object sender, RoutedEventArgs e)
        {
            // Uses the row that owns the clicked box. Without a row, nothing is written.
            var row = (sender as CheckBox).DataContext as System.Data.DataRowView;
            if (row != null)
            {
                // The checkbox's DataContext is its grid row, whose All column holds the alert
                // object.
                CustomLevelAlert alert = (CustomLevelAlert)(row.Row["All"]);

                alert.IsEnabled = (sender as CheckBox).IsChecked.Value;
            }
        }

        private void AlertEdit(object sender, MouseButtonEventArgs e)
        {
            if (dgAlerts.SelectedItems.Count == 0)
                return;

            // A single click only selects. The dialog opens on the second click of a double click.
            if (e.ClickCount != 2)
                return;

            CustomLevelAlert alert = (CustomLevelAlert)(((System.Data.DataRowView)dgAlerts.SelectedItems[0]).Row["All"]);
            CustomLevelAlertWindow alertWindow = new CustomLevelAlertWindow(engine);

            // The alert window edits the existing alert object in place, so there is no add or
            // replace step afterwards.
            alertWindow.Alert = alert;
            alertWindow.ShowDialog();

            // The table is rebuilt whatever the dialog result, so the grid always reflects the
            // alert's current state.
            GetAlertsDataTable();
        }

        private void ColorPanelClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ColorPickerDialog colorPickerDialog = new ColorPickerDialog();

            colorPickerDialog.ChartColor = Brushes.White;
            // The starting colour comes from the panel's current background, which LoadLinkedLevel
            // set from the line colour.
            colorPickerDialog.InitialColor = ((SolidColorBrush)((Grid)sender).Background).Color;
            colorPickerDialog.Show();

            if (colorPickerDialog.DialogResult.HasValue && colorPickerDialog.DialogResult.Value)
            {
                (sender as Grid).Background = new SolidColorBrush(colorPickerDialog.SelectedColor);
                // The colour is written straight to the level, not only to the form, and listeners
                // are notified at once.
                linkedLevel.Line.Color = (sender as Grid).Background;

                CallPropertyChanged();
            }
        }

        private void CaptionPositionClick(object sender, MouseButtonEventArgs e)
        {
            if (sender == null)
                return;

            // The Tag set in InitControls carries the position this rectangle stands for.
            setCaptionPosition((CustomLevelCaptionPosition)(sender as Rectangle).Tag);
        }

        /// <summary>
        /// Hover feedback for the label buttons, since labels have no button visuals of their own.
        /// </summary>
        private void ButtonMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Label).FontWeight = FontWeights.Bold;
        }

        private void ButtonMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Label).FontWeight = FontWeights.Normal;
        }

        private void AlertsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the remove button's enabled state in line with the grid selection.
            CheckAlertButtons();
        }
        #endregion EventHandlers
        /// <summary>
        /// Check selected index in the alert data grid and change the Enabled property of remove button.
        /// </summary>
        private void CheckAlertButtons()
        {
            if (dgAlerts == null)
                return;

            if (btnRemoveAlert == null)
                return;

            // SelectedIndex is -1 when nothing is selected, which disables removal.
            btnRemoveAlert.IsEnabled = dgAlerts.SelectedIndex > -1;
        }

        /// <summary>
        /// Checks whether the text of the control contains non-numeric symbols.
        /// </summary>
        /// <param name="text">Text to check</param>
        /// <returns>Returns true if there are no characters in the string other than numeric ones, otherwise false.</returns>
        private bool isTextIntValue(string text)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(text, "[0-9]+");
        }

        /// <summary>
        /// Checks whether a non-numeric character is added to the control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IntValueCheck(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled cancels the typed text, so rejected characters never reach the box.
            e.Handled = !isTextIntValue(e.Text);
        }

        /// <summary>
        /// Check the range value of the price range upper or lower control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RangeValueLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // An emptied range box becomes "0", so the later Convert.ToInt32 in
            // StoreFormDataToLinkedLevel gets a number.
            if ((sender as TextBox).Text.Length == 0)
            {
                (sender as TextBox).Text = "0";
            }
            else
            {
                if (!isTextIntValue((string)(sender as TextBox).Text))
                {
                    Dialogs.ShowWarningDialog("", Resource.CLLWZoneValueIncorrectWarning, false, false);
                    (sender as TextBox).SelectAll();
                    // Handling the preview focus-loss event keeps focus in the box until the value
                    // is corrected.
                    e.Handled = true;
                }
            }
        }

        private void PriceTextChanged(object sender, TextChangedEventArgs e)
        {
            if (changing)
                return;

            changing = true;

            // Assigning Text moves the caret, so the caret index is saved here and restored
            // afterwards.
            var car = tbPrice.CaretIndex;
            var price = (string)VariousUtil.CorrectStringWithDecimal(tbPrice.Text);

            // Runs with changing set, so the TextChanged raised by this assignment returns at
            // once.
            tbPrice.Text = price;
            tbPrice.CaretIndex = car;

            changing = false;
        }
        /// <summary>
        /// Checks whether the text of the control contains non-numeric symbols.
        /// </summary>
        /// <param name="text">Text to check</param>
        /// <returns>Returns true if there are no characters in the string other than numeric ones, otherwise false.</returns>
        private bool isTextDoubleValue(string text)
        {
            // The current culture's separator, such as "." or ",", is the one accepted in price
            // text.
            var decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            return System.Text.RegularExpressions.Regex.IsMatch(text, "[0-9" + decimalSeparator + "]+");
        }

        /// <summary>
        /// Checks whether a non-numeric character is added to the price value control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoubleValueCheck(object sender, TextCompositionEventArgs e)
        {
            // The typed text goes through the same correction PriceTextChanged applies, so it is
            // checked as it will appear in the box.
            var txt = (string)VariousUtil.CorrectStringWithDecimal(e.Text);
            var decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // Blocks a second separator. For example, with "." as separator and "12.5" in the box,
            // IndexOf returns 2 and typing "." is rejected.
            if (txt == decimalSeparator && (sender as TextBox).Text.IndexOf(decimalSeparator) > 0)
            {
                e.Handled = true;
                return;
            }
            e.Handled = !isTextDoubleValue(txt);
        }

        /// <summary>
        /// Check price value and update linked level if the price will change.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PriceValueLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Empty or rejected text shows a warning and keeps focus in the box, so the level is
            // never updated from it.
            if ((sender as TextBox).Text.Length == 0 || !isTextDoubleValue((string)(sender as TextBox).Text))
            {
                Dialogs.ShowWarningDialog("", Resource.CLLWValueIncorrectWarning, false, false);
                (sender as TextBox).SelectAll();
                e.Handled = true;
                return;
            }

            var price = engine.InstrumentPrice.GetPrice((sender as TextBox).Text);

            // Without a parent, the price cannot be turned into a distance, so nothing is stored.
            if ((linkedLevel.Parent == null) || (tbDistance == null))
                return;

            // A price equal to the parent's is refused, in line with the distance check that
            // refuses zero.
            if (engine.InstrumentPrice.EqualPrices(price, linkedLevel.Parent.Price))
            {
                Dialogs.ShowWarningDialog("", Resource.CLLWPriceEqualsParentWarning, false, false);
                (sender as TextBox).SelectAll();
                e.Handled = true;
                return;
            }

            // The distance box is updated before storing, so StoreFormDataToLinkedLevel sees a
            // changed distance and takes its distance branch.
            tbDistance.Text = engine.InstrumentPrice.Distance(price, linkedLevel.Parent.Price).ToString();
            StoreFormDataToLinkedLevel();
            CallPropertyChanged();
        }

        /// <summary>
        /// Checks whether the text of the control is a signed integer value.
        /// </summary>
        /// <param name="text">Text to check</param>
        /// <returns>Returns true if there are no characters in the string other than numeric ones, otherwise false.</returns>
        private bool isTextSIntValue(string text)
        {
            // Anchored pattern for an optional leading minus and at least one digit. For example,
            // "42" and "-7" match, while "5-", "-" and "" do not.
            return System.Text.RegularExpressions.Regex.IsMatch(text, "(^[0-9]+$|^-[0-9]+$)");
        }

        /// <summary>
        /// Checks whether a non-numeric character is added to the value control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SIntValueCheck(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Builds the text as it would be after the keystroke by replacing the selection with
            // the typed text. For example, "12" fully selected plus "-" gives "-".
            string newText = tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, e.Text);
            // A lone "-" is let through so a negative number can be started. Anything else must
            // already be a complete signed integer.
            e.Handled = newText != "-" && !isTextSIntValue(newText);
        }

        /// <summary>
        /// Check distance value and update linked level if the distance will change.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DistanceValueLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Regex-valid text can still fail below: a long digit string such as "99999999999"
            // matches the pattern but overflows int.
            if ((sender as TextBox).Text.Length == 0 || !isTextSIntValue((string)(sender as TextBox).Text))
            {
                Dialogs.ShowWarningDialog("", Resource.CLLWValueIncorrectWarning, false, false);
                (sender as TextBox).SelectAll();
                e.Handled = true;
                return;
            }

            int distance;
            if (!int.TryParse((sender as TextBox).Text, out distance))
            {
                Dialogs.ShowWarningDialog("", Resource.CLLWValueIncorrectWarning, false, false);
                (sender as TextBox).SelectAll();
                e.Handled = true;
                return;
            }

            // A zero distance would put the linked level on its parent, so it is refused and focus
            // stays in the box.
            if (distance == 0)
            {
                Dialogs.ShowWarningDialog("", Resource.CLLWDistanceZeroWarning, false, false);
                (sender as TextBox).SelectAll();
                e.Handled = true;
                return;
            }

            // Without a parent there is no base price to add ticks to, so nothing is stored.
            if ((linkedLevel.Parent == null) || (tbPrice == null))
                return;

            // The price box is derived from the parent's price plus the distance in ticks. For
            // example, a distance of -3 gives the parent price three ticks lower.
            tbPrice.Text = engine.InstrumentPrice.FormatPrice(engine.InstrumentPrice.AddTicks(linkedLevel.Parent.Price, distance).Price, true);
            // The distance box holds the new value, so the store takes its distance branch. The
            // price box is then rewritten from the level.
            StoreFormDataToLinkedLevel();
            CallPropertyChanged();
        }

        /// <summary>
        /// Checks if the Return key has been pressed in the distance control and stores the values.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DistanceKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            int distance;
            int.TryParse((sender as TextBox).Text, out distance);

            // Return applies the distance to the level without waiting for focus to leave.
            if ((linkedLevel.Parent == null) || (tbPrice == null))
                return;

            tbPrice.Text = engine.InstrumentPrice.FormatPrice(engine.InstrumentPrice.AddTicks(linkedLevel.Parent.Price, distance).Price, true);
            StoreFormDataToLinkedLevel();
            CallPropertyChanged();
        }

        /// <summary>
        /// Checks if the Return key has been pressed in the price control and stores the values.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PriceKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            if ((linkedLevel.Parent == null) || (tbDistance == null) || (tbPrice == null))
                return;

            var price = engine.InstrumentPrice.GetPrice(tbPrice.Text);

            // Unlike the focus-loss check, this does not set Handled, so the warning does not stop
            // focus from moving.
            if (engine.InstrumentPrice.EqualPrices(price, linkedLevel.Parent.Price))
            {
                Dialogs.ShowWarningDialog("", Resource.CLLWPriceNotChangedWarning, false, false);
                (sender as TextBox).SelectAll();
                return;
            }

            // As on focus loss, the distance is written to its box first so the store recomputes
            // from it.
            tbDistance.Text = engine.InstrumentPrice.Distance(price, linkedLevel.Parent.Price).ToString();
            StoreFormDataToLinkedLevel();
            CallPropertyChanged();
        }

        /// <summary>
        /// Shows ToolTip in the upper and lower range price controls.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PriceRangeToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Tooltips need the stored level price and the engine, so they are left unchanged
            // until both exist.
            if ((linkedLevel == null) || (engine == null))
                return;

            TextBox tb = (sender as TextBox);

            try
            {
                double value = 0;
                // Convert.ToInt32 throws on non-numeric or overflowing text. The catch below turns
                // that into a warning tooltip.
                int range = Convert.ToInt32(tb.Text);

                if (range > 0)
                {
                    // The edge price is the level price shifted by the range in ticks, up for the
                    // upper edge and down for the lower. For example, a range of 4 gives
                    // AddTicks(price, 4) for the upper edge and AddTicks(price, -4) for the lower.
                    if (tb.Tag.ToString() == "CLLWPriceRangeUpper")
                    {
                        value = engine.InstrumentPrice.AddTicks(linkedLevel.Price, range).Price;
                    }
                    else if (tb.Tag.ToString() == "CLLWPriceRangeLower")
                    {
                        value = engine.InstrumentPrice.AddTicks(linkedLevel.Price, -range).Price;
                    }
                    tb.ToolTip = String.Format(Resource.CLLWZonePriceValueToolTip, tb.Tag, engine.InstrumentPrice.FormatPrice(value, true));
                }
                else
                {
                    // A range of zero or less gets a hint built from resource pieces around the
                    // lower-cased Tag text.
                    tb.ToolTip = Resource.CLLWZonePriceValueToolTipMin + tb.Tag.ToString().ToLower() + Resource.CLLWZonePriceValueToolTipMinEnd;
                }
            }
            catch (Exception)
            {
                tb.ToolTip = Resource.CLLWValueIncorrectWarning;
            }
        }

        /// <summary>
        /// Shows ToolTip in the caption placeholder control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CaptionToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if ((linkedLevel == null) || (engine == null))
                return;

            String tip;
            if (tbCaption.Text.Length > 0)
            {
                // The preview uses the price currently typed, not the stored one, so it shows the
                // caption before anything is committed.
                tip = Resource.CaptionPriceValueToolTip + linkedLevel.ParsePlaceholders(engine, (string)tbCaption.Text, engine.InstrumentPrice.GetPrice(tbPrice.Text));
            }
            else
            {
                tip = Resource.CaptionPriceValueToolTipEmpty;
            }

            tbCaption.ToolTip = tip;
        }

        /// <summary>
        /// Set to default caption placeholder control border values.
        /// </summary>
        private void DefaultCaptionPosition()
        {
            // Every position is reset, so after setCaptionPosition exactly one is highlighted.
            if (lblLeftAbove != null)
                lblLeftAbove.Foreground = defaultCaptionColor;
            if (cpLeftAbove != null)
                cpLeftAbove.Stroke = defaultCaptionBorderColor;
            if (lblLeft != null)
                lblLeft.Foreground = defaultCaptionColor;
            if (cpLeft != null)
                cpLeft.Stroke = defaultCaptionBorderColor;
            if (lblLeftBelow != null)
                lblLeftBelow.Foreground = defaultCaptionColor;
            if (cpLeftBelow != null)
                cpLeftBelow.Stroke = defaultCaptionBorderColor;

            if (lblCenterAbove != null)
                lblCenterAbove.Foreground = defaultCaptionColor;
            if (cpCenterAbove != null)
                cpCenterAbove.Stroke = defaultCaptionBorderColor;
            if (lblCenter != null)
                lblCenter.Foreground = defaultCaptionColor;
            if (cpCenter != null)
                cpCenter.Stroke = defaultCaptionBorderColor;
            if (lblCenterBelow != null)
                lblCenterBelow.Foreground = defaultCaptionColor;
            if (cpCenterBelow != null)
                cpCenterBelow.Stroke = defaultCaptionBorderColor;

            if (lblRightAbove != null)
                lblRightAbove.Foreground = defaultCaptionColor;
            if (cpRightAbove != null)
                cpRightAbove.Stroke = defaultCaptionBorderColor;
            if (lblRight != null)
                lblRight.Foreground = defaultCaptionColor;
            if (cpRight != null)
                cpRight.Stroke = defaultCaptionBorderColor;
            if (lblRightBelow != null)
                lblRightBelow.Foreground = defaultCaptionColor;
            if (cpRightBelow != null)
                cpRightBelow.Stroke = defaultCaptionBorderColor;
        }

        /// <summary>
         /// Stores the caption placement of the linkedLevel.
         /// </summary>
         /// <param name="captionPosition">New position of the caption.</param>
        private void setCaptionPosition(CustomLevelCaptionPosition captionPosition, bool loading = false)
        {
            // Reset all highlights first; the switch below then marks only the chosen position.
            DefaultCaptionPosition();

            this.captionPosition = captionPosition;
            // The position goes to the level at once, not only on store.
            linkedLevel.Caption.Position = this.captionPosition;

            switch (captionPosition)
            {
                case CustomLevelCaptionPosition.LeftAbove:
                    if (lblLeftAbove != null)
                        lblLeftAbove.Foreground = fontBrush;
                    if (cpLeftAbove != null)
                        cpLeftAbove.Stroke = fontBrush;
                    // Focus moves only on a user click. During loading it would take focus away
                    // from the form's first control.
                    if (!loading && cpLeftAbove != null)
                        cpLeftAbove.Focus();
                    break;
                case CustomLevelCaptionPosition.Left:
                    if (lblLeft != null)
                        lblLeft.Foreground = fontBrush;
                    if (cpLeft != null)
                        cpLeft.Stroke = fontBrush;
                    if (!loading && cpLeft != null)
                        cpLeft.Focus();
                    break;
                case CustomLevelCaptionPosition.LeftBelow:
                    if (lblLeftBelow != null)
                        lblLeftBelow.Foreground = fontBrush;
                    if (cpLeftBelow != null)
                        cpLeftBelow.Stroke = fontBrush;
                    if (!loading && cpLeftBelow != null)
                        cpLeftBelow.Focus();
                    break;
                case CustomLevelCaptionPosition.CenterAbove:
                    if (lblCenterAbove != null)
                        lblCenterAbove.Foreground = fontBrush;
                    if (cpCenterAbove != null)
                        cpCenterAbove.Stroke = fontBrush;
                    if (!loading && cpCenterAbove != null)
                        cpCenterAbove.Focus();
                    break;
                case CustomLevelCaptionPosition.Center:
                    if (lblCenter != null)
                        lblCenter.Foreground = fontBrush;
                    if (cpCenter != null)
                        cpCenter.Stroke = fontBrush;
                    if (!loading && cpCenter != null)
                        cpCenter.Focus();
                    break;
                case CustomLevelCaptionPosition.CenterBelow:
                    if (lblCenterBelow != null)
                        lblCenterBelow.Foreground = fontBrush;
                    if (cpCenterBelow != null)
                        cpCenterBelow.Stroke = fontBrush;
                    if (!loading && cpCenterBelow != null)
                        cpCenterBelow.Focus();
                    break;
                case CustomLevelCaptionPosition.RightAbove:
                    if (lblRightAbove != null)
                        lblRightAbove.Foreground = fontBrush;
                    if (cpRightAbove != null)
                        cpRightAbove.Stroke = fontBrush;
                    if (!loading && cpRightAbove != null)
                        cpRightAbove.Focus();
                    break;
                case CustomLevelCaptionPosition.Right:
                    if (lblRight != null)
                        lblRight.Foreground = fontBrush;
                    if (cpRight != null)
                        cpRight.Stroke = fontBrush;
                    if (!loading && cpRight != null)
                        cpRight.Focus();
                    break;
                case CustomLevelCaptionPosition.RightBelow:
                    if (lblRightBelow != null)
                        lblRightBelow.Foreground = fontBrush;
                    if (cpRightBelow != null)
                        cpRightBelow.Stroke = fontBrush;
                    if (!loading && cpRightBelow != null)
                        cpRightBelow.Focus();
                    break;
            }

            // Raised on every call, including while loading, so listeners redraw the caption
            // position right away.
            CallPropertyChanged();
        }

        /// <summary>
        /// Launches the event that occurred when a property value has changed.
        /// </summary>
        internal void CallPropertyChanged()
        {
            // Subscribers are called with no arguments; nothing happens when no one is subscribed.
            if (onPropertyValueChanged != null)
            {
                onPropertyValueChanged();
            }
        }

        #region CreateWindow
        public LinkedLevelWindow(IEngine engine)
        {
            // The window sizes itself to the loaded content, opens centred and stays above other
            // windows.
            SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            Caption = Resource.CLLWWindowCaption;
            Name = "LinkedLevelWindow";
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;

            // The form's controls come from a markup resource, not from compiled XAML.
            object content = WindowUtil.LoadContent(Resource.CL_LinkedLevelWindowContentXaml);

            Content = content;
            // InitControls runs on the loaded content before the engine is set. It only wires
            // handlers and builds the table, so the engine is not needed yet.
            InitControls(Content as DependencyObject);

            // Set last; LoadLinkedLevel, which needs the engine, runs only when LinkedLevel is
            // assigned after construction.
            this.engine = engine;
        }
        #endregion CreateWindow
    }
}
