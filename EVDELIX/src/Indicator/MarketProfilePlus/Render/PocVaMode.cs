/*
 * Chooses how the PocVa marks are drawn: a bracket on the right or left, lines, or not at all;
 * BracketRight is value 0.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum PocVaMode
    {
        [Data("Bracket on right")]
        BracketRight,
        [Data("Bracket on left")]
        BracketLeft,
        [Data("Lines")]
        Lines,
        [Data("Disabled")]
        Disabled
    }
}
