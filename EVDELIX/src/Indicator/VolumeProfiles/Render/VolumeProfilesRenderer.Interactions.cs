/*
 * Handles clicks and refreshes for the buttons attached to a manual volume profile, dispatching on
 * the button's string Id. The click handler changes the button's renderer settings or its profile:
 * it steps the size limit, toggles flags, cycles enum modes or removes the profile. The refresh
 * handler reads that same state back into each button's Status and, for mode buttons, its Text.
 * Several click branches read button.Status, so they rely on a refresh having run after the last
 * change.
 */
#region

using System;
using System.Runtime.CompilerServices;
using EVDELIX.Common.Profile;
using EVDELIX.Core.Render;

#endregion

namespace EVDELIX.Indicator.VolumeProfiles.Render
{
    // ReSharper disable once InconsistentNaming
    internal partial class VolumeProfilesRenderer
    {
        #region Event Handlers

        /// <summary>
        /// Steps, toggles or cycles one setting chosen by the button Id, or removes the profile; an
        /// Id matching no case, including a null Id, changes nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnManualProfileButtonClickHandler(VolumeProfileButton button)
        {
            VolumeProfileWithEvo manualVolumeProfile;
            VolumeProfileRendererSettings settings;
            string tag;
            int maxBarsCount;

            if (button == null)
            {
                return;
            }

            // The profile must be a VolumeProfileWithEvo here, or the cast throws, though the
            // refresh handler only needs a VolumeProfile.
            manualVolumeProfile = (VolumeProfileWithEvo)button.Profile;
            settings = (VolumeProfileRendererSettings)button.Settings;
            tag = (string)button.Id;

            switch (tag)
            {
                case "[VPM/BTN] Lower TPO Height":

                    // Each size mode has its own step and floor. In pixels 15 becomes max(10, 5) =
                    // 10, and Status 0 marks the floor as reached.
                    if (settings.SizeMode == VolumeProfileSizeMode.Pixels)
                    {
                        settings.MaxSize = Math.Max(10d, settings.MaxSize - 10d);
                        button.Status = settings.MaxSize == 10d ? 0 : 1;
                    }
                    else if (settings.SizeMode == VolumeProfileSizeMode.BarsCount)
                    {
                        settings.MaxSize = Math.Max(1d, settings.MaxSize - 1d);
                        button.Status = settings.MaxSize == 1d ? 0 : 1;
                    }
                    else if (settings.SizeMode == VolumeProfileSizeMode.Percent)
                    {
                        // Percent steps by 2 but floors at 1, so 2 becomes max(1, 0) = 1.
                        settings.MaxSize = Math.Max(1d, settings.MaxSize - 2d);
                        button.Status = settings.MaxSize == 1d ? 0 : 1;
                    }

                    break;

                case "[VPM/BTN] Increase TPO Height":

                    if (settings.SizeMode == VolumeProfileSizeMode.Pixels)
                    {
                        // The pixel size is capped one below the width of the drawing area.
                        settings.MaxSize = Math.Min(Helper.Area.Width - 1, settings.MaxSize + 10d);
                        button.Status = settings.MaxSize == Helper.Area.Width ? 0 : 1;
                    }
                    else if (settings.SizeMode == VolumeProfileSizeMode.BarsCount)
                    {
                        // The cap is the profile's own bar span, counted inclusively: bars 100 to
                        // 119 give 20.
                        maxBarsCount = manualVolumeProfile.EndBarIndex - manualVolumeProfile.StartBarIndex + 1;
                        settings.MaxSize = Math.Min(maxBarsCount, settings.MaxSize + 1d);
                        button.Status = settings.MaxSize == maxBarsCount ? 0 : 1;
                    }
                    else if (settings.SizeMode == VolumeProfileSizeMode.Percent)
                    {
                        settings.MaxSize = Math.Min(100d, settings.MaxSize + 2d);
                        button.Status = settings.MaxSize == 100d ? 0 : 1;
                    }

                    break;

                case "[VPM/BTN] TPO Height":

                    // Status is above zero only when the last refresh found MaxSize different from
                    // the default, so the reset runs only then.
                    if (button.Status > 0)
                    {
                        settings.MaxSize = Parameters.ManualProfileDisplaySettings.MaxSize;
                    }

                    break;

                case "[VPM/BTN] Cycle Volume Bar Style":

                    // The next mode is Status + 1, modulo the number of enum values, so the last
                    // value wraps back to 0. This assumes the values run from zero with no gaps
                    // and that Status holds the current mode, as the refresh handler sets it.
                    settings.DisplayMode = (VolumeProfileDisplayMode)((button.Status + 1) % typeof(VolumeProfileDisplayMode).GetEnumValues().Length);

                    break;

                case "[VPM/BTN] Cycle Freeze Mode":

                    settings.Freeze = !settings.Freeze;

                    break;

                case "[VPM/BTN] State":

                    // The State button removes the whole manual profile rather than toggling a
                    // flag.
                    RemoveManualVolumeProfile(manualVolumeProfile);

                    break;

                case "[VPM/BTN] Update State":

                    // Toggles whether the profile keeps updating; the refresh handler shows this
                    // as the button's Status and Text.
                    manualVolumeProfile.IsLive = !manualVolumeProfile.IsLive;

                    break;

                case "[VPM/BTN] Lower bars count":

                    settings.ShowBarsCount = !settings.ShowBarsCount;

                    break;

                case "[VPM/BTN] Naked Lines State":

                    settings.DrawNakedLines = !settings.DrawNakedLines;

                    break;

                case "[VPM/BTN] Naked Lines Extend":

                    // Cycles like the bar style, wrapping with the modulo over the enum's value
                    // count.
                    settings.NakedLinesDisplayMode = (NakedLinesDisplayMode)((button.Status + 1) % typeof(NakedLinesDisplayMode).GetEnumValues().Length);

                    break;

                case "[VPM/BTN] Heat Map State":

                    settings.UseHeatMapForHistogramPlot = !settings.UseHeatMapForHistogramPlot;

                    break;

                case "[VPM/BTN] TPO State":

                    settings.DrawTpo = !settings.DrawTpo;

                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Writes the current state of the settings or profile into the button, so the button shows
        /// it and the click handler can read it back from Status. An unknown Id leaves the button
        /// untouched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnManualProfileButtonRefreshHandler(VolumeProfileButton button)
        {
            VolumeProfile manualVolumeProfile;
            VolumeProfileRendererSettings settings;
            string tag;

            if (button == null)
            {
                return;
            }

            // Only the start and end bar indexes and IsLive are read, so a plain VolumeProfile
            // suffices here.
            manualVolumeProfile = (VolumeProfile)button.Profile;
            settings = (VolumeProfileRendererSettings)button.Settings;
            tag = (string)button.Id;

            switch (tag)
            {
                case "[VPM/BTN] Naked Lines State":

                    button.Status = settings.DrawNakedLines ? 1 : 0;
                    break;

                case "[VPM/BTN] Cycle Freeze Mode":

                    button.Status = settings.Freeze ? 1 : 0;
                    break;

                case "[VPM/BTN] Cycle Volume Bar Style":

                    // Status holds the mode as its integer value, which the click handler then
                    // advances; a mode not listed below keeps the previous Text.
                    button.Status = (int)settings.DisplayMode;

                    switch (settings.DisplayMode)
                    {
                        case VolumeProfileDisplayMode.None:
                            button.Text = "Off";
                            break;

                        case VolumeProfileDisplayMode.Histogram:
                            button.Text = "Histogram";
                            break;

                        case VolumeProfileDisplayMode.Hologram:
                            button.Text = "Hologram";
                            break;

                        case VolumeProfileDisplayMode.FilledHologram:
                            button.Text = "Filled Hologram";
                            break;

                        case VolumeProfileDisplayMode.Bars:
                            button.Text = "Bars";
                            break;

                        case VolumeProfileDisplayMode.BarsWithEdge:
                            button.Text = "Bars With Edge";
                            break;
                    }

                    break;

                case "[VPM/BTN] Naked Lines Extend":

                    // Status holds the naked-line mode as its integer value for the click
                    // handler's cycle, and the text names the mode.
                    button.Status = (int)settings.NakedLinesDisplayMode;

                    switch (settings.NakedLinesDisplayMode)
                    {
                        case NakedLinesDisplayMode.None:
                            button.Text = "Off";
                            break;

                        case NakedLinesDisplayMode.ProfileEnd:
                            button.Text = "Profile End";
                            break;

                        case NakedLinesDisplayMode.UntilTraded:
                            button.Text = "Until Traded";
                            break;

                        case NakedLinesDisplayMode.Endless:
                            button.Text = "Endless";
                            break;
                    }

                    break;

                case "[VPM/BTN] TPO State":

                    button.Status = settings.DrawTpo ? 1 : 0;
                    break;

                case "[VPM/BTN] Heat Map State":

                    button.Status = settings.UseHeatMapForHistogramPlot ? 1 : 0;
                    break;

                case "[VPM/BTN] Lower bars count":

                    button.Status = settings.ShowBarsCount ? 1 : 0;
                    break;

                case "[VPM/BTN] Increase TPO Height":

                    // ReSharper disable once CompareOfFloatsByEqualityOperator
                    if (settings.SizeMode == VolumeProfileSizeMode.Pixels)
                    {
                        // With no drawing area the button stays enabled (Status 1). Otherwise it
                        // is disabled once MaxSize reaches the width minus one, the same cap the
                        // click handler applies.
                        button.Status = Helper.Area != null && settings.MaxSize >= Helper.Area.Width - 1 ? 0 : 1;
                    }
                    else if (settings.SizeMode == VolumeProfileSizeMode.BarsCount)
                    {
                        // Uses the same inclusive bar span as the click handler's cap, so a 20-bar
                        // profile disables the button at MaxSize 20.
                        button.Status = settings.MaxSize >= manualVolumeProfile.EndBarIndex - manualVolumeProfile.StartBarIndex + 1 ? 0 : 1;
                    }
                    else if (settings.SizeMode == VolumeProfileSizeMode.Percent)
                    {
                        button.Status = settings.MaxSize >= 100d ? 0 : 1;
                    }

                    break;

                case "[VPM/BTN] Lower TPO Height":

                    if (settings.SizeMode == VolumeProfileSizeMode.Pixels)
                    {
                        // These thresholds match the click handler's floors: 10 pixels, or 1 for
                        // both bars and percent.
                        button.Status = settings.MaxSize <= 10d ? 0 : 1;
                    }
                    else if (settings.SizeMode == VolumeProfileSizeMode.BarsCount)
                    {
                        button.Status = settings.MaxSize <= 1d ? 0 : 1;
                    }
                    else if (settings.SizeMode == VolumeProfileSizeMode.Percent)
                    {
                        button.Status = settings.MaxSize <= 1d ? 0 : 1;
                    }

                    break;

                case "[VPM/BTN] TPO Height":

                    // ReSharper disable once CompareOfFloatsByEqualityOperator
                    button.Status = settings.MaxSize == Parameters.ManualProfileDisplaySettings.MaxSize ? 0 : 1;
                    // Status 0 means MaxSize already equals the default, which keeps the click
                    // handler from resetting it.
                    break;

                case "[VPM/BTN] Update State":

                    button.Status = manualVolumeProfile.IsLive ? 1 : 0;
                    // The text switches between two markers depending on whether the profile is
                    // live.
                    button.Text = manualVolumeProfile.IsLive ? "[]" : "[!]";
                    break;

                case "[VPM/BTN] State":

                    // Always marks the remove button as active, whatever the profile's state.
                    button.Status = 1;
                    break;

                default:
                    return;
            }
        }

        #endregion
    }
}
