/*
 * One statistic of a VolumeProfile, identified by its Type, with validity and in-progress flags.
 * CanRecalculate and Recalculate both take a force flag.
 */
using System;
using EVDELIX.Common.Data;

namespace EVDELIX.Common.Profile.Statistics
{
    internal interface IVolumeProfileStatistics
    {
        VolumeProfileStatisticsType Type { get; }
        VolumeProfile Parent { get; }
        
        bool IsRecalculating { get; }
        bool IsValid { get; }

        void Clear();
        bool CanRecalculate(bool force);
        void Recalculate(bool force = false);
    }
}
