/*
 * A cloneable holder that carries a numeric condition and a text condition side by side, plus a
 * ConditionType that is either Numeric or Text.
 */
using System;
using System.Xml.Serialization;
using EVDELIX.Common.ComponentModel;
using NinjaTrader.Gui;

namespace EVDELIX.Common.Condition
{
    [CategoryDefaultExpanded(true)]
    public interface IConditionDetail: ICloneable
    {
        ConditionType ConditionType { get; set; }

        NumericCondition NumericCondition { get; set; }
        TextCondition TextCondition { get; set; }
    }
}
