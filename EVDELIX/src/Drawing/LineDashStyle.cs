/*
 * Lists line dash patterns, each with a Data label; Solid is value 0 and so the default.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Drawing
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum LineDashStyle
    {
        [Data("Solid")]
        Solid,
        [Data("Dash")]
        Dash,
        [Data("Dot")]
        Dot,
        [Data("Dot & dash")]
        DotDash
    }
}
