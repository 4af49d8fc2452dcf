/*
 * Settings for max/sum statistics that keep the base defaults but recalculate on each tick.
 */
using NinjaTrader.Cbi;
using System.Runtime.CompilerServices;
namespace EVDELIX.Common.Profile.Statistics.MaxSum
{
	public class MaxSumStatisticsSettings : VolumeProfileStatisticsSettingsBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void onSetDefaultValues()
		{
			base.onSetDefaultValues();
			RecalculationSource = VolumeProfileStatisticsRecalculationSource.EachTick;
		}
	}
}
