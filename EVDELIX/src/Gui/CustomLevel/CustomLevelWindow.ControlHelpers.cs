/*
 * Static pass-through helpers for the custom level window. Each one takes its arguments as object,
 * casts them to a concrete type, and performs a single property read or write or a single call.
 * The types involved are WPF controls, routed event arguments, data tables, the license manager,
 * the engine and custom level, caption and line objects. None of them keep state of their own;
 * they only read shared globals such as keyboard focus, the current culture, the local clock and
 * the license manager instance. A wrong argument type raises InvalidCastException at the cast. A
 * null target passes the cast and then fails with NullReferenceException when its member is used.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using Panel = System.Windows.Controls.Panel;
using TextBox = System.Windows.Controls.TextBox;
using EVDELIX.Common;
using EVDELIX.Common.CustomLevel;
using EVDELIX.Core;
using EVDELIX.Core.License;
using EVDELIX.Util;
using MouseEventHandler = System.Windows.Input.MouseEventHandler;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using Brush = System.Windows.Media.Brush;
using EVDELIX.Drawing;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Gui.CustomLevel
{
  internal partial class CustomLevelWindow : NinjaTrader.Gui.Tools.NTWindow
  {
    /// <summary>
    /// Casting a null handler yields a null delegate, and subscribing null with += leaves the event
    /// unchanged; a handler of any other delegate type fails the cast before the subscription
    /// happens.
    /// </summary>
    internal static void AddMouseEnterHandler(object element, object handler)
    {
      ((UIElement)element).MouseEnter += (MouseEventHandler)handler;
    }

    internal static void AddMouseLeaveHandler(object element, object handler)
    {
      ((UIElement)element).MouseLeave += (MouseEventHandler)handler;
    }

    internal static void AddPreviewMouseDownHandler(object element, object handler)
    {
      ((UIElement)element).PreviewMouseDown += (MouseButtonEventHandler)handler;
    }

    internal static void AddKeyDownHandler(object element, object handler)
    {
      ((UIElement)element).KeyDown += (System.Windows.Input.KeyEventHandler)handler;
    }

    internal static void AddGotFocusHandler(object element, object handler)
    {
      ((UIElement)element).GotFocus += (RoutedEventHandler)handler;
    }

    /// <summary>
    /// The cast is to TextBoxBase, so both TextBox and RichTextBox are accepted here and in the
    /// other TextBoxBase helpers below.
    /// </summary>
    internal static void SetReadOnly(object textBox, bool readOnly)
    {
      ((System.Windows.Controls.Primitives.TextBoxBase)textBox).IsReadOnly = readOnly;
    }

    internal static void AddTextChangedHandler(object textBox, object handler)
    {
      ((System.Windows.Controls.Primitives.TextBoxBase)textBox).TextChanged += (TextChangedEventHandler)handler;
    }

    internal static void AddMouseDoubleClickHandler(object control, object handler)
    {
      ((System.Windows.Controls.Control)control).MouseDoubleClick += (MouseButtonEventHandler)handler;
    }

    internal static void AddPreviewKeyDownHandler(object element, object handler)
    {
      ((UIElement)element).PreviewKeyDown += (System.Windows.Input.KeyEventHandler)handler;
    }

    /// <summary>
    /// Unlike the TextBoxBase helpers, this requires a plain TextBox; passing a non-string text
    /// throws InvalidCastException, while null clears the box.
    /// </summary>
    internal static void SetTextBoxText(object textBox, object text)
    {
      ((TextBox)textBox).Text = (string)text;
    }

    internal static object GetCaption(object level)
    {
      // The level must be a BasicCustomLevel or derive from it; the caption object is returned as
      // is, so later edits through SetCaptionText act on whatever object the level holds.
      return ((BasicCustomLevel)level).Caption;
    }

    internal static void SetLevelCaption(object level, object caption)
    {
      ((BasicCustomLevel)level).Caption = (CustomLevelCaption)caption;
    }

    internal static object GetLine(object level)
    {
      return ((BasicCustomLevel)level).Line;
    }

    internal static void SetLine(object level, object line)
    {
      ((BasicCustomLevel)level).Line = (LineSettings)line;
    }

    /// <summary>
    /// Returned as the LevelType value itself, unlike most getters here which return object, so
    /// callers can compare or switch on it directly.
    /// </summary>
    internal static LevelType GetLevelType(object level)
    {
      return ((BasicCustomLevel)level).Type;
    }

    internal static void SetContent(object control, object content)
    {
      ((ContentControl)control).Content = content;
    }

    internal static void SetVisibility(object element, Visibility visibility)
    {
      ((UIElement)element).Visibility = visibility;
    }

    /// <summary>
    /// Reads the static Instance each call rather than caching it, so the caller always gets
    /// whatever instance the manager currently exposes.
    /// </summary>
    internal static object GetLicenseManager()
    {
      return EvdelixLicenseManager.Instance;
    }

    internal static bool VerifyLicense(object licenseManager, Product product)
    {
      // The manager argument must be the object from GetLicenseManager or another
      // EvdelixLicenseManager; the boolean from SimplyVerifyLicense is passed back unchanged.
      return ((EvdelixLicenseManager)licenseManager).SimplyVerifyLicense(product);
    }

    internal static object GetInstrumentPrice(object engine)
    {
      return ((IEngine)engine).InstrumentPrice;
    }

    internal static double GetPrice(object level)
    {
      return ((BasicCustomLevel)level).Price;
    }

    internal static void SetEnabled(object element, bool enabled)
    {
      ((UIElement)element).IsEnabled = enabled;
    }

    internal static int GetZoneRangeUpper(object level)
    {
      return ((BasicCustomLevel)level).ZoneRangeUpper;
    }

    internal static int GetZoneRangeLower(object level)
    {
      return ((BasicCustomLevel)level).ZoneRangeLower;
    }

    /// <summary>
    /// Calls the level's GetStartTime method, which is separate from GetBaseStartTime below; that
    /// one reads the StartTime property of CustomLevelBase directly.
    /// </summary>
    internal static DateTime GetStartTime(object level)
    {
      return ((BasicCustomLevel)level).GetStartTime();
    }

    internal static DateTime GetEndTime(object level)
    {
      return ((BasicCustomLevel)level).GetEndTime();
    }

    /// <summary>
    /// DateTime equality compares ticks only and ignores Kind, so a local and a UTC value with the
    /// same ticks count as equal.
    /// </summary>
    internal static bool AreNotEqual(DateTime first, DateTime second)
    {
      return first != second;
    }

    internal static object GetCaptionText(object caption)
    {
      return ((CustomLevelCaption)caption).Text;
    }

    internal static CustomLevelCaptionPosition GetCaptionPosition(object caption)
    {
      return ((CustomLevelCaption)caption).Position;
    }

    internal static object GetLineColor(object line)
    {
      return ((LineSettings)line).Color;
    }

    internal static System.Windows.Media.Color GetBrushColor(object brush)
    {
      return ((SolidColorBrush)brush).Color;
    }

    internal static void SetPanelBackground(object panel, object brush)
    {
      ((Panel)panel).Background = (Brush)brush;
    }

    /// <summary>
    /// Pairs with GetEnumValues: a typeof handle becomes a Type, and Enum.GetValues on it returns
    /// an array of every member. That array suits SetItemsSource for a combo box; a non-enum type
    /// makes GetValues throw ArgumentException.
    /// </summary>
    internal static Type GetTypeFromHandle(RuntimeTypeHandle handle)
    {
      return Type.GetTypeFromHandle(handle);
    }

    internal static object GetEnumValues(Type enumType)
    {
      return Enum.GetValues(enumType);
    }

    internal static void SetItemsSource(object itemsControl, object source)
    {
      ((ItemsControl)itemsControl).ItemsSource = (System.Collections.IEnumerable)source;
    }

    internal static LineDashStyle GetDashStyle(object line)
    {
      return ((LineSettings)line).DashStyle;
    }

    internal static void SetSelectedItem(object selector, object item)
    {
      ((System.Windows.Controls.Primitives.Selector)selector).SelectedItem = item;
    }

    internal static float GetLineWidth(object line)
    {
      return ((LineSettings)line).Width;
    }

    internal static object GetLevelId(object level)
    {
      return ((BasicCustomLevel)level).LevelId;
    }

    internal static object GetItems(object itemsControl)
    {
      return ((ItemsControl)itemsControl).Items;
    }

    internal static void ClearItems(object items)
    {
      ((ItemCollection)items).Clear();
    }

    /// <summary>
    /// ItemCollection.Add returns the zero-based index of the new item. It throws
    /// InvalidOperationException while the control has an ItemsSource set, so ClearItems and
    /// AddItem only work on controls filled by hand.
    /// </summary>
    internal static int AddItem(object items, object item)
    {
      return ((ItemCollection)items).Add(item);
    }

    internal static object GetLevelFileName(object level)
    {
      return ((BasicCustomLevel)level).GetLevelFileName();
    }

    internal static void SetComboBoxText(object comboBox, object text)
    {
      ((ComboBox)comboBox).Text = (string)text;
    }

    /// <summary>
    /// This cast is to ChartLevel rather than BasicCustomLevel, so the level passed here, and to
    /// SetWorkspace and SetShowInAllWorkspaces, must be a ChartLevel.
    /// </summary>
    internal static bool GetShowInAllWorkspaces(object level)
    {
      return ((ChartLevel)level).ShowInAllWorkspaces;
    }

    internal static object GetDefaultView(object table)
    {
      // Returns the table's DefaultView, a DataView. When that view is set as a grid's
      // ItemsSource, each row appears as a DataRowView, and GetDataRow turns it back into the row.
      return ((DataTable)table).DefaultView;
    }

    internal static void SetMargin(object element, Thickness margin)
    {
      ((FrameworkElement)element).Margin = margin;
    }

    internal static void SetSizeToContent(object window, SizeToContent sizeToContent)
    {
      ((Window)window).SizeToContent = sizeToContent;
    }

    internal static void BringToFront(object element)
    {
      UIElementExtensions.BringToFront((FrameworkElement)element);
    }

    internal static bool FocusElement(object element)
    {
      // Focus returns false when the element cannot take keyboard focus, for example if it is
      // disabled, hidden or not focusable.
      return ((UIElement)element).Focus();
    }

    internal static DateTime GetBaseStartTime(object level)
    {
      return ((CustomLevelBase)level).StartTime;
    }

    /// <summary>
    /// Local wall-clock time; pairing it with IsEarlier compares a level time against now without
    /// any time zone conversion.
    /// </summary>
    internal static DateTime GetNow()
    {
      return DateTime.Now;
    }

    internal static bool IsEarlier(DateTime first, DateTime second)
    {
      return first < second;
    }

    internal static object GetTextBoxText(object textBox)
    {
      return ((TextBox)textBox).Text;
    }

    /// <summary>
    /// Convert.ToInt32 returns 0 for a null string, throws FormatException for text such as "12a",
    /// and throws OverflowException past Int32 limits, for example "3000000000".
    /// </summary>
    internal static int ToInt32(object text)
    {
      return Convert.ToInt32((string)text);
    }

    internal static void SetZoneRangeUpper(object level, int value)
    {
      ((BasicCustomLevel)level).ZoneRangeUpper = value;
    }

    internal static void SetZoneRangeLower(object level, int value)
    {
      ((BasicCustomLevel)level).ZoneRangeLower = value;
    }

    internal static void SetLevelId(object level, object levelId)
    {
      ((BasicCustomLevel)level).LevelId = (string)levelId;
    }

    internal static void SetCaptionText(object caption, object text)
    {
      ((CustomLevelCaption)caption).Text = (string)text;
    }

    internal static void SetCaptionPosition(object caption, CustomLevelCaptionPosition value)
    {
      ((CustomLevelCaption)caption).Position = value;
    }

    internal static object GetPanelBackground(object panel)
    {
      return ((Panel)panel).Background;
    }

    internal static void SetLineColor(object line, object brush)
    {
      ((LineSettings)line).Color = (Brush)brush;
    }

    internal static object GetSelectedItem(object selector)
    {
      return ((System.Windows.Controls.Primitives.Selector)selector).SelectedItem;
    }

    internal static void SetDashStyle(object line, LineDashStyle value)
    {
      ((LineSettings)line).DashStyle = value;
    }

    internal static void SetLineWidth(object line, float value)
    {
      ((LineSettings)line).Width = value;
    }

    /// <summary>
    /// The engine object from GetInstrumentPrice must really be an InstrumentPrice for this cast to
    /// succeed; the text is parsed by that object's GetPrice and the result goes straight back.
    /// </summary>
    internal static double ParsePrice(object instrumentPrice, object text)
    {
      return ((InstrumentPrice)instrumentPrice).GetPrice((string)text);
    }

    internal static void SetPrice(object level, double value)
    {
      ((BasicCustomLevel)level).Price = value;
    }

    /// <summary>
    /// Length counts UTF-16 code units, so "abc" gives 3; a null string throws
    /// NullReferenceException.
    /// </summary>
    internal static int GetStringLength(object text)
    {
      return ((string)text).Length;
    }

    internal static object GetCurrentCulture()
    {
      return CultureInfo.CurrentCulture;
    }

    /// <summary>
    /// The DateTimeFormatInfo returned here is meant as the formatProvider for ToDateTime, so typed
    /// dates are read with the current culture's day and month order.
    /// </summary>
    internal static object GetDateTimeFormat(object culture)
    {
      return ((CultureInfo)culture).DateTimeFormat;
    }

    internal static DateTime ToDateTime(object text, object formatProvider)
    {
      // Convert.ToDateTime returns DateTime.MinValue for a null string and throws FormatException
      // for text the culture's patterns cannot parse.
      return Convert.ToDateTime((string)text, (IFormatProvider)formatProvider);
    }

    /// <summary>
    /// Writes CustomLevelBase.StartTime directly, the same property GetBaseStartTime reads, so a
    /// value set here reads back unchanged there.
    /// </summary>
    internal static void SetStartTime(object level, DateTime value)
    {
      ((CustomLevelBase)level).StartTime = value;
    }

    internal static void SetEndTime(object level, DateTime value)
    {
      ((CustomLevelBase)level).EndTime = value;
    }

    internal static DateTime GetBaseEndTime(object level)
    {
      return ((CustomLevelBase)level).EndTime;
    }

    internal static object GetActiveWorkspaceName()
    {
      return NTUtil.GetActiveWorkspaceName();
    }

    internal static void SetWorkspace(object level, object workspace)
    {
      ((ChartLevel)level).Workspace = (string)workspace;
    }

    internal static void SetShowInAllWorkspaces(object level, bool value)
    {
      ((ChartLevel)level).ShowInAllWorkspaces = value;
    }

    internal static object GetComboBoxText(object comboBox)
    {
      return ((ComboBox)comboBox).Text;
    }

    internal static void SetFileName(object level, object fileName)
    {
      ((CustomLevelBase)level).FileName = (string)fileName;
    }

    internal static object GetExceptionMessage(object exception)
    {
      return ((Exception)exception).Message;
    }

    /// <summary>
    /// Shows a message with only an OK button and no owner window, so it is not tied to this window
    /// the way ShowConfirmation is.
    /// </summary>
    internal static MessageBoxResult ShowMessage(object text)
    {
      return System.Windows.MessageBox.Show((string)text);
    }

    /// <summary>
    /// A Binding is sealed once it is in use, and changing Mode after that throws
    /// InvalidOperationException, so the mode must be set before the binding is applied.
    /// </summary>
    internal static void SetBindingMode(object binding, BindingMode mode)
    {
      ((System.Windows.Data.Binding)binding).Mode = mode;
    }

    /// <summary>
    /// Factory values and handlers must be set before the factory is assigned through SetVisualTree
    /// and the template is sealed; changes made after sealing throw InvalidOperationException.
    /// </summary>
    internal static void SetFactoryValue(object factory, object property, object value)
    {
      ((FrameworkElementFactory)factory).SetValue((DependencyProperty)property, value);
    }

    /// <summary>
    /// The handler delegate must match the routed event's handler type, otherwise AddHandler throws
    /// ArgumentException.
    /// </summary>
    internal static void AddFactoryHandler(object factory, object routedEvent, object handler)
    {
      ((FrameworkElementFactory)factory).AddHandler((RoutedEvent)routedEvent, (Delegate)handler);
    }

    internal static void SetVisualTree(object template, object factory)
    {
      ((FrameworkTemplate)template).VisualTree = (FrameworkElementFactory)factory;
    }

    internal static void SetColumnHeader(object column, object header)
    {
      ((DataGridColumn)column).Header = header;
    }

    /// <summary>
    /// Only DataGridTemplateColumn has CellTemplate; any other column type fails the cast.
    /// </summary>
    internal static void SetCellTemplate(object column, object template)
    {
      ((DataGridTemplateColumn)column).CellTemplate = (DataTemplate)template;
    }

    internal static DataGridLength ToDataGridLength(double value)
    {
      // Uses the implicit conversion from double, so 80 becomes a fixed width of 80
      // device-independent pixels, not a star or auto size.
      return value;
    }

    internal static void SetColumnWidth(object column, DataGridLength width)
    {
      ((DataGridColumn)column).Width = width;
    }

    internal static void SetCanUserResize(object column, bool canUserResize)
    {
      ((DataGridColumn)column).CanUserResize = canUserResize;
    }

    internal static bool AreTypesEqual(Type first, Type second)
    {
      return first == second;
    }

    internal static Key GetKey(object keyEventArgs)
    {
      return ((System.Windows.Input.KeyEventArgs)keyEventArgs).Key;
    }

    internal static object GetTag(object element)
    {
      return ((FrameworkElement)element).Tag;
    }

    /// <summary>
    /// Marking a routed event handled stops its remaining handlers from running unless they were
    /// registered to receive handled events, for example to keep a key from reaching the control.
    /// </summary>
    internal static void SetHandled(object routedEventArgs, bool handled)
    {
      ((RoutedEventArgs)routedEventArgs).Handled = handled;
    }

    /// <summary>
    /// Close raises Closing first, and a handler there can cancel it, so the window may still be
    /// open after this returns.
    /// </summary>
    internal static void CloseWindow(object window)
    {
      ((Window)window).Close();
    }

    internal static object GetFocusedElement()
    {
      // Keyboard.FocusedElement can be null when no element in the application has keyboard focus.
      return Keyboard.FocusedElement;
    }

    internal static object GetOldFocus(object focusEventArgs)
    {
      // OldFocus and NewFocus can each be null, when focus comes from outside the application or
      // leaves it.
      return ((KeyboardFocusChangedEventArgs)focusEventArgs).OldFocus;
    }

    internal static object GetNewFocus(object focusEventArgs)
    {
      return ((KeyboardFocusChangedEventArgs)focusEventArgs).NewFocus;
    }

    internal static void SelectAll(object textBox)
    {
      ((System.Windows.Controls.Primitives.TextBoxBase)textBox).SelectAll();
    }

    internal static MessageBoxResult ShowConfirmation(object owner, object text, object caption, MessageBoxButton buttons, MessageBoxImage image, MessageBoxDefaultButton defaultButton, bool topMost)
    {
      // Unlike ShowMessage, this passes an owner window, caption, button set, icon, default button
      // and top-most flag to the platform message box and returns the user's choice.
      return NinjaTrader.Gui.NTMessageBox.Show((Window)owner, (string)text, (string)caption, buttons, image, defaultButton, topMost);
    }

    internal static object GetSelectedItems(object selector)
    {
      // Requires a MultiSelector such as a DataGrid. Its SelectedItems list is read with GetCount
      // and GetListItem, where the index must be from 0 to Count minus 1.
      return ((System.Windows.Controls.Primitives.MultiSelector)selector).SelectedItems;
    }

    internal static int GetCount(object collection)
    {
      return ((System.Collections.ICollection)collection).Count;
    }

    internal static object GetListItem(object list, int index)
    {
      return ((System.Collections.IList)list)[index];
    }

    internal static object GetDataRow(object rowView)
    {
      // For a grid bound to a DataView, each selected item is a DataRowView. Row gives the
      // underlying DataRow, whose values stay live in the table.
      return ((DataRowView)rowView).Row;
    }
  }
}
