/*
 * Says where in a bar a condition may match: anywhere, at the bar high, or at the bar low.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.OrderFlowChart.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum ConditionPosition
    {
        [Data("Anywhere")]
        Anywhere,
        [Data("On bar high")]
        OnBarHigh,
        [Data("On bar low")]
        OnBarLow
    }
}
