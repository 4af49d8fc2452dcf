using EVDELIX.Util.Extensions;
using System.Xml.Serialization;
using System;
using System.ComponentModel;
using NinjaTrader.Gui;

namespace EVDELIX.Common.Condition
{
    /// <summary>
    /// Text Condition.
    /// </summary>
    [XmlType("TextCondition")]
    [CategoryDefaultExpanded(true)]
    public partial class TextCondition : ConfigurableObjectBase, ICondition, ICloneable
    {
        #region Variables

        /// <summary>
        /// Not serialized, so it must be set again after deserializing.
        /// </summary>
        private ConditionDetailBase parent;
        private TextOperatorType @operator;
        private string conditionValue;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public ConditionDetailBase Parent { get { return parent; } set { parent = value; } }

        /// <summary>
        /// Gets or sets the operator.
        /// </summary>
        [XmlAttribute("Operator")]
        public TextOperatorType Operator { get { return @operator; } set { @operator = value; } }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        [XmlAttribute("Value")]
        public string ConditionValue { get { return conditionValue; } set { conditionValue = value; } }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TextCondition"/> class.
        /// </summary>
        public TextCondition() : this(TextOperatorType.Equals, "") { }

        public TextCondition(TextOperatorType @operator, string conditionValue)
        {
            this.@operator = @operator;
            this.conditionValue = conditionValue;
        }

        public TextCondition(TextCondition other) : this(other.Operator, other.ConditionValue) { }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public object Clone()
        {
            return new TextCondition(this);
        }

        /// <summary>
        /// Checks the specified value.
        /// </summary>
        /// <param name="text">The text Value.</param>
        /// <returns></returns>
        public bool Check(string text)
        {
            // A null input never matches, not even for IsNotEqual.
            if (text == null)
            {
                return false;
            }
            bool success = false;
            switch (Operator)
            {
                case TextOperatorType.Equals:
                    // Equals, IsNotEqual, StartsWith and EndsWith ignore case using the current
                    // culture. The ordering and Contains operators lowercase with the invariant
                    // culture instead, so results can differ between cultures.
                    success = text.Equals(ConditionValue, StringComparison.CurrentCultureIgnoreCase);
                    break;
                case TextOperatorType.IsNotEqual:
                    success = !text.Equals(ConditionValue, StringComparison.CurrentCultureIgnoreCase);
                    break;
                case TextOperatorType.IsLessThan:
                    // CompareTo compares by the current culture, applied to the lowercased
                    // strings. A ConditionValue of null would throw here.
                    success = text.ToLowerInvariant().CompareTo(ConditionValue.ToLowerInvariant()) < 0;
                    break;
                case TextOperatorType.IsGreaterThan:
                    success = text.ToLowerInvariant().CompareTo(ConditionValue.ToLowerInvariant()) > 0;
                    break;
                case TextOperatorType.Contains:
                    // With an empty ConditionValue, Contains always matches.
                    success = text.ToLowerInvariant().Contains(ConditionValue.ToLowerInvariant());
                    break;
                case TextOperatorType.StartsWith:
                    success = text.StartsWith(ConditionValue, StringComparison.CurrentCultureIgnoreCase);
                    break;
                case TextOperatorType.EndsWith:
                    success = text.EndsWith(ConditionValue, StringComparison.CurrentCultureIgnoreCase);
                    break;
            }
            return success;
        }

        /// <summary>
        /// Gets the condition text.
        /// </summary>
        /// <returns></returns>
        public string GetConditionText()
        {
            return string.Format(ITResources.TEXT_CONDITION_TEXT, @operator.GetLabel(), conditionValue);
        }

        /// <summary>
        /// Gets the condition full text.
        /// </summary>
        /// <returns></returns>
        public string GetConditionFullText(string value = "?")
        {
            return string.Format(ITResources.TEXT_CONDITION_FULL_TEXT, value, @operator.GetLabel(), conditionValue);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>String that represents this instance.</returns>
        public override string ToString()
        {
            // Parent must be set before this call, because it is not serialized.
            return string.Format(ITResources.TEXT_CONDITION_FORMAT, Parent.ConditionType.GetLabel(), GetConditionFullText());
        }

        #endregion
    }
}
