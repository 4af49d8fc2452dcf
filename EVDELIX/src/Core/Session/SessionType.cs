/*
 * Lists session lengths from a minute to a year, each with a Data label; members number from 0 in
 * order, so Minute is the default.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Core.Session
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum SessionType
    {
        [Data("Minute")]
        Minute,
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
