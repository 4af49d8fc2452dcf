/*
 * Static helpers that give the custom level window typed operations through loosely typed
 * arguments. Most take object parameters, cast them to the concrete data, WPF, file, dialog or
 * level type, and perform one property read, assignment or call. A value returned by one helper is
 * often passed back into another that casts it again, such as the manager instance into
 * SaveTemplate or LoadTemplate, or a table's column and row collections into AddTableColumn and
 * AddTableRow. An argument of the wrong type throws InvalidCastException, and a null reference
 * passes the cast but fails wherever a member is then used.
 */
#region Using declarations
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using NinjaTrader.Gui.Tools;
using EVDELIX.Common;
using EVDELIX.Common.CustomLevel;
using EVDELIX.Core;
using EVDELIX.Util;
#endregion
namespace EVDELIX.Gui.CustomLevel
{
	internal partial class CustomLevelWindow : NTWindow
	{
        /// <summary>
        /// Reads a cell by column name through the DataRow string indexer, which throws
        /// ArgumentException when the row's table has no column of that name.
        /// </summary>
        internal static object GetRowValue(object row, object columnName)
        {
            return ((DataRow)row)[(string)columnName];
        }

        internal static void SetAlertEnabled(object alert, bool value)
        {
            ((CustomLevelAlert)alert).IsEnabled = value;
        }

        internal static void SetDialogType(object window, TemplateDialogType value)
        {
            ((TemplatesWindow)window).DialogType = value;
        }

        /// <summary>
        /// Returns the shared static manager as object, so callers can hand it back to SaveTemplate
        /// or LoadTemplate, which cast it to CustomLevelManager again.
        /// </summary>
        internal static object GetManagerInstance()
        {
            return CustomLevelManager.Instance;
        }

        /// <summary>
        /// Supplies the file name that the templates dialog collected, for use as the fileName
        /// argument of SaveTemplate or LoadTemplate below.
        /// </summary>
        internal static object GetTemplateFilename(object window)
        {
            return ((TemplatesWindow)window).TemplateFilename;
        }

        internal static void SaveTemplate(object manager, object level, object fileName)
        {
            ((CustomLevelManager)manager).SaveTemplate((CustomLevelBase)level, (string)fileName);
        }

        internal static void LoadTemplate(object manager, object level, object fileName)
        {
            ((CustomLevelManager)manager).LoadTemplate((CustomLevelBase)level, (string)fileName);
        }

        /// <summary>
        /// Mouse.Capture returns false when capture could not be taken; passing null releases any
        /// current capture instead.
        /// </summary>
        internal static bool CaptureMouseTo(object element)
        {
            return Mouse.Capture((IInputElement)element);
        }

        internal static void SetAlertParent(object alert, object parent)
        {
            ((CustomLevelAlert)alert).Parent = (BasicCustomLevel)parent;
        }

        internal static void SetAlertWindowAlert(object window, object alert)
        {
            ((CustomLevelAlertWindow)window).Alert = (CustomLevelAlert)alert;
        }

        internal static void AddAlert(object level, object alert)
        {
            ((BasicCustomLevel)level).AddAlert((CustomLevelAlert)alert);
        }

        /// <summary>
        /// Blocks until the user closes the box and returns the button chosen; defaultResult is the
        /// result returned when the box is closed without a button choice.
        /// </summary>
        internal static MessageBoxResult ShowMessageBox(object owner, object text, object caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return MessageBox.Show((Window)owner, (string)text, (string)caption, button, icon, defaultResult);
        }

        internal static void RemoveAlert(object level, object alert)
        {
            ((BasicCustomLevel)level).RemoveAlert((CustomLevelAlert)alert);
        }

        internal static void SetLevelParent(object level, object parent)
        {
            ((BasicCustomLevel)level).Parent = (BasicCustomLevel)parent;
        }

        /// <summary>
        /// Each call yields a new random Guid, so pairing it with SetLevelGuid gives a level an
        /// identity distinct from the one it was copied from.
        /// </summary>
        internal static Guid NewGuid()
        {
            return Guid.NewGuid();
        }

        internal static void SetLevelGuid(object level, Guid value)
        {
            ((BasicCustomLevel)level).Guid = value;
        }

        internal static void SetLinkedLevelDistance(object linkedLevel, int value)
        {
            ((LinkedLevel)linkedLevel).Distance = value;
        }

        internal static void SetLinkedLevelWindowLevel(object window, object linkedLevel)
        {
            ((LinkedLevelWindow)window).LinkedLevel = (LinkedLevel)linkedLevel;
        }

        /// <summary>
        /// Subscribes with +=, so calling this twice for the same window and handler makes the
        /// handler run twice per change.
        /// </summary>
        internal static void AddLinkedLevelWindowHandler(object window, object handler)
        {
            ((LinkedLevelWindow)window).OnPropertyValueChanged += (PropertyValueChangedHandler)handler;
        }

        internal static void AddLinkedLevel(object level, object linkedLevel)
        {
            ((ChartLevel)level).AddLinkedLevel((LinkedLevel)linkedLevel);
        }

        internal static void RemoveLinkedLevel(object level, object linkedLevel)
        {
            ((ChartLevel)level).RemoveLinkedLevel((LinkedLevel)linkedLevel);
        }

        /// <summary>
        /// ClickCount is 1 for a single click and 2 for a double click, which lets callers tell the
        /// two apart.
        /// </summary>
        internal static int GetClickCount(object args)
        {
            return ((MouseButtonEventArgs)args).ClickCount;
        }

        internal static object GetTableColumns(object table)
        {
            return ((DataTable)table).Columns;
        }

        /// <summary>
        /// Returns the newly created DataColumn; adding a name already present in the collection
        /// throws DuplicateNameException.
        /// </summary>
        internal static object AddTableColumn(object columns, object columnName, Type columnType)
        {
            return ((DataColumnCollection)columns).Add((string)columnName, columnType);
        }

        internal static void ClearTable(object table)
        {
            ((DataTable)table).Clear();
        }

        internal static CustomLevelAlertBaseType GetAlertBaseLevel(object alert)
        {
            return ((CustomLevelAlert)alert).BaseLevel;
        }

        internal static int GetAlertZoneRangeUpper(object alert)
        {
            return ((CustomLevelAlert)alert).ZoneRangeUpper;
        }

        internal static double GetAlertZonePriceUpper(object alert)
        {
            return ((CustomLevelAlert)alert).ZonePriceUpper;
        }

        /// <summary>
        /// string.Concat over objects turns null into an empty string and formats the rest with
        /// ToString, so (10, " - ", 20) yields "10 - 20".
        /// </summary>
        internal static object ConcatObjects(object first, object second, object third)
        {
            return string.Concat(first, second, third);
        }

        internal static int GetAlertZoneRangeLower(object alert)
        {
            return ((CustomLevelAlert)alert).ZoneRangeLower;
        }

        internal static double GetAlertZonePriceLower(object alert)
        {
            return ((CustomLevelAlert)alert).ZonePriceLower;
        }

        internal static object GetAlertSoundFile(object alert)
        {
            return ((CustomLevelAlert)alert).SoundFile;
        }

        internal static object GetTransparentBrush()
        {
            return Brushes.Transparent;
        }

        internal static object GetBlackBrush()
        {
            return Brushes.Black;
        }

        internal static bool GetAlertSendEmail(object alert)
        {
            return ((CustomLevelAlert)alert).SendEmail;
        }

        internal static object GetTableRows(object table)
        {
            return ((DataTable)table).Rows;
        }

        internal static bool GetAlertEnabled(object alert)
        {
            return ((CustomLevelAlert)alert).IsEnabled;
        }

        /// <summary>
        /// Values are matched to columns by position, so the array must follow the column order;
        /// more values than columns throws ArgumentException.
        /// </summary>
        internal static object AddTableRow(object rows, object values)
        {
            return ((DataRowCollection)rows).Add((object[])values);
        }

        internal static bool GetHasOwnAlertEnabled(object level)
        {
            return ((BasicCustomLevel)level).HasOwnAlertEnabled;
        }

        internal static double GetZonePriceHigh(object level)
        {
            return ((BasicCustomLevel)level).ZonePriceHigh;
        }

        internal static double GetZonePriceLow(object level)
        {
            return ((BasicCustomLevel)level).ZonePriceLow;
        }

        internal static int GetLinkedLevelDistance(object linkedLevel)
        {
            return ((LinkedLevel)linkedLevel).Distance;
        }

        internal static object GetLevelCaption(object level, object engine)
        {
            return ((BasicCustomLevel)level).GetLevelCaption((IEngine)engine);
        }

        internal static int GetSelectedIndex(object selector)
        {
            return ((Selector)selector).SelectedIndex;
        }

        /// <summary>
        /// Uses the static Regex.IsMatch, which returns true if the pattern matches anywhere in the
        /// input, not only the whole string, unless the pattern is anchored.
        /// </summary>
        internal static bool IsRegexMatch(object input, object pattern)
        {
            return Regex.IsMatch((string)input, (string)pattern);
        }

        internal static object GetCompositionText(object args)
        {
            return ((TextCompositionEventArgs)args).Text;
        }

        /// <summary>
        /// Compares ordinally and case-sensitively; two nulls count as equal, while null and an
        /// empty string do not.
        /// </summary>
        internal static bool StringEquals(object first, object second)
        {
            return (string)first == (string)second;
        }

        internal static int GetCaretIndex(object textBox)
        {
            return ((TextBox)textBox).CaretIndex;
        }

        internal static object CorrectStringWithDecimal(object text)
        {
            return VariousUtil.CorrectStringWithDecimal(text);
        }

        internal static void SetCaretIndex(object textBox, int index)
        {
            ((TextBox)textBox).CaretIndex = index;
        }

        /// <summary>
        /// Pairs with GetDecimalSeparator to read the culture's decimal mark, for example "," for
        /// de-DE and "." for the invariant culture.
        /// </summary>
        internal static object GetNumberFormat(object culture)
        {
            return ((System.Globalization.CultureInfo)culture).NumberFormat;
        }

        internal static object GetDecimalSeparator(object numberFormat)
        {
            return ((System.Globalization.NumberFormatInfo)numberFormat).NumberDecimalSeparator;
        }

        /// <summary>
        /// Unlike ConcatObjects, each argument must be a string or null, with null treated as
        /// empty; any other type fails the cast.
        /// </summary>
        internal static object ConcatThreeStrings(object first, object second, object third)
        {
            return (string)first + (string)second + (string)third;
        }

        /// <summary>
        /// Returns the zero-based position or -1 when absent, and 0 for an empty value; searching
        /// "12.5" for "." gives 2.
        /// </summary>
        internal static int IndexOfString(object text, object value)
        {
            return ((string)text).IndexOf((string)value);
        }

        internal static object GetWhiteBrush()
        {
            return Brushes.White;
        }

        /// <summary>
        /// The chart brush and initial color are assigned before ShowPicker, and the chosen color
        /// is read afterwards through GetPickerSelectedColor.
        /// </summary>
        internal static void SetPickerChartColor(object dialog, object brush)
        {
            ((ColorPickerDialog)dialog).ChartColor = (Brush)brush;
        }

        /// <summary>
        /// Takes the Color struct directly, so no cast is involved for it.
        /// </summary>
        internal static void SetPickerInitialColor(object dialog, Color color)
        {
            ((ColorPickerDialog)dialog).InitialColor = color;
        }

        internal static void ShowPicker(object dialog)
        {
            ((ColorPickerDialog)dialog).Show();
        }

        internal static Color GetPickerSelectedColor(object dialog)
        {
            return ((ColorPickerDialog)dialog).SelectedColor;
        }

        internal static void ClearTextBox(object textBox)
        {
            ((TextBox)textBox).Clear();
        }

        internal static double GetTickSize(object instrumentPrice)
        {
            return ((InstrumentPrice)instrumentPrice).TickSize;
        }

        /// <summary>
        /// Only placeholders {0} and {1} may appear in the format; a {2} throws FormatException.
        /// </summary>
        internal static object FormatString(object format, object first, object second)
        {
            return string.Format((string)format, first, second);
        }

        /// <summary>
        /// ToLower and ToUpper below use the current culture's casing rules, so results can differ
        /// between cultures for letters such as i.
        /// </summary>
        internal static object ToLowerString(object text)
        {
            return ((string)text).ToLower();
        }

        internal static object ConcatTwoStrings(object first, object second)
        {
            return (string)first + (string)second;
        }

        /// <summary>
        /// Returns the FontWeight struct by value; used with SetFontWeight and GetNormalWeight to
        /// toggle bold text on a control.
        /// </summary>
        internal static FontWeight GetBoldWeight()
        {
            return FontWeights.Bold;
        }

        internal static void SetFontWeight(object control, FontWeight fontWeight)
        {
            ((Control)control).FontWeight = fontWeight;
        }

        internal static FontWeight GetNormalWeight()
        {
            return FontWeights.Normal;
        }

        internal static void SetForeground(object control, object brush)
        {
            ((Control)control).Foreground = (Brush)brush;
        }

        /// <summary>
        /// Works on any WPF Shape, so the same brush helpers can color both text controls and drawn
        /// outlines.
        /// </summary>
        internal static void SetStroke(object shape, object brush)
        {
            ((Shape)shape).Stroke = (Brush)brush;
        }

        /// <summary>
        /// Searches only the top level of the directory, with wildcards such as "*.xml", and throws
        /// DirectoryNotFoundException if the directory does not exist.
        /// </summary>
        internal static object GetFiles(object directory, object searchPattern)
        {
            return ((DirectoryInfo)directory).GetFiles((string)searchPattern);
        }

        /// <summary>
        /// Name is the file name with its extension and without the directory path, e.g.
        /// "Levels.xml".
        /// </summary>
        internal static object GetFileName(object fileInfo)
        {
            return ((FileSystemInfo)fileInfo).Name;
        }

        /// <summary>
        /// Replaces every occurrence; an empty oldValue throws ArgumentException, and a null
        /// newValue removes the matches.
        /// </summary>
        internal static object ReplaceString(object text, object oldValue, object newValue)
        {
            return ((string)text).Replace((string)oldValue, (string)newValue);
        }

        internal static object ToUpperString(object text)
        {
            return ((string)text).ToUpper();
        }

        /// <summary>
        /// Ordinal inverse of StringEquals: null and "" compare as different.
        /// </summary>
        internal static bool StringNotEquals(object first, object second)
        {
            return (string)first != (string)second;
        }

        internal static void SetWindowCaption(object window, object caption)
        {
            ((NTWindow)window).Caption = (string)caption;
        }

        internal static void SetElementName(object element, object name)
        {
            ((FrameworkElement)element).Name = (string)name;
        }

        internal static object LoadWindowContent(object source)
        {
            return WindowUtil.LoadContent(source);
        }

        internal static object GetContent(object control)
        {
            return ((ContentControl)control).Content;
        }

        /// <summary>
        /// Takes effect only when set before the window is first shown.
        /// </summary>
        internal static void SetStartupLocation(object window, WindowStartupLocation location)
        {
            ((Window)window).WindowStartupLocation = location;
        }

        internal static void SetTopmost(object window, bool topmost)
        {
            ((NTWindow)window).Topmost = topmost;
        }

        /// <summary>
        /// Calls the delegate directly, so a null handler throws NullReferenceException; callers
        /// must check for subscribers first.
        /// </summary>
        internal static void InvokePropertyValueChanged(object handler)
        {
            ((CustomLevelWindow.PropertyValueChangedHandler)handler).Invoke();
        }

        /// <summary>
        /// Passes the window result with the level, cast to CustomLevelBase, to every method on the
        /// delegate's invocation list, in subscription order.
        /// </summary>
        internal static void InvokeCloseForm(object handler, CustomLevelWindowResult result, object level)
        {
            ((CustomLevelWindow.CloseFormHandler)handler).Invoke(result, (CustomLevelBase)level);
        }
    }
}
