/*
 * Enumerations for alerts and conditions: how urgent an alert is, when a fired alert resets, and
 * whether a condition works on numbers or text. Each member carries a Data text. The TypeConverter
 * attribute makes EnumDataConverter the converter that ComponentModel uses for these values.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Data;
using EVDELIX.Core;
using EVDELIX.Core.Render;
using EVDELIX.Util.Converter;

namespace EVDELIX.Common.Condition
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum AlertPriority
    {
        /// <summary>
        /// High priority alert
        /// </summary>
        [Data("High")]
        High,

        /// <summary>
        /// Medium priority alert
        /// </summary>
        [Data("Medium")]
        Medium,

        /// <summary>
        /// Low priority alert
        /// </summary>
        [Data("Low")]
        Low,
    }

    /// <summary>
    /// The seven reset choices take implicit values 0 to 6 in declaration order, so inserting or
    /// moving a member renumbers the ones after it.
    /// </summary>
    [TypeConverter(typeof(EnumDataConverter))]
    public enum AlertResetType
    {
        [Data("Immediately")]
        Immediately,

        [Data("On new bar")]
        OnNewBar,

        [Data("On new session")]
        OnNewSession,

        [Data("After interval")]
        AfterInterval,

        [Data("On inverse condition")]
        OnInverseCondition,

        [Data("Auto disable")]
        AutoDisable,

        [Data("Auto remove")]
        AutoRemove,
    }

    [TypeConverter(typeof(EnumDataConverter))]
    public enum ConditionType
    {
        [Data("Numeric")]
        Numeric,

        [Data("Text")]
        Text,
    }
}
