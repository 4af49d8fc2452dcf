/*
 * A row of the order-flow table: its type, a name taken once from the type's label when it is
 * built, and a show flag that stays settable afterwards.
 */
namespace EVDELIX.Indicator.OrderFlowChart.Render
{
    using EVDELIX.Common;
    using EVDELIX.Util.Extensions;
    using System;

    public class OrderFlowTableValue : BasicObjectBase
    {
        public OrderFlowTableValueType Type { get; private set; }

        public string Name { get; private set; }

        public bool Show { get; set; } = true;

        public OrderFlowTableValue(OrderFlowTableValueType type, bool show)
        {
            Type = type;
            Name = type.GetLabel();
            Show = show;
        }
    }
}
