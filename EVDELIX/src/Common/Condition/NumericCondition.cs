/*
 * Evaluates double values against a configured operator and threshold, and builds display text for
 * that rule. Check applies the absolute flag, compares the result and then stores it in lastValue,
 * so the crossing operators depend on the order of calls. Clone and the copy constructor copy the
 * configuration but not lastValue or Parent. PipsDistance is excluded from XML, reported as not
 * visible and never used by Check; it only changes the full text.
 */
using EVDELIX.Util.Extensions;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using NinjaTrader.Gui;

namespace EVDELIX.Common.Condition
{
    /// <summary>
    /// Numeric condition.
    /// </summary>
    [CategoryDefaultExpanded(true)]
    [XmlType("NumericCondition")]
    public partial class NumericCondition : ConfigurableObjectBase, ICondition, ICloneable
    {
        #region Variables

        /// <summary>
        /// Holds v1 from the previous Check call, after the absolute flag was applied. It starts at
        /// 0, so with ConditionValue 5 a first value of 6 already counts as CrossAbove, because 0
        /// &lt;= 5.
        /// </summary>
        private double lastValue;
        /// <summary>
        /// ToString dereferences this through Parent.ConditionType, so it must be assigned before
        /// formatting.
        /// </summary>
        private ConditionDetailBase parent;
        private NumericOperatorType @operator;
        /// <summary>
        /// Marked XmlIgnore on its property, so a condition loaded from XML has false here unless
        /// it is set in code.
        /// </summary>
        private bool pipsDistance;
        private bool isAbsolute;
        private double conditionValue;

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
        [RefreshProperties(RefreshProperties.Repaint)]
        [XmlAttribute("Operator")]
        [Display(Name = "Operator", Order = 1)]
        public NumericOperatorType Operator { get { return @operator; } set { @operator = value; } }

        /// <summary>
        /// Gets or sets the if condition in Pips distance.
        /// </summary>
        [RefreshProperties(RefreshProperties.Repaint)]
        [XmlIgnore]
        [Display(Name = "Distance (pips #)", Order = 2)]
        public bool PipsDistance { get { return pipsDistance; } set { pipsDistance = value; } }

        /// <summary>
        /// Gets or sets the is absolute.
        /// </summary>
        [RefreshProperties(RefreshProperties.Repaint)]
        [XmlAttribute("Absolute")]
        [Display(Name = "Absolute value", Order = 3)]
        public bool IsAbsolute { get { return isAbsolute; } set { isAbsolute = value; } }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        [XmlAttribute("Value")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Display(Name = "Value", Order = 4)]
        public double ConditionValue { get { return conditionValue; } set { conditionValue = value; } }

        #endregion

        #region Construsctor

        /// <summary>
        /// Initializes a new instance of the <see cref="NumericCondition"/> class.
        /// </summary>
        public NumericCondition() : this(NumericOperatorType.Equals, 0) { }

        /// <summary>
        /// Sets only the operator and threshold; pipsDistance and isAbsolute stay false.
        /// </summary>
        public NumericCondition(NumericOperatorType @operator, double conditionValue)
        {
            this.@operator = @operator;
            this.conditionValue = conditionValue;
        }

        /// <summary>
        /// Parent and lastValue are not copied, so the copy has no parent and its cross history
        /// starts at 0.
        /// </summary>
        public NumericCondition(NumericCondition other) : this(other.Operator, other.ConditionValue)
        {
            pipsDistance = other.PipsDistance;
            isAbsolute = other.IsAbsolute;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public object Clone()
        {
            return new NumericCondition(this);
        }

        /// <summary>
        /// Checks the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool Check(double value)
        {
            // The absolute value is taken before both the comparison and the lastValue update, so
            // crossings are judged on magnitudes: -7 against CrossAbove 5 counts as 7.
            double v1 = IsAbsolute ? Math.Abs(value) : value;
            bool success = false;
            switch (Operator)
            {
                case NumericOperatorType.Equals:
                    // Equality uses a 1e-8 tolerance. With ConditionValue 1.5 and v1 1.500000005,
                    // the difference is 5e-9, so the values are equal. IsNotEqual uses the exact
                    // complement of this test.
                    if (Math.Abs(ConditionValue - v1) < 0.00000001)
                    {
                        success = true;
                    }
                    break;
                case NumericOperatorType.IsNotEqual:
                    if (Math.Abs(ConditionValue - v1) >= 0.00000001)
                    {
                        success = true;
                    }
                    break;
                case NumericOperatorType.IsLessThan:
                    // The ordered operators compare exactly, with no tolerance.
                    if (v1 < ConditionValue)
                    {
                        success = true;
                    }
                    break;
                case NumericOperatorType.IsLessThanOrEqualTo:
                    if (v1 <= ConditionValue)
                    {
                        success = true;
                    }
                    break;
                case NumericOperatorType.IsGreaterThan:
                    if (v1 > ConditionValue)
                    {
                        success = true;
                    }
                    break;
                case NumericOperatorType.IsGreaterThanOrEqualTo:
                    if (v1 >= ConditionValue)
                    {
                        success = true;
                    }
                    break;
                case NumericOperatorType.CrossAbove:
                    // Needs the previous value at or below the threshold and the current one
                    // strictly above it. With threshold 10, a move from 10 to 10.2 is true, but a
                    // move from 10.5 to 11 is false.
                    if (lastValue <= ConditionValue)
                    {
                        success = v1 > ConditionValue;
                    }
                    break;
                case NumericOperatorType.CrossBelow:
                    // Mirror of CrossAbove: the previous value must be at or above the threshold
                    // and the current one strictly below it.
                    if (lastValue >= ConditionValue)
                    {
                        success = v1 < ConditionValue;
                    }
                    break;
            }
            // Updated on every call whatever the operator, so a switch to a crossing operator uses
            // the last value seen under the old one. An operator not matched above leaves success
            // false.
            lastValue = v1;
            return success;
        }

        /// <summary>
        /// Gets the condition text.
        /// </summary>
        /// <returns></returns>
        public string GetConditionText()
        {
            // When absolute, the flag supplies both the absolute resource text and a ")" argument;
            // otherwise both arguments are empty strings.
            return string.Format(ITResources.NUMERIC_CONDITION_TEXT,
                @operator.GetLabel(),
                IsAbsolute ? ITResources.NUMERIC_CONDITION_ABSOLUTE : "",
                conditionValue,
                IsAbsolute ? ")" : ""
            );
        }

        /// <summary>
        /// Gets the condition full text.
        /// </summary>
        /// <returns></returns>
        public string GetConditionFullText(string value = "?")
        {
            // The pips text and its ")" sit inside the absolute text and its ")". With both flags
            // set, the value argument "?" is surrounded by two openings and two ")" arguments. The
            // value defaults to "?" when no actual value is given.
            return string.Format(ITResources.NUMERIC_CONDITION_FULL_TEXT,
                IsAbsolute ? ITResources.NUMERIC_CONDITION_ABSOLUTE : "",
                PipsDistance ? ITResources.NUMERIC_CONDITION_PIPS : "",
                value,
                PipsDistance ? ")" : "",
                IsAbsolute ? ")" : "",
                @operator.GetLabel(),
                conditionValue
            );
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>String that represents this instance.</returns>
        public override string ToString()
        {
            // Throws if Parent has not been assigned.
            return string.Format(ITResources.NUMERIC_CONDITION_FORMAT, Parent.ConditionType.GetLabel(), GetConditionFullText());
        }

        /// <summary>
        /// Handling event IsPropertyVisible
        /// </summary>
        /// <param name="property">The property.</param>
        /// <returns>true if property is visible.</returns>
        protected override bool onIsPropertyVisible(string property)
        {
            // PipsDistance is always hidden; visibility of every other property is left to the
            // base class.
            if (property == "PipsDistance")
            {
                return false;
            }

            return base.onIsPropertyVisible(property);
        }

        #endregion

    }
}
