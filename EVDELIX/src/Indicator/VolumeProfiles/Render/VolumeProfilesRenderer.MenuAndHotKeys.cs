/*
 * Handles chart context-menu clicks and hotkey setup for the volume profiles renderer.
 * onMenuClicked reads the clicked item's string tag and does one of four things: it starts manual
 * profile creation, frees and removes every manual profile, copies the item's check state into a
 * show, highlight or extend flag, or parses a display mode number out of a prefixed tag.
 * onRegisterAllHotKeys binds the manual profile hotkey to the same tag the menu uses for creating
 * a profile, so both routes reach ChangeManualProfileMode. The handlers write to Parameters, to
 * per-profile entries in manualProfileSettings and to Engine.ManualProfiles.
 */
using System;
using EVDELIX.Core.Render;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Indicator.VolumeProfiles.Core;
using EVDELIX.Indicator.VolumeProfiles.Render;
using NinjaTrader.Gui.Tools;
using NinjaTrader.Gui;

using Color = System.Windows.Media.Color;
using Brush = System.Windows.Media.Brush;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using EVDELIX.Common.Profile;

namespace EVDELIX.Indicator.VolumeProfiles.Render
{
    internal partial class VolumeProfilesRenderer : RendererBase
        <VolumeProfilesEngine, VolumeProfilesRendererParameters>
    {

        #region [Protected methods]

        /// <summary>
        /// Dispatches on the clicked item's tag. Exact-match tags are handled in the switch, and
        /// prefixed tags are handled by the checks after it. Most cases copy sender.IsChecked as
        /// is, so the target flag mirrors the item's check state after the click rather than being
        /// toggled here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void onMenuClicked(NTMenuItem sender)
        {
            // A click without a sender or a tag changes nothing.
            if (sender == null)
                return;

            if (sender.Tag == null)
                return;

            // The switch below compares this string ordinally. A tag that matches no case falls
            // through to the prefix checks.
            string menuItemTag = (sender.Tag as string);

            switch (menuItemTag)
            {
                // nameof yields the property name, here "LblManualProfilesNew", so the item's tag
                // must hold that name and not the localized label text.
                case nameof(Resources.LblManualProfilesNew):
                    {
                        ChangeManualProfileMode(ManualProfileMode.Create);
                        break;
                    }
                case nameof(Resources.LblManualProfilesRemoveAll):
                    {
                        // Each profile goes to Disposer.FreeObject before the list is emptied.
                        // Clearing first would leave nothing to iterate, and the profiles would
                        // never be freed.
                        foreach (var profile in Engine.ManualProfiles)
                        {
                            Disposer.FreeObject(profile);
                        }

                        Engine.ManualProfiles.Clear();
                        break;
                    }
                // The three plot toggles switch whole profile groups (periodical, cumulative,
                // manual) on or off.
                case nameof(Resources.LblPlotPeriodicalProfiles):
                    {
                        Parameters.ShowPeriodicalProfiles = sender.IsChecked;
                        break;
                    }
                case nameof(Resources.LblPlotCumulativeProfile):
                    {
                        Parameters.ShowCumulativeProfile = sender.IsChecked;
                        break;
                    }
                case nameof(Resources.LblPlotManualProfiles):
                    {
                        Parameters.ShowManualProfiles = sender.IsChecked;
                        break;
                    }
                // These tags are literal strings, not nameof values, so a renamed menu item must
                // keep this exact text.
                case "ShowDevelopingProfile":
                    {
                        Parameters.ShowDevelopingProfile = sender.IsChecked;
                        break;
                    }
                case "ShowProfileToolbar":
                    {
                        Parameters.ShowProfileToolbar = sender.IsChecked;
                        break;
                    }
                // The default manual settings change only if they already highlight the value
                // area. Each per-profile entry changes only where that profile highlights it. For
                // example, a checked click with profile A (HighlightVa1 true) and profile B
                // (false) sets A.ExtendVolumeArea to true and leaves B as it was.
                case "ExtendVolumeArea":
                    {
                        if (Parameters.ManualProfileDisplaySettings.HighlightVa1)
                            Parameters.ManualProfileDisplaySettings.ExtendVolumeArea = sender.IsChecked;

                        foreach (var profile in manualProfileSettings.Values)
                        {
                            if (!profile.HighlightVa1)
                                continue;

                            profile.ExtendVolumeArea = sender.IsChecked;
                        }
                        break;
                    }
                // This follows the same gating as the value area case, keyed on HighlightPoc for
                // the defaults and for each profile entry.
                case "ExtendPoc":
                    {
                        if (Parameters.ManualProfileDisplaySettings.HighlightPoc)
                            Parameters.ManualProfileDisplaySettings.ExtendPoc = sender.IsChecked;

                        foreach (var profile in manualProfileSettings.Values)
                        {
                            if (!profile.HighlightPoc)
                                continue;

                            profile.ExtendPoc = sender.IsChecked;
                        }
                        break;
                    }
                // The gate here is the volume nodes display mode. Nodes extend only where that
                // mode is something other than None.
                case "ExtendVolumeNodes":
                    {
                        if (Parameters.ManualProfileDisplaySettings.VolumeNodesDisplayMode != VolumeNodesDisplayMode.None)
                            Parameters.ManualProfileDisplaySettings.ExtendVolumeNodes = sender.IsChecked;

                        foreach (var profile in manualProfileSettings.Values)
                        {
                            if (profile.VolumeNodesDisplayMode == VolumeNodesDisplayMode.None)
                                continue;

                            profile.ExtendVolumeNodes = sender.IsChecked;
                        }
                        break;
                    }
                // Unlike the extend cases, this one updates only the default manual settings and
                // leaves the per-profile entries in manualProfileSettings unchanged.
                case "ShowVolumeNodesLabels":
                    {
                        if (Parameters.ManualProfileDisplaySettings.VolumeNodesDisplayMode != VolumeNodesDisplayMode.None)
                            Parameters.ManualProfileDisplaySettings.ShowVolumeNodesLabels = sender.IsChecked;
                        break;
                    }
                // Every "PVCS_" tag writes to the periodical profile display settings only.
                // Cumulative and manual settings are not affected.
                case "PVCS_ShowPoc":
                    {
                        Parameters.PeriodicalProfileDisplaySettings.HighlightPoc = sender.IsChecked;
                        break;
                    }
                case "PVCS_ShowValueArea":
                    {
                        Parameters.PeriodicalProfileDisplaySettings.HighlightVa1 = sender.IsChecked;
                        break;
                    }
                case "PVCS_ShowVwap":
                    {
                        // The tag says Vwap, but the value stored is the HighlightMean flag.
                        Parameters.PeriodicalProfileDisplaySettings.HighlightMean = sender.IsChecked;
                        break;
                    }
                // The naked POC toggle is keyed by a nameof resource name, unlike the literal
                // "PVCS_" tags around it.
                case nameof(Resources.LblNakedLevelsShowUntestedPoc):
                    {
                        Parameters.PeriodicalProfileDisplaySettings.ShowNakedPoc = sender.IsChecked;
                        break;
                    }
                case "PVCS_ShowHighVolumeNodes":
                    {
                        Parameters.PeriodicalProfileDisplaySettings.ShowHighVolumeNodes = sender.IsChecked;
                        break;
                    }
                case "PVCS_ShowLowVolumeNodes":
                    {
                        Parameters.PeriodicalProfileDisplaySettings.ShowLowVolumeNodes = sender.IsChecked;
                        break;
                    }
                case "PVCS_ShowStatistics":
                    {
                        Parameters.PeriodicalProfileDisplaySettings.ShowStatistics = sender.IsChecked;
                        break;
                    }
                case "PVCS_ShowPriceLabels":
                    {
                        Parameters.PeriodicalProfileDisplaySettings.ShowPriceLabels = sender.IsChecked;
                        break;
                    }
                // The volume labels item maps to the ShowValues flag.
                case "PVCS_ShowVolumeLabels":
                    {
                        Parameters.PeriodicalProfileDisplaySettings.ShowValues = sender.IsChecked;
                        break;
                    }
                case "PVCS_ShowSessionRange":
                    {
                        Parameters.PeriodicalProfileDisplaySettings.ShowSessionRange = sender.IsChecked;
                        break;
                    }
            }

            // The prefix checks run after the switch and are independent of it. None of the switch
            // tags carries one of these prefixes, so one click sets at most one value. The rest of
            // the tag after the prefix must be an integer: int.Parse throws on anything else, for
            // example "LblPeriodicalProfileDisplay.Id3" gives display mode 3. The integer is cast to
            // the enum without a range check, so an unlisted number is stored as is.
            if (menuItemTag.StartsWith("LblPeriodicalProfileDisplay.Id"))
            {
                int displayMode = int.Parse(menuItemTag.Replace("LblPeriodicalProfileDisplay.Id", ""));

                Parameters.PeriodicalProfileDisplaySettings.DisplayMode = (VolumeProfileDisplayMode)displayMode;
            }

            if (menuItemTag.StartsWith("LblCumulativeProfileDisplay.Id"))
            {
                int displayMode = int.Parse(menuItemTag.Replace("LblCumulativeProfileDisplay.Id", ""));

                Parameters.CumulativeProfileDisplaySettings.DisplayMode = (VolumeProfileDisplayMode)displayMode;
            }

            if (menuItemTag.StartsWith("LblNakedLinesDisplayMode.Id"))
            {
                int displayMode = int.Parse(menuItemTag.Replace("LblNakedLinesDisplayMode.Id", ""));

                // The naked lines mode is stored in the periodical settings even though its tag
                // has no periodical prefix.
                Parameters.PeriodicalProfileDisplaySettings.NakedLinesDisplayMode
                    = (NakedLinesDisplayMode)displayMode;
            }

            if (menuItemTag.StartsWith("LblCumulativeProfileDisplayVolumeNodes.Id"))
            {
                // This prefix also starts with "LblCumulativeProfileDisplay", but it continues
                // with "VolumeNodes" and not ".Id", so the cumulative display mode check above
                // does not match it.
                int displayMode = int.Parse(menuItemTag.Replace("LblCumulativeProfileDisplayVolumeNodes.Id", ""));

                Parameters.CumulativeProfileDisplaySettings
                    .VolumeNodesDisplayMode = (VolumeNodesDisplayMode)displayMode;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void onRegisterAllHotKeys()
        {
            // Registers the base hotkeys first, then binds the manual profile hotkey to the same
            // "New profile" item tag that onMenuClicked handles, so the hotkey and the menu
            // item start the same action.
            base.onRegisterAllHotKeys();

            // The hotkey value is read from Parameters.ManualAddProfileHotKey at the moment this
            // runs. The tag passed here is the same one the first switch case handles.
            HotKeyBindingManager.Instance.AddOrUpdateHotKeyMenuAction(this,
                nameof(Resources.LblManualProfilesNew), "ConfigSettings_PVProfilesPage_CreateProfileManually",
                Parameters.ManualAddProfileHotKey, null);
        }

        #endregion

    }
}
