/*
 * Holds the DivDelta renderer's display settings: a per-series style table and two toggles that
 * rewrite series value modes. onCreateDataSeriesSettings builds the table for six series and then
 * applies the current toggle values, so the table agrees with the toggles however they were set
 * beforehand. After that, each toggle setter edits the existing table entries in place and raises
 * a property-change notification. The renderer's menu reads and writes the toggles, and visual
 * settings are reported as supported.
 */
#region Using declarations

using System.Windows.Media;
using EVDELIX.Core.Render;
using EVDELIX.Common;
using EVDELIX.Drawing;
using EVDELIX.Indicator.DivDelta.Core;
using EVDELIX.Util.Extensions;

#endregion

namespace EVDELIX.Indicator.DivDelta.Render
{
	internal class DivDeltaRendererParameters : RendererParametersBase<DivDeltaParameters, DivDeltaEngine>
	{
		/// <summary>
		/// Backing fields for the toggles; both start false, so a table built before any toggle is
		/// set gives the affected series Normal modes.
		/// </summary>
		private bool reverseNegativeDelta;
		private bool reverseBidVolume;

		public DivDeltaRendererParameters(DivDeltaParameters parameters) : base(parameters) { }
		
		#region shared
		
		public override bool SupportsVisualSettings
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get { return true; }
		}
		
		#endregion
		
		#region properties
		
		public bool ReverseNegativeDelta
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get { return reverseNegativeDelta; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set
			{
				// Returning early on an unchanged value skips rewriting the modes and raising a
				// notification, so re-applying the same checked state is silent.
				if (value == reverseNegativeDelta)
					return;

				reverseNegativeDelta = value;
				// Turning the toggle on switches both Delta and CumulativeDelta to Positive
				// together; turning it off returns both to Normal, so the two series always
				// share one mode.
				var mode = ((reverseNegativeDelta) ? DataSeriesRendererSettings.ValueModeEnum.Positive : DataSeriesRendererSettings.ValueModeEnum.Normal);
				DataSeriesSettings[DataSeriesType.Delta].ValueMode = mode;
				DataSeriesSettings[DataSeriesType.CumulativeDelta].ValueMode = mode;
				// Listeners see the name shownegativeDelta rather than the property name, so
				// bindings must watch that string.
				OnPropertyChanged((string)"shownegativeDelta");
			}
		}
		
		public bool ReverseBidVolume
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get { return reverseBidVolume; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set
			{
				// Same early return as the other toggle: no mode change and no notification when
				// the value is unchanged.
				if (value == reverseBidVolume)
					return;

				reverseBidVolume = value;
				// On sets BidVolume to Reversed and off sets it back to Normal; no other series
				// is touched.
				DataSeriesSettings[DataSeriesType.BidVolume].ValueMode = ((reverseBidVolume) ? DataSeriesRendererSettings.ValueModeEnum.Reversed : DataSeriesRendererSettings.ValueModeEnum.Normal);
				// Notified as showBidVolume, not under the property name.
				OnPropertyChanged((string)"showBidVolume");
			}
		}

		#endregion
		
		#region overridden properties

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected override void onCreateDataSeriesSettings()
		{
			// Every series is registered with capabilities None; Delta and CumulativeDelta take
			// two brushes instead of one and get their capabilities raised further down.
			AddDataSeriesSettings(DataSeriesType.BidVolume, Brushes.Red, DataSeriesStyle.Line, LineDashStyle.Dash, 1, DataSeriesRendererSettings.CapabilitiesEnum.None, null);
			AddDataSeriesSettings(DataSeriesType.AskVolume, Brushes.Green, DataSeriesStyle.Line, LineDashStyle.Dash, 1, DataSeriesRendererSettings.CapabilitiesEnum.None, null);
			AddDataSeriesSettings(DataSeriesType.TotalVolume, Brushes.Blue, DataSeriesStyle.Line, LineDashStyle.Dot, 2, DataSeriesRendererSettings.CapabilitiesEnum.None, null);
			AddDataSeriesSettings(DataSeriesType.CumulativeVolume, Brushes.Gray, DataSeriesStyle.Line, LineDashStyle.Dot, 1, DataSeriesRendererSettings.CapabilitiesEnum.None, null);
			AddDataSeriesSettings(DataSeriesType.Delta, Brushes.Green, Brushes.Red, DataSeriesStyle.Bar, LineDashStyle.Dot, 4, DataSeriesRendererSettings.CapabilitiesEnum.None, null);
			AddDataSeriesSettings(DataSeriesType.CumulativeDelta, Brushes.Gray, Brushes.Red, DataSeriesStyle.Line, LineDashStyle.DotDash, 1, DataSeriesRendererSettings.CapabilitiesEnum.None, null);
			// The entries were just created, so the toggle state is reapplied here; for example,
			// with ReverseBidVolume already true, BidVolume starts Reversed rather than Normal.
			DataSeriesSettings[DataSeriesType.BidVolume].ValueMode = ((ReverseBidVolume) ? DataSeriesRendererSettings.ValueModeEnum.Reversed : DataSeriesRendererSettings.ValueModeEnum.Normal);
			DataSeriesSettings[DataSeriesType.Delta].ValueMode = ((ReverseNegativeDelta) ? DataSeriesRendererSettings.ValueModeEnum.Positive : DataSeriesRendererSettings.ValueModeEnum.Normal);
			DataSeriesSettings[DataSeriesType.CumulativeDelta].ValueMode = ((ReverseNegativeDelta) ? DataSeriesRendererSettings.ValueModeEnum.Positive : DataSeriesRendererSettings.ValueModeEnum.Normal);
			// Replaces the None given at registration, enabling colour selection and the OHLC
			// candle option for the two delta series only.
			DataSeriesSettings[DataSeriesType.Delta].Capabilities = DataSeriesRendererSettings.CapabilitiesEnum.ColorsSelection | DataSeriesRendererSettings.CapabilitiesEnum.OHLCCandle;
			DataSeriesSettings[DataSeriesType.CumulativeDelta].Capabilities = DataSeriesRendererSettings.CapabilitiesEnum.ColorsSelection | DataSeriesRendererSettings.CapabilitiesEnum.OHLCCandle;
			// Both cumulative series start hidden; the other four keep whatever Display value
			// registration gives them.
			DataSeriesSettings[DataSeriesType.CumulativeVolume].Display = false;
			DataSeriesSettings[DataSeriesType.CumulativeDelta].Display = false;
		}

		#endregion
	}
}
