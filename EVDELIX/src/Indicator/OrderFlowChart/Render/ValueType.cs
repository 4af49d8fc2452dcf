/*
 * Chooses which values are shown: bid and ask, volume or delta; inside this namespace the name
 * ValueType means this enum, not System.ValueType.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.OrderFlowChart.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum ValueType
    {
        [Data("Bid | Ask")]
        BidAsk,
        [Data("Volume")]
        Volume,
        [Data("Delta")]
        Delta
    }
}
