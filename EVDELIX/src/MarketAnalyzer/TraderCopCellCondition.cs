/*
 * Condition detail saved under the XML name Cell; Check lets internal callers test a cell's
 * numeric value and text against the inherited condition logic.
 */
using EVDELIX.Common.Condition;
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace EVDELIX.MarketAnalyzer
{
    [Serializable]
    [XmlType("Cell")]
    public class TraderCopCellCondition : ConditionDetailBase
    {
        public TraderCopCellCondition()
            : base()
        {
        }

        public TraderCopCellCondition(TraderCopCellCondition other)
            : base(other)
        {
        }

        internal bool Check(double? value, string text)
        {
            return this.CheckCondition(value, text);
        }
    }
}
