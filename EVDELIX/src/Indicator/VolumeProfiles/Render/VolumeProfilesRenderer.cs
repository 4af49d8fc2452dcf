/*
 * Builds and tears down the helper renderers and per-profile settings used to draw volume
 * profiles, holds the state for picking and editing manual profiles, and defines the chart context
 * menu. The constructor allocates the two profile lists, onCreateResources creates the [Resource]
 * objects only when they are missing, and onDispose and Free clear and drop them.
 * onCreateMenuItems builds the menu tree from resource-name keys. The three onMenuOpened* methods
 * then fill dictionaries with the same keys to set each entry's checked, enabled and visible
 * state, so a key renamed in one place must be renamed in the other.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Profile;
using EVDELIX.Core.Render;
using EVDELIX.Gui;
using EVDELIX.Indicator.VolumeProfiles.Core;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Tools;
using SharpDX;

namespace EVDELIX.Indicator.VolumeProfiles.Render
{
	internal partial class VolumeProfilesRenderer : RendererBase<VolumeProfilesEngine, VolumeProfilesRendererParameters>
	{
		/// <summary>
		/// Starts at None, so no manual-profile interaction is in progress until the mode is
		/// changed.
		/// </summary>
		private ManualProfileMode					manualProfileMode = ManualProfileMode.None;
		/// <summary>
		/// These two lists are allocated only in the constructor, not in onCreateResources, so they
		/// exist before any resources are created.
		/// </summary>
		private List<VolumeProfileWithEvo>			manualProfilesUnderCursor;
		private List<VolumeProfileWithEvo>			visibleManualProfiles;
		private int									selectedFirstBar;
		private int									newEdgeBarIndex;
		/// <summary>
		/// These three are typed as object and are reset to null in both Free and onDispose.
		/// </summary>
		private object								startEdgeProfileUnderMouse;
		private object								endEdgeProfileUnderMouse;
		private object								editedProfile;
		
		/// <summary>
		/// Each [Resource] field is created in onCreateResources only while it is null, so an
		/// instance that already exists is kept when resources are created again.
		/// </summary>
		[Resource]
		private VolumeProfileRenderer				volumeRenderer;
		[Resource]
		private PeriodicalVolumeProfileRenderer		periodicalVolumeRenderer;
		[Resource]
		private Dictionary<VolumeProfileWithEvo,VolumeProfileRendererSettings>	manualProfileSettings;
		
		public VolumeProfilesRenderer(VolumeProfilesEngine engine, VolumeProfilesRendererParameters parameters) : base(engine, parameters)
		{
			manualProfilesUnderCursor = new List<VolumeProfileWithEvo>();
			visibleManualProfiles = new List<VolumeProfileWithEvo>();
		}

		//-------------------------------------------------------------
		internal override void Free()
		{
			// The list contents go through Disposer before the field references are dropped below.
			Disposer.FreeCollection(manualProfilesUnderCursor);
			Disposer.FreeCollection(visibleManualProfiles);
			
			volumeRenderer = null;
			periodicalVolumeRenderer = null;
			manualProfilesUnderCursor = null;
			
			startEdgeProfileUnderMouse = null;
			endEdgeProfileUnderMouse = null;
			editedProfile = null;
			
			manualProfileSettings = null;
			
			// The base class is freed only after this class has let go of its own references.
			base.Free();
		}
		
		//-------------------------------------------------------------
		protected override void onCreateResources()
		{
			// The base resources are created first; each local object is then built only if the
			// field is still null.
			base.onCreateResources();
			
			if (volumeRenderer == null)
				volumeRenderer = new VolumeProfileRenderer();
			
			if (periodicalVolumeRenderer == null)
			{
				// The periodical renderer is given this renderer's Parameters as its
				// RenderersContainer, so both read the same parameter object.
				periodicalVolumeRenderer = new PeriodicalVolumeProfileRenderer()
				{
					RenderersContainer = Parameters
				};
			}
			
			if (manualProfileSettings == null)
				manualProfileSettings = new Dictionary<VolumeProfileWithEvo, VolumeProfileRendererSettings>();
		}
		
		//-------------------------------------------------------------
		protected override void onDispose()
		{
			// The dictionary is created only in onCreateResources, so it can still be null here if
			// resources were never created; the null check guards the Clear call.
			base.onDispose();
			
			if (manualProfileSettings != null)
				manualProfileSettings.Clear();
			
			// No null check is made here because the constructor allocates both lists.
			manualProfilesUnderCursor.Clear();
			visibleManualProfiles.Clear();
			
			startEdgeProfileUnderMouse = null;
			endEdgeProfileUnderMouse = null;
			editedProfile = null;
			
			manualProfileSettings = null;
			manualProfilesUnderCursor = null;
			visibleManualProfiles = null;
		}
		
		//-------------------------------------------------------------
		protected override MenuItemDef[] onCreateMenuItems(MenuItemDef itemShow)
		{
			// Final order of the top-level entries: New, Remove all, an empty MenuItemDef, then
			// the Show, Edit, Periodical and Cumulative entries appended at the end.
			var items = new List<MenuItemDef>();
			
			// Every entry built with a false argument is an action or submenu header; the toggles
			// leave it out, and those are the keys reported in onMenuOpenedChecked.
			var itemManualEdit = new MenuItemDef(nameof(Resources.LblManualProfilesEdit), nameof(Resources.DescPlotManualProfiles), false);
			var itemPeriodicalProfileSubMenu = new MenuItemDef(nameof(Resources.LblPeriodicalProfilesSettings), nameof(Resources.DescPlotPeriodicalProfiles), false);
			var itemCumulativeProfileSubMenu = new MenuItemDef(nameof(Resources.LblCumulativeProfileSettings), nameof(Resources.DescPlotCumulativeProfile), false);

			// itemShow is supplied by the caller; the three plot toggles are appended to it here,
			// and it is added to the result further down.
			itemShow.Items.Add(new MenuItemDef(nameof(Resources.LblPlotManualProfiles), nameof(Resources.DescPlotManualProfiles)));
			itemShow.Items.Add(new MenuItemDef(nameof(Resources.LblPlotPeriodicalProfiles), nameof(Resources.DescPlotPeriodicalProfiles)));
			itemShow.Items.Add(new MenuItemDef(nameof(Resources.LblPlotCumulativeProfile), nameof(Resources.DescPlotCumulativeProfile)));
			
			items.AddValues(
				new MenuItemDef(nameof(Resources.LblManualProfilesNew), nameof(Resources.DescManualProfilesNew), false),
				new MenuItemDef(nameof(Resources.LblManualProfilesRemoveAll), nameof(Resources.DescManualProfilesRemoveAll), false),
				new MenuItemDef()
			);
			
			itemManualEdit.Items.AddValues(
				new MenuItemDef(nameof(Resources.LblManualProfilesEditBackground), nameof(Resources.DescManualProfilesEditBackground)),
				new MenuItemDef(nameof(Resources.LblManualProfilesEditBorder), nameof(Resources.DescManualProfilesEditBorder)),
				new MenuItemDef(nameof(Resources.LblManualProfilesEditButtons), nameof(Resources.DescManualProfilesEditButtons)),
				new MenuItemDef(),
				new MenuItemDef(nameof(Resources.LblManualProfilesEditButtonsAutoHide), nameof(Resources.DescManualProfilesEditButtonsAutoHide))
			);
			
			// Enum entries come from MenuUtil.CreateItemWithEnum; onMenuOpenedChecked reports
			// their state per enum value under "Label.Id<number>" keys.
			itemPeriodicalProfileSubMenu.Items.AddValues(
				new MenuItemDef(nameof(Resources.LblProportionalSizeProfiles), nameof(Resources.DescProportionalSizeProfiles)),
				new MenuItemDef(nameof(Resources.LblStickLastProfileOnLeft), nameof(Resources.DescStickLastProfileOnLeft)),
				MenuUtil.CreateItemWithEnum(nameof(Resources.LblPeriodicalProfileDisplay), nameof(Resources.DescProfileDisplayMode), typeof(VolumeProfileDisplayMode), true),
				new MenuItemDef(nameof(Resources.LblNakedLevels), false,
					MenuUtil.CreateItemWithEnum(nameof(Resources.LblNakedLinesDisplayMode), nameof(Resources.DescNakedLinesDisplayMode), typeof(NakedLinesDisplayMode), true),
					new MenuItemDef(),
					new MenuItemDef(nameof(Resources.LblNakedLevelsShowUntestedPoc), nameof(Resources.DescProfilesNakedLevelsShowUntestedPoc)),
					new MenuItemDef(nameof(Resources.LblNakedLevelsShowMeanPrice), nameof(Resources.DescProfilesNakedLevelsShowMeanPrice)),
					new MenuItemDef(nameof(Resources.LblNakedLevelsShowMeanPriceInValueArea), nameof(Resources.DescProfilesNakedLevelsShowMeanPriceInValueArea)),
					new MenuItemDef(nameof(Resources.LblNakedLevelsShowValueAreaExtreme1), nameof(Resources.DescProfilesNakedLevelsShowValueAreaExtreme1)),
					new MenuItemDef(nameof(Resources.LblNakedLevelsShowValueAreaExtreme2), nameof(Resources.DescProfilesNakedLevelsShowValueAreaExtreme2))
				),
				new MenuItemDef(nameof(Resources.LblEvoLevels), false,
					new MenuItemDef(nameof(Resources.LblEvoLevelsShowUntestedPoc), nameof(Resources.DescProfilesEvoLevelsShowUntestedPoc)),
					new MenuItemDef(nameof(Resources.LblEvoLevelsShowMeanPrice), nameof(Resources.DescProfilesEvoLevelsShowMeanPrice)),
					new MenuItemDef(nameof(Resources.LblEvoLevelsShowMeanPriceInValueArea), nameof(Resources.DescProfilesEvoLevelsShowMeanPriceInValueArea)),
					new MenuItemDef(nameof(Resources.LblEvoLevelsShowValueAreaExtreme1), nameof(Resources.DescProfilesEvoLevelsShowValueAreaExtreme1)),
					new MenuItemDef(nameof(Resources.LblEvoLevelsShowValueAreaExtreme2), nameof(Resources.DescProfilesEvoLevelsShowValueAreaExtreme2))
				)
			);
			
			itemCumulativeProfileSubMenu.Items.AddValues(
				MenuUtil.CreateItemWithEnum(nameof(Resources.LblCumulativeProfileDisplay), nameof(Resources.DescProfileDisplayMode), typeof(VolumeProfileDisplayMode), true),
				MenuUtil.CreateItemWithEnum(nameof(Resources.LblCumulativeProfileDisplayVolumeNodes), nameof(Resources.DescCumulativeProfileDisplayVolumeNodes), typeof(VolumeNodesDisplayMode), true)
			);

			// Show comes first among the submenus, then Edit, Periodical and Cumulative, all
			// placed after the three entries added above.
			items.Add(itemShow);
			items.Add(itemManualEdit);
			items.Add(itemPeriodicalProfileSubMenu);
			items.Add(itemCumulativeProfileSubMenu);

			return items.ToArray();
		}
		
		//-------------------------------------------------------------
		protected override void onMenuOpenedChecked(NTMenuItem sender, Dictionary<string, bool> values)
		{
			// Keys are nameof strings that match the ones given to MenuItemDef in
			// onCreateMenuItems. Dictionary.Add throws on a key that is already present, so each
			// key is added only once per call.
			values.Add(nameof(Resources.LblPlotManualProfiles), this.Parameters.ShowManualProfiles);
			values.Add(nameof(Resources.LblPlotPeriodicalProfiles), this.Parameters.ShowPeriodicalProfiles);
			values.Add(nameof(Resources.LblPlotCumulativeProfile), this.Parameters.ShowCumulativeProfile);
		
			// Entries for background, border and buttons are reported only when the manual display
			// settings include that section. When the section is absent, no key is added for it.
			if (this.Parameters.ManualProfileDisplaySettings.HasBackgroundSettings)
				values.Add(nameof(Resources.LblManualProfilesEditBackground), (this.Parameters.ManualProfileDisplaySettings.Background.Show));
				
			if (this.Parameters.ManualProfileDisplaySettings.HasBorderSettings)
				values.Add(nameof(Resources.LblManualProfilesEditBorder), this.Parameters.ManualProfileDisplaySettings.Border.Show);

			if (this.Parameters.ManualProfileDisplaySettings.HasButtonsSettings)
			{
				values.Add(nameof(Resources.LblManualProfilesEditButtons), this.Parameters.ManualProfileDisplaySettings.Buttons.Show);
				values.Add(nameof(Resources.LblManualProfilesEditButtonsAutoHide), this.Parameters.ManualProfileDisplaySettings.Buttons.AutoHide);
			}
					
			// These two booleans come straight from the renderer parameters, not from a
			// display-settings object.
			values.Add(nameof(Resources.LblProportionalSizeProfiles), (this.Parameters.PeriodicalProfileProportionalSize));
			values.Add(nameof(Resources.LblStickLastProfileOnLeft), (this.Parameters.PeriodicalProfileStickLastOnLeft));
			
			values.Add(nameof(Resources.LblNakedLevelsShowUntestedPoc), this.Parameters.PeriodicalProfileDisplaySettings.ShowNakedPoc);
			values.Add(nameof(Resources.LblNakedLevelsShowMeanPrice), this.Parameters.PeriodicalProfileDisplaySettings.ShowNakedMean);
			values.Add(nameof(Resources.LblNakedLevelsShowMeanPriceInValueArea), this.Parameters.PeriodicalProfileDisplaySettings.ShowNakedVaMean);
			values.Add(nameof(Resources.LblNakedLevelsShowValueAreaExtreme1), this.Parameters.PeriodicalProfileDisplaySettings.ShowNakedVa1);
			values.Add(nameof(Resources.LblNakedLevelsShowValueAreaExtreme2), this.Parameters.PeriodicalProfileDisplaySettings.ShowNakedVa2);
			
			values.Add(nameof(Resources.LblEvoLevelsShowUntestedPoc), this.Parameters.PeriodicalProfileDisplaySettings.ShowEvoPoc);
			values.Add(nameof(Resources.LblEvoLevelsShowMeanPrice), this.Parameters.PeriodicalProfileDisplaySettings.ShowEvoMean);
			values.Add(nameof(Resources.LblEvoLevelsShowMeanPriceInValueArea), this.Parameters.PeriodicalProfileDisplaySettings.ShowEvoVaMean);
			values.Add(nameof(Resources.LblEvoLevelsShowValueAreaExtreme1), this.Parameters.PeriodicalProfileDisplaySettings.ShowEvoVa1);
			values.Add(nameof(Resources.LblEvoLevelsShowValueAreaExtreme2), this.Parameters.PeriodicalProfileDisplaySettings.ShowEvoVa2);

			// One key is added per enum value for each of the two profile kinds. For example, if
			// the mode whose int value is 2 is the current periodical mode,
			// "LblPeriodicalProfileDisplay.Id2" is true and the periodical keys for the other
			// values are false.
			foreach (VolumeProfileDisplayMode mode in Enum.GetValues(typeof(VolumeProfileDisplayMode)))
			{
				values.Add($"{nameof(Resources.LblPeriodicalProfileDisplay)}.Id{(int)mode}", this.Parameters.PeriodicalProfileDisplaySettings.DisplayMode == mode);
				values.Add($"{nameof(Resources.LblCumulativeProfileDisplay)}.Id{(int)mode}", this.Parameters.CumulativeProfileDisplaySettings.DisplayMode == mode);
			}
			
			// Uses the same "Label.Id<number>" scheme for the naked-lines mode of the periodical
			// settings.
			foreach (NakedLinesDisplayMode mode in Enum.GetValues(typeof(NakedLinesDisplayMode)))
				values.Add($"{nameof(Resources.LblNakedLinesDisplayMode)}.Id{(int)mode}", this.Parameters.PeriodicalProfileDisplaySettings.NakedLinesDisplayMode == mode);
			
			// Uses the same scheme for the volume-nodes mode, read from the cumulative settings.
			foreach (VolumeNodesDisplayMode mode in Enum.GetValues(typeof(VolumeNodesDisplayMode)))
				values.Add($"{nameof(Resources.LblCumulativeProfileDisplayVolumeNodes)}.Id{(int)mode}", this.Parameters.CumulativeProfileDisplaySettings.VolumeNodesDisplayMode == mode);
		}
		
		//-------------------------------------------------------------
		protected override void onMenuOpenedEnabled(NTMenuItem sender, Dictionary<string, bool> values)
		{
			// New is enabled only when the engine allows manual profiles. Remove all is enabled
			// only while at least one manual profile exists, so it is disabled when the count is
			// 0.
			values.Add(nameof(Resources.LblManualProfilesNew), Engine.Parameters.CanCreateManualProfiles);
			values.Add(nameof(Resources.LblManualProfilesRemoveAll), (Engine.ManualProfiles.Count > 0));
		}
		
		//-------------------------------------------------------------
		protected override void onMenuOpenedVisible(NTMenuItem sender, Dictionary<string, bool> values)
		{
			// Visibility comes from the engine's parameters, not the renderer's. Each plot toggle
			// and its settings submenu are shown or hidden together with the engine flag that
			// controls whether that profile kind exists.
			values.Add(nameof(Resources.LblPlotManualProfiles), Engine.Parameters.CanCreateManualProfiles);
			values.Add(nameof(Resources.LblManualProfilesEdit), Engine.Parameters.CanCreateManualProfiles);

			values.Add(nameof(Resources.LblPlotPeriodicalProfiles), Engine.Parameters.CalculatePeriodicalProfiles);
			values.Add(nameof(Resources.LblPeriodicalProfilesSettings), Engine.Parameters.CalculatePeriodicalProfiles);

			values.Add(nameof(Resources.LblPlotCumulativeProfile), Engine.Parameters.CalculateCumulativeProfile);
			values.Add(nameof(Resources.LblCumulativeProfileSettings), Engine.Parameters.CalculateCumulativeProfile);
		}
	}
}
