/*
 * Chooses the row data a condition uses: opposite side or trades; OppositeSide is the default.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.OrderFlowChart.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum ConditionRowType
    {
        [Data("Opposite side")]
        OppositeSide,
        [Data("Trades")]
        Trades
    }
}
