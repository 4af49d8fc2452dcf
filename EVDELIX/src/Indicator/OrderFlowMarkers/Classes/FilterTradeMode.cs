/*
 * Chooses what trades are filtered by: a custom value or the session's biggest trade.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.OrderFlowMarkers.Classes
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum FilterTradeMode
    {
        [Data("Custom value")]
        CustomValue,
        [Data("Session biggest trade")]
        SessionBiggestTrade
    }
}
