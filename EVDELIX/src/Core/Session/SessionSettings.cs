/*
 * Holds a session length, given as a SessionType and a count, plus optional custom start and end
 * days and times, as XML-serializable properties for a settings grid. Each setter clamps its
 * input, ignores an unchanged value and raises a change notification. Changing Type or Value can
 * shrink the longest allowed day number, so both call UpdateSessionStartEndDays to pull the custom
 * days back in range. The custom TimeSpans reach XML through string surrogate properties, and
 * onCopyFrom writes the fields directly, bypassing the setters' clamping and notifications.
 */
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Serializer;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace EVDELIX.Core.Session
{
    [XmlType("SessionSettings")]
    public class SessionSettings : ConfigurableCopyableObjectBase
    {
        SessionType type;
        int value;
        bool useCustomTimes;
        bool useNTTradingHours;
        TimeSpan customStartTime;
        TimeSpan customEndTime;
        /// <summary>
        /// Custom days are day numbers within the session. The setters keep the start day at 1 or
        /// more and the end day at or above the start day, but both fields start at zero until they
        /// are set.
        /// </summary>
        int customStartDay;
        int customEndDay;

        public SessionSettings() { }

        public SessionSettings(SessionType type, int value)
        {
            Type = type;
            Value = value;
        }

        public SessionSettings(SessionSettings other) : base(other) { }

        internal string Label
        {
            get { return string.Format("{0} {1}", Type, Value); }
        }

        /// <summary>
        /// True for every type except Minute, unless custom times are enabled.
        /// </summary>
        internal bool IsDailySession
        {
            get { return Type != SessionType.Minute && !UseCustomTimes; }
        }

        [XmlElement("UseNTTradingHours")]
        [Display(Name = "Use NT trading hours", Order = 1)]
        [VisualSettings(false)]
        public bool UseNTTradingHours
        {
            get { return useNTTradingHours; }
            set
            {
                if (value == useNTTradingHours)
                    return;
                useNTTradingHours = value;
                OnPropertyChanged("UseNTTradingHours");
            }
        }

        [XmlAttribute("Type")]
        [Display(Name = "Type", Order = 2)]
        [RefreshProperties(RefreshProperties.All)]
        public SessionType Type
        {
            get { return type; }
            set
            {
                if (value == type)
                    return;
                type = value;
                // Switching to Minute caps the stored count at 1440, the minutes in one day. For
                // example, Day 3 becomes Minute 3. The field is written directly, so "Value" is
                // raised here by hand.
                if ((type == SessionType.Minute) && (this.value > 1440))
                {
                    this.value = 1440;
                    OnPropertyChanged("Value");
                }
                // A new type changes GetMaxDaysCount, so the custom days are re-clamped before
                // "Type" is raised.
                UpdateSessionStartEndDays();
                OnPropertyChanged("Type");
            }
        }

        [XmlAttribute("Value")]
        [Display(Name = "Value", Order = 3)]
        [Range(1, int.MaxValue)]
        [RefreshProperties(RefreshProperties.All)]
        public int Value
        {
            get { return value; }
            set
            {
                // Only Minute sessions are capped, for example Minute 2000 is stored as 1440. The
                // Range attribute's lower bound of 1 is not enforced by this setter.
                var newValue =
                    Type == SessionType.Minute
                        ? Math.Min(1440, value)
                        : value;
                if (newValue == this.value)
                    return;
                this.value = newValue;
                UpdateSessionStartEndDays();
                OnPropertyChanged("Value");
            }
        }

        [XmlElement("UseCustomTimes")]
        [Display(Name = "Use custom times", Order = 4)]
        [Browsable(false)]
        [VisualSettings(false)]
        [RefreshProperties(RefreshProperties.All)]
        public bool UseCustomTimes
        {
            get { return useCustomTimes; }
            set
            {
                if (value == useCustomTimes)
                    return;
                useCustomTimes = value;
                OnPropertyChanged("UseCustomTimes");
            }
        }

        [XmlElement("CustomStartDay")]
        [Display(Name = "Custom start day", Order = 5)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public int CustomStartDay
        {
            get { return customStartDay; }
            set
            {
                // Clamps to the range from 1 to the smaller of the session's day count and
                // CustomEndDay. For example, with Week 1 (7 days) and an end day of 5, setting 9
                // stores 5. If the upper bound is 0, the result is still 1.
                var newValue = Math.Max(1, Math.Min(value, GetMaxSessionStartDayValue()));
                if (newValue == customStartDay)
                    return;
                customStartDay = newValue;
                OnPropertyChanged("CustomStartDay");
            }
        }

        [XmlIgnore]
        [Display(Name = "Custom start time", Order = 6)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public TimeSpan CustomStartTime
        {
            get { return customStartTime; }
            set
            {
                if ((value != customStartTime))
                {
                    customStartTime = value;
                    OnPropertyChanged("CustomStartTime");
                }
            }
        }

        /// <summary>
        /// The TimeSpan property is marked XmlIgnore, so the start time is written and read as a
        /// string through TimeSpanSerializer.
        /// </summary>
        [XmlElement("CustomStartTime")]
        [Browsable(false)]
        public string XmlCustomStartTime
        {
            get { return TimeSpanSerializer.ToString(CustomStartTime); }
            set { CustomStartTime = TimeSpanSerializer.FromString(value); }
        }

        [XmlElement("CustomEndDay")]
        [Display(Name = "Custom end day", Order = 7)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public int CustomEndDay
        {
            get { return customEndDay; }
            set
            {
                // Clamps between CustomStartDay and the session's day count, and the upper bound
                // wins if the two conflict. For example, with Day 2 and a start day of 1, setting
                // 5 stores 2.
                var newValue = Math.Min(GetMaxSessionEndDayValue(), Math.Max(CustomStartDay, value));
                if (newValue == customEndDay)
                    return;
                customEndDay = newValue;
                OnPropertyChanged("CustomEndDay");
            }
        }

        [XmlIgnore]
        [Display(Name = "Custom end time", Order = 8)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public TimeSpan CustomEndTime
        {
            get { return customEndTime; }
            set
            {
                if ((value != customEndTime))
                {
                    customEndTime = value;
                    OnPropertyChanged("CustomEndTime");
                }
            }
        }

        [XmlElement("CustomEndTime")]
        [Browsable(false)]
        public string XmlCustomEndTime
        {
            get { return TimeSpanSerializer.ToString(CustomEndTime); }
            set { CustomEndTime = TimeSpanSerializer.FromString(value); }
        }

        protected override bool onCopyFrom(object other)
        {
            // Copies only when the base class accepts the source. The fields are then set as-is,
            // so the copied values are not re-clamped and no change events fire.
            if (!base.onCopyFrom(other))
                return false;
            var o = other as SessionSettings;
            type = o.Type;
            value = o.Value;
            useNTTradingHours = o.UseNTTradingHours;
            useCustomTimes = o.UseCustomTimes;
            customStartDay = o.CustomStartDay;
            customStartTime = o.CustomStartTime;
            customEndDay = o.CustomEndDay;
            customEndTime = o.CustomEndTime;
            return true;
        }

        /// <summary>
        /// Converts the session length to whole days. Minute rounds up, so 30 or 1440 gives 1 and
        /// 1441 gives 2. A month counts as 30 days and a year as 365. Any other type gives 1.
        /// </summary>
        public int GetMaxDaysCount()
        {
            if ((Type == SessionType.Minute))
                return (int) Math.Ceiling(Value/1440d);
            if (Type == SessionType.Day)
                return Value;
            if (Type == SessionType.Week)
                return Value*7;
            if (Type == SessionType.Month)
                return Value*30;
            if (Type == SessionType.Year)
                return Value*365;
            return 1;
        }

        void UpdateSessionStartEndDays()
        {
            // Acts only when the end day exceeds the new maximum.
            var maxCustomEndDay = GetMaxSessionEndDayValue();
            if (customEndDay <= maxCustomEndDay)
                return;
            // The end day is lowered first because the start day's limit reads CustomEndDay. For
            // example, going from Week 2 with end day 10 and start day 8 to Day 3 sets the end day
            // to 3, then the start day to min(3, 3) = 3.
            CustomEndDay = maxCustomEndDay;
            var maxCustomStartDay = GetMaxSessionStartDayValue();
            if (CustomStartDay > maxCustomStartDay)
                CustomStartDay = maxCustomStartDay;
        }

        int GetMaxSessionStartDayValue()
        {
            // The start day can never pass the end day or the session's day count.
            return Math.Min(GetMaxDaysCount(), CustomEndDay);
        }

        int GetMaxSessionEndDayValue()
        {
            return GetMaxDaysCount();
        }

        protected override string onGetLabel()
        {
            // Without custom times the label is just the type and count, such as "Day 1".
            if (!UseCustomTimes)
                return Label;
            return string.Format("{0} (start day: {1}, start time: {2}, end day: {3}, end time: {4})",
                Label, CustomStartDay, CustomStartTime, CustomEndDay, CustomEndTime);
        }

        protected override bool onIsPropertyVisible(string property)
        {
            // The four custom day and time properties are shown only while UseCustomTimes is on.
            // Every other property is left to the base class.
            if (property == "CustomStartDay")
                return UseCustomTimes;
            if (property == "CustomStartTime")
                return UseCustomTimes;
            if (property == "CustomEndDay")
                return UseCustomTimes;
            if (property == "CustomEndTime")
                return UseCustomTimes;
            return base.onIsPropertyVisible(property);
        }
    }
}
