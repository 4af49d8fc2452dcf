/*
 * Chooses the scope that sizes are made proportional to: session, chart or bar, or None, which is
 * the default.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.OrderFlowChart.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum ProportionalSizeType
    {
        [Data("None")]
        None,
        [Data("Session")]
        Session,
        [Data("Chart")]
        Chart,
        [Data("Bar")]
        Bar
    }

}
