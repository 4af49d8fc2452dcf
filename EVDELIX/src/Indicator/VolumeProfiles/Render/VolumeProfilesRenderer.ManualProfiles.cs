/*
 * Manual volume profiles here get their on-chart buttons, hit-testing of profile edges under the
 * mouse, creation and removal, and switching between the manual-profile modes. Creation and
 * removal go to the engine, and the view is refreshed afterwards. The methods share the renderer
 * fields selectedFirstBar, newEdgeBarIndex, editedProfile, manualProfilesUnderCursor and
 * manualProfileMode. ChangeManualProfileMode resets these fields to match the new mode, and the
 * edge lookups read the list it fills when returning to None. The button names passed at creation
 * are the keys that SetProfileButtonsVisibility later uses to find the buttons.
 */
#region Using declarations
using System;
using System.Windows.Forms;

using EVDELIX.Common.Profile;
using static EVDELIX.Common.Settings;
using EVDELIX.Core.Render;


using EVDELIX.Indicator.VolumeProfiles.Core;
using System.IO;
using System.Xml.Serialization;

using SharpDX.Direct2D1;

using NinjaTrader.Gui.Chart;

#endregion

namespace EVDELIX.Indicator.VolumeProfiles.Render
{
    internal partial class VolumeProfilesRenderer : RendererBase<VolumeProfilesEngine, VolumeProfilesRendererParameters>
    {
        #region Button handling

        #region Button actions

        /// <summary>
        /// Registers the buttons of one profile with its settings. Each button is tied to the same
        /// click and refresh handlers and is told apart by its name string. Nothing is added when
        /// ShowProfileButtons is off.
        /// </summary>
        private void AddManualProfileButtons(VolumeProfileWithEvo profile, VolumeProfileRendererSettings settings)
        {
            // SetProfileButtonsVisibility checks the same flag, so it never looks up buttons that
            // were not created.
            if (!settings.ShowProfileButtons)
            {
                return;
            }

            // Positions count outward from the profile. Positive values run to the right (1, 2,
            // 3…), and negative values run to the left (-1, -2…). The post-increment gives the
            // first button 1 and the next one 2.
            Int32 position = 1;
            // Buttons on the top, to the right
            settings.Buttons.AddButton(new VolumeProfileButton(
                profile,
                settings,
                "ToggleManualProfileDisplay",
                "Toggle manual profile",
                VolumeProfileButton.ProfileSide.Top,
                position++,
                OnManualProfileButtonClickHandler,
                OnManualProfileButtonRefreshHandler,
                null,
                VolumeProfileButton.ButtonType.Toggle1));
            // The names "TogglePOC", "ToggleVA" and "ToggleStopAtPOC" must match the strings used
            // in SetProfileButtonsVisibility. Otherwise their Status can no longer be synced from
            // the settings.
            settings.Buttons.AddButton(new VolumeProfileButton(
                profile,
                settings,
                "TogglePOC",
                "POC",
                VolumeProfileButton.ProfileSide.Top,
                position++,
                OnManualProfileButtonClickHandler,
                OnManualProfileButtonRefreshHandler,
                null,
                VolumeProfileButton.ButtonType.Toggle1));
            settings.Buttons.AddButton(new VolumeProfileButton(
                profile,
                settings,
                "ToggleVA",
                "VA",
                VolumeProfileButton.ProfileSide.Top,
                position++,
                OnManualProfileButtonClickHandler,
                OnManualProfileButtonRefreshHandler,
                null,
                VolumeProfileButton.ButtonType.Toggle1));
            settings.Buttons.AddButton(new VolumeProfileButton(
                profile,
                settings,
                "ToggleStopAtPOC",
                "Stop Profile at POC",
                VolumeProfileButton.ProfileSide.Top,
                position++,
                OnManualProfileButtonClickHandler,
                OnManualProfileButtonRefreshHandler,
                null,
                VolumeProfileButton.ButtonType.Toggle1));
            settings.Buttons.AddButton(new VolumeProfileButton(
                profile,
                settings,
                "ToggleLastManualProfileDisplayed",
                "Toggle last manual profile",
                VolumeProfileButton.ProfileSide.Top,
                position++,
                OnManualProfileButtonClickHandler,
                OnManualProfileButtonRefreshHandler,
                null,
                VolumeProfileButton.ButtonType.Toggle1));

            // Buttons on the top, to the left
            position = -1;
            // The left-hand top row starts at -1 and decrements, so "Last" is -1, "Before last" is
            // -2 and "Cancel" is -3. Each Toggle2 button here gets an array naming the other two
            // buttons of this row.
            settings.Buttons.AddButton(new VolumeProfileButton(
                profile,
                settings,
                "Last",
                "Last manual profile",
                VolumeProfileButton.ProfileSide.Top,
                position--,
                OnManualProfileButtonClickHandler,
                OnManualProfileButtonRefreshHandler,
                new String[] {"Before last", "Cancel"},
                VolumeProfileButton.ButtonType.Toggle2,
                18));
            // The array lists "Last" and "Cancel", the two siblings of this button in the same
            // row.
            settings.Buttons.AddButton(new VolumeProfileButton(
                profile,
                settings,
                "Before last",
                "Before last manual profile",
                VolumeProfileButton.ProfileSide.Top,
                position--,
                OnManualProfileButtonClickHandler,
                OnManualProfileButtonRefreshHandler,
                new String[] {"Last", "Cancel"},
                VolumeProfileButton.ButtonType.Toggle2,
                10));
            settings.Buttons.AddButton(new VolumeProfileButton(
                profile,
                settings,
                "Cancel",
                "Cancel",
                VolumeProfileButton.ProfileSide.Top,
                position--,
                OnManualProfileButtonClickHandler,
                OnManualProfileButtonRefreshHandler,
                new String[] {"Before last", "Last"},
                VolumeProfileButton.ButtonType.Toggle2,
                18));

            // Buttons on the bottom, to the right
            position = 1;
            // One Vs Two driving side
            settings.Buttons.AddButton(new VolumeProfileButton(
                profile,
                settings,
                "Toggle1Vs2Side",
                "Set 1 Vs 2 driving side",
                VolumeProfileButton.ProfileSide.Bottom,
                position++,
                OnManualProfileButtonClickHandler,
                OnManualProfileButtonRefreshHandler,
                null,
                VolumeProfileButton.ButtonType.Toggle1,
                50));
            // On the bottom side the numbering restarts at 1. "Toggle1Vs2Side" takes 1, this
            // button takes 2 and "ShowManualProfileOptions" takes 3.
            settings.Buttons.AddButton(new VolumeProfileButton(
                profile,
                settings,
                "ShowManualProfileContextMenu",
                "Show Options",
                VolumeProfileButton.ProfileSide.Bottom,
                position++,
                OnManualProfileButtonClickHandler,
                OnManualProfileButtonRefreshHandler,
                null,
                VolumeProfileButton.ButtonType.Enum,
                45));
            settings.Buttons.AddButton(new VolumeProfileButton(
                profile,
                settings,
                "ShowManualProfileOptions",
                "Show Options",
                VolumeProfileButton.ProfileSide.Bottom,
                position++,
                OnManualProfileButtonClickHandler,
                OnManualProfileButtonRefreshHandler,
                null,
                VolumeProfileButton.ButtonType.Enum,
                45));

            // Button bottom-left : Delete profile
            position = -1;
            // The bottom row is restarted at -1, so the delete button sits first to the left on
            // the bottom side.
            settings.Buttons.AddButton(new VolumeProfileButton(
                profile,
                settings,
                "DeleteProfile",
                "Delete profile",
                VolumeProfileButton.ProfileSide.Bottom,
                position--,
                OnManualProfileButtonClickHandler,
                OnManualProfileButtonRefreshHandler,
                null,
                VolumeProfileButton.ButtonType.Toggle2));
        }
        #endregion
        #region Button Refresh actions

        /// <summary>
        /// Copies the current settings flags into the Status of the top toggle buttons, using 1 for
        /// on and 0 for off, so each button shows the state it would change. It does nothing for
        /// null settings.
        /// </summary>
        private void SetProfileButtonsVisibility(VolumeProfileRendererSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            // With buttons hidden, AddManualProfileButtons added none, so the GetButton lookups
            // below are skipped.
            if (!settings.ShowProfileButtons)
            {
                return;
            }

            // For example, HighlightPoc = true sets "TogglePOC" to Status 1, and false sets it to
            // 0.
            settings.Buttons.GetButton("ToggleManualProfileDisplay").Status = settings.IsVisble ? 1 : 0;
            settings.Buttons.GetButton("TogglePOC").Status = settings.HighlightPoc ? 1 : 0;
            settings.Buttons.GetButton("ToggleVA").Status = settings.HighlightVa1 ? 1 : 0;
            settings.Buttons.GetButton("ToggleStopAtPOC").Status = settings.StopAtPoc ? 1 : 0;
            settings.Buttons.GetButton("ToggleLastManualProfileDisplayed").Status = settings.ShowLastProfile ? 1 : 0;
        }

        #endregion

        #endregion

        #region Handling of bar under cursor

        /// <summary>
        /// Returns the first profile in manualProfilesUnderCursor whose start bar is the bar under
        /// the cursor. It returns null when the list is empty or nothing matches.
        /// </summary>
        private VolumeProfileWithEvo CheckStartBarUnderCursor()
        {
            foreach (VolumeProfileWithEvo profile in manualProfilesUnderCursor)
            {
                // Only an exact bar match counts. A profile starting at bar 120 is found only
                // while the cursor is on bar 120.
                if (profile.StartBarIndex != Helper.BarIndexUnderCursor)
                {
                    continue;
                }
                return profile;
            }
            return null;
        }

        /// <summary>
        /// Same search as CheckStartBarUnderCursor, but it matches the end bar and returns null
        /// when no profile qualifies.
        /// </summary>
        private VolumeProfileWithEvo CheckEndBarUnderCursor()
        {
            foreach (VolumeProfileWithEvo profile in manualProfilesUnderCursor)
            {
                // Live profiles are skipped, so only a profile that is not live can be returned by
                // its end bar.
                if (profile.IsLive)
                {
                    continue;
                }
                
                if (profile.EndBarIndex != Helper.BarIndexUnderCursor)
                {
                    continue;
                }
                return profile;
            }
            return null;
        }
        #endregion

        #region CreateManualVolumeProfile / RemoveManualVolumeProfile
        /// <summary>
        /// Only acts in Create mode. Calls made in any other mode are ignored, and the engine is
        /// not touched.
        /// </summary>
        private void CreateManualVolumeProfile(Int32 startBarIndex, Int32 endBarIndex)
        {
            if (manualProfileMode != ManualProfileMode.Create)
            {
                return;
            }
            Engine.CreateNewManualProfile(startBarIndex, endBarIndex);
            // Leaving Create for None clears the selection, reloads the profiles under the cursor
            // and refreshes. A separate refresh call is not needed here because the mode always
            // differs at this point.
            ChangeManualProfileMode(ManualProfileMode.None);
        }

        /// <summary>
        /// A null profile is ignored. Otherwise the engine drops the profile and the chart is
        /// refreshed so it disappears.
        /// </summary>
        private void RemoveManualVolumeProfile(VolumeProfileWithEvo profile)
        {
            if (profile == null)
            {
                return;
            }
            Engine.RemoveManualProfile(profile);
            CallRefresh();
        }
        #endregion

        #region ChangeManualProfileMode
        /// <summary>
        /// Switches the manual-profile mode and resets the shared selection state to match, then
        /// refreshes.
        /// </summary>
        private void ChangeManualProfileMode(ManualProfileMode mode)
        {
            // Requesting the current mode returns without touching state or refreshing.
            if (mode == manualProfileMode)
            {
                return;
            }

            manualProfileMode = mode;
            switch (mode)
            {
                // Entering Create clears everything, including the under-cursor list, so no old
                // profile edge can be matched while drawing a new one.
                case ManualProfileMode.Create:
                    selectedFirstBar = -1;
                    newEdgeBarIndex = -1;
                    editedProfile = null;
                    manualProfilesUnderCursor.Clear();
                    break;
                // Editing keeps editedProfile and seeds the moving edge with the current cursor
                // bar. For example, a cursor on bar 57 makes newEdgeBarIndex 57.
                case ManualProfileMode.EditStart:
                case ManualProfileMode.EditEnd:
                    selectedFirstBar = -1;
                    newEdgeBarIndex = Helper.BarIndexUnderCursor;
                    break;
                // The context menu leaves all selection state as it is.
                case ManualProfileMode.ContextMenu:
                    break;
                // Returning to None clears the selection and rebuilds manualProfilesUnderCursor,
                // which the edge lookups above search.
                case ManualProfileMode.None:
                    selectedFirstBar = -1;
                    newEdgeBarIndex = -1;
                    editedProfile = null;
                    GetManualProfilesUnderCursor();
                    break;
            }
            // Every actual mode change ends in one refresh, whatever the new mode is.
            CallRefresh();
        }
        #endregion
    }
}
