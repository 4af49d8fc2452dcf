/*
 * Chooses the data a cumulative profile is built from: all data or only the last session.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.VolumeProfiles.Classes
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum CumulativeProfileCalculationMode
    {
        [Data("Over all data")]
        OverAllData,
        [Data("Only last session")]
        OnlyLastSession
    }
}
