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

namespace EVDELIX.Indicator.VolumeProfiles.Render
{
	partial class VolumeProfilesRenderer : RendererBase<Core.VolumeProfilesEngine, VolumeProfilesRendererParameters>
	{
		#region Common

		#region methods

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void onPropertyChangedHandler(string propertyName)
		{
			base.onPropertyChangedHandler(propertyName);

			#region hotKeyBindings
			
			if( IsProperty(propertyName,@"^Operations/Profile/.*Range.*TimeHotKey$",TextComparator.RegExp) )
			{
				// Any change to a range or time hotkey re-registers only the historic creation
				// mode hotkey binding, then stops, since hotkey properties need no profile
				// rebuild.
				HotKeyBindingManager.Instance
					.AddOrUpdateHotKeyMenuAction(this
							, @"Operations/Profile/VolumeProfileHistoricCreationMode"
							, @"Operations/Profile/VolumeProfileHistoricCreationModeHotKey"
							, this.Parameters.VolumeProfileHistoricCreationModeHotKey
							, null
					);
				return;
			}
			
			#endregion

			#region cursorVisibility
			
			// Cursor settings only restyle the periodic renderer; manual profile settings are left
			// untouched.
			if( IsProperty(propertyName,@"^Render/Cursor",TextComparator.RegExp) )
			{
				periodicalVolumeRenderer?.Restyle(Parameters.Render);
				return;
			}

			#endregion

			#region volume profiles

			// if the properties name match to something
			if( !IsProperty(propertyName,@"^(Zones|Profile|(Periodic(al)?|Cumulative))[/_]",TextComparator.RegExp) )
				return;

			// repaint existing manual Volume Profiles with the new settings
			var oldManualProfiles = manualProfileSettings.Keys.ToArray();
			// The keys were copied to an array first because the loop reassigns and removes
			// dictionary entries, which would invalidate a live enumeration.
			foreach( var profile in oldManualProfiles )
			{
				var curSettings = manualProfileSettings[profile];
				// A null entry has nothing to restyle, so it is dropped from the map.
				if( curSettings == null )
				{
					manualProfileSettings.Remove(profile);
					continue;
				}
				// Replacement settings take the current zone parameters but keep the profile's own
				// text format, level count, ticks per bar and display mode, so a zone option
				// change does not undo per-profile choices.
				var newSettings = new VolumeProfileRendererSettings(Parameters.Zones);
				newSettings.ProfileTextFormat = curSettings.ProfileTextFormat;
				newSettings.DisplayMaxLevels = curSettings.DisplayMaxLevels;
				newSettings.NbTicksPerBar = curSettings.NbTicksPerBar;
				newSettings.ProfileDisplayMode = curSettings.ProfileDisplayMode;
				AddManualProfileButtons(profile, newSettings);
				manualProfileSettings[profile] = newSettings;
				// The new buttons are attached before the old ones are removed and the old
				// settings are freed only once the dictionary holds the replacement, so the map
				// never points at freed settings.
				curSettings.RemoveButtons();
				Disposer.FreeObject(curSettings, null);
			}
			
			#endregion
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void onDrawEngine()
		{
			// The order sets the layering: later calls draw over earlier ones, so the creation
			// mode overlay ends on top.
			PrepareDrawing();
			DrawPeriodicalVolumeProfiles();
			DrawCumulativeVolumeProfile();
			DrawManualVolumeProfiles();
			DrawManualVolumeProfileEdgeUnderCursor();
			DrawManualProfileCreationMode();
		}

		#region private methods

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DrawEvoValues(VolumeProfileWithEvo profile, VolumeProfileRendererSettings settings)
		{
			if( profile == null || settings == null || settings.Evo == null )
				return;
			if( !settings.Evo.Active || settings.ProfileDisplayMode == ProfileDisplayModeEnum.None )
				return;
			// Only bars both inside the profile and on screen are walked; if they do not overlap
			// the loop does not run.
			var firstIndex = Math.Max(Helper.FromIndex, profile.FromIndex);
			var lastIndex = Math.Min(Helper.ToIndex, profile.ToIndex);
			for( var i = firstIndex; i <= lastIndex; ++i )
			{
				// Each evo segment spans one bar width centred on the bar, clipped to the evo
				// area; e.g. with x=100 and BarWidth=8 the segment runs from 96 to 104 unless Left
				// or Right cut it.
				var lowerBoundXValue = Math.Max(settings.Evo.Left, Helper.GetX(i)-Helper.BarWidth*0.5f);
				var upperBoundXValue = Math.Min(settings.Evo.Right, lowerBoundXValue+Helper.BarWidth);
				var evo = profile.At(i);
				if( evo == null )
					continue;

				#region Mean value
				if( settings.ShowMean && evo.Mean.HasValue )
				{
					var yValue = Helper.GetY(evo.Mean.Value);
					Helper.DrawLine(lowerBoundXValue,yValue,upperBoundXValue,yValue,settings.MeanLine);
				}
				#endregion
				#region Va mean value
				if( settings.ShowVaMean && evo.VaMean.HasValue )
				{
					var yValue = Helper.GetY(evo.VaMean.Value);
					Helper.DrawLine(lowerBoundXValue,yValue,upperBoundXValue,yValue,settings.VaMeanLine);
				}
				#endregion
				#region Va
				if( settings.ShowVa && evo.Va != null )
				{
					var maxYValue = Helper.GetY(evo.Va.Max);
					var minYValue = Helper.GetY(evo.Va.Min);
					Helper.DrawLine(lowerBoundXValue,maxYValue,upperBoundXValue,maxYValue,settings.VaLine);
					Helper.DrawLine(lowerBoundXValue,minYValue,upperBoundXValue,minYValue,settings.VaLine);
				}
				#endregion
				#region MinMax
				if( settings.ShowMinMax && evo.MinMax != null )
				{
					var maxYValue = Helper.GetY(evo.MinMax.Max);
					var minYValue = Helper.GetY(evo.MinMax.Min);
					Helper.DrawLine(lowerBoundXValue,maxYValue,upperBoundXValue,maxYValue,settings.MinMaxLine);
					Helper.DrawLine(lowerBoundXValue,minYValue,upperBoundXValue,minYValue,settings.MinMaxLine);
				}
				#endregion
				#region Poc value
				if( settings.ShowPoc && evo.Poc.HasValue )
				{
					// Poc line
					var yValue = Helper.GetY(evo.Poc.Value);
					Helper.DrawLine(lowerBoundXValue,yValue,upperBoundXValue,yValue,settings.PocLine);
				}
				#endregion
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DrawPeriodicalVolumeProfiles()
		{
			if( !Engine.Parameters.PeriodicalProfilesActive || !Parameters.PeriodicalActive )
				return;
			foreach( var profile in Engine.PeriodicalProfiles )
			{
				// Only the last period, when it starts left of the visible range and extension is
				// on, is drawn through its base VolumeProfile type, which selects a different
				// Render overload than the evo profile.
				if( Parameters.ExtendLastPeriod
					&& ReferenceEquals(profile, Engine.PeriodicalProfiles.LastItem())
					&& profile.FromIndex < Helper.FromIndex )
					periodicalVolumeRenderer.Render(Helper, Parameters.Periodical, (VolumeProfile)profile);
				else
					periodicalVolumeRenderer.Render(Helper, Parameters.Periodical, profile);
				DrawEvoValues(profile, Parameters.Periodical);
			}
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DrawCumulativeVolumeProfile()
		{
			if( Engine.Parameters.CumulativeProfilesActive && Parameters.CumulativeActive )
				volumeRenderer.Render(Helper, Parameters.Cumulative, Engine.CumulativeProfile);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DrawManualVolumeProfiles()
		{
			// The visible list is cleared first so it stays empty whenever manual profiles are
			// switched off.
			visibleManualProfiles.Clear();
			if( !Engine.Parameters.ManualProfilesActive || !Parameters.ZonesActive )
				return;

			var profilesChanged = false;
			// Create a VolumeProfileRendererSetting for all new profiles
			foreach( var profile in Engine.ManualProfiles )
			{
				if( manualProfileSettings.ContainsKey(profile) )
					continue;
				var newSettings = new VolumeProfileRendererSettings(Parameters.Zones);
				AddManualProfileButtons(profile,newSettings);
				manualProfileSettings.Add(profile,newSettings);
				profilesChanged = true;
			}

			// free the settings of the profiles that no longer exist
			var profileBoxes = manualProfileSettings.Where(kvp => !Engine.ManualProfiles.Contains(kvp.Key)).ToArray();
			for( var i = 0; i < profileBoxes.Length; ++i )
			{
				var pn = profileBoxes[i];
				// Entries with null settings are skipped and so stay in the map.
				if( pn.Value == null )
					continue;
				Disposer.FreeObject(pn.Value, settings => settings.RemoveButtons());
				manualProfileSettings.Remove(pn.Key);
				profilesChanged = true;
			}

			// When profiles were added or removed, this pass draws nothing and asks for a refresh
			// so the next pass renders with the updated buttons.
			if( profilesChanged )
			{
				ForceRefresh();
				return;
			}

			foreach( var profile in Engine.ManualProfiles )
			{
				if( !manualProfileSettings.ContainsKey(profile) )
					continue;
				// The profile being edited is skipped while an edit mode is active and is left out
				// of the visible list.
				if( manualProfileMode != ManualProfileMode.None && ReferenceEquals(profile,editedProfile) )
					continue;
				var rendererSettings = manualProfileSettings[profile];
				SetProfileButtonsVisibility(rendererSettings);
				volumeRenderer.Render(Helper,rendererSettings,profile);
				DrawEvoValues(profile, rendererSettings);
				visibleManualProfiles.Add(profile);
			}
		}
		
		#endregion
		
		#endregion

		#endregion
	}
}
