/*
 * Renders the market profile indicator's session layout and the interactive "Split" menu.
 * Per-session screen positions live in sessionPositions, with the cumulative session's positions
 * kept apart. The session and TPO slot under the cursor are shared state: onMenuOpenedEnabled
 * reads them to enable menu items, and onMenuClicked reads them to pass the target to engine split
 * and merge calls. Hot keys are registered for most of these actions. onCanvasDrawEngine uses WPF
 * to draw session start ticks and labels in the axis area below the chart panel, converting device
 * pixels to DIPs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Core.Render;
using EVDELIX.Indicator.MarketProfilePlus.Classes;
using EVDELIX.Indicator.MarketProfilePlus.Core;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using DrawingContext = System.Windows.Media.DrawingContext;
using MenuItemDef = EVDELIX.Gui.MenuItemDef;
using NTMenuItem = NinjaTrader.Gui.Tools.NTMenuItem;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using SharpDX.DirectWrite;
using SharpDX.Direct2D1;
using TextAlignment = SharpDX.DirectWrite.TextAlignment;
using Brush = SharpDX.Direct2D1.Brush;
using PathGeometry = SharpDX.Direct2D1.PathGeometry;
using FlowDirection = System.Windows.FlowDirection;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
    /// <summary>
    /// The Market Profile Plus renderer: factory/resource methods, menu system and rendering of market profile.
    /// </summary>
    internal partial class MarketProfilePlusRenderer : RendererBase<MarketProfilePlusEngine, MarketProfilePlusRendererParameters>
    {
        private readonly float minTpoWidth = 2;

        /// <summary>
        /// Positions of the cumulative session, which sits after all regular sessions; it is drawn
        /// only when ShowCumulativeSession is on, and Free releases it.
        /// </summary>
        private SessionPositions cumulativePositions;
        [Resource] private VolumeProfileRenderer volumeProfileRenderer;
        /// <summary>
        /// Indexed in step with Engine.Sessions: entry i is labelled from Engine.Sessions[i] when
        /// drawn, and null entries are skipped.
        /// </summary>
        private List<SessionPositions> sessionPositions;
        private List<int> visibleSessions;
        /// <summary>
        /// A value of -1 means nothing is under the cursor; a sessionUnderCursor equal to
        /// Engine.Sessions.Count denotes the cumulative session when menu items are enabled.
        /// </summary>
        private int sessionUnderCursor = -1, tpoSlotUnderCursor = -1;

        [DxResource] private TextFormat fontTpo;
        [DxResource] private TextFormat fontTpoBold;
        private float tpoWidth, tpoSpace, tpoHeight, totalTpoWidth;
        private float sizePoc;
        private bool drawLetters;
        private long maxSessionsVolume;
        private int firstVisibleSession, lastVisibleSession;
        [DxResource] private PathGeometry openMarkGeometry;
        /// <summary>
        /// Built in onCreateDxResources from the chart background colour, so it follows the
        /// background when device resources are recreated.
        /// </summary>
        [DxResource] private Brush dxSessionStartBrush;

        public MarketProfilePlusRenderer(MarketProfilePlusEngine engine, MarketProfilePlusRendererParameters parameters) : base(engine, parameters)
        {
            // Makes sure the lists exist before any menu or drawing code reads them.
            UpdateVisibleSessions();
        }

        /// <summary>
        /// Creates the session lists when missing: at construction and after Free has dropped them.
        /// </summary>
        private void UpdateVisibleSessions()
        {
            if (visibleSessions == null) visibleSessions = new List<int>();
            if (sessionPositions == null) sessionPositions = new List<SessionPositions>();
        }

        private void DrawDebugInfo()
        {
            // Drawing is skipped while no debug font is available.
            if (fontDebug == null) return;
            Helper.DrawText(new SharpDX.Vector2(Helper.Area.Left + 5f, Helper.Area.Top + 5f), string.Format("Sessions: {0}, TPO slots: {1}, session: {2}, slot: {3}",
                Engine.Sessions.Count, Engine.TpoSlots.Count, sessionUnderCursor, tpoSlotUnderCursor), fontDebug, dxBrushInverse);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void Free()
        {
            // Free nulls the lists rather than only clearing them, so onCanvasDrawEngine stops
            // after clearing the label area until they are recreated; base.Free runs last.
            visibleSessions?.Clear(); visibleSessions = null;
            // Free cumulative positions and session positions.
            Disposer.FreeObject<SessionPositions>(cumulativePositions, null); cumulativePositions = null;
            Disposer.FreeCollection(sessionPositions); sessionPositions = null;
            base.Free();
        }

        /// <summary>
        /// Creates the volume profile renderer if it does not exist yet.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onCreateResources()
        {
            base.onCreateResources();
            // The guard keeps an existing volume profile renderer when resources are created
            // again.
            if (volumeProfileRenderer == null)
                volumeProfileRenderer = new VolumeProfileRenderer();
        }

        /// <summary>
        /// Recreates all resources used by this renderer, which depend on the device context.
        /// </summary>
        /// <param name="target">The render target.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onCreateDxResources(RenderTarget target)
        {
            base.onCreateDxResources(target);
            // Requires the chart background to be a SolidColorBrush, because the cast throws for
            // any other brush type.
            dxSessionStartBrush = DrawingUtil.GetFrozenBrush(((SolidColorBrush)Helper.ChartControl.Properties.ChartBackground).Color, 50).ToDxBrush(target);
        }

        /// <summary>
        /// Handles mouse and context right click customizable menu creation.
        /// </summary>
        /// <param name="itemShow">The show item menu item</param>
        /// <returns>The list of customizable menu items headers.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override MenuItemDef[] onCreateMenuItems(MenuItemDef itemShow)
        {
            // The nameof keys used here are the same ones onMenuOpenedEnabled uses to set enabled
            // states and onMenuClicked switches on, so renaming one means renaming all three.
            var itemSplit = new MenuItemDef(nameof(Strings.Split), Strings.EVDELIX_MenuSplit_Description, false) { Items = new[]
            {
                new MenuItemDef(nameof(Strings.AddToStart), Strings.EVDELIX_MenuAddToStart_Description, false),
                new MenuItemDef(nameof(Strings.SplitHere), Strings.EVDELIX_MenuSplitHere_Description, false),
                new MenuItemDef(nameof(Strings.Delete), Strings.EVDELIX_MenuSplitDelete_Description, false),
                new MenuItemDef(nameof(Strings.ResetSplits), Strings.EVDELIX_MenuResetSplits_Description, false),
                new MenuItemDef(nameof(Strings.SplitAllDays), Strings.EVDELIX_MenuSplitAllDays_Description, false),
                new MenuItemDef(nameof(Strings.SplitAllMonths), Strings.EVDELIX_MenuSplitAllMonths_Description, false),
            } };
            return new[] { itemSplit };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onMenuOpenedEnabled(NTMenuItem sender, Dictionary<string, bool> values)
        {
            base.onMenuOpenedEnabled(sender, values);
            // && binds tighter than ||: the item is enabled for any real session, or for index
            // Sessions.Count when the cumulative session is shown and exists.
            values.Add(nameof(Strings.AddToStart), sessionUnderCursor >= 0 && sessionUnderCursor < Engine.Sessions.Count
                || Parameters.ShowCumulativeSession && Engine.CumulativeSession != null && sessionUnderCursor == Engine.Sessions.Count);
            // Splitting needs a valid session, a valid slot and a slot strictly after the
            // session's start slot. If a session starts at slot 4, the item is disabled with the
            // cursor on slot 4 and enabled on slot 5.
            values.Add(nameof(Strings.SplitHere), sessionUnderCursor >= 0 && sessionUnderCursor < Engine.Sessions.Count
                && tpoSlotUnderCursor >= 0 && tpoSlotUnderCursor < Engine.TpoSlots.Count
                && tpoSlotUnderCursor > Engine.Sessions[sessionUnderCursor].StartTpoSlotIndex);
            // Index 0 is excluded because the first session has no left neighbour to merge with.
            values.Add(nameof(Strings.Delete), sessionUnderCursor > 0 && sessionUnderCursor < Engine.Sessions.Count);
            // The last session (index Count-1) is excluded, matching the MergeWithRightSession
            // call in onMenuClicked. With 3 sessions, only indexes 0 and 1 enable it.
            values.Add(nameof(Strings.ResetSplits), sessionUnderCursor >= 0 && sessionUnderCursor < Engine.Sessions.Count - 1);
            values.Add(nameof(Strings.SplitAllDays), true);
            // Enabled only when at least one auto split time is configured.
            values.Add(nameof(Strings.SplitAllMonths), Engine.Parameters.AutoSplitTimes.Length > 0);
        }

        /// <summary>
        /// Handles mouse and context right click customizable menu 'Clicked' event
        /// </summary>
        /// <param name="sender">The sender.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onMenuClicked(NTMenuItem sender)
        {
            // A null sender or a non-string tag gives null, which matches no case, so nothing
            // happens.
            var menuName = sender?.Tag as string;

            switch (menuName)
            {
                case nameof(Strings.AddToStart):
                    // This item toggles the unwrapped layout of the session under the cursor;
                    // GetSessionOfIndex can return null for an index that matches no session.
                    var session = GetSessionOfIndex(sessionUnderCursor);
                    if (session != null) session.IsUnwrapped = !session.IsUnwrapped;
                    break;
                case nameof(Strings.SplitHere): Engine.SplitSession(sessionUnderCursor, tpoSlotUnderCursor, false); break;
                case nameof(Strings.Delete): Engine.MergeWithLeftSession(sessionUnderCursor); break;
                case nameof(Strings.SplitAllDays):
                    // With both indices at -1, every session-dependent item in onMenuOpenedEnabled
                    // evaluates to false until the cursor is tracked again.
                    sessionUnderCursor = -1;
                    tpoSlotUnderCursor = -1;
                    Engine.DefaultSessions();
                    break;
                // Reset merges the session under the cursor with the one to its right, which is
                // why the enabling rule excludes the last session.
                case nameof(Strings.ResetSplits): Engine.MergeWithRightSession(sessionUnderCursor); break;
                case nameof(Strings.SplitAllMonths): Engine.AutoSplitSessions(Engine.Parameters.AutoSplitTimes); break;
            }
        }

        /// <summary>
        /// Registers all hot keys of this renderer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onRegisterAllHotKeys()
        {
            base.onRegisterAllHotKeys();
            // Hot keys are registered for five actions; SplitAllMonths has no shortcut and is only
            // reachable through the menu.
            HotKeyBindingManager.Instance.AddOrUpdateHotKeyMenuAction(this, nameof(Strings.AddToStart), nameof(Strings.AddToStart_Shortcut), Strings.AddToStart_Hint, null);
            HotKeyBindingManager.Instance.AddOrUpdateHotKeyMenuAction(this, nameof(Strings.SplitHere), nameof(Strings.SplitHere_Shortcut), Strings.SplitHere_Hint, null);

            HotKeyBindingManager.Instance.AddOrUpdateHotKeyMenuAction(this, nameof(Strings.Delete), nameof(Strings.Delete_Shortcut), Strings.Delete_Hint, null);
            HotKeyBindingManager.Instance.AddOrUpdateHotKeyMenuAction(this, nameof(Strings.ResetSplits), nameof(Strings.ResetSplits_Shortcut), Strings.ResetSplits_Hint, null);
            HotKeyBindingManager.Instance.AddOrUpdateHotKeyMenuAction(this, nameof(Strings.SplitAllDays), nameof(Strings.SplitAllDays_Shortcut), Strings.SplitAllDays_Hint, null);
        }

        /// <summary>
        /// Called when this player/indicator is terminated.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onStop()
        {
            base.onStop();
            // Unlike Free, this leaves both lists assigned, so later draw and menu code still
            // finds non-null lists.
            visibleSessions?.Clear();

            Disposer.FreeCollection(sessionPositions);
        }

        /// <summary>
        /// Draws the session start marks and the session labels in the area below the chart panel.
        /// </summary>
        /// <param name="drawingContext">The drawing context to be used for custom WPF rendering.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onCanvasDrawEngine(DrawingContext drawingContext)
        {
            base.onCanvasDrawEngine(drawingContext);
            if (!Parameters.ShowSessionLines) return;

            // Chart positions are in device pixels and WPF draws in DIPs, so positions are divided
            // by this factor. At 150% scaling (zoom 1.5), a StartX of 301 gives (301 - 1) / 1.5 =
            // 200.
            var zoom = VisualTreeHelper.GetDpi(Helper.ChartControl).PixelsPerDip;
            var xL = Helper.ChartPanel.X / zoom;
            var canvasSize = CanvasRenderElement.RenderSize;
            // The label strip begins 3 DIPs below the bottom of the render canvas.
            var y = canvasSize.Height + 3d;
            var width = Helper.ChartControl.ActualWidth;
            var height = Helper.ChartControl.AxisXHeight / zoom;
            var xR = xL + width;
            var properties = Helper.ChartControl.Properties;
            var font = properties.LabelFont;

            // Clear the label area
            drawingContext.DrawRectangle(properties.ChartBackground, null, new Rect(xL, y, width, height));
            // The clear happens before this check, so old labels are wiped even when no positions
            // exist.
            if (sessionPositions == null) return;

            // Draw the session positions points and text on the chart
            var pen = new Pen(properties.AxisPen.Brush, properties.AxisPen.Width);
            // Bounding by both counts keeps the Engine.Sessions[i] lookup in range if the two
            // lists differ in length.
            for (int i = 0; i < sessionPositions.Count && i < Engine.Sessions.Count; i++)
                if (sessionPositions[i] != null)
                {
                    // The tick sits one pixel left of the session's start before conversion to
                    // DIPs.
                    var x = (sessionPositions[i].StartX - 1f) / zoom;
                    // Only the tick is limited to the visible span [xL, xR]; the label below is
                    // drawn for every non-null session.
                    if (x >= xL && x <= xR)
                        drawingContext.DrawLine(pen, new Point(x, y), new Point(x, y + 5d / zoom));

                    var text = GetSessionLabel(Engine.Sessions[i]);
                    // The label is measured in device pixels through DirectWrite and centred on
                    // the tick. For a width of 40 at zoom 1, it starts (40 / 2 + 1) = 21 DIPs left
                    // of x and 10 DIPs below y.
                    var textSize = Helper.GetTextSize(text, font.ToDirectWriteTextFormat());
                    drawingContext.DrawText(new FormattedText(text, CultureInfo.InstalledUICulture, FlowDirection.LeftToRight,
                        new Typeface(font.Family.Source), font.Size / zoom, properties.AxisPen.Brush, zoom), new Point(x - (textSize.Width / 2f + 1f) / zoom, y + 10d / zoom));
                }

            // Draw the cumulative session mark and text on the chart
            if (Parameters.ShowCumulativeSession && cumulativePositions != null)
            {
                // The cumulative session's mark uses the same offset, visibility test and label
                // placement as the regular sessions.
                var x = (cumulativePositions.StartX - 1f) / zoom;
                if (x >= xL && x <= xR)
                    drawingContext.DrawLine(pen, new Point(x, y), new Point(x, y + 5d / zoom));

                // The label comes from the engine's cumulative session rather than from an entry
                // of Engine.Sessions.
                var text = GetSessionLabel(Engine.CumulativeSession);
                var textSize = Helper.GetTextSize(text, font.ToDirectWriteTextFormat());
                drawingContext.DrawText(new FormattedText(text, CultureInfo.InstalledUICulture, FlowDirection.LeftToRight,
                    new Typeface(font.Family.Source), font.Size / zoom, properties.AxisPen.Brush, zoom), new Point(x - (textSize.Width / 2f + 1f) / zoom, y + 10d / zoom));
            }
        }
    }
}
