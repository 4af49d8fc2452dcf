/*
 * Gives the renderer's drawing code static accessors that take their arguments as plain object,
 * cast each to a concrete type and return one property or the result of one call. The types
 * reached are the renderer parameters, sessions and TPO slots, virgin lines, rectangles, the
 * Direct2D render target, WPF panel children, the engine's bars and the NinjaTrader chart style.
 * No helper keeps state, so calls are independent apart from the enumerator and transform pairs.
 * Each cast happens at run time, so passing an object of any other type throws
 * InvalidCastException rather than failing at compile time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;

using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using SharpDX;

using EVDELIX.Core;
using EVDELIX.Core.Render;
using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Common.Profile;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Util.Extensions;

using EVDELIX.Indicator.MarketProfilePlus.Core;
using EVDELIX.Indicator.MarketProfilePlus.Classes;

namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
	internal partial class MarketProfilePlusRenderer : RendererBase<MarketProfilePlusEngine, MarketProfilePlusRendererParameters>
	{
		/// <summary>
		/// Forwards to RenderBetweenPositions with an inclusive right edge of left + width - 1, so
		/// the profile covers exactly width positions. For example, left 10 and width 5 give 10 to
		/// 14, five positions; a width of 1 makes both edges equal.
		/// </summary>
		internal static void RenderVolumeProfileWithWidth(object renderer, object helper, object settings, object profile, float left, float width)
		{
			((VolumeProfileRenderer)renderer).RenderBetweenPositions((RendererHelper)helper, (VolumeProfileRendererSettings)settings, (VolumeProfile)profile, left, left + width - 1);
		}

		internal static SinglesMode GetSinglesMode(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).SinglesMode;
		}

		internal static TpoProfileMode GetTpoProfileMode(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).TpoProfileMode;
		}

		internal static object GetLineSingles(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).LineSingles;
		}

		/// <summary>
		/// The edges are ints, while the drawing offsets elsewhere in this class are floats, so
		/// callers mixing them convert between the two.
		/// </summary>
		internal static int GetRectangleRight(object rectangle)
		{
			return ((EVDELIX.Drawing.Rectangle)rectangle).Right;
		}

		internal static float GetTpoProfileWidth(object position)
		{
			return ((SessionPositions)position).TpoProfileWidth;
		}

		internal static int GetRectangleLeft(object rectangle)
		{
			return ((EVDELIX.Drawing.Rectangle)rectangle).Left;
		}

		/// <summary>
		/// Reads only the tick half of the pair; the ordering helpers further down compare whole
		/// pairs through the type's own operators.
		/// </summary>
		internal static int GetPriceTick(object pair)
		{
			return ((PriceTickPair)pair).Tick;
		}

		/// <summary>
		/// Converts a price to a tick index through InstrumentPrice; ComputeLevelMiddlePrice below
		/// goes the other way, from a tick index back to a price.
		/// </summary>
		internal static int ConvertPriceToTicks(object instrumentPrice, double price)
		{
			return ((InstrumentPrice)instrumentPrice).ToTicks(price);
		}

		/// <summary>
		/// Both Math.Max and Math.Min on ints return one of their inputs unchanged, so these can
		/// neither overflow nor round.
		/// </summary>
		internal static int MaxOf(int first, int second)
		{
			return Math.Max(first, second);
		}

		internal static int MinOf(int first, int second)
		{
			return Math.Min(first, second);
		}

		internal static int GetListCount(object list)
		{
			return ((List<int>)list).Count;
		}

		internal static double ComputeLevelMiddlePrice(object instrumentPrice, int tick)
		{
			return ((InstrumentPrice)instrumentPrice).GetLevelMiddlePrice(tick);
		}

		/// <summary>
		/// Start and end slot indices come from the session as two separate reads; nothing here
		/// checks that start does not exceed end.
		/// </summary>
		internal static int GetSessionStartSlotIndex(object session)
		{
			return ((Session)session).StartTpoSlotIndex;
		}

		internal static object GetSlotOpen(object slot)
		{
			return ((TpoSlot)slot).Open;
		}

		internal static object GetSlotClose(object slot)
		{
			return ((TpoSlot)slot).Close;
		}

		internal static int GetSessionEndSlotIndex(object session)
		{
			return ((Session)session).EndTpoSlotIndex;
		}

		internal static bool IsSessionDone(object session)
		{
			return ((Session)session).IsDone;
		}

		internal static bool ReadHighlightTpoOpenPrice(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).HighlightTpoOpenPrice;
		}

		internal static bool ReadShowOpenLetter(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).ShowOpenLetter;
		}

		internal static bool ReadHighlightLastPrice(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).HighlightLastPrice;
		}

		internal static bool ReadShowCloseLetter(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).ShowCloseLetter;
		}

		internal static object GetOpenBrush(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).DxBrushOpen;
		}

		internal static char GetOpenLetter(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).OpenLetter;
		}

		internal static object GetCloseBrush(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).DxBrushClose;
		}

		internal static char GetCloseLetter(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).CloseLetter;
		}

		internal static object GetLastPriceHighlightBrush(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).DxBrushLastPriceHighlight;
		}

		/// <summary>
		/// Returns the render target untyped so it can be handed to GetRenderTargetTransform and
		/// SetRenderTargetTransform.
		/// </summary>
		internal static object GetRenderTarget(object helper)
		{
			return ((RendererHelper)helper).RenderTarget;
		}

		internal static object InvertDrawingValue(object value, object other)
		{
			return DrawingExtensions.Inverse(value, other);
		}

		/// <summary>
		/// After this call the object should not be drawn with again; a value that does not
		/// implement IDisposable fails at the cast.
		/// </summary>
		internal static void DisposeObject(object disposable)
		{
			((IDisposable)disposable).Dispose();
		}

		internal static object OffsetRectangle(object rectangle, float horizontal, float vertical)
		{
			return ((EVDELIX.Drawing.Rectangle)rectangle).Offset(horizontal, vertical);
		}

		internal static object ResizeRectangle(object rectangle, float horizontal, float vertical)
		{
			return ((EVDELIX.Drawing.Rectangle)rectangle).Resize(horizontal, vertical);
		}

		/// <summary>
		/// Direct2D applies the render target's Transform to every later draw call until it is
		/// changed. A caller that sets a translation built from
		/// CreateTranslationMatrix(GetRectangleTopLeft(r)) must keep this value and set it back
		/// afterwards, or everything drawn later is shifted.
		/// </summary>
		internal static Matrix3x2 GetRenderTargetTransform(object renderTarget)
		{
			return ((SharpDX.Direct2D1.RenderTarget)renderTarget).Transform;
		}

		internal static Vector2 GetRectangleTopLeft(object rectangle)
		{
			return ((EVDELIX.Drawing.Rectangle)rectangle).ToTopLeftVector();
		}

		/// <summary>
		/// Builds a pure translation, so multiplying it with the current transform moves drawing
		/// without scaling or rotating it.
		/// </summary>
		internal static Matrix3x2 CreateTranslationMatrix(Vector2 translation)
		{
			return Matrix3x2.Translation(translation);
		}

		internal static void SetRenderTargetTransform(object renderTarget, Matrix3x2 transform)
		{
			((SharpDX.Direct2D1.RenderTarget)renderTarget).Transform = transform;
		}

		internal static bool ReadShowDataBox(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).ShowDataBox;
		}

		internal static DateTime GetSessionStartTime(object session)
		{
			return ((Session)session).StartTime;
		}

		internal static int GetDateTimeDisplayOffset(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).DateTimeDisplayOffset;
		}

		internal static DateTime GetSessionEndTime(object session)
		{
			return ((Session)session).EndTime;
		}

		internal static double GetPriceUnderCursor(object helper)
		{
			return ((RendererHelper)helper).PriceUnderCursor;
		}

		/// <summary>
		/// The lookup is keyed by a double price, so a value such as the one from
		/// GetPriceUnderCursor is only found if it matches a stored key.
		/// </summary>
		internal static bool ContainsPriceKey(object rows, double price)
		{
			return ((SortedPricesList<VolumeProfileRow>)rows).ContainsKey(price);
		}

		internal static long GetRowVolumeValue(object row, VolumeProfileStatisticsDataType dataType)
		{
			return ((VolumeProfileRow)row).GetVolumeValue(dataType);
		}

		internal static int GetSlotCount(object slots)
		{
			return ((List<TpoSlot>)slots).Count;
		}

		/// <summary>
		/// Uses composite formatting with exactly two arguments, so the format may use {0} and {1}.
		/// A higher placeholder index throws FormatException, and a null format throws
		/// ArgumentNullException.
		/// </summary>
		internal static object FormatText(object format, object first, object second)
		{
			return string.Format((string)format, first, second);
		}

		/// <summary>
		/// Total, higher and lower TPO counts are read as separate ints from the same PocVa result,
		/// so callers combine them themselves.
		/// </summary>
		internal static int GetPocVaTpoTotal(object pocVa)
		{
			return ((PocVaStatisticsResult)pocVa).TpoTotal;
		}

		internal static int GetPocVaTpoHigher(object pocVa)
		{
			return ((PocVaStatisticsResult)pocVa).TpoHigher;
		}

		internal static int GetPocVaTpoLower(object pocVa)
		{
			return ((PocVaStatisticsResult)pocVa).TpoLower;
		}

		/// <summary>
		/// Takes the arguments as one object array passed as the params list, so the format's
		/// placeholders index into that array; an index past its end throws FormatException.
		/// </summary>
		internal static object FormatTextArray(object format, object args)
		{
			return string.Format((string)format, (object[])args);
		}

		internal static int GetSessionRotationFactor(object session)
		{
			return ((Session)session).RotationFactor;
		}

		internal static object GetSessionRange(object session)
		{
			return ((Session)session).Range;
		}

		internal static long GetSessionTotalVolume(object session)
		{
			return ((Session)session).TotalVolume;
		}

		internal static DateTime GetSlotStartTime(object slot)
		{
			return ((TpoSlot)slot).StartTime;
		}

		internal static object GetDataBoxFont(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).DxFontDataBox;
		}

		/// <summary>
		/// Length counts UTF-16 code units, not displayed characters; GetTextLength below returns
		/// the same value.
		/// </summary>
		internal static int GetStringLength(object text)
		{
			return ((string)text).Length;
		}

		/// <summary>
		/// The font size is a double, so width estimates built from it together with a string
		/// length stay in floating point.
		/// </summary>
		internal static double GetFontSize(object font)
		{
			return ((SimpleFont)font).Size;
		}

		internal static object GetDataBoxBackBrush(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).DxBrushDataBoxBack;
		}

		internal static object GetDataBoxLinesBrush(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).DxBrushDataBoxLines;
		}

		internal static object GetDataBoxTextBrush(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).DxBrushDataBoxText;
		}

		internal static bool ReadShowVirginLines(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).ShowVirginLines;
		}

		internal static int GetSessionIndex(object position)
		{
			return ((SessionPositions)position).SessionIndex;
		}

		internal static bool IsVirginLineActive(object virginLine)
		{
			return ((VirginLine)virginLine).Active;
		}

		internal static double GetVirginLinePrice(object virginLine)
		{
			return ((VirginLine)virginLine).Price;
		}

		/// <summary>
		/// VirginLine must be a reference type, because C# rejects assigning to a member of an
		/// unboxed struct. The new end position therefore lands on the shared object and is seen by
		/// every holder of that reference.
		/// </summary>
		internal static void SetVirginLineEndPosition(object virginLine, float value)
		{
			((VirginLine)virginLine).EndPos = value;
		}

		/// <summary>
		/// Like the end-position setter, this changes the shared line in place; the next
		/// IsVirginLineActive call on the same object returns the new flag.
		/// </summary>
		internal static void SetVirginLineActive(object virginLine, bool value)
		{
			((VirginLine)virginLine).Active = value;
		}

		/// <summary>
		/// Each virgin level (POC, the two value-area lines, value-area mean, mean and singles) has
		/// a paired flag reader and line-style getter, read independently from the parameters.
		/// </summary>
		internal static bool ReadShowVirginPoc(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).ShowVirginPoc;
		}

		internal static object GetVirginPocLine(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).LineVirginPoc;
		}

		internal static bool ReadShowVirginVa1(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).ShowVirginVa1;
		}

		internal static object GetVirginVa1Line(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).LineVirginVa1;
		}

		internal static bool ReadShowVirginVa2(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).ShowVirginVa2;
		}

		internal static object GetVirginVa2Line(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).LineVirginVa2;
		}

		internal static bool ReadShowVirginVaMean(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).ShowVirginVaMean;
		}

		internal static object GetVirginVaMeanLine(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).LineVirginVaMean;
		}

		internal static bool ReadShowVirginMean(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).ShowVirginMean;
		}

		/// <summary>
		/// The mean is read from the PocVa statistics result, not from the renderer parameters like
		/// the other virgin-line settings.
		/// </summary>
		internal static double GetPocVaMean(object pocVa)
		{
			return ((PocVaStatisticsResult)pocVa).Mean;
		}

		internal static object GetVirginMeanLine(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).LineVirginMean;
		}

		internal static bool ReadShowVirginSingles(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).ShowVirginSingles;
		}

		internal static object GetVirginSinglesLine(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).LineVirginSingles;
		}

		internal static float GetVirginLineStartPosition(object virginLine)
		{
			return ((VirginLine)virginLine).StartPos;
		}

		internal static float GetVirginLineEndPosition(object virginLine)
		{
			return ((VirginLine)virginLine).EndPos;
		}

		internal static object GetVirginLineDrawing(object virginLine)
		{
			return ((VirginLine)virginLine).Line;
		}

		/// <summary>
		/// The only private helper here, so the line type is read only from within this class.
		/// </summary>
		private static VirginLine.VirginLineType GetVirginLineType(object virginLine)
		{
			return ((VirginLine)virginLine).Type;
		}

		/// <summary>
		/// The children collection, GetChildrenEnumerator, MoveEnumeratorNext and
		/// GetEnumeratorCurrent together walk a WPF panel's children by hand. MoveEnumeratorNext
		/// must return true before GetEnumeratorCurrent is meaningful, and changing the collection
		/// during the walk invalidates the enumerator.
		/// </summary>
		internal static object GetPanelChildren(object panel)
		{
			return ((Panel)panel).Children;
		}

		internal static object GetChildrenEnumerator(object children)
		{
			return ((UIElementCollection)children).GetEnumerator();
		}

		internal static object GetEnumeratorCurrent(object enumerator)
		{
			return ((IEnumerator)enumerator).Current;
		}

		internal static bool MoveEnumeratorNext(object enumerator)
		{
			return ((IEnumerator)enumerator).MoveNext();
		}

		internal static bool IsSessionCalculated(object session)
		{
			return ((Session)session).IsCalculated;
		}

		internal static bool ReadTpoLettersByTime(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).TpoLettersByTime;
		}

		/// <summary>
		/// The engine is cast to its generic base, which exposes Bars; GetBarsPeriod and
		/// IsPeriodIntraday then read from that object in turn.
		/// </summary>
		internal static object GetEngineBars(object engine)
		{
			return ((EngineBase<MarketProfilePlusParameters>)engine).Bars;
		}

		internal static object GetBarsPeriod(object bars)
		{
			return ((EngineBars)bars).Period;
		}

		internal static bool IsPeriodIntraday(object period)
		{
			return ((Period)period).IsIntraday;
		}

		internal static int GetTextLength(object text)
		{
			return ((string)text).Length;
		}

		/// <summary>
		/// Substring throws ArgumentOutOfRangeException when startIndex plus length runs past the
		/// end of the text, so callers clamp with GetTextLength first.
		/// </summary>
		internal static object GetTextSubstring(object text, int startIndex, int length)
		{
			return ((string)text).Substring(startIndex, length);
		}

		internal static object GetTextBrush(object parameters)
		{
			return ((MarketProfilePlusRendererParameters)parameters).DxBrushText;
		}

		/// <summary>
		/// Relies on the ordering operators PriceTickPair defines; GreaterThanPriceTick is the
		/// mirror of this comparison.
		/// </summary>
		internal static bool LessThanPriceTick(object left, object right)
		{
			return (PriceTickPair)left < (PriceTickPair)right;
		}

		internal static object GetChartBars(object helper)
		{
			return ((RendererHelper)helper).ChartBars;
		}

		internal static object GetChartBarsProperties(object chartBars)
		{
			return ((ChartBars)chartBars).Properties;
		}

		internal static object GetBarsChartStyle(object properties)
		{
			return ((BarsProperties)properties).ChartStyle;
		}

		/// <summary>
		/// The up and down brushes are the chart style's Direct2D brushes, so they can be drawn on
		/// the render target without conversion.
		/// </summary>
		internal static object GetChartStyleUpBrush(object chartStyle)
		{
			return ((NinjaTrader.NinjaScript.ChartStyles.ChartStyle)chartStyle).UpBrushDX;
		}

		internal static bool GreaterThanPriceTick(object left, object right)
		{
			return (PriceTickPair)left > (PriceTickPair)right;
		}

		internal static object GetChartStyleDownBrush(object chartStyle)
		{
			return ((NinjaTrader.NinjaScript.ChartStyles.ChartStyle)chartStyle).DownBrushDX;
		}

		internal static int GetBrushListCount(object brushes)
		{
			return ((List<SharpDX.Direct2D1.Brush>)brushes).Count;
		}

		internal static int GetSlotTpoIndex(object slot)
		{
			return ((TpoSlot)slot).TpoIndex;
		}

		/// <summary>
		/// The renderer is cast to this class's own generic base to read IsValid, and IsEngineValid
		/// does the same for the engine; both are plain property reads that do not validate
		/// anything themselves.
		/// </summary>
		internal static bool IsRendererValid(object renderer)
		{
			return ((RendererBase<MarketProfilePlusEngine, MarketProfilePlusRendererParameters>)renderer).IsValid;
		}

		internal static bool IsEngineValid(object engine)
		{
			return ((EngineBase<MarketProfilePlusParameters>)engine).IsValid;
		}

		internal static int GetLastBarIndex(object bars)
		{
			return ((EngineBars)bars).LastBarIndex;
		}

		internal static int GetBarXPosition(object helper, int barIndex)
		{
			// Maps a bar index to an x position through the helper, so callers can combine it with
			// GetLastBarIndex to place the rightmost bar.
			return ((RendererHelper)helper).GetXPos(barIndex);
		}
	}
}
