/*
 * Operators for text conditions: equality, inequality, ordering, contains, starts with and ends
 * with. Each is tagged with a Data text, and they are valued 0 to 6 in declaration order.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Data;
using EVDELIX.Util.Converter;

namespace EVDELIX.Common.Condition
{

    [TypeConverter(typeof(EnumDataConverter))]
    public enum TextOperatorType
    {
        [Data("=")]
        Equals,

        [Data("=/=")]
        IsNotEqual,

        [Data(">")]
        IsGreaterThan,

        [Data("<")]
        IsLessThan,

        [Data("contains")]
        Contains,

        [Data("starts with")]
        StartsWith,

        [Data("ends with")]
        EndsWith,
    }
}
