/*
 * Enumerations for volume profile statistics: which volume or count figure they use, whether
 * recalculation runs on each tick or on a timer, and the internal kinds of statistic.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Common.Profile.Statistics
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum VolumeProfileStatisticsDataType
    {
        [Data("Total volume")]
        TotalVolume,

        [Data("Total count")]
        TotalCount,

        [Data("Bid volume")]
        BidVolume,

        [Data("Bid count")]
        BidCount,

        [Data("Ask volume")]
        AskVolume,

        [Data("Ask count")]
        AskCount,
    }

    [TypeConverter(typeof(EnumDataConverter))]
    public enum VolumeProfileStatisticsRecalculationSource
    {
        [Data("Each tick")]
        EachTick,

        [Data("Timer")]
        Timer,
    }

    /// <summary>
    /// This enum is internal only and carries no Data texts or converter.
    /// </summary>
    internal enum VolumeProfileStatisticsType
    {
        MaxSum,
        PocMeanVa,
        NakedLines,
        VolumeNodes,
    }
}
