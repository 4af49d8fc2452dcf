using NinjaTrader.Cbi;
using System.Runtime.CompilerServices;
using EVDELIX.Common.Draw;
using EVDELIX.Common.Layout;
using EVDELIX.Core.Misc;
namespace EVDELIX.Common.Profile.Statistics.MaxSum
{
	public class MaxSumStatisticsSettings : VolumeProfileStatisticsSettingsBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void onSetDefaultValues()
		{
			// The base defaults are set first so that only the recalculation source is changed
			// here, to every tick.
			base.onSetDefaultValues();
			RecalculationSource = VolumeProfileStatisticsRecalculationSource.EachTick;
		}
	}
}
