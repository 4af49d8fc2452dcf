/*
 * Chooses how the large bar indicator gets its reference range: the session's largest range or an
 * average range.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.LargeBar.Classes
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum LargeBarCalculationMode
    {
        [Data("Session max range")]
        SessionMaxRange,
        [Data("Average range")]
        AverageRange
    }
}
