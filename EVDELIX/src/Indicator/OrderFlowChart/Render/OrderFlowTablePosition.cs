/*
 * Places the order flow table at the bottom or top; Bottom, value 0, is the default.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.OrderFlowChart.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum OrderFlowTablePosition
    {
        [Data("Bottom")]
        Bottom,
        [Data("Top")]
        Top
    }
}
