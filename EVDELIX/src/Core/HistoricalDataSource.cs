/*
 * Sources for historical data: the indicator's own bars, daily, hourly or minute data, or tick
 * replay. Each member has a Data text, and IndicatorBars (0) is the default.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Data;
using EVDELIX.Core.Session;
using EVDELIX.Util.Converter;

namespace EVDELIX.Core
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum HistoricalDataSource
    {
        [Data("Indicator bars")]
        IndicatorBars,

        [Data("Daily data")]
        OneDayData,

        [Data("Hourly data")]
        OneHourData,

        [Data("Minute data")]
        OneMinuteData,

        [Data("Tick replay")]
        TickReplay,
    }
}
