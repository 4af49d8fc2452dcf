/*
 * Settings shared by profile statistics: a read-only data type, plus the recalculation source, the
 * interval, and whether timer recalculation is called in a thread.
 */
using System.Xml.Serialization;
using EVDELIX.Common.ComponentModel;
using NinjaTrader.Gui;

namespace EVDELIX.Common.Profile.Statistics
{
    public interface IProfileStatisticsSettings
    {
        VolumeProfileStatisticsDataType DataType { get; }

        VolumeProfileStatisticsRecalculationSource RecalculationSource { get; set; }
        bool CallTimerRecalculationInThread { get; set; }
        int RecalculationInterval { get; set; }
    }
}
