/*
 * Draws three optional overlays for the engine's large bar: horizontal lines at its high and low,
 * Fibonacci level lines with name labels, and a vertical double arrow whose label shows the bar's
 * range as a count from InstrumentPrice.Distance. A context submenu toggles each overlay through
 * three flags in Parameters, and all three menu handlers use the same BuildInfoFile.Common strings
 * as keys. onDrawEngine resets rightOffset, then calls the drawing methods in a fixed order.
 * DrawFibo widens rightOffset to fit its widest label, and DrawPipsCount uses that value to move
 * the arrow left of those labels.
 */
using System;
using System.Collections.Generic;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Data;
using EVDELIX.Core.Render;
using EVDELIX.Drawing;
using EVDELIX.Gui;
using EVDELIX.Indicator.LargeBar.Core;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using NinjaTrader.Core;
using NinjaTrader.Gui.Tools;
using SharpDX;
using SharpDX.DirectWrite;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace EVDELIX.Indicator.LargeBar.Render
{
    internal class LargeBarRenderer : RendererBase<LargeBarEngine, LargeBarRendererParameters>
    {
        /// <summary>
        /// Pixel margin kept clear at the area's right edge for Fibonacci labels. It is reset to 0
        /// on every draw, set by DrawFibo, and read by DrawPipsCount.
        /// </summary>
        private int rightOffset;

        [Resource]
        private TextFormat font;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LargeBarRenderer(LargeBarEngine engine, LargeBarRendererParameters parameters) : base(engine, parameters)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void Free()
        {
            // Dropping the reference lets onCreateResources build a new TextFormat, since it only
            // creates one when the field is null.
            this.font = null;
            base.Free();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onCreateResources()
        {
            base.onCreateResources();
            if (this.font == null)
            {
                // An 11-point text format built with the platform's shared DirectWrite factory,
                // used for both the Fibonacci labels and the pips label.
                this.font = new TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, BuildInfoFile.Common.Lzdcs_Residents_Sonance_Arse__Saudi, 11f);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override MenuItemDef[] onCreateMenuItems(MenuItemDef itemShow)
        {
            // Each child item's first string becomes its key. onMenuOpenedChecked and
            // onMenuClicked compare against the same constants, so changing one here requires
            // changing it in both.
            itemShow.Items.AddValues(new MenuItemDef[]
            {
                new MenuItemDef(BuildInfoFile.Common.Sharpness_Mix___Mental_Swick_Speechless_Swimming, BuildInfoFile.Common.Sepsis_Bluish),
                new MenuItemDef(BuildInfoFile.Common.SHAD_JODIE_M___Mental__BoQuancy_Sylvan_Maser___Manianite, BuildInfoFile.Common.Sepsis__Tootle__Phrygia_Drop_Blooped__Manianite_Smpamvz),
                new MenuItemDef(BuildInfoFile.Common.Panellist__Propaganize__Toínha_Swick___Wildflower, BuildInfoFile.Common.Saucy_Toínha__Blazon_Sulk__Channing_COED)
            });
            // Only the supplied parent item is returned, now holding the three toggles as
            // children.
            return new MenuItemDef[] { itemShow };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onMenuOpenedChecked(NTMenuItem sender, Dictionary<string, bool> values)
        {
            // Seeds each toggle's checked state from the current parameter value when the menu
            // opens.
            values.Add(BuildInfoFile.Common.Sharpness_Mix___Mental_Swick_Speechless_Swimming, base.Parameters.ShowRange);
            values.Add(BuildInfoFile.Common.SHAD_JODIE_M___Mental__BoQuancy_Sylvan_Maser___Manianite, base.Parameters.ShowFibo);
            values.Add(BuildInfoFile.Common.Panellist__Propaganize__Toínha_Swick___Wildflower, base.Parameters.ShowPipsCount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onMenuClicked(NTMenuItem sender)
        {
            if (sender != null)
            {
                // The clicked item's Tag holds its key. A tag that matches none of the three keys
                // changes nothing.
                string text = sender.Tag as string;
                if (text == BuildInfoFile.Common.Sharpness_Mix___Mental_Swick_Speechless_Swimming)
                {
                    base.Parameters.ShowRange = ((MenuItem)sender).IsChecked;
                }
                else
                {
                    if (text == BuildInfoFile.Common.SHAD_JODIE_M___Mental__BoQuancy_Sylvan_Maser___Manianite)
                    {
                        base.Parameters.ShowFibo = ((MenuItem)sender).IsChecked;
                    }
                    else
                    {
                        if (text == BuildInfoFile.Common.Panellist__Propaganize__Toínha_Swick___Wildflower)
                        {
                            base.Parameters.ShowPipsCount = ((MenuItem)sender).IsChecked;
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onDrawEngine()
        {
            base.onDrawEngine();
            // The reset must happen before DrawFibo. Otherwise a label width left over from the
            // previous frame would shift the arrow even when no labels are drawn.
            this.rightOffset = 0;
            this.DrawRange();
            this.DrawFibo();
            this.DrawPipsCount();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawRange()
        {
            if (this.Parameters.ShowRange)
            {
                if (base.Engine.LargeBar != null)
                {
                    int xpos = base.Helper.GetXPos(base.Engine.LargeBar.BarIndex);
                    int totalAreaRight = base.Helper.TotalAreaRight;
                    int yPos = base.Helper.GetYPos(base.Engine.LargeBar.Low);
                    int yPos2 = base.Helper.GetYPos(base.Engine.LargeBar.High);
                    // Both lines start at the large bar's x position and run to TotalAreaRight,
                    // one at the low price and one at the high price.
                    base.Helper.DrawLine(xpos, yPos, totalAreaRight, yPos, this.Parameters.LineRange, null);
                    base.Helper.DrawLine(xpos, yPos2, totalAreaRight, yPos2, this.Parameters.LineRange, null);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawFibo()
        {
            if (this.Parameters.ShowFibo)
            {
                if (base.Engine.LargeBar != null && base.Engine.Fibo != null)
                {
                    // Levels are drawn only after the Fibo object reports they are calculated.
                    // Reading the keys and prices under a lock on that object keeps any writer
                    // that locks it from changing them mid-loop.
                    if (base.Engine.Fibo.Calculated)
                    {
                        lock (base.Engine.Fibo)
                        {
                            EVDELIX.Common.FiboIbCore fiboIbCore = base.Engine.Fibo;
                            int barIndex = base.Engine.LargeBar.BarIndex;
                            // Nothing is drawn when the large bar's index is negative or past the
                            // last visible bar.
                            if (!(barIndex < 0 || barIndex > base.Helper.LastVisibleBar))
                            {
                                int[] fiboLevelsKeys = fiboIbCore.FiboLevelsKeys;
                                for (int i = 0; i < fiboLevelsKeys.Length; i++)
                                {
                                    int levelKey = fiboLevelsKeys[i];
                                    double levelPrice = fiboIbCore[levelKey];
                                    // Levels priced outside the visible Min..Max range are
                                    // skipped, so they also add nothing to rightOffset.
                                    if (!(levelPrice < base.Helper.Min || levelPrice > base.Helper.Max))
                                    {
                                        int left = (barIndex < 0) ? base.Helper.Area.Left : base.Helper.GetXPos(barIndex);
                                        int right = base.Helper.Area.Right;
                                        int yPos = base.Helper.GetYPos(levelPrice);
                                        base.Helper.DrawLine(left, yPos, right, yPos, this.Parameters.LineFibo, null);
                                        string text = FiboIbUtil.GetName(levelKey);
                                        SharpDX.Size2F textSize = base.Helper.GetTextSize(text, this.font);
                                        int textX = (int)(Math.Min(right, base.Helper.Area.Right) - textSize.Width - 5f);
                                        // Keys below 50 put the label 2 px under the line, and
                                        // other keys put it 2 px above. The label is right-aligned
                                        // 5 px from the area's right edge.
                                        int textY = (levelKey < 50) ? (yPos + 2) : ((int)(yPos - textSize.Height - 2f));
                                        base.Helper.DrawText(new Vector2(textX, textY), text, this.font, this.Parameters.LineFibo.DxBrush, null);
                                        // Keeps the widest drawn label plus 5 px of padding. For
                                        // example, a label 30.2 px wide sets rightOffset to 31 + 5
                                        // = 36.
                                        if (textSize.Width > this.rightOffset)
                                        {
                                            this.rightOffset = (int)Math.Ceiling(textSize.Width) + 5;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawPipsCount()
        {
            if (this.Parameters.ShowPipsCount)
            {
                if (base.Engine.LargeBar != null)
                {
                    if (base.Engine.LargeBar.BarIndex <= base.Helper.LastVisibleBar)
                    {
                        // The arrow sits 10 px left of the label margin. With Area.Right = 800, it
                        // lands at x 790 when no labels were drawn, and at x 754 when rightOffset
                        // is 36.
                        int arrowX = base.Helper.Area.Right - this.rightOffset - 10;
                        int yPos = base.Helper.GetYPos(base.Engine.LargeBar.Low);
                        int yPos2 = base.Helper.GetYPos(base.Engine.LargeBar.High);
                        int arrowLength = 10;
                        int headSize = 4;
                        Vector2 lowPoint = new Vector2(arrowX, yPos);
                        Vector2 highPoint = new Vector2(arrowX, yPos2);
                        // The shaft runs from the high point to the low point and extends 10 px
                        // past each end.
                        base.Helper.DrawLine(highPoint + new Vector2(0f, -arrowLength), lowPoint + new Vector2(0f, arrowLength), this.Parameters.LineRange.DxBrush, 1f, LineDashStyle.Solid);
                        // At each end point, two 4 px diagonal strokes meet on the shaft, both
                        // angled away from the opposite end.
                        base.Helper.DrawLine(highPoint, highPoint + new Vector2(-headSize, -headSize), this.Parameters.LineRange.DxBrush, 1f, LineDashStyle.Solid);
                        base.Helper.DrawLine(highPoint, highPoint + new Vector2(headSize, -headSize), this.Parameters.LineRange.DxBrush, 1f, LineDashStyle.Solid);
                        base.Helper.DrawLine(lowPoint, lowPoint + new Vector2(-headSize, headSize), this.Parameters.LineRange.DxBrush, 1f, LineDashStyle.Solid);
                        base.Helper.DrawLine(lowPoint, lowPoint + new Vector2(headSize, headSize), this.Parameters.LineRange.DxBrush, 1f, LineDashStyle.Solid);
                        // When the range overlay is off, short high and low lines are drawn from
                        // 10 px left of the arrow to the area's right edge, so the arrow still has
                        // visible ends.
                        if (!this.Parameters.ShowRange)
                        {
                            base.Helper.DrawLine(arrowX - 10, yPos, base.Helper.Area.Right, yPos, this.Parameters.LineRange, null);
                            base.Helper.DrawLine(arrowX - 10, yPos2, base.Helper.Area.Right, yPos2, this.Parameters.LineRange, null);
                        }
                        // The label is the engine's LargeBarRange converted by the instrument's
                        // Distance method, shown as a plain integer.
                        int pips = base.Engine.InstrumentPrice.Distance(base.Engine.LargeBarRange);
                        string text = pips.ToString();
                        SharpDX.Size2F textSize = base.Helper.GetTextSize(text, this.font);
                        float x;
                        // If the label margin is wider than half the text plus 5 px, the text is
                        // centred on the arrow. Otherwise it is right-aligned to the arrow. For
                        // example, text 20 px wide is centred at rightOffset 36 (36 > 15), giving
                        // arrowX - 10, but ends at arrowX when rightOffset is 0.
                        if (this.rightOffset > textSize.Width / 2f + 5f)
                        {
                            x = arrowX - textSize.Width / 2f;
                        }
                        else
                        {
                            x = arrowX - textSize.Width;
                        }
                        int textX = (int)x;
                        // The text top sits 15 px from the low line's y: 10 px for the shaft
                        // extension plus a 5 px gap.
                        int textY = yPos + arrowLength + 5;
                        // The background box pads the text by 3 px on each side and 2 px above and
                        // below. It is filled before the text so the text stays on top.
                        base.Helper.FillRectangle(new SharpDX.RectangleF(textX - 3, textY - 2, textSize.Width + 6f, textSize.Height + 4f), this.Parameters.DxBrushPipsBack, null);
                        base.Helper.DrawText(new Vector2(textX, textY), text, this.font, this.Parameters.DxBrushPipsText, null);
                    }
                }
            }
        }
    }
}
