/*
 * Draws the volume profile renderer's content on each pass and keeps the render settings for each
 * manual profile in step with the engine. onDrawEngine first copies the engine's POC/VA settings
 * onto the display settings. It then draws, in order, the periodic profiles with their evolving
 * values, the cumulative profile, the manual profiles, the edge under the cursor and the
 * creation-mode guide lines. The manualProfileSettings dictionary maps each engine profile to its
 * own settings and buttons. Entries are created and freed as profiles appear and disappear, and
 * they are rebuilt when profile display properties change.
 */
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Profile;
using EVDELIX.Core;
using EVDELIX.Core.Render;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using NinjaTrader.Gui;
using NinjaTrader.NinjaScript.Indicators;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Brush = SharpDX.Direct2D1.Brush;
using EVDELIX.Drawing;
using EVDELIX.Common.Profile.Statistics.PocVa;

namespace EVDELIX.Indicator.VolumeProfiles.Render
{
	partial class VolumeProfilesRenderer : RendererBase<Core.VolumeProfilesEngine, VolumeProfilesRendererParameters>
	{
		#region Common

		#region methods

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void onPropertyChangedHandler(string propertyName)
		{
			// The base handler runs first, so it still sees every property, including those that
			// return early below.
			base.onPropertyChangedHandler(propertyName);

			#region hotKeyBindings
			
			// A matching hot-key property re-registers the historic creation-mode menu action with
			// the current ManualAddProfileHotKey. The return keeps the profile settings below from
			// being rebuilt.
			if( IsProperty(propertyName,@"^Operations/Profile/.*Range.*TimeHotKey$",TextComparator.RegExp) )
			{
				HotKeyBindingManager.Instance
					.AddOrUpdateHotKeyMenuAction(this
							, @"Operations/Profile/VolumeProfileHistoricCreationMode"
							, @"Operations/Profile/VolumeProfileHistoricCreationModeHotKey"
							, this.Parameters.ManualAddProfileHotKey
							, null
					);
				return;
			}
			
			#endregion

			#region cursorVisibility
			
			// A cursor setting only needs a repaint, not new profile settings.
			if( IsProperty(propertyName,@"^Render/Cursor",TextComparator.RegExp) )
			{
				CallForcedRefresh();
				return;
			}

			#endregion

			#region volume profiles

			// if the properties name match to something
			if( !IsProperty(propertyName,@"^(Zones|Profile|(Periodic(al)?|Cumulative))[/_]",TextComparator.RegExp) )
				return;

			// repaint existing manual Volume Profiles with the new settings
			var oldManualProfiles = manualProfileSettings.Keys.ToArray();
			// The loop runs over a copied key array because it removes entries and replaces
			// values, which would break a live enumeration of the dictionary.
			foreach( var profile in oldManualProfiles )
			{
				var curSettings = manualProfileSettings[profile];
				// A null entry is dropped, not rebuilt.
				if( curSettings == null )
				{
					manualProfileSettings.Remove(profile);
					continue;
				}
				// New settings start from the current manual display settings, but the per-profile
				// text format, level limit, ticks per bar and display mode are carried over.
				var newSettings = new VolumeProfileRendererSettings(Parameters.ManualProfileDisplaySettings);
				newSettings.ProfileTextFormat = curSettings.ProfileTextFormat;
				newSettings.DisplayMaxLevels = curSettings.DisplayMaxLevels;
				newSettings.NbTicksPerBar = curSettings.NbTicksPerBar;
				newSettings.DisplayMode = curSettings.DisplayMode;
				// The new buttons are added before the old settings lose theirs and are freed.
				AddManualProfileButtons(profile, newSettings);
				manualProfileSettings[profile] = newSettings;
				curSettings.RemoveButtons();
				Disposer.FreeObject(curSettings, null);
			}
			
			#endregion
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void onDrawEngine()
		{
			// This runs first so that every renderer below reads the current POC/VA settings.
			PrepareDrawing();
			DrawPeriodicalVolumeProfiles();
			DrawCumulativeVolumeProfile();
			DrawManualVolumeProfiles();
			DrawManualVolumeProfileEdgeUnderCursor();
			DrawManualProfileCreationMode();
		}

		#region private methods

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PrepareDrawing()
		{
			// The display settings follow the engine's POC/VA settings, which the indicator may have replaced.
			Parameters.ManualProfileDisplaySettings.PocVaSettings = Engine.Parameters.ManualProfilePocVaSettings;
			Parameters.PeriodicalProfileDisplaySettings.PocVaSettings = Engine.Parameters.PeriodicalProfilePocVaSettings;
			Parameters.CumulativeProfileDisplaySettings.PocVaSettings = Engine.Parameters.CumulativeProfilePocVaSettings;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DrawManualProfileCreationMode()
		{
			// Guide lines are drawn only while creating a profile and only when a drawing area
			// exists.
			if( manualProfileMode != ManualProfileMode.Create || Helper.Area == null )
				return;
			// Each dashed vertical line marks either the first selected bar or the bar under the
			// cursor. A negative index means that bar is not set, and it is skipped.
			foreach( var barIndex in new[] { selectedFirstBar, Helper.BarIndexUnderCursor } )
				if( barIndex >= 0 )
					Helper.DrawLine(Helper.GetXPos(barIndex), Helper.Area.Top, Helper.GetXPos(barIndex), Helper.Area.Bottom, Parameters.DxBrushManualProfileEdge, 2, LineDashStyle.Dash);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DrawEvoValues(VolumeProfileWithEvo profile, VolumeProfileRendererSettings settings)
		{
			if( profile == null || settings == null || settings.ProfileArea == null )
				return;
			if( settings.EvoValuesDisplay == PocVaStatisticsMode.None || settings.DisplayMode == VolumeProfileDisplayMode.None )
				return;
			// The loop is clamped to both the visible bars and the profile's span. If the profile
			// is entirely off screen, firstIndex exceeds lastIndex and nothing is drawn.
			var firstIndex = Math.Max(Helper.FirstVisibleBar, profile.StartBarIndex);
			var lastIndex = Math.Min(Helper.LastVisibleBar, profile.CurrentEndBarIndex);
			for( var i = firstIndex; i <= lastIndex; ++i )
			{
				// Each evo segment spans one bar width centred on the bar, clipped to the profile
				// area; e.g. with x=100 and BarWidth=8 the segment runs from 96 to 104 unless Left
				// or Right cut it.
				var lowerBoundXValue = Math.Max(settings.ProfileArea.Left, Helper.GetXPos(i)-Helper.BarWidth*0.5f);
				// The right end is measured from the clipped left end. For example, with Left=98,
				// x=100 and BarWidth=8, the segment runs from 98 to 106, subject to Right.
				var upperBoundXValue = Math.Min(settings.ProfileArea.Right, lowerBoundXValue+Helper.BarWidth);
				// A bar with no evo value is skipped.
				var evo = profile.GetEvoValue(i);
				if( evo == null )
					continue;
				if( settings.ShowEvoMean && evo.Mean.HasValue )
					DrawEvoLine(lowerBoundXValue, upperBoundXValue, evo.Mean.Value, settings.LineEvoMean);
				if( settings.ShowEvoVaMean && evo.VaMean.HasValue )
					DrawEvoLine(lowerBoundXValue, upperBoundXValue, evo.VaMean.Value, settings.LineEvoVaMean);
				// A disabled VA becomes null and is skipped. Comparing by reference against
				// evo.Va1 picks which line style to use.
				foreach( var va in new[] { settings.ShowEvoVa1 ? evo.Va1 : null, settings.ShowEvoVa2 ? evo.Va2 : null } )
				{
					if( va == null )
						continue;
					DrawEvoLine(lowerBoundXValue, upperBoundXValue, va.High, va == evo.Va1 ? settings.LineEvoVa1 : settings.LineEvoVa2);
					DrawEvoLine(lowerBoundXValue, upperBoundXValue, va.Low, va == evo.Va1 ? settings.LineEvoVa1 : settings.LineEvoVa2);
				}
				// The POC is drawn after the VA lines, so it lies on top of them.
				if( settings.ShowEvoPoc && evo.Poc.HasValue )
					DrawEvoLine(lowerBoundXValue, upperBoundXValue, evo.Poc.Value, settings.LineEvoPoc);
			}
		}

		private void DrawEvoLine(float left, float right, double price, LineSettings line)
		{
			// Each evo value is a horizontal line at the y position of its price.
			var y = Helper.GetYPos(price);
			Helper.DrawLine(left, y, right, y, line);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DrawPeriodicalVolumeProfiles()
		{
			// The engine must calculate periodic profiles and the renderer must show them; either
			// flag alone draws nothing.
			if( !Engine.Parameters.CalculatePeriodicalProfiles || !Parameters.ShowPeriodicalProfiles )
				return;
			foreach( var profile in Engine.PeriodicalProfiles )
			{
				// When sticking is on, the last periodic profile is passed typed as VolumeProfile,
				// but only if it starts left of the first visible bar.
				if( Parameters.PeriodicalProfileStickLastOnLeft
					&& ReferenceEquals(profile, Engine.PeriodicalProfiles.LastItem())
					&& profile.StartBarIndex < Helper.FirstVisibleBar )
					periodicalVolumeRenderer.Render(Helper, Parameters.PeriodicalProfileDisplaySettings, (VolumeProfile)profile);
				else
					periodicalVolumeRenderer.Render(Helper, Parameters.PeriodicalProfileDisplaySettings, profile);
				// Evo values are drawn for every periodic profile, whichever branch rendered it.
				DrawEvoValues(profile, Parameters.PeriodicalProfileDisplaySettings);
			}
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DrawCumulativeVolumeProfile()
		{
			if( Engine.Parameters.CalculateCumulativeProfile && Parameters.ShowCumulativeProfile )
				volumeRenderer.Render(Helper, Parameters.CumulativeProfileDisplaySettings, Engine.CumulativeProfile);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DrawManualVolumeProfiles()
		{
			// The list is cleared before the early return, so hidden manual profiles never count
			// as visible.
			visibleManualProfiles.Clear();
			if( !Engine.Parameters.CanCreateManualProfiles || !Parameters.ShowManualProfiles )
				return;

			var profilesChanged = false;
			// Create a VolumeProfileRendererSetting for all new profiles
			foreach( var profile in Engine.ManualProfiles )
			{
				// Settings and buttons are created only once per profile.
				if( manualProfileSettings.ContainsKey(profile) )
					continue;
				var newSettings = new VolumeProfileRendererSettings(Parameters.ManualProfileDisplaySettings);
				AddManualProfileButtons(profile,newSettings);
				manualProfileSettings.Add(profile,newSettings);
				profilesChanged = true;
			}

			// free the settings of the profiles that no longer exist
			var profileBoxes = manualProfileSettings.Where(kvp => !Engine.ManualProfiles.Contains(kvp.Key)).ToArray();
			// These entries belong to profiles the engine no longer holds. An entry with a null
			// value is skipped and stays in the dictionary.
			for( var i = 0; i < profileBoxes.Length; ++i )
			{
				var pn = profileBoxes[i];
				if( pn.Value == null )
					continue;
				// The profile's buttons are removed while its settings are freed.
				Disposer.FreeObject(pn.Value, settings => settings.RemoveButtons());
				manualProfileSettings.Remove(pn.Key);
				profilesChanged = true;
			}

			// When the set of profiles changed, this pass only forces a refresh. The next pass
			// draws with all settings in place.
			if( profilesChanged )
			{
				CallForcedRefresh();
				return;
			}

			foreach( var profile in Engine.ManualProfiles )
			{
				if( !manualProfileSettings.ContainsKey(profile) )
					continue;
				// While a manual mode is active, the edited profile is neither drawn here nor
				// listed as visible.
				if( manualProfileMode != ManualProfileMode.None && ReferenceEquals(profile,editedProfile) )
					continue;
				var rendererSettings = manualProfileSettings[profile];
				// Button visibility is updated before rendering.
				SetProfileButtonsVisibility(rendererSettings);
				volumeRenderer.Render(Helper,rendererSettings,profile);
				DrawEvoValues(profile, rendererSettings);
				// Only profiles actually drawn in this pass are recorded.
				visibleManualProfiles.Add(profile);
			}
		}
		
		#endregion
		
		#endregion

		#endregion
	}
}
