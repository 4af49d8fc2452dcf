/*
 * Lists comparison operators for a condition, each labelled with its symbol, from equals and not
 * equals to the four ordering tests; Equals is value 0.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.OrderFlowChart.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum ConditionOperatorType
    {
        [Data("=")]
        Equals,
        [Data("!=")]
        NotEquals,
        [Data(">")]
        IsGreaterThan,
        [Data(">=")]
        IsGreaterThanOrEqualsTo,
        [Data("<")]
        IsLessThan,
        [Data("<=")]
        IsLessThanOrEqualsTo
    }
}
