/*
 * Chooses how singles are drawn, each with a Data label; unlike PocVaMode, left comes before right
 * here, so the same int means different sides.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum SinglesMode
    {
        [Data("Bracket on left")]
        LeftBracket,
        [Data("Bracket on right")]
        RightBracket,
        [Data("Lines")]
        Lines,
        [Data("Disabled")]
        Disabled
    }
}
