/*
 * What a statistic reads from: a Sync object, the engine, the profile rows, price and key bounds,
 * and the start, end and current end bar indices.
 */
using EVDELIX.Core;

namespace EVDELIX.Common.Profile.Statistics
{
    internal interface IVolumeProfileStatisticsDataSource
    {
        object Sync { get; }
        IEngine Engine { get; }

        SortedPricesList<VolumeProfileRow> Profile { get; }

        double LowestPrice { get; }
        double HighestPrice { get; }

        int LowestKey { get; }
        int HighestKey { get; }

        int StartBarIndex { get; }
        int EndBarIndex { get; }

        int CurrentEndBarIndex { get; }

        void Clear();
    }
}
