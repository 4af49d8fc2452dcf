/*
 * Plot styles for a data series: bar, block, cross, dot, line, marked line or square. Each is
 * tagged with a Data text, and Bar (0) is the default.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using EVDELIX.Common.Condition;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Data;
using EVDELIX.Util;
using EVDELIX.Util.Converter;

namespace EVDELIX.Core.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum DataSeriesStyle
    {
        [Data("Bar")]
        Bar,

        [Data("Block")]
        Block,

        [Data("Cross")]
        Cross,

        [Data("Dot")]
        Dot,

        [Data("Line")]
        Line,

        [Data("Marked line")]
        MarkedLine,

        [Data("Square")]
        Square,
    }
}
