/*
 * Marks a pivot as a low or a high; Low is value 0, the default.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.PriceAction.Classes
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum PivotType
    {
        [Data("Low")]
        Low,
        [Data("High")]
        High
    }
}
