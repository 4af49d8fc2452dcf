/*
 * Comparison operators for numeric conditions: six plain comparisons and two crossing operators.
 * Each is tagged with a Data text such as ">=" or "crossed above", and they are valued 0 to 7 in
 * order.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Data;
using EVDELIX.Core;
using EVDELIX.Util.Converter;

namespace EVDELIX.Common.Condition
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum NumericOperatorType
    {
        [Data("=")]
        Equals,

        [Data("=/=")]
        IsNotEqual,

        [Data(">")]
        IsGreaterThan,

        [Data(">=")]
        IsGreaterThanOrEqualTo,

        [Data("<")]
        IsLessThan,

        [Data("<=")]
        IsLessThanOrEqualTo,

        [Data("crossed above")]
        CrossAbove,

        [Data("crossed below")]
        CrossBelow,
    }
}
