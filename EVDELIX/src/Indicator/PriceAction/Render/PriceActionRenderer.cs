/*
 * Draws the price-action engine's gaps, initial balance (IB) levels, pivots and volume profile on
 * the chart with Direct2D, and builds the context menu that switches these layers on and off. Each
 * paint runs onDrawEngine, which draws the layers in a fixed order. While drawing, the gap and
 * pivot passes rebuild visibleGaps and visiblePivots from what they actually put on screen.
 * onMouseMove hit-tests those lists to fill gapsUnderCursor and pivotsUnderCursor and asks for a
 * refresh when that set changes. The next paint's DrawInfo then lists the off-screen start and end
 * times of the hovered items. The menu strings tie the three menu handlers together, so all of
 * them must agree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Data;
using EVDELIX.Common.Profile;
using EVDELIX.Core.Render;
using EVDELIX.Drawing;
using EVDELIX.Gui;
using EVDELIX.Indicator.PriceAction.Classes;
using EVDELIX.Indicator.PriceAction.Core;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using NinjaTrader.Core;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using SharpDX;
using SharpDX.DirectWrite;
using SharpDX.Mathematics.Interop;

namespace EVDELIX.Indicator.PriceAction.Render
{
    /// <summary>
    /// Renderer for <see cref="PriceActionIndicator"/>
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Local")]
    internal class PriceActionRenderer : RendererBase<PriceActionEngine, PriceActionRendererParameters>
    {
        /// <summary>
        /// Holds the gaps drawn in the current pass. DrawGaps clears it and DrawGap appends to it.
        /// GetGapsFromXY reads it for hit testing, and every access locks on the list itself.
        /// </summary>
        private LinkedList<Gap> visibleGaps;
        private LinkedList<Pivot> visiblePivots;
        /// <summary>
        /// onMouseMove replaces this with a new collection on each move instead of changing it. The
        /// empty list made in the constructor lets the first Count comparison run without a null
        /// check.
        /// </summary>
        private ICollection<Gap> gapsUnderCursor;
        private ICollection<Pivot> pivotsUnderCursor;

        /// <summary>
        /// All four lists are created empty here, so the mouse and info code can read Count and
        /// enumerate them before the first draw or mouse move.
        /// </summary>
        public PriceActionRenderer(PriceActionEngine engine, PriceActionRendererParameters parameters) : base(engine, parameters)
        {
            visibleGaps = new LinkedList<Gap>();
            visiblePivots = new LinkedList<Pivot>();
            gapsUnderCursor = new List<Gap>();
            pivotsUnderCursor = new List<Pivot>();
        }

        #region - Resources -

        [Resource]
        private Brush colorInfoBack;

        [Resource]
        private TextFormat fontInfo;

        [Resource]
        private TextFormat fontIb;

        [Resource]
        private LineSettings lineGapArrowUp;

        [Resource]
        private LineSettings lineGapArrowDown;

        [Resource]
        private LineSettings linePivotHelpLine;

        [Resource]
        private LineSettings lineIbCalc;

        [Resource]
        private VolumeProfileRenderer volumeProfileRenderer;

        [DxResource]
        private SharpDX.Direct2D1.Brush dxBrushInfoBack;

        /// <summary>
        /// Each default is assigned only when its field is still null, so a value already present
        /// in a field is kept as it is.
        /// </summary>
        protected override void onCreateResources()
        {
            base.onCreateResources();

            if (fontInfo == null)
                fontInfo = new TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, "Lucida Console", 12);
            if (fontIb == null)
                fontIb = new TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, "Lucida Console", 11);
            if (colorInfoBack == null)
                colorInfoBack = Brushes.Yellow.GetFrozenBrush();
            if (lineGapArrowDown == null)
                lineGapArrowDown = new LineSettings(Brushes.Red.GetFrozenBrush(), 3);
            if (lineGapArrowUp == null)
                lineGapArrowUp = new LineSettings(Brushes.Green.GetFrozenBrush(), 3);
            if (linePivotHelpLine == null)
                linePivotHelpLine = new LineSettings(Brushes.Gray.GetFrozenBrush(), 1, dashStyle: LineDashStyle.Dash);
            if (lineIbCalc == null)
                lineIbCalc = new LineSettings(Brushes.LightGray.GetFrozenBrush(), 3, dashStyle: LineDashStyle.Dash);
            if (volumeProfileRenderer == null)
                volumeProfileRenderer = new VolumeProfileRenderer();
        }

        protected override void onCreateDxResources(SharpDX.Direct2D1.RenderTarget target)
        {
            base.onCreateDxResources(target);
            // The Direct2D brush is built for the given render target from colorInfoBack, so it
            // relies on that WPF brush already existing. DrawInfo uses it as the fill of the info
            // box.
            dxBrushInfoBack = colorInfoBack.ToDxBrush(target, 10);
        }

        #endregion


        #region - Menu -

        /// <summary>
        /// Sets up indicator parameters menu
        /// </summary>
        protected override MenuItemDef[] onCreateMenuItems(MenuItemDef itemShow)
        {
            // These three submenus sit beside itemShow in the returned array. onMenuOpenedVisible
            // hides them by their captions when the engine does not calculate the feature.
            var gapMenu = new MenuItemDef("Gap", "Gap indicator settings", false);
            var ibMenu = new MenuItemDef("IB", "Initial Balance (IB) indicator settings", false);
            var pivotMenu = new MenuItemDef("Pivot", "Pivot indicator settings", false);

            // These captions reappear as dictionary keys in onMenuOpenedChecked and
            // onMenuOpenedVisible and as switch cases in onMenuClicked. Renaming one here without
            // renaming the others breaks its checked state or its click handling.
            itemShow.Items.AddValues(
                    new MenuItemDef("Show Gaps", "Gap indicator settings"),
                    new MenuItemDef("Show IB", "Show the initial balance"),
                    new MenuItemDef("Show Pivot", "Pivot indicator settings"),
                    new MenuItemDef("Show Volume Profile", "Show volume profile"));

            gapMenu.Items.AddValues(
                    new MenuItemDef("Lines", "Draws a colored line at every gap"),
                    new MenuItemDef("Arrows", "Draws colored arrows at every gap"),
                    new MenuItemDef("Fill color", "Show a transparent filling in the colors as specified for up/down gaps"),
                    new MenuItemDef("End with session", "End gaps with the current session"),
                    new MenuItemDef("Show partials", "Show the gap area partially filled"));

            ibMenu.Items.AddValues(
                    new MenuItemDef("Range", "Show the range from the start bar to the end bar of calculation"),
                    new MenuItemDef("Calculation Lines", "Show the lines over the actual high/low bars only with no extension to the bar where the IB is set"),
                    new MenuItemDef("From session start", "Draw the IB starting at the actual session start, if it's not the current IB"),
                    new MenuItemDef("Until next IB done", "Draw the IB until the next IB has been done"),
                    new MenuItemDef(),
                    MenuUtil.CreateItemWithCollection("Levels", "Select levels to show", Engine.Parameters.IbLevelsKeys, true, key => key.ToString(), key => FiboIbUtil.GetName(key)));

            pivotMenu.Items.AddValues(
                    new MenuItemDef("Watch for low pivots", "Watch for low pivots"),
                    new MenuItemDef("Watch for high pivots", "Watch for high pivots"),
                    new MenuItemDef("Draw arrows", "Draws colored arrows at every gap"),
                    new MenuItemDef("Draw help lines", "Draw help lines from the pivot to the center of the pivot"),
                    new MenuItemDef("End pivot with session", "End gaps with the current session"));

            // itemShow, filled above with the four Show toggles, comes first, followed by the
            // three feature submenus.
            return new[] { itemShow, gapMenu, ibMenu, pivotMenu };
        }

        /// <summary>
        /// Called by the base renderer when updating menu 'checked' states
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="values"></param>
        protected override void onMenuOpenedChecked(NTMenuItem sender, Dictionary<string, bool> values)
        {
            // Dictionary.Add throws when a key is already present, so each caption and each
            // "IbLevel" key may be added only once per call.
            values.Add("Show Gaps", Parameters.ShowGap);
            values.Add("Show IB", Parameters.ShowIb);
            values.Add("Show Pivot", Parameters.ShowPivot);
            values.Add("Show Volume Profile", Parameters.ShowVolumeProfile);
            values.Add("Lines", Parameters.GapDrawLines);
            values.Add("Arrows", Parameters.GapDrawArrows);
            values.Add("Fill color", Parameters.GapFillArea);
            values.Add("End with session", Parameters.GapEndWithSession);
            values.Add("Show partials", Parameters.GapShowPartials);

            values.Add("Range", Parameters.IbDrawRange);
            values.Add("Calculation Lines", Parameters.IbDrawCalculationLines);
            values.Add("From session start", Parameters.IbDrawFromSessionStart);
            values.Add("Until next IB done", Parameters.IbDrawUntilNextIbDone);
            // Adds one checked entry per IB level, keyed the same way onMenuClicked's default
            // branch parses it.
            foreach (int key in Engine.Parameters.IbLevelsKeys)
                values.Add("IbLevel" + key, Parameters.IbLevelsVisibility[key]);

            values.Add("Watch for high pivots", Parameters.PivotWatchHigh);
            values.Add("Watch for low pivots", Parameters.PivotWatchLow);
            values.Add("Draw arrows", Parameters.PivotDrawArrows);
            values.Add("Draw help lines", Parameters.PivotDrawHelpLines);
            values.Add("End pivot with session", Parameters.PivotEndWithSession);
        }

        /// <summary>
        /// Called by the base renderer when updating menu 'visible' states
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="values"></param>
        protected override void onMenuOpenedVisible(NTMenuItem sender, Dictionary<string, bool> values)
        {
            // The Show toggle and its submenu depend on the same engine flag, so a feature the
            // engine does not calculate offers neither. Volume profile has no submenu, so it needs
            // only one entry.
            values.Add("Show Gaps", Engine.Parameters.CalculateGap);
            values.Add("Gap", Engine.Parameters.CalculateGap);
            values.Add("Show IB", Engine.Parameters.CalculateIb);
            values.Add("IB", Engine.Parameters.CalculateIb);
            values.Add("Show Pivot", Engine.Parameters.CalculatePivot);
            values.Add("Pivot", Engine.Parameters.CalculatePivot);
            values.Add("Show Volume Profile", Engine.Parameters.CalculateVolumeProfile);
        }

        protected override void onMenuClicked(NTMenuItem sender)
        {
            // An item with no Tag, such as the separator added to the IB menu, is ignored.
            if (sender == null || sender.Tag == null)
                return;

            var tag = sender.Tag as string;
            // Each case copies the item's new checked state into the matching renderer parameter.
            // The next paint reads those parameters.
            switch (tag)
            {
                // options
                case "Show Gaps": Parameters.ShowGap = sender.IsChecked; break;
                case "Show IB": Parameters.ShowIb = sender.IsChecked; break;
                case "Show Pivot": Parameters.ShowPivot = sender.IsChecked; break;
                case "Show Volume Profile": Parameters.ShowVolumeProfile = sender.IsChecked; break;
                // gap
                case "Lines": Parameters.GapDrawLines = sender.IsChecked; break;
                case "Arrows": Parameters.GapDrawArrows = sender.IsChecked; break;
                case "Fill color": Parameters.GapFillArea = sender.IsChecked; break;
                case "End with session": Parameters.GapEndWithSession = sender.IsChecked; break;
                case "Show partials": Parameters.GapShowPartials = sender.IsChecked; break;
                // ib
                case "Range": Parameters.IbDrawRange = sender.IsChecked; break;
                case "Calculation Lines": Parameters.IbDrawCalculationLines = sender.IsChecked; break;
                case "From session start": Parameters.IbDrawFromSessionStart = sender.IsChecked; break;
                case "Until next IB done": Parameters.IbDrawUntilNextIbDone = sender.IsChecked; break;
                // pivot
                case "Watch for high pivots": Parameters.PivotWatchHigh = sender.IsChecked; break;
                case "Watch for low pivots": Parameters.PivotWatchLow = sender.IsChecked; break;
                case "Draw arrows": Parameters.PivotDrawArrows = sender.IsChecked; break;
                case "Draw help lines": Parameters.PivotDrawHelpLines = sender.IsChecked; break;
                case "End pivot with session": Parameters.PivotEndWithSession = sender.IsChecked; break;

                default:
                    // ib levels
                    if (tag.StartsWith("IbLevel"))
                    {
                        // Strips the prefix and parses the rest as the level key, so "IbLevel50"
                        // gives 50. int.Parse throws if what remains is not a plain integer.
                        var key = int.Parse(tag.Replace("IbLevel", ""));
                        Parameters.IbLevelsVisibility[key] = sender.IsChecked;
                    }
                    break;
            }
        }

        #endregion


        #region - DxDraw -

        /// <summary>
        /// Later layers paint over earlier ones, so the info box drawn last stays on top. DrawInfo
        /// uses the cursor lists from the last mouse move, not the ones rebuilt in this pass.
        /// </summary>
        protected override void onDrawEngine()
        {
            DrawGaps();
            DrawIb();
            DrawPivots();
            DrawVolumeProfile();
            DrawInfo();
        }

        private void DrawInfo()
        {
            // Info is shown only for a feature the engine calculates and the user has made
            // visible.
            bool showGapInfo = Engine.Parameters.CalculateGap && Parameters.ShowGap && gapsUnderCursor != null;
            bool showPivotInfo = Engine.Parameters.CalculatePivot && Parameters.ShowPivot && pivotsUnderCursor != null;
            if (!showGapInfo && !showPivotInfo)
                return;

            var sb = new StringBuilder();

            var time = DateTime.MinValue;
            if (Parameters.ShowGap)
            {
                foreach (var item in gapsUnderCursor)
                {
                    var gap = item;
                    // A start line is added only when the gap begins left of the first visible
                    // bar, that is, when its start cannot be seen. The parent's start bar is used,
                    // so a partial child reports where the original gap opened.
                    if (gap.StartBar < Helper.FirstVisibleBar)
                    {
                        time = Engine.Bars[(gap.Parent ?? gap).StartBar].Time;
                        // Intraday charts show the full date and time; other periods show only the
                        // date.
                        var start = Engine.Bars.Period.IsIntraday ? time.ToString() : time.Date.ToShortDateString();
                        sb.AppendLine(string.Format("Gap {0} start: {1}", gap.Type, start));
                    }

                    // GetGapsFromXY stores parents when partials are preserved, so this step moves
                    // to the family's last child to report the current end state.
                    if (Engine.Parameters.GapPreservePartial)
                        gap = (gap.Parent ?? gap).LastChild ?? gap;

                    // A negative SessionEndBar means no session end applies, so the gap's own
                    // EndBar is used. Closing by session end also counts as closed.
                    int end = Parameters.GapEndWithSession && gap.SessionEndBar >= 0 ? gap.SessionEndBar : gap.EndBar;
                    bool closed = gap.CompletelyClosed || (Parameters.GapEndWithSession && gap.SessionEndBar >= 0);
                    // The end is reported only when it lies right of the visible area. For
                    // example, with LastVisibleBar 500, an end at 520 prints its time, or "-" if
                    // the gap is still open, while an end at 480 is skipped.
                    if (end <= Helper.LastVisibleBar)
                        continue;

                    time = Engine.Bars[end].Time;
                    var endDate = Engine.Bars.Period.IsIntraday ? time.ToString() : time.Date.ToShortDateString();
                    sb.AppendLine(string.Format("Gap {0} end: {1}", gap.Type, closed ? endDate : "-"));
                }
            }
            if (Parameters.ShowPivot)
            {
                foreach (var pivot in pivotsUnderCursor)
                {
                    int startBar = pivot.StartBar;
                    int end = Parameters.PivotEndWithSession && pivot.SessionEndBar >= 0 ? pivot.SessionEndBar : pivot.EndBar;
                    bool closed = pivot.Done || (Parameters.PivotEndWithSession && pivot.SessionEndBar >= 0);
                    // As with gaps, the start is reported only when it lies left of the visible
                    // area.
                    if (startBar < Helper.FirstVisibleBar)
                    {
                        time = Engine.Bars[startBar].Time;
                        string start = Engine.Bars.Period.IsIntraday ? time.ToString() : time.Date.ToShortDateString();
                        sb.AppendLine(string.Format("Pivot {0} start: {1}", pivot.Type, start));
                    }

                    // The end is listed only when it lies beyond the right edge. An open pivot
                    // prints "-" instead of a time.
                    if (end <= Helper.LastVisibleBar)
                        continue;

                    time = Engine.Bars[end].Time;
                    var endDate = Engine.Bars.Period.IsIntraday ? time.ToString() : time.Date.ToShortDateString();
                    sb.AppendLine(string.Format("Pivot {0} end: {1}", pivot.Type, closed ? endDate : "-"));
                }
            }

            // Trim removes the trailing line break left by AppendLine. When nothing was appended,
            // no box is drawn.
            var info = sb.ToString().Trim();
            if (string.IsNullOrEmpty(info))
                return;

            var size = Helper.GetTextSize(info, fontInfo);
            var area = Helper.Area;

            var minX = area.Left + 5;
            // The box sits 5 px from the left edge with its top placed so the text ends 20 px
            // above the area bottom. With an area bottom of 600 and a text height of 30, minY is
            // 550.
            var minY = area.Bottom - 20 - (int)size.Height;
            // The rectangle is 4 px wider and 2 px taller than the text, and the text is drawn 1
            // px in from the corner so it fits inside the border.
            Helper.FillRectangleWithBorder(new RectangleF(minX, minY, size.Width + 4, size.Height + 2), dxBrushInfoBack, dxBrushGray);
            Helper.DrawText(new Vector2(minX + 1, minY + 1), info, fontInfo, dxBrushBlack);
        }

        /// <summary>
        /// Returns the gaps whose drawn rectangle contains the screen point. The result is empty
        /// when the point is outside the chart area or the helper is not ready. Each gap appears at
        /// most once in the result.
        /// </summary>
        private ICollection<Gap> GetGapsFromXY(double x, double y)
        {
            var result = new List<Gap>();
            if (Helper == null || Helper.Area == null || x < Helper.Area.Left || x > Helper.Area.Right || y < Helper.Area.Top || y > Helper.Area.Bottom)
                return result;

            lock (visibleGaps)
            {
                foreach (var item in visibleGaps)
                {
                    // With partials preserved, every child is reported as its parent, or as itself
                    // when it has no parent. The Contains check then keeps the family to a single
                    // entry.
                    var gap = Engine.Parameters.GapPreservePartial ? item.Parent ?? item : item;
                    if (result.Contains(gap))
                        continue;

                    var minX = Helper.GetXPos(item.StartBar);
                    // The right edge is the session end when that option applies, otherwise EndBar
                    // if the family's root is done, otherwise the area's right edge for a gap
                    // still open.
                    var maxX = Parameters.GapEndWithSession && item.SessionEndBar >= 0 ? Helper.GetXPos(item.SessionEndBar) : (item.Parent ?? item).Done ? Helper.GetXPos(item.EndBar) : Helper.Area.Right;
                    // The code maps HighEdge to the smaller y value. The comparisons are strict,
                    // so a point exactly on an edge line is not a hit.
                    var minY = Helper.GetYPos(item.HighEdge);
                    var maxY = Helper.GetYPos(item.LowEdge);
                    if (x >= minX && x <= maxX && y > minY && y < maxY)
                        result.Add(gap);
                }
            }
            return result;
        }

        /// <summary>
        /// Draws one gap as fill, edge lines and a start arrow, each controlled by its own
        /// parameter. A gap that passes the filters below and shows lines or fill is recorded for
        /// hover hit testing.
        /// </summary>
        private void DrawGap(Gap gap, bool done)
        {
            if (gap == null)
                return;

            var startBar = gap.StartBar;
            var endBar = Parameters.GapEndWithSession && gap.SessionEndBar >= 0 ? gap.SessionEndBar : gap.EndBar;
            // Skips the gap when its bar range ends before the visible bars or starts after them.
            if (startBar > Helper.LastVisibleBar || endBar < Helper.FirstVisibleBar)
                return;
            // Skips the gap when its price band lies wholly above or below the visible price
            // range.
            if (gap.HighEdge < Helper.Min || gap.LowEdge > Helper.Max)
                return;
            // A partial is drawn only when the engine preserves partials and the user has chosen
            // to show them.
            if (!Engine.Parameters.GapPreservePartial && gap.Partial)
                return;
            if (!Parameters.GapShowPartials && gap.Partial)
                return;
            // Skips a partial whose session ended at or before its own start bar, which would give
            // a rectangle of zero or negative width.
            if (Parameters.GapEndWithSession && gap.Partial && gap.SessionEndBar >= 0 && gap.SessionEndBar <= gap.StartBar)
                return;

            LineSettings line = null;
            var minX = Math.Max(Helper.Area.Left, Helper.GetXPos(startBar));
            var maxX = Math.Min(Helper.Area.Right, Helper.GetXPos(endBar));
            var maxY = Helper.GetYPos(gap.LowEdge) - 2;
            // The edge lines are set 2 px inside the price band. For example, a HighEdge at y 100
            // and a LowEdge at y 140 give minY 102 and maxY 138. The fill then starts at 103 with
            // a height of 35.
            var minY = Helper.GetYPos(gap.HighEdge) + 2;
            // An open gap that is the last in its chain, with no session end in force, stretches
            // to the right edge of the area.
            if (!gap.Done && gap.Next == null && (!Parameters.GapEndWithSession || gap.SessionEndBar < 0))
                maxX = Helper.Area.Right;

            var rectangle = new RectangleF(minX, minY + 1, maxX - minX, maxY - minY - 1);
            if (Parameters.GapFillArea && Parameters.DxBrushGapFillDown != null && Parameters.DxBrushGapFillUp != null)
            {
                // Picks one of four fill brushes by direction and by whether the gap is partial.
                var fillColor = gap.Type == Direction.Up ? (gap.Partial ? Parameters.DxBrushGapFillUpPartial : Parameters.DxBrushGapFillUp) : (gap.Partial ? Parameters.DxBrushGapFillDownPartial : Parameters.DxBrushGapFillDown);
                Helper.FillRectangle(rectangle, fillColor);
            }

            if (Parameters.GapDrawLines && Parameters.LineGap != null)
            {
                Helper.DrawLine(minX, maxY, maxX, maxY, Parameters.LineGap);
                Helper.DrawLine(minX, minY, maxX, minY, Parameters.LineGap);
            }

            // Arrows are drawn only for whole gaps, at the gap's start bar, with the tip 5 px away
            // from the bar's extreme.
            if (Parameters.GapDrawArrows && !gap.Partial && lineGapArrowUp != null && lineGapArrowDown != null)
            {
                var x = Helper.GetXPos(startBar);
                int tipY = 0, baseY = 0, tailY = 0;
                float halfWidth = 0f;
                if (gap.Type == Direction.Up)
                {
                    line = lineGapArrowUp;
                    // For an up gap, a bar high at y 200 gives tip 195, base 188 and tail 178, so
                    // the head points down toward the bar from above.
                    tipY = Helper.GetYPos(Engine.Bars[startBar].High) - 5;
                    baseY = tipY - 8 + 1;
                    tailY = baseY - 10;
                    halfWidth = line.Width / 2f;
                }
                else if (gap.Type == Direction.Down)
                {
                    line = lineGapArrowDown;
                    // For a down gap, a bar low at y 300 gives tip 305, base 312 and tail 322, so
                    // the head points up toward the bar from below.
                    tipY = Helper.GetYPos(Engine.Bars[startBar].Low) + 5;
                    baseY = tipY + 8 - 1;
                    tailY = baseY + 10;
                    halfWidth = line.Width / 2f;
                }

                if (line != null)
                {
                    // A seven-point outline: the tip, the two outer corners of a 10 px wide head,
                    // and a shaft whose width equals the line width.
                    var arrowPoints = new[]
                    {
                        new Vector2(x, tipY), new Vector2(x - 5, baseY), new Vector2(x - halfWidth, baseY),
                        new Vector2(x - halfWidth, tailY), new Vector2(x + halfWidth, tailY), new Vector2(x + halfWidth, baseY),
                        new Vector2(x + 5, baseY)
                    };
                    // The shaft is also stroked as a line, then the whole outline is filled in the
                    // line's brush.
                    Helper.DrawLine(x, baseY, x, tailY, line);
                    var geometry = Helper.CreateGeometry(arrowPoints, SharpDX.Direct2D1.FigureBegin.Filled, SharpDX.Direct2D1.FigureEnd.Closed);
                    // The geometry is disposed in finally, so it is released even if the fill
                    // throws.
                    try
                    {
                        Helper.FillGeometry(geometry, line.DxBrush);
                    }
                    finally
                    {
                        geometry?.Dispose();
                    }
                }
            }

            // Gaps are recorded for hovering only when lines or fill are drawn. A gap shown with
            // arrows alone cannot be hovered.
            if (Parameters.GapDrawLines || Parameters.GapFillArea)
            {
                lock (visibleGaps)
                    visibleGaps.AddLast(gap);
            }
        }

        /// <summary>
        /// Clears the hover list, then draws finished gaps followed by active ones. Each engine
        /// collection is locked while it is iterated.
        /// </summary>
        private void DrawGaps()
        {
            if (!Engine.Parameters.CalculateGap || !Parameters.ShowGap)
                return;

            lock (visibleGaps)
                visibleGaps.Clear();

            lock (Engine.Gaps)
            {
                foreach (var gap in Engine.Gaps)
                {
                    DrawGap(gap, true);
                }
            }

            lock (Engine.ActiveGaps)
            {
                foreach (var gap in Engine.ActiveGaps)
                {
                    DrawGap(gap, false);
                }
            }
        }

        /// <summary>
        /// Draws each calculated IB as an optional range line and calculation lines, then as
        /// labelled horizontal level lines.
        /// </summary>
        private void DrawIb()
        {
            if (!Engine.Parameters.CalculateIb || !Parameters.ShowIb)
                return;

            List<InitialBalance> ibs = Engine.Ibs;

            lock (ibs)
            {
                for (int i = 0; i < ibs.Count; i++)
                {
                    var ib = ibs[i];
                    if (ib == null || !ib.Calculated)
                        continue;

                    // Lines begin at the session start or at the bar where the IB calculation
                    // ended.
                    int startBar = Parameters.IbDrawFromSessionStart ? ib.SessionStartBar : ib.CalculationEndBar;
                    int endBar = ib.EndBar;
                    // With "Until next IB done", lines run to the next IB's calculation end
                    // instead of this IB's own end. The last IB in the list keeps its own EndBar.
                    if (Parameters.IbDrawUntilNextIbDone && i < ibs.Count - 1 && ibs[i + 1] != null)
                        endBar = ibs[i + 1].CalculationEndBar;

                    // Negative bars mean not yet known, and such an IB is skipped.
                    if (startBar < 0 || endBar < 0 || ib.LowestBar < 0 || ib.HighestBar < 0)
                        continue;
                    if (startBar > Helper.LastVisibleBar || endBar < Helper.FirstVisibleBar)
                        continue;

                    // The label suffix is the chart label, or the session's label when the chart
                    // label is empty.
                    string label = string.Format(" ({0})", string.IsNullOrEmpty(Engine.Parameters.ChartLabel) ? Engine.Parameters.Session.Label : Engine.Parameters.ChartLabel);
                    var dashStyle = ib.Done ? LineDashStyle.Solid : LineDashStyle.Dash;
                    // The values passed as transparency are 0 for active and not done, 20 for
                    // active and done, 40 for inactive and not done, and 60 for inactive and done.
                    int transparency = ib.Active ? (ib.Done ? 20 : 0) : (ib.Done ? 60 : 40);
                    // A new Direct2D brush is made for each IB. Both exits below, the early
                    // continue and the end of the loop body, dispose it.
                    SharpDX.Direct2D1.Brush colorLine = Parameters.ColorIbLine.GetFrozenBrush(transparency).ToDxBrush(Helper.RenderTarget, 0);

                    if (Parameters.IbDrawRange)
                    {
                        // The range line joins the earlier extreme to the later one, using the low
                        // at LowestBar and the high at HighestBar. When both are the same bar, the
                        // line runs vertically from that bar's low to its high.
                        int firstBar = Math.Min(ib.LowestBar, ib.HighestBar);
                        int lastBar = Math.Max(ib.LowestBar, ib.HighestBar);
                        int x1 = Helper.GetXPos(firstBar);
                        int x2 = Helper.GetXPos(lastBar);
                        int y1 = Helper.GetYPos(firstBar == ib.LowestBar ? Engine.Bars[firstBar].Low : Engine.Bars[firstBar].High);
                        int y2 = Helper.GetYPos(lastBar == ib.HighestBar ? Engine.Bars[lastBar].High : Engine.Bars[lastBar].Low);
                        int radius = 4;

                        if (x1 >= Helper.Area.Left && x1 <= Helper.Area.Right)
                            Helper.FillEllipse(new SharpDX.Direct2D1.Ellipse(new Vector2(x1, y1), radius, radius), colorLine);
                        if (x2 >= Helper.Area.Left && x2 <= Helper.Area.Right)
                            Helper.FillEllipse(new SharpDX.Direct2D1.Ellipse(new Vector2(x2, y2), radius, radius), colorLine);

                        if (x1 <= Helper.Area.Right && x2 >= Helper.Area.Left)
                        {
                            // The slope of 1 used when x1 equals x2 only avoids dividing by zero.
                            // In that case the check above places x1 inside the area, so neither
                            // clip branch runs.
                            double slope = x2 == x1 ? 1d : (double)(y2 - y1) / (x2 - x1);
                            int lineStartX = x1, lineStartY = y1, lineEndX = x2, lineEndY = y2;
                            if (x1 < Helper.Area.Left)
                            {
                                lineStartX = Helper.Area.Left;
                                // Clips to the left edge along the line. With x1 -50, y1 300, x2
                                // 150, y2 100 and Left 0, the slope is -1 and the start becomes
                                // (0, 250).
                                lineStartY = (int)(y1 + (lineStartX - x1) * slope);
                            }
                            if (x2 > Helper.Area.Right)
                            {
                                lineEndX = Helper.Area.Right;
                                lineEndY = (int)(y1 + (lineEndX - x1) * slope);
                            }
                            Helper.DrawLine(lineStartX, lineStartY, lineEndX, lineEndY, colorLine, Parameters.IbLineWidth, LineDashStyle.Solid);
                        }
                    }

                    if (Parameters.IbDrawCalculationLines)
                    {
                        // Vertical dashed lines from the IB low to the IB high at its first bar
                        // and at its calculation end bar, each drawn only when it lies on screen.
                        int calcStartX = Helper.GetXPos(ib.StartBar);
                        int calcEndX = Helper.GetXPos(ib.CalculationEndBar);
                        int lowY = Helper.GetYPos(ib.Low.Value);
                        int highY = Helper.GetYPos(ib.High.Value);
                        if (calcStartX >= Helper.Area.Left && calcStartX <= Helper.Area.Right)
                            Helper.DrawLine(calcStartX, lowY, calcStartX, highY, lineIbCalc);
                        if (calcEndX >= Helper.Area.Left && calcEndX <= Helper.Area.Right)
                            Helper.DrawLine(calcEndX, lowY, calcEndX, highY, lineIbCalc);
                    }

                    // Unless drawing from the session start, the level lines wait until the IB is
                    // done. The brush is disposed before skipping.
                    if (!Parameters.IbDrawFromSessionStart && !ib.Done)
                    {
                        colorLine?.Dispose();
                        continue;
                    }

                    int right = Parameters.IbUseFullChartWidth ? Helper.TotalAreaRight : Helper.Area.Right;
                    int[] keys = ib.Ib.FiboLevelsKeys;
                    for (int j = 0; j < keys.Length; j++)
                    {
                        int key = keys[j];
                        if (!Parameters.IbLevelsVisibility[key])
                            continue;
                        if (ib.Ib[key] < Helper.Min || ib.Ib[key] > Helper.Max)
                            continue;

                        int lineLeft = Math.Max(Helper.Area.Left, Helper.GetXPos(startBar));
                        // An IB that ends on the current bar extends to the right limit, which is
                        // the full chart width when that option is set. Any other IB stops at its
                        // end bar.
                        int lineRight = endBar == Engine.Bars.CurrentBarIndex ? right : Math.Min(right, Helper.GetXPos(endBar));
                        int y = Helper.GetYPos(ib.Ib[key]);
                        Helper.DrawLine(lineLeft, y, lineRight, y, colorLine, null, Parameters.IbLineWidth, dashStyle);

                        string text = FiboIbUtil.GetName(key) + label;
                        var size = Helper.GetTextSize(text, fontIb);
                        // The label is right-aligned 5 px before the end of the line.
                        int x = (int)(Math.Min(lineRight, right) - size.Width - 5f);
                        // Level keys below 50 put the label 2 px below the line, and all other
                        // keys put it 2 px above.
                        int textY = key < 50 ? y + 2 : (int)(y - size.Height - 2f);
                        Helper.DrawText(new Vector2(x, textY), text, fontIb, colorLine);
                    }
                    colorLine?.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the pivots whose line passes within the hover band at the screen point. The band
        /// is strict, so a price at y 300 is hit only for y between 295 and 305, not at the ends.
        /// It follows the same x rules as drawing.
        /// </summary>
        private ICollection<Pivot> PivotsFromXY(double x, double y)
        {
            var result = new List<Pivot>();
            if (Helper == null || Helper.Area == null || x < Helper.Area.Left || x > Helper.Area.Right || y < Helper.Area.Top || y > Helper.Area.Bottom)
                return result;

            lock (visiblePivots)
            {

                foreach (var item in visiblePivots)
                {
                    // Skips a pivot already found, for example one that appears twice in
                    // visiblePivots.
                    if (result.Contains(item))
                        continue;

                    var minX = Helper.GetXPos(item.StartBar);
                    var maxX = Parameters.PivotEndWithSession && item.SessionEndBar >= 0 ? Helper.GetXPos(item.SessionEndBar) : item.Done ? Helper.GetXPos(item.EndBar) : Helper.Area.Right;
                    var minY = Helper.GetYPos(item.Price) - 5;
                    var maxY = Helper.GetYPos(item.Price) + 5;
                    if (x >= minX && x <= maxX && y > minY && y < maxY)
                        result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Draws one pivot as a horizontal line at its price, with optional help lines and an arrow
        /// at its right end, and records it for hover hit testing.
        /// </summary>
        private void DrawPivot(Pivot pivot, bool done)
        {
            if (pivot == null)
                return;

            int startBar = pivot.StartBar;
            int endBar = Parameters.PivotEndWithSession && pivot.SessionEndBar >= 0 ? pivot.SessionEndBar : pivot.EndBar;
            if (startBar > Helper.LastVisibleBar || endBar < Helper.FirstVisibleBar)
                return;
            if (pivot.Price < Helper.Min || pivot.Price > Helper.Max)
                return;

            float y = Helper.GetYPos(pivot.Price);
            float start = Math.Max(Helper.Area.Left, Helper.GetXPos(startBar));
            float end = Math.Min(Helper.Area.Right, Helper.GetXPos(endBar));
            // An open pivot with no session end in force stretches to the right edge of the area.
            if (!pivot.Done && (!Parameters.PivotEndWithSession || pivot.SessionEndBar < 0))
                end = Helper.Area.Right;

            // Only high and low pivots are drawn, each only when its watch option is on. Any other
            // type draws nothing and is not recorded.
            switch (pivot.Type)
            {
                case PivotType.High:
                    if (!Parameters.PivotWatchHigh)
                        return;
                    break;
                case PivotType.Low:
                    if (!Parameters.PivotWatchLow)
                        return;
                    break;
                default:
                    return;
            }

            var line = pivot.Type == PivotType.Low ? Parameters.LinePivotLow : Parameters.LinePivotHigh;
            Helper.DrawLine(start, y, end, y, line);

            if (Parameters.PivotDrawHelpLines)
            {
                // The help lines run from the left bar's extreme to the pivot's start, and from
                // there to the right bar's extreme, using lows for low pivots and highs for high
                // pivots. A 4 px dot marks each of the three points.
                float left = Math.Max(Helper.Area.Left, Helper.GetXPos(pivot.LeftBar));
                float right = Math.Min(Helper.Area.Right, Helper.GetXPos(pivot.RightBar));
                float leftY = Helper.GetYPos(pivot.Type == PivotType.Low ? Engine.Bars[pivot.LeftBar].Low : Engine.Bars[pivot.LeftBar].High);
                float rightY = Helper.GetYPos(pivot.Type == PivotType.Low ? Engine.Bars[pivot.RightBar].Low : Engine.Bars[pivot.RightBar].High);

                Helper.DrawLine(left, leftY, start, y, linePivotHelpLine);
                Helper.DrawLine(start, y, right, rightY, linePivotHelpLine);
                Helper.FillEllipse(new SharpDX.Direct2D1.Ellipse(new Vector2(left, leftY), 4, 4), linePivotHelpLine.DxBrush);
                Helper.FillEllipse(new SharpDX.Direct2D1.Ellipse(new Vector2(right, rightY), 4, 4), linePivotHelpLine.DxBrush);
                Helper.FillEllipse(new SharpDX.Direct2D1.Ellipse(new Vector2(start, y), 4, 4), linePivotHelpLine.DxBrush);
            }

            // A 12 px wide, 8 px tall triangle pointing right at the line's end. It is drawn when
            // the pivot's EndBar is visible or lines end with the session.
            if (Parameters.PivotDrawArrows && (pivot.EndBar <= Helper.LastVisibleBar || Parameters.PivotEndWithSession))
            {
                var arrowPoints = new[] { new Vector2(end - 12, y - 4), new Vector2(end - 12, y + 4), new Vector2(end, y) };
                var geometry = Helper.CreateGeometry(arrowPoints, SharpDX.Direct2D1.FigureBegin.Filled, SharpDX.Direct2D1.FigureEnd.Closed);
                try
                {
                    Helper.FillGeometry(geometry, line.DxBrush);
                }
                finally
                {
                    geometry?.Dispose();
                }
            }

            // Every pivot that reaches this point is recorded for hovering, whatever options were
            // used to draw it.
            lock (visiblePivots)
                visiblePivots.AddLast(pivot);
        }

        private void DrawPivots()
        {
            if (!Engine.Parameters.CalculatePivot || !Parameters.ShowPivot)
                return;
            // Both line settings must exist, since DrawPivot draws with one of them. This check
            // returns before the hover list is cleared.
            if (Parameters.LinePivotHigh == null || Parameters.LinePivotLow == null)
                return;

            lock (visiblePivots)
                visiblePivots.Clear();

            // Finished pivots are drawn first, then active ones.
            foreach (var pivot in Engine.Pivots)
                DrawPivot(pivot, true);
            foreach (var pivot in Engine.ActivePivots)
                DrawPivot(pivot, false);
        }

        private void DrawVolumeProfile()
        {
            if (!Engine.Parameters.CalculateVolumeProfile)
                return;

            if (!Parameters.ShowVolumeProfile)
                return;

            // Drawing is handed to the shared volume profile renderer, with the engine's volumes
            // and this indicator's settings.
            volumeProfileRenderer.Render(Helper, Parameters.VolumeProfileSettings, Engine.Volumes);
        }

        #endregion


        #region - Mouse -

        /// <summary>
        /// Updates the gaps and pivots under the mouse cursor
        /// </summary>
        /// <param name="args"></param>
        protected override void onMouseMove(MouseEventArgs args)
        {
            // The base handler runs first. The hit tests then use the visible lists from the last
            // draw pass, not a new draw.
            base.onMouseMove(args);

            var oldGapsUnderCursor = gapsUnderCursor;
            var oldPivotsUnderCursor = pivotsUnderCursor;
            gapsUnderCursor = GetGapsFromXY(Helper.MousePosition.X, Helper.MousePosition.Y);
            pivotsUnderCursor = PivotsFromXY(Helper.MousePosition.X, Helper.MousePosition.Y);

            // Asks for a refresh only when the hovered set changed, either in size or by gaining a
            // new item. For example, moving from {A} to {B} keeps the count the same, but Except
            // returns B, so the chart refreshes.
            if (oldGapsUnderCursor.Count != gapsUnderCursor.Count
                || oldPivotsUnderCursor.Count != pivotsUnderCursor.Count
                || gapsUnderCursor.Except(oldGapsUnderCursor).Count() > 0
                || pivotsUnderCursor.Except(oldPivotsUnderCursor).Count() > 0)
                CallRefresh();
        }

        #endregion
    }
}
