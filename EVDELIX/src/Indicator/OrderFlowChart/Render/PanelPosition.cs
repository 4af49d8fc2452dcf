/*
 * Places a panel on the left or right, or nowhere with None, which is value 0 and the default.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.OrderFlowChart.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum PanelPosition
    {
        [Data("None")]
        None,
        [Data("Left")]
        Left,
        [Data("Right")]
        Right
    }
}
