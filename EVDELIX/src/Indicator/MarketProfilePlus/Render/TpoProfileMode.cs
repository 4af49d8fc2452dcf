/*
 * Chooses how the Tpo profile is colored: distinct colors, one color, like candle bars, or
 * disabled; DifferentColors is the default.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum TpoProfileMode
    {
        [Data("Different colors")]
        DifferentColors,
        [Data("Same color")]
        SameColor,
        [Data("As candle bars")]
        AsCandleBars,
        [Data("Disabled")]
        Disabled
    }
}
