/*
 * Sets how long each volume profile spans: a count of bars, a session, or a calendar period from
 * day to year; BarsCount is value 0.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.VolumeProfiles.Classes
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum PeriodicityType
    {
        [Data("Bars #")]
        BarsCount,
        [Data("Session")]
        Session,
        [Data("Day")]
        Day,
        [Data("Week")]
        Week,
        [Data("Month")]
        Month,
        [Data("Year")]
        Year
    }
}
