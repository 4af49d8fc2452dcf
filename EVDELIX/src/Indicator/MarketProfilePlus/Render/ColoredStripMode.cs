/*
 * Chooses what the colored strip marks: initial balance and open range, value area, both, or
 * nothing, each shown by its Data label.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum ColoredStripMode
    {
        [Data("Initial balance & Open range")]
        IbAndOr,
        [Data("Value Area")]
        Va1AndVa2,
        [Data("Both")]
        Both,
        [Data("Disabled")]
        Disabled
    }
}
