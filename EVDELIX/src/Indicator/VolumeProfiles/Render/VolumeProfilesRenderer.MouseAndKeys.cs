/*
 * Handles mouse and keyboard input for manual volume profiles: creating one from two clicked bars,
 * dragging a profile's start or end edge to a new bar, toggling selection, and drawing a dashed
 * marker on a hovered edge. While idle, onMouseMove records which profiles and edges sit under the
 * cursor. onMouseLeftButtonDown reads that state to enter or commit an edit mode, or to flip
 * selection. In edit modes, onMouseMove updates newEdgeBarIndex, which the next click writes to
 * the profile. Every handler returns at once unless the engine parameters allow manual profiles.
 */
using System;
using System.Linq;
using System.Windows.Input;
using SharpDX.Direct2D1;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Profile;
using EVDELIX.Core.Render;
using EVDELIX.Drawing;
using EVDELIX.Indicator.VolumeProfiles.Core;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Indicator.VolumeProfiles.Render
{
	internal partial class VolumeProfilesRenderer : RendererBase<VolumeProfilesEngine, VolumeProfilesRendererParameters>
	{
		/// <summary>
		/// Draws only when idle and the cursor is on an edge found by onMouseMove; a start edge
		/// takes precedence over an end edge.
		/// </summary>
		private void DrawManualVolumeProfileEdgeUnderCursor()
		{
			if(!Engine.Parameters.CanCreateManualProfiles)
				return;

			if(!Parameters.ManualProfileDisplaySettings.ShowProfileButtons)
				return;
			
			if(manualProfileMode != ManualProfileMode.None)
				return;

			if(manualProfilesUnderCursor.Count == 0)
				return;

			VolumeProfileWithEvo profile = null;
			
			if(startEdgeProfileUnderMouse != null)
				profile = (VolumeProfileWithEvo)startEdgeProfileUnderMouse;
			else
			if(endEdgeProfileUnderMouse != null)
				profile = (VolumeProfileWithEvo)endEdgeProfileUnderMouse;

			if(profile != null)
			{
				int xBar = Helper.GetXPos(Helper.BarIndexUnderCursor);

				int yStart = manualProfileSettings[profile].ProfileArea.Top;
				int yEnd = manualProfileSettings[profile].ProfileArea.Bottom;

				// The width is half the tick height, but at least 2: a tick height of 6 gives 3,
				// and a tick height of 2 gives 2.
				Helper.DrawLine(xBar, yStart, xBar, yEnd, Parameters.DxBrushManualProfileEdge, (int)Math.Max(2d, Helper.InstrumentTickHeight / 2d), LineDashStyle.Dash);
			}
		}
		
		protected override void onMouseLeftButtonDown(MouseButtonEventArgs args)
		{
			if(!Engine.Parameters.CanCreateManualProfiles)
				return;
			
			if(manualProfileMode == ManualProfileMode.Create)
			{
				// A negative selectedFirstBar means no anchor bar yet, so the first click stores
				// the anchor and the second click creates the profile up to the current bar.
				if(selectedFirstBar < 0)
					selectedFirstBar = Helper.BarIndexUnderCursor;
				else
					CreateManualVolumeProfile(selectedFirstBar, Helper.BarIndexUnderCursor);
				
				CallRefresh();
				return;
			}
			
			if(manualProfileMode == ManualProfileMode.EditStart)
			{
				((VolumeProfileWithEvo)editedProfile).StartBarIndex = newEdgeBarIndex;
				
				ChangeManualProfileMode(ManualProfileMode.None);
			}
			else
			if(manualProfileMode == ManualProfileMode.EditEnd)
			{
				((VolumeProfileWithEvo)editedProfile).EndBarIndex = newEdgeBarIndex;
				
				ChangeManualProfileMode(ManualProfileMode.None);
			}
			else
			if(manualProfileMode == ManualProfileMode.None)
			{
				// Profile buttons take priority, so edge dragging and selection happen only when
				// the click misses every button.
				if(!DoVolumeProfilesButtonHitTest(visibleManualProfiles.Select(profile => manualProfileSettings[profile]).ToArray())
					&& manualProfilesUnderCursor != null)
				{
					// Start is checked before end, so a bar that is both one profile's start and
					// another's end begins a start edit.
					var profile = CheckStartBarUnderCursor();

					if(profile != null)
					{
						editedProfile = profile;

						ChangeManualProfileMode(ManualProfileMode.EditStart);
						return;
					}

					profile = CheckEndBarUnderCursor();

					if(profile != null)
					{
						editedProfile = profile;

						ChangeManualProfileMode(ManualProfileMode.EditEnd);
						return;
					}

					if(Parameters.ShowManualProfiles)
					{
						// Every visible profile whose area contains the mouse flips its selection,
						// so overlapping profiles toggle together.
						foreach(var profileUnderCursor in manualProfilesUnderCursor)
						{
							VolumeProfileRendererSettings Profileset = manualProfileSettings[profileUnderCursor];
							
							if(Profileset.ProfileArea == null || !Profileset.ProfileArea.Contains(Helper.MousePosition))
								continue;

							if(!Profileset.IsVisble)
								continue;

							Profileset.IsSelected = !Profileset.IsSelected;
						}
					}
				}
			}
			CallRefresh();
		}

		protected override void onMouseMove(MouseEventArgs args)
		{
			if(!Engine.Parameters.CanCreateManualProfiles)
				return;

			if(manualProfileMode == ManualProfileMode.Create)
			{
				CallRefresh();
				return;
			}

			if(manualProfileMode == ManualProfileMode.EditStart)
			{
				// The strict comparison keeps the start before the end: with the end at 50, a
				// cursor at 50 leaves newEdgeBarIndex unchanged.
				if(Helper.BarIndexUnderCursor < ((VolumeProfileWithEvo)editedProfile).EndBarIndex)
					newEdgeBarIndex = Helper.BarIndexUnderCursor;
				
				CallRefresh();
				return;
			}

			if(manualProfileMode == ManualProfileMode.EditEnd)
			{
				// The end must stay after the start, so a cursor at or before the start bar is
				// ignored.
				if(Helper.BarIndexUnderCursor > ((VolumeProfileWithEvo)editedProfile).StartBarIndex)
					newEdgeBarIndex = Helper.BarIndexUnderCursor;
				
				CallRefresh();
				return;
			}

			if(manualProfileMode != ManualProfileMode.None)
				return;

			// Hover state updates only in idle mode, so the edge fields stay fixed while an edit
			// is in progress.
			GetManualProfilesUnderCursor();

			var previousStartEdgeProfile = (VolumeProfileWithEvo)startEdgeProfileUnderMouse;
			var previousEndEdgeProfile = (VolumeProfileWithEvo)endEdgeProfileUnderMouse;

			startEdgeProfileUnderMouse = null;
			endEdgeProfileUnderMouse = null;

			// The first matching profile wins; a live profile's end edge is never picked, so it
			// cannot be dragged.
			foreach(var profileWithEvo in manualProfilesUnderCursor)
			{
				if(Helper.BarIndexUnderCursor == profileWithEvo.StartBarIndex)
				{
					startEdgeProfileUnderMouse = profileWithEvo;
					break;
				}

				if(Helper.BarIndexUnderCursor == profileWithEvo.EndBarIndex && !profileWithEvo.IsLive)
				{
					endEdgeProfileUnderMouse = profileWithEvo;
					break;
				}
			}

			// Redraws only when the hovered edge changes, compared by reference, rather than on
			// every move.
			if(startEdgeProfileUnderMouse != (object)previousStartEdgeProfile || endEdgeProfileUnderMouse != (object)previousEndEdgeProfile)
				CallRefresh();
		}

		protected override void onKeyUp(KeyEventArgs args)
		{
			if(!Engine.Parameters.CanCreateManualProfiles)
				return;

			// Escape leaves create or edit mode without writing newEdgeBarIndex to the profile.
			if(args.Key == Key.Escape)
			{
				if(manualProfileMode != ManualProfileMode.None)
					ChangeManualProfileMode(ManualProfileMode.None);
			}
		}
	}
}
