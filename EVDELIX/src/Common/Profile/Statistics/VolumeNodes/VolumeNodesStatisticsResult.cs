using System.Collections.Generic;
using EVDELIX.Common.ComponentModel;

namespace EVDELIX.Common.Profile.Statistics.VolumeNodes
{
#if NT8
	internal class VolumeNodesStatisticsResult : BasicObjectBase, IProfileStatisticsResult
#else
	public class VolumeNodesStatisticsResult : BasicObjectBase, IProfileStatisticsResult
#endif
	{
		public List<PriceTickPair> HvnPrices { get; private set; }
		public List<PriceTickPair> LvnPrices { get; private set; }

		internal override void Free()
		{
			Disposer.FreeCollection(HvnPrices, null);
			Disposer.FreeCollection(LvnPrices, null);
			HvnPrices = null;
			LvnPrices = null;

			base.Free();
		}

		public void Clear()
		{
			Disposer.FreeCollection(HvnPrices, null);
			Disposer.FreeCollection(LvnPrices, null);

			HvnPrices = new List<PriceTickPair>();
			LvnPrices = new List<PriceTickPair>();
		}
	}
}
