/*
 * Adds a realtime flag to an alert condition that is saved under the XML name AlertCondition. The
 * flag is copied along with the base state, and the alert removes itself from its market analyzer
 * column's alert list when the base class triggers auto-removal.
 */
using EVDELIX.Common.Condition;
using EVDELIX.Core;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace EVDELIX.MarketAnalyzer
{
    [XmlType("AlertCondition")]
    public class TraderCopAlertCondition : AlertConditionBase
    {
        private bool isRealtime;

        public TraderCopAlertCondition() { }

        public TraderCopAlertCondition(TraderCopAlertCondition other) : base(other) { }

        [Display(GroupName = "(#) Condition", Name = "Realtime", Order = 4)]
        [XmlElement("IsRealtime")]
        public bool IsRealtime
        {
            get { return this.isRealtime; }
            set
            {
                // Only a real change assigns the field and raises the change notification, so
                // setting the same value again stays silent.
                if (this.isRealtime != value)
                {
                    this.isRealtime = value;
                    this.OnPropertyChanged(DataStore.Get(8386));
                }
            }
        }

        protected override bool onCopyFrom(object other)
        {
            if (base.onCopyFrom(other))
            {
                TraderCopAlertCondition copyAlert = other as TraderCopAlertCondition;
                // This runs only after the base copy succeeded, and going through the property
                // raises a notification if the value differs.
                this.IsRealtime = copyAlert.IsRealtime;
                return true;
            }
            return false;
        }

        protected override void onAutoRemoveAlert()
        {
            this.Engine.Source.MarketAnalyzerColumn.Alerts.Remove(this);
        }
    }

    internal static class DataStore
    {
        internal static string Get(int id) { return ""; }
    }
}
