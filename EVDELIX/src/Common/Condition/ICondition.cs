/*
 * A cloneable condition that holds a settable ConditionDetailBase parent and produces its text,
 * with a full-text form whose value defaults to "?".
 */
using System;
using System.ComponentModel.DataAnnotations;
using EVDELIX.Common.ComponentModel;
using NinjaTrader.Gui;

namespace EVDELIX.Common.Condition
{
    [CategoryDefaultExpanded(true)]
    public interface ICondition : ICloneable
    {
        ConditionDetailBase Parent { get; set; }

        string GetConditionText();
        string GetConditionFullText(string value = "?");
    }
}
