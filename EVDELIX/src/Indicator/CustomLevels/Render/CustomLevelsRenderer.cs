/*
 * Draws user-defined price levels on a chart and lets the user create, edit, move and remove them
 * with the mouse, the context menu and a hotkey. Each frame, onDrawEngine keeps the engine's
 * levels whose zone overlaps the visible price range and whose file is switched on, then finds
 * those near the cursor. It hands each level to DrawLevel, which picks the drawing by level type,
 * with DrawBasicLevel doing the pixel work. Moving state lives in the shared CustomLevelManager
 * singleton, so every handler first checks that the moving level belongs to this engine. One
 * editor window at a time is tracked in a field, and its close result is passed back to the
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.CustomLevel;
using EVDELIX.Core.License;
using EVDELIX.Core.Render;
using EVDELIX.Drawing;
using EVDELIX.Gui;
using EVDELIX.Gui.CustomLevel;
using EVDELIX.Indicator.CustomLevels.Core;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using NinjaTrader.Core;
using NinjaTrader.Gui.Tools;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using Brush = SharpDX.Direct2D1.Brush;
using LineDashStyle = EVDELIX.Drawing.LineDashStyle;
using Point = System.Windows.Point;

namespace EVDELIX.Indicator.CustomLevels.Render {

    /// <summary>
    /// Custom levels renderer
    /// </summary>
    internal class CustomLevelsRenderer : RendererBase<CustomLevelsEngine, CustomLevelsRendererParameters> {

        /// <summary>
        /// Maps each levels file name to whether its levels are drawn. A file missing from the map
        /// is hidden by GetVisibleCustomLevels until OnEngineLevelsReloadedHandler or a menu click
        /// adds it.
        /// </summary>
        private Dictionary<string, bool> enabledFiles = new Dictionary<string, bool>();
        /// <summary>
        /// Set by the add/edit menu item or hotkey. While set, each frame draws a dotted preview
        /// level at the mouse price. A single left click places it and clears the flag, and so does
        /// Escape.
        /// </summary>
        private bool isInLevelCreateMode;
        /// <summary>
        /// The editor window that is open, if any. While it is non-null, SwitchToCreateLevelMode,
        /// CreateNewLevel and EditLevel all return early, so at most one editor is open per
        /// renderer.
        /// </summary>
        private CustomLevelWindow customLevelWindow;

        #region Resources

        /// <summary>
        /// Created once in onCreateResources and used to measure and draw level captions.
        /// </summary>
        [Resource] private TextFormat fontCustomLevel;
        [Resource] private TextFormat fontMovingLevel;
        /// <summary>
        /// Background fill of the box that DrawMovingLevelInfo draws. It is rebuilt for each render
        /// target in onCreateDxResources.
        /// </summary>
        [DxResource] private Brush dxBrushMovingLevel;

        #endregion

        public CustomLevelsRenderer(CustomLevelsEngine engine, CustomLevelsRendererParameters parameters) : base(engine, parameters) {
        }

        #region Events and Overrides

        /// <summary>
        /// A new array is built on each access. This renderer takes part only in the indicator and
        /// messages passes.
        /// </summary>
        protected override RenderingChainPart[] RenderingChain => new[] {
            RenderingChainPart.Indicator,
            RenderingChainPart.Messages
        };

        /// <summary>
        /// Clears and drops the file visibility map before the base class frees its own state.
        /// </summary>
        internal override void Free() {
            if (enabledFiles != null) {
                enabledFiles.Clear();
            }
            enabledFiles = null;
            base.Free();
        }

        /// <summary>
        /// The null checks make the fonts survive repeated resource cycles, with size 11 for
        /// captions and 10 for the moving-level box. The LevelsReloaded subscription is added on
        /// every call, so it must stay paired with the removal in onReleaseResources or the handler
        /// would fire more than once per reload.
        /// </summary>
        protected override void onCreateResources() {
            base.onCreateResources();
            if (fontCustomLevel == null) {
                fontCustomLevel = new TextFormat(
                        NinjaTrader.Core.Globals.DirectWriteFactory, Constants.FontFamilyName, 11
                );
            }
            if (fontMovingLevel == null) {
                fontMovingLevel = new TextFormat(
                        NinjaTrader.Core.Globals.DirectWriteFactory, Constants.FontFamilyName, 10
                );
            }
            Engine.LevelsReloaded += OnEngineLevelsReloadedHandler;
        }

        protected override void onReleaseResources() {
            Engine.LevelsReloaded -= OnEngineLevelsReloadedHandler;
            base.onReleaseResources();
        }

        protected override void onCreateDxResources(RenderTarget target) {
            base.onCreateDxResources(target);
            dxBrushMovingLevel = Brushes.Yellow.ToDxBrush(target, 15);
        }

        /// <summary>
        /// Builds three top-level entries: the given show menu with five toggles appended, a
        /// dynamic per-file list filled in onMenuGenerateDynamicItems, and a remove entry that
        /// holds the add/edit and remove-all-matching items.
        /// </summary>
        protected override MenuItemDef[] onCreateMenuItems(MenuItemDef itemShow) {
            itemShow.Items.AddValues(
                    new MenuItemDef(Res.CustomLevelsMenuItemShowSyroVexLevelsHeader, Res.CustomLevelsMenuItemShowSyroVexLevelsDescription),
                    new MenuItemDef(Res.CustomLevelsMenuItemShowChartLevelsHeader, Res.CustomLevelsMenuItemShowChartLevelsDescription),
                    new MenuItemDef(Res.CustomLevelsMenuItemShowAllLinkedChartLevelsHeader, Res.CustomLevelsMenuItemShowAllLinkedChartLevelsDescription),
                    new MenuItemDef(Res.CustomLevelsMenuItemShowChartLevelsUnderCursorHeader, Res.CustomLevelsMenuItemShowChartLevelsUnderCursorDescription),
                    new MenuItemDef(Res.CustomLevelsMenuItemShowActiveAlertsUnderCursorHeader, Res.CustomLevelsMenuItemShowActiveAlertsUnderCursorDescription)
            );
            var itemCustomLevels = new MenuItemDef(Res.CustomLevelsMenuItemShowCustomLevelsHeader, Res.CustomLevelsMenuItemShowCustomLevelsDescription, false) {
                    IsDynamic = true
            };
            var itemRemoveLevel = new MenuItemDef(Res.CustomLevelsMenuItemRemoveLevelHeader, Res.CustomLevelsMenuItemRemoveLevelDescription, false, new[] {
                    new MenuItemDef(Res.CustomLevelsMenuItemAddOrEditLevelHeader, Res.CustomLevelsMenuItemAddOrEditLevelDescription, false),
                    new MenuItemDef(Res.CustomLevelsMenuItemRemoveLevelAllMatchingToTemplateHeader, Res.CustomLevelsMenuItemRemoveLevelAllMatchingToTemplateDescription, false)
            });
            return new[] {
                    itemShow,
                    itemCustomLevels,
                    itemRemoveLevel
            };
        }

        /// <summary>
        /// Sets the enabled state of the items that depend on a license. The linked-level toggles
        /// need chart levels shown and the custom levels license. The under-cursor toggle is also
        /// disabled while all linked levels are shown, because that mode already draws every linked
        /// level.
        /// </summary>
        protected override void onMenuOpenedEnabled(NTMenuItem sender, Dictionary<string, bool> values) {
            var hasEditLicense = HasCustomLevelsLicense();
            var hasSyroVexLicense = HasSyroVexLicense();
            values.Add(Res.CustomLevelsMenuItemShowSyroVexLevelsHeader, hasSyroVexLicense);
            values.Add(Res.CustomLevelsMenuItemShowAllLinkedChartLevelsHeader, Parameters.ShowChartLevels && hasEditLicense);
            values.Add(Res.CustomLevelsMenuItemShowChartLevelsUnderCursorHeader, Parameters.ShowChartLevels && !Parameters.ShowAllLinkedLevels && hasEditLicense);
            values.Add(Res.CustomLevelsMenuItemAddOrEditLevelHeader, hasEditLicense);
        }

        /// <summary>
        /// Only the custom levels files item gets dynamic children, one per file name reported by
        /// the engine, and each child uses the file name as both its header and its value.
        /// </summary>
        protected override void onMenuGenerateDynamicItems(NTMenuItem sender) {
            if (sender == null || sender.Tag == null) {
                return;
            }
            base.onMenuGenerateDynamicItems(sender);
            var tag = sender.Tag as string;
            if (tag == Res.CustomLevelsMenuItemShowCustomLevelsHeader) {
                MenuUtil.CreateDynamicMenuItemsFromCollection(
                        sender,
                        MenuDef,
                        this.GetType().Name,
                        Engine.CustomLevelsFiles,
                        true,
                        (fileName) => fileName.ToString(),
                        (fileName) => fileName.ToString()
                );
            }
        }

        /// <summary>
        /// Per-file checked states use the key "header + file name". onMenuClicked recovers the
        /// file name by removing the header text from the tag, so these keys have to keep the same
        /// form.
        /// </summary>
        protected override void onMenuOpenedChecked(NTMenuItem sender, Dictionary<string, bool> values) {
            base.onMenuOpenedChecked(sender, values);
            values.Add(Res.CustomLevelsMenuItemShowChartLevelsHeader, Parameters.ShowChartLevels);
            values.Add(Res.CustomLevelsMenuItemShowSyroVexLevelsHeader, Parameters.ShowSyroVexLevels);
            values.Add(Res.CustomLevelsMenuItemShowAllLinkedChartLevelsHeader, Parameters.ShowAllLinkedLevels);
            values.Add(Res.CustomLevelsMenuItemShowChartLevelsUnderCursorHeader, Parameters.ShowLinkedLevelsForLevelUnderCursor);
            values.Add(Res.CustomLevelsMenuItemShowActiveAlertsUnderCursorHeader, Parameters.ShowActiveAlertsForLevelUnderCursor);
            foreach (var key in enabledFiles.Keys) {
                values.Add(Res.CustomLevelsMenuItemShowCustomLevelsHeader + key, enabledFiles[key]);
            }
        }

        /// <summary>
        /// Static toggles write straight into Parameters from the item's new checked state. The
        /// file check below runs after the chain of toggles rather than as one more branch of it,
        /// so any tag that begins with the custom levels header updates the file map.
        /// </summary>
        protected override void onMenuClicked(NTMenuItem sender) {
            if (sender == null || sender.Tag == null) {
                return;
            }
            var tag = sender.Tag as string;
            if (tag == Res.CustomLevelsMenuItemShowSyroVexLevelsHeader) { //Switch mode showing syrovex levels
                Parameters.ShowSyroVexLevels = sender.IsChecked;
            } else if (tag == Res.CustomLevelsMenuItemShowChartLevelsHeader) { //Switch mode showing chart levels
                Parameters.ShowChartLevels = sender.IsChecked;
            } else if (tag == Res.CustomLevelsMenuItemShowAllLinkedChartLevelsHeader) { //Switch mode showing linked levels
                Parameters.ShowAllLinkedLevels = sender.IsChecked;
            } else if (tag == Res.CustomLevelsMenuItemShowChartLevelsUnderCursorHeader) { //Switch mode showing levels under cursor
                Parameters.ShowLinkedLevelsForLevelUnderCursor = sender.IsChecked;
            } else if (tag == Res.CustomLevelsMenuItemShowActiveAlertsUnderCursorHeader) { //Switch mode showing active alerts under cursor
                Parameters.ShowActiveAlertsForLevelUnderCursor = sender.IsChecked;
            } else if (tag == Res.CustomLevelsMenuItemAddOrEditLevelHeader) {
                SwitchToCreateLevelMode();
            } else if (tag == Res.CustomLevelsMenuItemRemoveLevelAllMatchingToTemplateHeader) {
                CustomLevelManager.Instance.LoadAllLevelsFromXml(Constants.CustomLevelsFileName);
            }
            if (tag.StartsWith(Res.CustomLevelsMenuItemShowCustomLevelsHeader)) {
                // Example: a tag made of the header followed by "levels.xml" gives the file name
                // "levels.xml", which is then stored with the item's checked state.
                var file = tag.Replace(Res.CustomLevelsMenuItemShowCustomLevelsHeader, "");
                enabledFiles.AddOrUpdate(file, sender.IsChecked);
            }
        }

        /// <summary>
        /// Binds the add/edit hotkey to the add/edit menu action. onPropertyChangedHandler repeats
        /// this binding when the hotkey property changes.
        /// </summary>
        protected override void onRegisterAllHotKeys() {
            base.onRegisterAllHotKeys();
            HotKeyBindingManager.Instance.AddOrUpdateHotKeyMenuAction(
                    this,
                    Res.CustomLevelsMenuItemAddOrEditLevelHeader,
                    Res.CustomLevelsMenuItemShowLevelsUnderCursorName,
                    Parameters.AddEditLevelHotKey,
                    null
            );
        }

        /// <summary>
        /// On stop, a level that this engine owns is taken out of moving state, and any open editor
        /// is closed and forgotten, so nothing outlives the renderer.
        /// </summary>
        protected override void onStop() {
            base.onStop();
            if (Engine.CustomLevels.Contains(CustomLevelManager.Instance.MovingLevel)) {
                CustomLevelManager.Instance.MovingLevel.CancelMoving();
            }
            if (customLevelWindow != null) {
                customLevelWindow.Close();
            }
            customLevelWindow = null;
        }

        /// <summary>
        /// Each frame follows the same order: filter the visible levels, find the ones near the
        /// cursor, draw each inside its own time span, draw the create-mode preview, and finally
        /// draw the moving-level info box on top.
        /// </summary>
        protected override void onDrawEngine() {
            base.onDrawEngine();
            //Get visible levels
            var visibleCustomLevels = GetVisibleCustomLevels(Engine.CustomLevels);
            //Get levels under cursor
            var levelsUnderCursor = GetAllLevelsUnderCursor(visibleCustomLevels);
            foreach (var level in visibleCustomLevels) {
                // Every level starts from the full drawing area. DateTime.MinValue as a start time
                // and DateTime.MaxValue as an end time mean the level is unbounded on that side.
                var rect = new Rectangle(Helper.TotalArea);
                var levelStartDate = level.GetStartTime();
                var levelEndDate = level.GetEndTime();
                //Left bound setting
                if (levelStartDate != DateTime.MinValue) {
                    rect.Left = Math.Max(rect.Left, Helper.GetXPos(levelStartDate));
                }
                //Right bound setting
                if (levelEndDate != DateTime.MaxValue && !(level is SyroVexLevel)) {
                    // SyroVex levels are never clipped on the right. A chart level is cut only
                    // when its end bar is before the last visible bar or its end time is before
                    // the last bar's time. The extra half bar width makes the line reach the end
                    // bar's right edge: with its x at 400 and a bar width of 8, the right bound
                    // becomes min(right, 404).
                    var endBar = Engine.Bars.GetBarIndexFromTime(levelEndDate);
                    if (endBar < Helper.LastVisibleBar || levelEndDate < Engine.Bars.LastBar.Time) {
                        rect.Right = (int)Math.Min(rect.Right, Helper.GetXPos(endBar) + Helper.BarWidth / 2f);
                    }
                }
                DrawLevel(level, levelsUnderCursor, rect);
            }
            if (isInLevelCreateMode) {
                // The preview is a throwaway ChartLevel that is never added to the manager.
                // DrawLevel skips chart levels while ShowChartLevels is off, so the preview is
                // only visible with that switch on.
                var levelContent = new ChartLevel();
                levelContent.Guid = Guid.NewGuid();
                levelContent.Price = Helper.GetPrice(Helper.MousePosition.Y);
                levelContent.Caption = new CustomLevelCaption("", CustomLevelCaptionPosition.Right);
                var line = new LineSettings();
                line.DashStyle = LineDashStyle.Dot;
                levelContent.Line = line;
                DrawLevel(levelContent, levelsUnderCursor, Helper.TotalArea);
            }
            //Draw another info about active (moving) level
            DrawMovingLevelInfo();
        }

        #endregion

        #region Private

        /// <summary>
        /// Picks the drawing by level type. Any type other than SyroVex and Chart draws nothing. A
        /// chart level's linked levels are drawn only when it uses advanced features and either all
        /// linked levels are shown or this level is under the cursor with the under-cursor option
        /// on.
        /// </summary>
        private void DrawLevel(CustomLevelBase level, BasicCustomLevel[] levelsUnderCursor, Rectangle area) {
            if (level == null || !IsValid || area == null || !area.IsValid || levelsUnderCursor == null) {
                return;
            }
            var isUnderCursor = levelsUnderCursor.Contains(level);
            // SyroVex levels are drawn regardless of the chart-levels switch but need their own
            // license.
            if (level.Type == LevelType.SyroVex) {
                if (Parameters.ShowSyroVexLevels && HasSyroVexLicense()) {
                    DrawBasicLevel((SyroVexLevel)level, isUnderCursor, area);
                }
                return;
            }
            if (level.Type != LevelType.Chart || !Parameters.ShowChartLevels) {
                return;
            }
            var chartLevel = (ChartLevel)level;
            DrawBasicLevel(chartLevel, isUnderCursor, area);
            if (!chartLevel.UseAdvancedFeatures) {
                return;
            }
            if (!Parameters.ShowAllLinkedLevels && !(Parameters.ShowLinkedLevelsForLevelUnderCursor && isUnderCursor)) {
                return;
            }
            foreach (var linkedLevel in chartLevel.LinkedLevels) {
                // Each linked level is tested against the cursor list on its own, so it is
                // highlighted only when it lies near the cursor itself.
                DrawBasicLevel(linkedLevel, levelsUnderCursor.Contains(linkedLevel), area);
            }
        }

        /// <summary>
        /// Draws one level: an optional zone fill, the caption, the line (split or shortened around
        /// the caption) and, for the level under the cursor, markers for its enabled alerts. It
        /// returns early when the whole zone lies outside the visible price range.
        /// </summary>
        private void DrawBasicLevel(BasicCustomLevel level, bool isUnderCursor, Rectangle area) {
            if (level == null || !IsValid || area == null || !area.IsValid) {
                return;
            }
            // The zone reaches ZoneRangeLower ticks below and ZoneRangeUpper ticks above the
            // price. Example: price 100, tick size 0.25, lower 4 and upper 2 give a zone from 99
            // to 100.5, which is skipped when the visible minimum is 100.6.
            var lowerPrice = Engine.InstrumentPrice.AddTicks(level.Price, -level.ZoneRangeLower);
            var upperPrice = Engine.InstrumentPrice.AddTicks(level.Price, level.ZoneRangeUpper);
            if (upperPrice.Price < Helper.Min || lowerPrice.Price > Helper.Max) {
                return;
            }
            // Half the line width, truncated, keeps captions placed above or below from touching a
            // thick line. A width of 3 gives an offset of 1.
            int offset = (int)(level.Line.Width / 2f);
            var yPos      = Helper.GetYPos(level.Price);
            var bottomPos = Helper.GetYPos(lowerPrice.Price);
            var topPos    = Helper.GetYPos(upperPrice.Price);
            // An asterisk after the caption marks a level with its own alert enabled. The caption
            // size measured here drives every x and y anchor below.
            var text = string.Format("{0}{1}", level.GetLevelCaption(Engine), level.HasOwnAlertEnabled ? " *" : "");
            var captionSize = Helper.GetTextSize(text, fontCustomLevel);
            var leftXPos   = area.Left + 1;
            // Example: area Left 10, Width 500 and a caption 60 px wide give a centered x of 10 +
            // 250 - 30 = 230. The right anchor leaves 1 px between the caption and the area's
            // right edge.
            var centerXPos = (int)(area.Left + area.Width / 2 - captionSize.Width / 2f);
            var rightXPos  = (int)(area.Right - captionSize.Width - 1f);
            var aboveYPos  = yPos - (int)captionSize.Height - offset;
            var centerYPos = yPos - (int)(captionSize.Height / 2f) - offset;
            var belowYPos  = yPos + offset;
            var linesLeftBottom = new SharpDX.Vector2(area.Left, yPos);
            var linesRightTop = new SharpDX.Vector2(area.Right, yPos);
            var captionTextLeftBottom = default(SharpDX.Vector2);
            // For the Left and Right positions the line is shortened so that it stops 2 px before
            // the caption. For Center it is split in two further down. Any other position leaves
            // the line spanning the full area.
            switch (level.Caption.Position) {
                case CustomLevelCaptionPosition.CenterAbove:
                    captionTextLeftBottom = new SharpDX.Vector2(centerXPos, aboveYPos);
                    break;
                case CustomLevelCaptionPosition.CenterBelow:
                    captionTextLeftBottom = new SharpDX.Vector2(centerXPos, belowYPos);
                    break;
                case CustomLevelCaptionPosition.Center:
                    captionTextLeftBottom = new SharpDX.Vector2(centerXPos, centerYPos);
                    break;
                case CustomLevelCaptionPosition.LeftAbove:
                    captionTextLeftBottom = new SharpDX.Vector2(leftXPos, aboveYPos);
                    break;
                case CustomLevelCaptionPosition.LeftBelow:
                    captionTextLeftBottom = new SharpDX.Vector2(leftXPos, belowYPos);
                    break;
                case CustomLevelCaptionPosition.Left:
                    captionTextLeftBottom = new SharpDX.Vector2(leftXPos, centerYPos);
                    //Line starts after caption
                    linesLeftBottom.X = captionTextLeftBottom.X + captionSize.Width + 2f;
                    break;
                case CustomLevelCaptionPosition.RightAbove:
                    captionTextLeftBottom = new SharpDX.Vector2(rightXPos, aboveYPos);
                    break;
                case CustomLevelCaptionPosition.RightBelow:
                    captionTextLeftBottom = new SharpDX.Vector2(rightXPos, belowYPos);
                    break;
                case CustomLevelCaptionPosition.Right:
                    captionTextLeftBottom = new SharpDX.Vector2(rightXPos, centerYPos);
                    //Line ends before caption
                    linesRightTop.X = captionTextLeftBottom.X - 2f;
                    break;
            }
            // Right edge of the caption plus a 2 px gap. The Center case uses it as the start of
            // the second line segment.
            var captionTextRightTop = new SharpDX.Vector2(captionTextLeftBottom.X + captionSize.Width + 2f, captionTextLeftBottom.Y);
            using (var dxBrushLevelColor = level.Line.Color.ToDxBrush(Helper.RenderTarget, 0)) {
                // The zone fill runs from the upper price's y to the lower price's y, since screen
                // y grows downward. The +1 covers both edge pixels. The brushes are disposed after
                // each level, so a color change takes effect in the next frame.
                if (level.UseAdvancedFeatures && level.IsZone) {
                    using (var dxBrushLevelZone = level.Line.Color.ToDxBrush(Helper.RenderTarget, 75)) {
                        Helper.FillRectangle(new SharpDX.RectangleF(
                            area.Left,
                            topPos,
                            area.Width,
                            bottomPos - topPos + 1
                        ), dxBrushLevelZone, null);
                    }
                }
                Helper.DrawText(captionTextLeftBottom, text, fontCustomLevel, dxBrushLevelColor, dxBrushBackground);
                if (level.Caption.Position != CustomLevelCaptionPosition.Center) {
                    Helper.DrawLine(linesLeftBottom, linesRightTop, dxBrushLevelColor, level.Line.Width, level.Line.DashStyle);
                } else {
                    // Center caption: one segment from the left edge to 2 px before the text, and
                    // another from 2 px after the text to the right edge, so the text sits in a
                    // gap of the line.
                    Helper.DrawLine(linesLeftBottom, new SharpDX.Vector2(captionTextLeftBottom.X - 2f, linesLeftBottom.Y), dxBrushLevelColor, level.Line.Width, level.Line.DashStyle);
                    Helper.DrawLine(new SharpDX.Vector2(captionTextRightTop.X, linesRightTop.Y), linesRightTop, dxBrushLevelColor, level.Line.Width, level.Line.DashStyle);
                }
            }
            // Alert markers are drawn only for the level under the cursor, only when it has its
            // own alert enabled, and only when the option to show active alerts is on.
            if (!level.HasOwnAlertEnabled || !Parameters.ShowActiveAlertsForLevelUnderCursor || !isUnderCursor) {
                return;
            }
            using (var dxBrushLevelAlert = level.Line.Color.ToDxBrush(Helper.RenderTarget, 40)) {
                using (var dxBrushLevelZoneAlert = level.Line.Color.ToDxBrush(Helper.RenderTarget, 80)) {
                    foreach (var alert in level.Alerts) {
                        if (!alert.IsEnabled) {
                            continue;
                        }
                        var alertTopPos = Helper.GetYPos(alert.ZonePriceUpper);
                        var alertBottomPos = Helper.GetYPos(alert.ZonePriceLower);
                        var alertRightPos = area.Right;
                        // Each enabled alert gets a 100 px marker anchored to the area's right
                        // edge. Its left side is clamped to the area's left edge when the area is
                        // narrower than that. A zone alert on an advanced level is filled, and any
                        // other alert is a dotted line at its upper price.
                        var alertLeftPos = Math.Max(area.Left, alertRightPos - 100);
                        if (level.UseAdvancedFeatures && alert.IsZone) {
                            Helper.FillRectangle(new SharpDX.RectangleF(
                                alertLeftPos,
                                alertTopPos,
                                100f,
                                alertBottomPos - alertTopPos + 1
                            ), dxBrushLevelZoneAlert, null);
                        } else {
                            Helper.DrawLine(alertLeftPos, alertTopPos, alertRightPos, alertTopPos, dxBrushLevelAlert, 1f, LineDashStyle.Dot);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a yellow info box for a level that is moving, but only when that level belongs to
        /// this engine. Another chart's moving level is ignored here.
        /// </summary>
        private void DrawMovingLevelInfo() {
            var levelUnderCursor = CustomLevelManager.Instance.MovingLevel;
            if (levelUnderCursor == null) {
                return;
            }
            if (!Engine.CustomLevels.Contains(levelUnderCursor)) {
                return;
            }
            if (!levelUnderCursor.IsMoving) {
                return;
            }
            var movingLevelInfo = string.Format(
                    "KNOCKED OUT",
                    Engine.InstrumentPrice.FormatPrice(levelUnderCursor.Price, true),
                    levelUnderCursor.GetLevelCaption(Engine),
                    levelUnderCursor.Instrument
            );
            var captionSize = Helper.GetTextSize(movingLevelInfo, fontMovingLevel);
            var y = Helper.GetYPos(levelUnderCursor.Price);
            // The box follows the cursor horizontally but stays at least 8 px from both edges.
            // Example: right edge 800, text 120 px wide, cursor at 750 gives min(672, 750) = 672,
            // and then max(8, 672) = 672. Vertically it is centered on the level's price line.
            var left = Math.Max(8f, Math.Min(Helper.TotalArea.RightF - captionSize.Width - 8f, (float)Helper.MouseCursorPosition.X));
            var top = (int)(y - captionSize.Height / 2f - 1f);
            var rectangle = new SharpDX.RectangleF(
                left,
                top,
                (int)(captionSize.Width + 4f),
                (int)(captionSize.Height + 4f)
            );
            Helper.FillRectangleWithBorder(rectangle, dxBrushMovingLevel, dxBrushBlack, null);
            Helper.DrawText(
                    new SharpDX.Vector2(left + 1f, top + 1f),
                    movingLevelInfo,
                    fontMovingLevel,
                    dxBrushBlack,
                    null
            );
        }

        #endregion

        /// <summary>
        /// Files already in the map keep the user's choice. Only files new to this renderer are
        /// added, shown or hidden according to AutoShowNewFileLevels.
        /// </summary>
        private void OnEngineLevelsReloadedHandler() {
            var newFiles = Engine.CustomLevelsFiles.Where(key => !enabledFiles.ContainsKey(key));
            foreach (var key in newFiles) {
                enabledFiles.Add(key, Parameters.AutoShowNewFileLevels);
            }
        }

        #region mouse

        /// <summary>
        /// Keeps a level only when it is non-null, has a positive price, has a zone overlapping the
        /// visible price range and comes from a file switched on in the map. An empty input gives
        /// an empty array.
        /// </summary>
        private CustomLevelBase[] GetVisibleCustomLevels(IEnumerable<CustomLevelBase> levels) {
            if (Helper == null || levels == null || levels.Count() == 0) {
                return new CustomLevelBase[0];
            }
            var filteredLevels = levels
                .Where(level =>
                        level != null
                        && level.Price > 0
                        && level.ZonePriceHigh >= Helper.Min
                        && level.ZonePriceLow <= Helper.Max
                        && enabledFiles.ContainsKey(level.FileName)
                        && enabledFiles[level.FileName]
                );
            return filteredLevels.ToArray();
        }

        /// <summary>
        /// Collects levels whose price line lies within CustomLevelTolerance pixels of the mouse y,
        /// using AddUnique to drop duplicates. Linked levels of advanced chart levels are tested
        /// only while all linked levels are shown. The result keeps input order with linked levels
        /// after their parent, and callers act on the first entry.
        /// </summary>
        private BasicCustomLevel[] GetAllLevelsUnderMousePosition(Point mousePosition, IEnumerable<CustomLevelBase> levels) {
            if (Helper == null || levels == null || levels.Count() == 0) {
                return new BasicCustomLevel[0];
            }
            List<BasicCustomLevel> underCursorLevels = new List<BasicCustomLevel>();
            foreach (var level in levels) {
                if (Math.Abs(Helper.GetYPos(level.Price) - mousePosition.Y) <= Constants.CustomLevelTolerance) {
                    underCursorLevels.AddUnique(level);
                }
                if (level.Type == LevelType.Chart && level.UseAdvancedFeatures && Parameters.ShowAllLinkedLevels) {
                    var possibleCustomLevels = ((ChartLevel)level).LinkedLevels;
                    foreach (var l in possibleCustomLevels) {
                        if (Math.Abs(Helper.GetYPos(l.Price) - mousePosition.Y) <= Constants.CustomLevelTolerance) {
                            underCursorLevels.AddUnique(l);
                        }
                    }
                }
            }
            return underCursorLevels.ToArray();
        }

        private BasicCustomLevel[] GetAllLevelsUnderCursor(IEnumerable<CustomLevelBase> levels) {
            return GetAllLevelsUnderMousePosition(Helper.MousePosition, levels);
        }

        /// <summary>
        /// Enters preview mode only with the custom levels license, with no editor open and with no
        /// level moving anywhere, since the shared moving level would otherwise take the next
        /// click.
        /// </summary>
        private void SwitchToCreateLevelMode() {
            if (!HasCustomLevelsLicense()) {
                return;
            }
            if (customLevelWindow != null) {
                return;
            }
            if (CustomLevelManager.Instance.MovingLevel != null) {
                return;
            }
            isInLevelCreateMode = true;
        }

        /// <summary>
        /// With nothing near the cursor a new chart level is created at the cursor price. Otherwise
        /// the first level found is opened for editing.
        /// </summary>
        private void AddOrEditLevelUnderCursor() {
            var levelUnderCursor = GetAllLevelsUnderCursor(GetVisibleCustomLevels(Engine.CustomLevels));
            if (levelUnderCursor.Length == 0) {
                //Create new custom level
                CreateNewLevel(Helper.GetPrice(Helper.MousePosition.Y));
            } else {
                //Edit level
                EditLevel(levelUnderCursor[0]);
            }
        }

        /// <summary>
        /// The new level is added to the manager before the editor opens, so the editor works on a
        /// level that is already registered. Zone ranges come from the global settings, and the
        /// line is solid with width 2.
        /// </summary>
        private void CreateNewLevel(double price) {
            if (customLevelWindow != null) {
                return;
            }
            if (!HasCustomLevelsLicense()) {
                return;
            }
            var content = new ChartLevel();
            content.Guid = Guid.NewGuid();
            content.Instrument = Engine.Source.InstrumentName;
            content.Price = price;
            content.Workspace = Engine.Workspace;
            content.ZoneRangeLower = Settings.Instance.CustomLevels.ZoneRangeLower;
            content.ZoneRangeUpper = Settings.Instance.CustomLevels.ZoneRangeUpper;
            content.Line = new LineSettings(Res.DefaultCustomLevelColor.ToArgb(), 2f, LineDashStyle.Solid);
            CustomLevelManager.Instance.Add(content, true);
            customLevelWindow = new CustomLevelWindow(Engine) {CurrentLevel = content};
            customLevelWindow.OnPropertyValueChanged += OnCustomLevelFormPropertyValueChangedHandler;
            customLevelWindow.OnFormClosed += OnCustomLevelFormClosedHandler;
            customLevelWindow.Show();
        }

        /// <summary>
        /// Only chart and SyroVex levels that use advanced features open the editor. Any other
        /// level, or a second request while a window is open, is ignored.
        /// </summary>
        private void EditLevel(BasicCustomLevel level) {
            if (level == null) {
                return;
            }
            if (customLevelWindow != null) {
                return;
            }
            // Only chart and SyroVex levels with advanced features open the editor.
            if (!level.Type.IsIn(new[] { LevelType.Chart, LevelType.SyroVex })) {
                return;
            }
            if (!level.UseAdvancedFeatures) {
                return;
            }
            customLevelWindow = new CustomLevelWindow(Engine) {CurrentLevel = level as CustomLevelBase};
            customLevelWindow.OnPropertyValueChanged += OnCustomLevelFormPropertyValueChangedHandler;
            customLevelWindow.OnFormClosed += OnCustomLevelFormClosedHandler;
            customLevelWindow.Show();
        }

        /// <summary>
        /// Acts on the first level near the cursor only. Chart levels are removed at once, while
        /// SyroVex levels also need the SyroVex license.
        /// </summary>
        private void RemoveLevelUnderCursor() {
            var levelUnderCursor = GetAllLevelsUnderCursor(GetVisibleCustomLevels(Engine.CustomLevels));
            if (levelUnderCursor.Length == 0) {
                return;
            }
            var baseLevel = levelUnderCursor[0];
            if (baseLevel.Type == LevelType.Chart) {
                CustomLevelManager.Instance.Remove((ChartLevel) baseLevel, true);
            } else if (baseLevel.Type == LevelType.SyroVex && HasSyroVexLicense()) {
                var content = (SyroVexLevel) baseLevel;
                // A SyroVex level is removed only when it started before today. Today's levels
                // stay.
                if (content.StartTime.Date < DateTime.Now.Date) {
                    CustomLevelManager.Instance.Remove(content, true);
                }
            }
        }

        #endregion

        #region Keys

        /// <summary>
        /// The window field is cleared first so that the conversion branch can open a new editor
        /// and later create or edit requests are not blocked. Ok passes the edited level to the
        /// manager, Remove deletes it, and Abort does nothing.
        /// </summary>
        private void OnCustomLevelFormClosedHandler(CustomLevelWindowResult result, CustomLevelBase processedLevel) {
            customLevelWindow = null;
            switch (result) {
                case CustomLevelWindowResult.Ok:
                    CustomLevelManager.Instance.LevelChanged(processedLevel);
                    break;
                case CustomLevelWindowResult.ConvertSyroVexToChart:
                    if (!(processedLevel is SyroVexLevel)) {
                        break;
                    }
                    // The order is: convert, remove the SyroVex, add the chart level, then reopen
                    // the editor on the new level.
                    var chartLevel = (ChartLevel)CustomLevelManager.Instance.ConvertSyroVexLevelToChartLevel(processedLevel as SyroVexLevel);
                    CustomLevelManager.Instance.Remove(processedLevel as SyroVexLevel, true);
                    CustomLevelManager.Instance.Add(chartLevel, true);
                    customLevelWindow = new CustomLevelWindow(Engine) {CurrentLevel = chartLevel };
                    customLevelWindow.OnPropertyValueChanged += OnCustomLevelFormPropertyValueChangedHandler;
                    customLevelWindow.OnFormClosed += OnCustomLevelFormClosedHandler;
                    customLevelWindow.Show();
                    break;
                case CustomLevelWindowResult.Remove:
                    CustomLevelManager.Instance.Remove(processedLevel, true);
                    break;
                case CustomLevelWindowResult.Abort:
                default:
                    break;
            }
        }

        private void OnCustomLevelFormPropertyValueChangedHandler() {
            CallRefreshWithInvalidatingRenderTarget();
        }

        protected override void onPropertyChangedHandler(string propertyName) {
            base.onPropertyChangedHandler(propertyName);
            if (IsProperty(propertyName, Res.PropertyAddEditLevelHotKey, EVDELIX.Util.TextComparator.RegExp)) {
                HotKeyBindingManager.Instance.AddOrUpdateHotKeyMenuAction(
                        this,
                        Res.CustomLevelsMenuItemAddOrEditLevelHeader,
                        Res.CustomLevelsMenuItemShowLevelsUnderCursorName,
                        Parameters.AddEditLevelHotKey,
                        null
                );
            }
        }

        /// <summary>
        /// The order of these checks decides what a click does. A level moving on another chart
        /// blocks all handling here. Create mode consumes a single click. A plain click drops the
        /// moving level. Ctrl adds or edits, Alt removes, and Shift picks a level to move.
        /// </summary>
        protected override void onMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs args) {
            base.onMouseLeftButtonDown(args);
            if (args.LeftButton != System.Windows.Input.MouseButtonState.Pressed) {
                return;
            }
            if (CustomLevelManager.Instance.MovingLevel != null && !Engine.CustomLevels.Contains(CustomLevelManager.Instance.MovingLevel)) {
                return;
            }
            if (isInLevelCreateMode) {
                if (args.ClickCount != 1) {
                    return;
                }
                AddOrEditLevelUnderCursor();
                isInLevelCreateMode = false;
                return;
            }
            if (CustomLevelManager.Instance.MovingLevel != null) {
                // Dropping a moving level clears the level, the event marker and the cycle index
                // together. Clicks with any modifier held are ignored while moving.
                if (System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.None) {
                    return;
                }
                //Deactivate moving level
                CustomLevelManager.Instance.MovingLevel = null;
                CustomLevelManager.Instance.MovingLevelIndicator = null;
                CustomLevelManager.Instance.MovingLevelUnderCursorIndex = -1;
                return;
            }
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control) {
                //Allow to add or edit level under cursor
                AddOrEditLevelUnderCursor();
                return;
            }
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Alt) {
                RemoveLevelUnderCursor();
                return;
            }
            if (System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.Shift) {
                return;
            }
            // Without the license, Shift-click only resets the shared moving state.
            if (!HasCustomLevelsLicense()) {
                CustomLevelManager.Instance.MovingLevel = null;
                CustomLevelManager.Instance.MovingLevelIndicator = null;
                CustomLevelManager.Instance.MovingLevelUnderCursorIndex = -1;
                return;
            }
            //Set level under cursor to moving level
            BasicCustomLevel[] levelsUnderCursor = GetAllLevelsUnderCursor(GetVisibleCustomLevels(Engine.CustomLevels));
            if (levelsUnderCursor.Length == 0) {
                return;
            }
            // Repeated Shift-clicks cycle through overlapping levels. The index starts at -1, so
            // with 3 levels under the cursor it goes 0, 1, 2, 0. It advances once per distinct
            // event args object, so a repeated call with the same args keeps the current pick.
            if (CustomLevelManager.Instance.MovingLevelIndicator != args) {
                CustomLevelManager.Instance.MovingLevelIndicator = args;
                CustomLevelManager.Instance.MovingLevelUnderCursorIndex =
                        (CustomLevelManager.Instance.MovingLevelUnderCursorIndex + 1) % levelsUnderCursor.Length;
            }
            var level = levelsUnderCursor[CustomLevelManager.Instance.MovingLevelUnderCursorIndex];
            // Only chart levels that are not already moving can become the moving level. SyroVex
            // and linked levels are skipped even when they are picked.
            if (level == null || level.Type != LevelType.Chart || ((ChartLevel)level).IsMoving) {
                return;
            }
            CustomLevelManager.Instance.MovingLevel = (ChartLevel)level;
        }

        /// <summary>
        /// A moving level of this engine follows the mouse y while it stays inside the plot area,
        /// with its price rounded to the instrument tick size. A redraw is requested only when
        /// something on screen depends on the cursor position.
        /// </summary>
        protected override void onMouseMove(System.Windows.Input.MouseEventArgs args) {
            base.onMouseMove(args);
            var movingLevel = CustomLevelManager.Instance.MovingLevel;
            var isMovingLevelActive = movingLevel != null && movingLevel.Type == LevelType.Chart && Engine.CustomLevels.Contains(movingLevel);
            if (isMovingLevelActive) {
                if (Helper.MousePosition.Y < Helper.Area.Top || Helper.MousePosition.Y > Helper.Area.Bottom) {
                    return;
                }
                var levelPrice = Helper.GetPrice(Helper.MousePosition.Y);
                movingLevel.Price = Engine.InstrumentPrice.RoundToInstrumentTickSize(levelPrice);
            }
            if (isInLevelCreateMode || isMovingLevelActive
                    || Parameters.ShowActiveAlertsForLevelUnderCursor
                    || (Parameters.ShowLinkedLevelsForLevelUnderCursor && !Parameters.ShowAllLinkedLevels)) {
                CallRefresh();
            }
        }

        /// <summary>
        /// Escape leaves create mode and cancels a chart level moving on this engine, then redraws
        /// so the preview or the moved line disappears.
        /// </summary>
        protected override void onKeyUp(System.Windows.Input.KeyEventArgs args) {
            base.onKeyUp(args);
            if (args.Key != System.Windows.Input.Key.Escape) {
                return;
            }
            if (isInLevelCreateMode) {
                isInLevelCreateMode = false;
            }
            var movingLevel = CustomLevelManager.Instance.MovingLevel;
            if (movingLevel != null && movingLevel.Type == LevelType.Chart && Engine.CustomLevels.Contains(movingLevel)) {
                movingLevel.CancelMoving();
            }
            CallRefresh();
        }

        #endregion

        /// <summary>
        /// Both license checks ask the shared license manager about one product. They run on every
        /// call rather than being cached, so draw and menu states follow license changes.
        /// </summary>
        private bool HasSyroVexLicense() {
            return EvdelixLicenseManager.Instance.SimplyVerifyLicense(Product.SyroVex);
        }

        private bool HasCustomLevelsLicense() {
            return EvdelixLicenseManager.Instance.SimplyVerifyLicense(Product.CustomLevels);
        }
    }
}
