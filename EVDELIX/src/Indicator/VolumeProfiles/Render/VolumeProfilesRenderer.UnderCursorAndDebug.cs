/*
 * Finds the manual profiles that contain the cursor, draws debug total-volume labels under visible
 * bars, and gives two helpers that look up stored per-profile renderer settings.
 * GetManualProfilesUnderCursor refills the shared manualProfilesUnderCursor list on every call. It
 * reads the cursor bar and price from Helper and the profiles from Engine.ManualProfiles.
 */
using System;
using System.Collections.Generic;
using EVDELIX.Core;
using EVDELIX.Core.Render;
using EVDELIX.Drawing;
using EVDELIX.Indicator.VolumeProfiles.Core;
using SharpDX.DirectWrite;
using System.Runtime.CompilerServices;
using SharpDX;
using EVDELIX.Common.Profile;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Common.Profile.Statistics.MaxSum;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Gui;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using EVDELIX.Common.Profile.Statistics.PocVa;
using WpfBrushes = System.Windows.Media.Brushes;

namespace EVDELIX.Indicator.VolumeProfiles.Render
{
    internal partial class VolumeProfilesRenderer : RendererBase<VolumeProfilesEngine, VolumeProfilesRendererParameters>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetManualProfilesUnderCursor()
        {
            // Clearing comes first, so the list holds only this call's matches and stays empty
            // when either early return is taken.
            manualProfilesUnderCursor.Clear();

            if (!Engine.Parameters.CanCreateManualProfiles)
                return;

            if (!Parameters.ShowManualProfiles)
                return;

            foreach (var profile in Engine.ManualProfiles)
            {
                // Both the bar and price checks are inclusive, and empty profiles are skipped. For
                // a profile over bars 10 to 20, a cursor on bar 20 still counts.
                if ((profile.Count > 0) &&
                    (Helper.BarIndexUnderCursor >= profile.StartBarIndex) &&
                    (Helper.BarIndexUnderCursor <= profile.CurrentEndBarIndex) &&
                    (Helper.PriceUnderCursor >= profile.LowestPrice) &&
                    (Helper.PriceUnderCursor <= profile.HighestPrice))
                    manualProfilesUnderCursor.Add(profile);
            }
        }

        #region Debug

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onDrawChartDebug()
        {
            SharpDX.DirectWrite.TextAlignment bkp;

            base.onDrawChartDebug();

            // The alignment is saved here and restored at the end, so later text drawn with this
            // font keeps its earlier alignment.
            bkp = fontDebug.TextAlignment;
            fontDebug.TextAlignment = SharpDX.DirectWrite.TextAlignment.Center;

            // The loop stops at BarProfiles.Count so that visible bars with no profile entry are
            // never indexed.
            for (var barIndex = Helper.FirstVisibleBar; (barIndex <= Helper.LastVisibleBar) && (barIndex < Engine.BarProfiles.Count); barIndex++)
            {
                var profile = Engine.BarProfiles[barIndex];

                if (profile == null)
                    continue;

                var maxSumStatistics = (MaxSumStatistics)profile.GetStatistics(VolumeProfileStatisticsType.MaxSum);

                if (maxSumStatistics == null)
                    continue;

                if (!maxSumStatistics.IsValid)
                    continue;

                var volume = maxSumStatistics.Result.GetSumValue(VolumeProfileStatisticsDataType.TotalVolume);

                // Shifting left by half a bar width makes a box one bar wide for the centered
                // text. With an X of 100 and a width of 8, the box spans 96 to 104.
                var xc = Helper.GetXPos(barIndex) - Helper.BarWidth / 2;
                var y = Helper.Area.Bottom - 31;

                Helper.DrawText(new SharpDX.Vector2(xc, y), volume.ToString(), fontDebug, new SharpDX.Size2F(Helper.BarWidth, 11f), dxBrushInverse, null);
            }

            fontDebug.TextAlignment = bkp;
        }

        #endregion

        /// <summary>
        /// Returns true when a settings entry's profile is no longer in the engine's manual profile
        /// collection.
        /// </summary>
        private bool IsManualProfileRemoved(KeyValuePair<VolumeProfileWithEvo, VolumeProfileRendererSettings> x)
        {
            return !Engine.ManualProfiles.Contains(x.Key);
        }

        private VolumeProfileRendererSettings GetManualProfileSettings(VolumeProfileWithEvo x)
        {
            VolumeProfileRendererSettings result = manualProfileSettings[x];
            return result;
        }
    }
}
