/*
 * Draws a VWAP market profile indicator on a chart and lets the user adjust it through menu items.
 * On each draw, base drawing runs first, then the cumulative volume profile, then one volume
 * profile per session. Anything drawn later overlays what was drawn earlier. When VapLastRight is
 * on, the last session is drawn right to left at the chart edge, scaled against the cumulative
 * profile. Menu tags are plain strings shared by onCreateMenuItems, the three onMenuOpened
 * handlers and onMenuClicked, so the same text must appear in all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Common.Profile.Statistics.MaxSum;
using EVDELIX.Core.Render;
using EVDELIX.Drawing;
using EVDELIX.Gui;
using EVDELIX.Indicator.VwapMarketProfile.Core;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using NinjaTrader.Gui.Tools;

namespace EVDELIX.Indicator.VwapMarketProfile.Render
{
    /// <summary>
    /// Reads session and cumulative profiles from the engine and draws them with the drawing
    /// settings held in its parameters.
    /// </summary>
    internal class VwapMarketProfileRenderer :
        RendererBase<VwapMarketProfileEngine, VwapMarketProfileRendererParameters>
    {
        [Resource]
        private VolumeProfileRenderer volumeProfileRenderer;
        /// <summary>
        /// Draws the last session against the cumulative profile when VapLastRight is off. It is
        /// created once, and later draws update only its SizeMode and MaxSize, so its Data comes
        /// from VapSettings as they were at creation.
        /// </summary>
        [Resource]
        private VolumeProfileRendererSettings lastCumulativeRightSettings;
        /// <summary>
        /// Draws the last session when VapLastRight is on. It is built lazily by
        /// CreateLastRightVapSettings and is null while unused; any existing instance is disposed
        /// before it is replaced or cleared.
        /// </summary>
        [Resource]
        private VolumeProfileRendererSettings lastRightSettings;

        public VwapMarketProfileRenderer(VwapMarketProfileEngine engine, VwapMarketProfileRendererParameters parameters) :
            base(engine, parameters)
        {
        }

        /// <summary>
        /// Each resource is created only if its field is null, so repeated calls keep the existing
        /// instances; lastRightSettings is not created here but on demand.
        /// </summary>
        protected override void onCreateResources()
        {
            base.onCreateResources();
            if (dataSeriesRenderer == null)
            {
                dataSeriesRenderer = new DataSeriesRenderer();
            }
            if (volumeProfileRenderer == null)
            {
                volumeProfileRenderer = new VolumeProfileRenderer();
            }
            if (lastCumulativeRightSettings == null)
            {
                lastCumulativeRightSettings = new VolumeProfileRendererSettings
                                              {
                                                  ColorStandard = DrawingUtil.GetFrozenBrush(System.Windows.Media.Brushes.DarkGray),
                                                  Direction = VolumeProfileDirection.RightToLeft,
                                                  DisplayMode = VolumeProfileDisplayMode.Hologram,
                                                  SizeMode = Parameters.CumulativeProfileSettings.SizeMode,
                                                  LineDashStyle = LineDashStyle.Dash,
                                                  Data = Parameters.VapSettings.Data,
                                                  UseChartMargin = true,
                                              };
            }
        }

        protected override MenuItemDef[] onCreateMenuItems(MenuItemDef itemShow)
        {
            // Starts with no children; entries are added below.
            var itemAppearance = new MenuItemDef("Appearance", false, new MenuItemDef[0]);
            // These tag strings are the keys read back in onMenuOpenedChecked and matched in
            // onMenuClicked.
            itemShow.Items.AddValues(new MenuItemDef("Fill VA 1", "Fill VA 1"),
                                     new MenuItemDef("Fill VA 2", "Fill VA 2"));
            // Entries in the two enum submenus are addressed elsewhere by the prefix plus ".Id"
            // and the integer enum value, e.g. "CapDisplayMode.Id1".
            itemAppearance.Items.AddValues(new MenuItemDef("VAP at last right", "VAP at last right"),
                                           new MenuItemDef(),
                                           MenuUtil.CreateItemWithEnum("VapDisplayMode", "Individual volume profile",
                                                                       typeof(VolumeProfileDisplayMode), useRadioButtons : true),
                                           MenuUtil.CreateItemWithEnum("CapDisplayMode", "Cumulative volume profile",
                                                                       typeof(VolumeProfileDisplayMode), useRadioButtons :
                                                                                                         true));
            return new[]
                   {
                       itemShow,
                       itemAppearance,
                   };
        }

        protected override void onMenuOpenedChecked(NTMenuItem sender, Dictionary<string, bool> values)
        {
            values.Add("Fill VA 1", Parameters.FillVa1);
            values.Add("Fill VA 2", Parameters.FillVa2);
            values.Add("VAP at last right", Parameters.VapLastRight);
            // Adds one key per enum value to each submenu, and only the value equal to the current
            // DisplayMode is checked, which fits radio-button behaviour.
            foreach (var mode in typeof(VolumeProfileDisplayMode).GetEnumValues().Cast<VolumeProfileDisplayMode>())
            {
                values.Add("VapDisplayMode.Id" + (int)mode, Parameters.VapSettings.DisplayMode == mode);
                values.Add("CapDisplayMode.Id" + (int)mode, Parameters.CumulativeProfileSettings.DisplayMode == mode);
            }
        }

        protected override void onMenuOpenedEnabled(NTMenuItem sender, Dictionary<string, bool> values)
        {
            // Greys out the cumulative display-mode submenu when the engine does not calculate a
            // cumulative profile.
            values.Add("CapDisplayMode", Engine.Parameters.CalculateCumulativeProfile);
        }

        protected override void onMenuOpenedVisible(NTMenuItem sender, Dictionary<string, bool> values)
        {
            // Hides the "DataSeriesType_<index>" items whose statistic the engine is not
            // calculating; the live series and its Last variant are hidden together.
            var pocIndexes = Engine.SupportedDataSeriesTypes.GetIndexesOf(
                DataSeriesType.Poc,
                DataSeriesType.LastPoc);
            var vaMeanIndexes = Engine.SupportedDataSeriesTypes.GetIndexesOf(
                DataSeriesType.VaMean,
                DataSeriesType.LastVaMean);
            var va1Indexes = Engine.SupportedDataSeriesTypes.GetIndexesOf(
                DataSeriesType.Va1Low,
                DataSeriesType.Va1High,
                DataSeriesType.LastVa1Low,
                DataSeriesType.LastVa1High);
            var va2Indexes = Engine.SupportedDataSeriesTypes.GetIndexesOf(
                DataSeriesType.Va2Low,
                DataSeriesType.Va2High,
                DataSeriesType.LastVa2Low,
                DataSeriesType.LastVa2High);
            foreach (int index in pocIndexes) values.Add("DataSeriesType_" + index, Engine.Parameters.PocVaSettings.CalculatePoc);
            foreach (int index in vaMeanIndexes) values.Add("DataSeriesType_" + index, Engine.Parameters.PocVaSettings.CalculateVaMean);
            foreach (int index in va1Indexes) values.Add("DataSeriesType_" + index, Engine.Parameters.PocVaSettings.CalculateVa1);
            foreach (int index in va2Indexes) values.Add("DataSeriesType_" + index, Engine.Parameters.PocVaSettings.CalculateVa2);
        }

        protected override void onMenuClicked(NTMenuItem sender)
        {
            if (sender == null) return;
            if (sender.Tag == null) return;
            // Menu tags are strings; the switch matches the plain toggle tags first.
            var header = sender.Tag as string;
            switch (header)
            {
                case "Fill VA 1":
                    Parameters.FillVa1 = sender.IsChecked;
                    break;
                case "Fill VA 2":
                    Parameters.FillVa2 = sender.IsChecked;
                    break;
                case "VAP at last right":
                    Parameters.VapLastRight = sender.IsChecked;
                    break;
                default:
                    // Enum entries carry the mode in the tag suffix: for "VapDisplayMode.Id2",
                    // stripping the prefix leaves "2", which is cast back to
                    // VolumeProfileDisplayMode.
                    if (header.StartsWith("VapDisplayMode.Id"))
                    {
                        int mode = int.Parse(header.Replace("VapDisplayMode.Id", ""));
                        Parameters.VapSettings.DisplayMode = (VolumeProfileDisplayMode)mode;
                    }
                    if (header.StartsWith("CapDisplayMode.Id"))
                    {
                        int mode = int.Parse(header.Replace("CapDisplayMode.Id", ""));
                        Parameters.CumulativeProfileSettings.DisplayMode = (VolumeProfileDisplayMode)mode;
                    }
                    break;
            }
        }

        /// <summary>
        /// Drawing order matters because later drawing overlays earlier drawing, so session
        /// profiles appear above the cumulative profile.
        /// </summary>
        protected override void onDrawEngine()
        {
            base.onDrawEngine();
            DrawCumulativeProfile();
            DrawSessions();
        }

        protected override bool onDrawFilledAreas()
        {
            if (Parameters.FillVa1)
            {
                DrawFilledAreaBetweenDataSeries(DataSeriesType.Va1Low,
                                                DataSeriesType.Va1High, Parameters.DxBrushFillVa1);
            }
            if (Parameters.FillVa2)
            {
                // VA2 is filled as two bands outside VA1 (Va2Low to Va1Low and Va1High to
                // Va2High), so the bands do not overlap the VA1 fill.
                DrawFilledAreaBetweenDataSeries(DataSeriesType.Va2Low,
                                                DataSeriesType.Va1Low, Parameters.DxBrushFillVa2);
                DrawFilledAreaBetweenDataSeries(DataSeriesType.Va1High,
                                                DataSeriesType.Va2High, Parameters.DxBrushFillVa2);
            }
            return true;
        }

        protected override void onPropertyChangedHandler(string propertyName)
        {
            base.onPropertyChangedHandler(propertyName);
            // The regex matches property names containing VapLastRight or VapSettings; while the
            // option is on, the right-edge settings are rebuilt from the new values, and the early
            // return skips the second check.
            if (IsProperty(propertyName, @"(VapLastRight)|(VapSettings)", TextComparator.RegExp) && Parameters.VapLastRight)
            {
                CreateLastRightVapSettings();
                return;
            }
            // Changes whose names contain Cap or Engine can alter the size mode or scaling, so the
            // right-edge settings are rebuilt while the option is on and released otherwise.
            if (IsProperty(propertyName, @"(Cap)|(Engine)", TextComparator.RegExp))
            {
                if (Parameters.VapLastRight)
                {
                    CreateLastRightVapSettings();
                }
                else if (lastRightSettings != null)
                {
                    lastRightSettings.Dispose();
                    lastRightSettings = null;
                }
            }
        }

        /// <summary>
        /// Rebuilds the right-edge settings from the current VapSettings and creates their drawing
        /// resources on the current render target, so Helper.RenderTarget must be available when
        /// this runs.
        /// </summary>
        private void CreateLastRightVapSettings()
        {
            if (lastRightSettings != null)
            {
                lastRightSettings.Dispose();
                lastRightSettings = null;
            }
            // Copies VapSettings so colours and display mode follow the individual profile, while
            // direction, size mode, dash style and chart margin match the cumulative overlay at
            // the right edge.
            lastRightSettings = new VolumeProfileRendererSettings(Parameters.VapSettings)
                                {
                                    Direction = VolumeProfileDirection.RightToLeft,
                                    SizeMode = Parameters.CumulativeProfileSettings.SizeMode,
                                    LineDashStyle = LineDashStyle.Dash,
                                    UseChartMargin = true,
                                };
            lastRightSettings.CreateDxResources(Helper.RenderTarget, false);
        }

        private void DrawSessions()
        {
            foreach (var session in Engine.Sessions)
            {
                DrawSession(session);
            }
        }

        private void DrawSession(Classes.Session session)
        {
            // Only the last session gets the right-edge treatment; the inner check returns early
            // for any session whose index is past the last index.
            if (session.Index >= Engine.Sessions.LastIndex() && Parameters.VapLastRight)
            {
                if (session.Index != Engine.Sessions.LastIndex())
                {
                    return;
                }
                if (lastRightSettings == null)
                {
                    CreateLastRightVapSettings();
                }
                // Scales the session against the cumulative profile: with a cumulative MaxSize of
                // 200, a session maximum of 500 and a cumulative maximum of 2000, MaxSize becomes
                // 200 × 500 / 2000 = 50.
                if (Engine.Parameters.CalculateCumulativeProfile && Parameters.CumulativeProfileSettings.IsVisble)
                {
                    lastRightSettings.SizeMode = Parameters.CumulativeProfileSettings.SizeMode;
                    lastRightSettings.MaxSize = Parameters.CumulativeProfileSettings.MaxSize *
                                                ((double)((MaxSumStatistics)session.Volumes.GetStatistics(VolumeProfileStatisticsType.MaxSum)).
                                                 Result.
                                                   GetMaxValue(Engine.Parameters.PocVaSettings.DataType) /
                                                 ((MaxSumStatistics)Engine.CumulativeVolumeProfile.GetStatistics(VolumeProfileStatisticsType.MaxSum)).
                                                 Result.
                                                   GetMaxValue(Engine.Parameters.PocVaSettings.DataType));
                }
                else
                {
                    // Without a visible cumulative profile there is nothing to scale against, so
                    // the individual profile's own size settings apply.
                    lastRightSettings.SizeMode = Parameters.VapSettings.SizeMode;
                    lastRightSettings.MaxSize = Parameters.VapSettings.MaxSize;
                }
                volumeProfileRenderer.Render(Helper, lastRightSettings, session.Volumes, -1, -1, null, null);
            }
            else
            {
                // Every other session shares the same VapSettings object.
                volumeProfileRenderer.Render(Helper, Parameters.VapSettings, session.Volumes);
            }
        }

        private void DrawCumulativeProfile()
        {
            // Returns when the engine does not calculate the profile, when it is hidden, or when
            // there are no sessions; LastItem below needs at least one session.
            if (!Engine.Parameters.CalculateCumulativeProfile || !Parameters.CumulativeProfileSettings.IsVisble ||
                Engine.Sessions.Count == 0)
            {
                return;
            }
            volumeProfileRenderer.Render(Helper, Parameters.CumulativeProfileSettings, Engine.CumulativeVolumeProfile, -1, -1, null, null);
            // With VapLastRight on, DrawSession already draws the last session at the right edge,
            // so drawing it here as well would duplicate it.
            if (Parameters.VapLastRight)
            {
                return;
            }
            var lastSession = Engine.Sessions.LastItem();
            lastCumulativeRightSettings.SizeMode = Parameters.CumulativeProfileSettings.SizeMode;
            // Uses the same ratio as DrawSession: the cumulative MaxSize times the last session's
            // maximum divided by the cumulative maximum, so both profiles share one scale.
            lastCumulativeRightSettings.MaxSize = Parameters.CumulativeProfileSettings.MaxSize
                                                  * ((double)((MaxSumStatistics)lastSession.Volumes.GetStatistics(VolumeProfileStatisticsType.MaxSum)).Result.GetMaxValue(Engine.Parameters.PocVaSettings.DataType)
                                                     / ((MaxSumStatistics)Engine.CumulativeVolumeProfile.GetStatistics(VolumeProfileStatisticsType.MaxSum)).Result.GetMaxValue(Engine.Parameters.PocVaSettings.DataType));
            volumeProfileRenderer.Render(Helper, lastCumulativeRightSettings, lastSession.Volumes, -1, -1, null, null);
        }
    }
}
