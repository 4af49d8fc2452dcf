/*
 * Copies, resets and builds the drawing resources for the volume profile renderer settings.
 * Copying first lets the base class copy its part, then transfers every setting of this class from
 * the other instance. Resetting defaults clears the area, POC/VA and margin settings. Resource
 * creation fills any color or line setting still null, then turns the color settings into Direct2D
 * brushes for a given render target. Each override calls its base method first, and the Direct2D
 * step relies on the resource step having already filled the colors.
 */
using NinjaTrader.NinjaScript;
using System.Runtime.CompilerServices;
using EVDELIX.Drawing;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
namespace EVDELIX.Core.Render
{
    /// <summary>
    /// Volume profile renderer settings.
    /// </summary>
    public partial class VolumeProfileRendererSettings : ConfigurableCopyableDrawingObjectBase
    {

        #region Copying

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool onCopyFrom(object other)
        {
            // The cast happens before the base check, but o is only read after base.onCopyFrom has
            // returned true.
            VolumeProfileRendererSettings o = other as VolumeProfileRendererSettings;
            if (!base.onCopyFrom(other))
            {
                // On a failed base copy, none of this class's settings are transferred and the
                // caller gets false.
                return false;
            }
            // Settings are assigned one at a time, so any setting added to this class must also be
            // added to this list, or copies will keep their old value for it.
            this.VolumeNodesDisplayMode = o.VolumeNodesDisplayMode;
            NakedLinesDisplayMode = o.NakedLinesDisplayMode;
            NakedLinesDisplay = o.NakedLinesDisplay;
            EvoValuesDisplay = o.EvoValuesDisplay;
            StatisticsCapabilities = o.StatisticsCapabilities;
            Direction = o.Direction;
            ShowValues = o.ShowValues;
            DisplayMode = o.DisplayMode;
            LineDashStyle = o.LineDashStyle;
            LineWidth = o.LineWidth;
            SizeMode = o.SizeMode;
            MaxSize = o.MaxSize;
            ProfileArea = o.ProfileArea;
            TotalArea = o.TotalArea;
            HighlightVa1 = o.HighlightVa1;
            HighlightVa2 = o.HighlightVa2;
            HighlightPoc = o.HighlightPoc;
            HighlightMean = o.HighlightMean;
            HighlightVaMean = o.HighlightVaMean;
            ColorStandard = o.ColorStandard;
            ColorVa1Inside = o.ColorVa1Inside;
            ColorVa1High = o.ColorVa1High;
            ColorVa1Low = o.ColorVa1Low;
            ColorVa2Inside = o.ColorVa2Inside;
            ColorVa2High = o.ColorVa2High;
            ColorVa2Low = o.ColorVa2Low;
            ColorPoc = o.ColorPoc;
            ColorMean = o.ColorMean;
            ColorVaMean = o.ColorVaMean;
            ColorBarEdge = o.ColorBarEdge;
            LineNakedVa1 = o.LineNakedVa1;
            LineNakedVa2 = o.LineNakedVa2;
            LineNakedPoc = o.LineNakedPoc;
            LineNakedMean = o.LineNakedMean;
            LineNakedVaMean = o.LineNakedVaMean;
            LineEvoVa1 = o.LineEvoVa1;
            LineEvoVa2 = o.LineEvoVa2;
            LineEvoPoc = o.LineEvoPoc;
            LineEvoMean = o.LineEvoMean;
            LineEvoVaMean = o.LineEvoVaMean;
            LineHvn = o.LineHvn;
            LineLvn = o.LineLvn;
            UseChartMargin = o.UseChartMargin;
            BarCenterOffset = o.BarCenterOffset;
            PocVaSettings = o.PocVaSettings;
            Border = o.Border;
            Background = o.Background;
            Data = o.Data;
            Buttons = o.Buttons;
            return true;
        }

        #endregion

        #region Defaults

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onSetDefaultValues()
        {
            base.onSetDefaultValues();
            // Only these five settings are reset here. Colors and line settings are left
            // untouched, and onCreateResources fills any of them that are still null.
            ProfileArea = null;
            TotalArea = null;
            PocVaSettings = null;
            UseChartMargin = false;
            BarCenterOffset = 0;
        }

        #endregion

        #region Resources

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onCreateResources()
        {
            base.onCreateResources();

            // Each color is assigned only when it is null, so values that were copied or set
            // earlier survive. ColorStandard, ColorVa1Inside and ColorVa2Inside are parsed from
            // ARGB strings. The others come from GetFrozenBrush with a second argument of 30, or
            // 25 for the bar edge.
            if (ColorStandard == null) ColorStandard = DrawingUtil.FromString(DefaultColors.StandardBrushArgb);
            if (ColorVa1Inside == null) ColorVa1Inside = DrawingUtil.FromString(DefaultColors.Va1InsideBrushArgb);
            if (ColorVa1High == null) ColorVa1High = DrawingUtil.GetFrozenBrush(DefaultColors.Va1LowBrush, 30);
            if (ColorVa1Low == null) ColorVa1Low = DrawingUtil.GetFrozenBrush(DefaultColors.Va1LowBrush, 30);
            if (ColorVa2Inside == null) ColorVa2Inside = DrawingUtil.FromString(DefaultColors.Va2InsideBrushArgb);
            if (ColorVa2High == null) ColorVa2High = DrawingUtil.GetFrozenBrush(DefaultColors.Va2HighBrush, 30);
            if (ColorVa2Low == null) ColorVa2Low = DrawingUtil.GetFrozenBrush(DefaultColors.Va2HighBrush, 30);
            if (ColorPoc == null) ColorPoc = DrawingUtil.GetFrozenBrush(DefaultColors.PrimaryBrushLight, 30);
            if (ColorMean == null) ColorMean = DrawingUtil.GetFrozenBrush(DefaultColors.ThirdBrush, 30);
            if (ColorVaMean == null) ColorVaMean = DrawingUtil.GetFrozenBrush(DefaultColors.FourthBrush, 30);
            if (ColorBarEdge == null) ColorBarEdge = DrawingUtil.GetFrozenBrush(DefaultColors.BrushSoft, 25);

            // The naked lines are built after the colors above because they reuse ColorVa1Low,
            // ColorVa2Low, ColorPoc, ColorMean and ColorVaMean. Moving these lines earlier would
            // pass null brushes whenever those colors were unset. The POC line has width 2, and
            // the others have width 1.
            if (LineNakedVa1 == null) LineNakedVa1 = new LineSettings(ColorVa1Low, 1, LineDashStyle.Solid);
            if (LineNakedVa2 == null) LineNakedVa2 = new LineSettings(ColorVa2Low, 1, LineDashStyle.Solid);
            if (LineNakedPoc == null) LineNakedPoc = new LineSettings(ColorPoc, 2, LineDashStyle.Solid);
            if (LineNakedMean == null) LineNakedMean = new LineSettings(ColorMean, 1, LineDashStyle.Solid);
            if (LineNakedVaMean == null) LineNakedVaMean = new LineSettings(ColorVaMean, 1, LineDashStyle.Solid);

            // Evolution, HVN and LVN lines get their own brushes from GetFrozenBrush with no
            // second argument, so they do not follow the color settings above. The evolution lines
            // are 2 wide, solid for VA1 and VA2 and dashed for the rest. HVN and LVN are 1 wide
            // and dot-dashed.
            if (LineEvoVa1 == null) LineEvoVa1 = new LineSettings(DrawingUtil.GetFrozenBrush(DefaultColors.Va1LowBrush), 2, LineDashStyle.Solid);
            if (LineEvoVa2 == null) LineEvoVa2 = new LineSettings(DrawingUtil.GetFrozenBrush(DefaultColors.Va2LowBrush), 2, LineDashStyle.Solid);
            if (LineEvoPoc == null) LineEvoPoc = new LineSettings(DrawingUtil.GetFrozenBrush(DefaultColors.Va2HighBrush), 2, LineDashStyle.Dash);
            if (LineEvoMean == null) LineEvoMean = new LineSettings(DrawingUtil.GetFrozenBrush(DefaultColors.ThirdBrush), 2, LineDashStyle.Dash);
            if (LineEvoVaMean == null) LineEvoVaMean = new LineSettings(DrawingUtil.GetFrozenBrush(DefaultColors.FourthBrush), 2, LineDashStyle.Dash);
            if (LineHvn == null) LineHvn = new LineSettings(DrawingUtil.GetFrozenBrush(DefaultColors.Sd2), 1, LineDashStyle.DotDash);
            if (LineLvn == null) LineLvn = new LineSettings(DrawingUtil.GetFrozenBrush(DefaultColors.Sd1), 1, LineDashStyle.DotDash);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onCreateDxResources(SharpDX.Direct2D1.RenderTarget target)
        {
            // The Direct2D brushes belong to the target passed in, so they are made per target
            // rather than once with the settings.
            base.onCreateDxResources(target);
            // Every color is converted without a null check, so this step relies on
            // onCreateResources having filled each color first. Only the eleven color settings get
            // Direct2D brushes here. The line settings are not converted in this method.
            DxBrushStandard = ColorStandard.ToDxBrush(target);
            DxBrushVa1Inside = ColorVa1Inside.ToDxBrush(target);
            DxBrushVa1High = ColorVa1High.ToDxBrush(target);
            DxBrushVa1Low = ColorVa1Low.ToDxBrush(target);
            DxBrushVa2Inside = ColorVa2Inside.ToDxBrush(target);
            DxBrushVa2High = ColorVa2High.ToDxBrush(target);
            DxBrushVa2Low = ColorVa2Low.ToDxBrush(target);
            DxBrushPoc = ColorPoc.ToDxBrush(target);
            DxBrushMean = ColorMean.ToDxBrush(target);
            DxBrushVaMean = ColorVaMean.ToDxBrush(target);
            DxBrushBarEdge = ColorBarEdge.ToDxBrush(target);
        }

        #endregion

    }
}
