/*
 * Draws the DivDelta engine's output and lets the user change, from the chart menu, how negative
 * delta and bid volume are shown. The menu code adds two toggles under the Show item. When the
 * menu opens it reports their checked state from the renderer parameters, and on a click it writes
 * the new state back, whose setters then change the series value modes. Rendering creates a shared
 * series renderer once and, after the base drawing, draws a zero line across the panel.
 */
#region Using declarations

using System.Collections.Generic;
using System.Windows;
using NinjaTrader.Gui.Tools;
using EVDELIX.Util.Extensions;
using Colors = System.Windows.Media.Colors;
using TabItem = System.Windows.Controls.TabItem;
using Rectangle = EVDELIX.Drawing.Rectangle;
using EVDELIX.Drawing;
using EVDELIX.Core.Render;
using EVDELIX.Gui;
using EVDELIX.Indicator.DivDelta.Core;

#endregion

namespace EVDELIX.Indicator.DivDelta.Render
{
	internal class DivDeltaRenderer : RendererBase<DivDeltaEngine, DivDeltaRendererParameters>
	{
		#region constructors

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public DivDeltaRenderer(DivDeltaEngine engine, DivDeltaRendererParameters parameters) : base(engine, parameters)
		{
		}
		#endregion

		#region menu handling

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected override MenuItemDef[] onCreateMenuItems(MenuItemDef itemShow)
		{
			// Both toggles are nested under the passed Show item, so the menu still returns a
			// single top-level entry.
			itemShow.Items.AddValues(
			                         new MenuItemDef("Reverse Negative Delta", "NNReverseDelta"),
			                         new MenuItemDef("Reverse BidVolume", "NNReverseBidVol")
			                        );

			return new[] {itemShow};
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected override void onMenuOpenedChecked(NTMenuItem sender, Dictionary<string, bool> values)
		{
			// These keys must stay identical to the strings onMenuClicked compares the tag
			// against; Dictionary.Add throws if a key is already present.
			values.Add((string)"Reverse Negative Delta", Parameters.ReverseNegativeDelta);
			values.Add((string)"Reverse BidVolume", Parameters.ReverseBidVolume);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected override void onMenuClicked(NTMenuItem sender)
		{
			if (sender == null || sender.Tag == null)
				return;

			// A tag that is not a string becomes null through the as cast and matches no branch,
			// as does any other string, so such clicks change nothing.
			var sTag = sender.Tag as string;
			if (sTag == (string)"Reverse Negative Delta")
			{
				// Assigning through the property also rewrites the Delta and CumulativeDelta value
				// modes; an unchanged value is ignored by the setter.
				Parameters.ReverseNegativeDelta = sender.IsChecked;
			}
			else if (sTag == (string)"Reverse BidVolume")
			{
				Parameters.ReverseBidVolume = sender.IsChecked;
			}
		}

		#endregion

		#region rendering

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected override void onCreateResources()
		{
			base.onCreateResources();

			// Created only when absent, so repeated resource creation keeps the same instance.
			if (dataSeriesRenderer == null)
				dataSeriesRenderer = new DataSeriesRenderer();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected override void onDrawEngine()
		{
			base.onDrawEngine();

			// Screen y of the value 0; the 1-pixel solid line spans the full TotalArea width and
			// is drawn after the base call, so it lies over the base drawing.
			var y = Helper.GetYPos(0);
			Helper.DrawLine(Helper.TotalArea.Left, y, Helper.TotalArea.Right, y, dxBrushInverse, 1f, LineDashStyle.Solid);
		}

		#endregion
	}
}
