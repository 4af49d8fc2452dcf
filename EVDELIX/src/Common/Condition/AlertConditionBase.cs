/*
 * An abstract alert condition that holds the user-editable alert settings (enabling, reset
 * behaviour, message, sound, priority, email) and decides on each evaluation whether the alert
 * fires. Check stores the engine and first lets TryReset re-arm a fired alert according to
 * ResetType. It then tests the condition against the value from onGetValue and returns true only
 * when the alert is both armed and in its active zone, disarming it afterwards. CanBeTriggered,
 * IsInActiveZone and resetTime are the state shared by Check, Reset and TryReset. GetPlaceholders
 * builds substitution values from the engine's instrument and price, and subclasses add their own
 * through onGetPlaceholders.
 */
using EVDELIX.Core;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using NinjaTrader.Gui;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Xml.Serialization;

namespace EVDELIX.Common.Condition
{
    [CategoryDefaultExpanded(true)]
    [XmlType("Alert")]
    public abstract class AlertConditionBase : ConditionDetailBase
    {
        protected const string Group_Email = "(3) Email";

        #region Fields

        private IEngine engine = null;
        /// <summary>
        /// DateTime.MinValue means no interval is pending. Check sets it on every firing, but only
        /// the AfterInterval reset reads it.
        /// </summary>
        private DateTime resetTime = DateTime.MinValue;

        private bool isEnabled;
        private int delayInMs;

        private AlertPriority priority;
        private AlertResetType resetType;
        private int resetInterval;
        private string message;
        private string soundFile;

        private bool sendEmail;
        private string emailAddress;
        private string emailSubject;
        private string emailMessage;

        #endregion Fields

        #region Properties

        internal string Id { get; private set; }
        internal IEngine Engine
        {
            get { return engine; }
            // Null and unchanged values are ignored, so assigning null never clears the engine;
            // only Free does that.
            set
            {
                if (value != null && value != engine)
                {
                    engine = value;
                }
            }
        }
        /// <summary>
        /// True when the latest Check on an enabled alert found the condition met. It is left
        /// unchanged while the alert is disabled, and OnInverseCondition resets read it.
        /// </summary>
        internal bool IsInActiveZone { get; private set; }
        /// <summary>
        /// The armed flag: Check can report a firing only while this is true, and it is cleared on
        /// every firing.
        /// </summary>
        internal bool CanBeTriggered { get; private set; }

        #region Settings

        [Display(Name = "Enabled", GroupName = "(1) Settings", Order = 1)]
        [XmlAttribute("IsEnabled")]
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (value != isEnabled)
                {
                    isEnabled = value;

                    // Enabling always re-arms the alert; disabling leaves the armed flag as it
                    // was.
                    if (isEnabled)
                        CanBeTriggered = true;

                    OnPropertyChanged("IsEnabled");
                }
            }
        }
        [Browsable(false)]
        [Range(0, int.MaxValue)]
        public int DelayInMs
        {
            get { return delayInMs; }
            set
            {
                if (value != delayInMs)
                {
                    delayInMs = value;

                    OnPropertyChanged("DelayInMs");
                }
            }
        }

        [Display(Name = "Reset type", GroupName = "(1) Settings", Order = 3)]
        [RefreshProperties(RefreshProperties.All)]
        [XmlElement("ResetType")]
        public AlertResetType ResetType
        {
            get { return resetType; }
            set
            {
                if (value != resetType)
                {
                    resetType = value;

                    OnPropertyChanged("ResetType");
                }
            }
        }
        /// <summary>
        /// Only shown in the property grid when ResetType is AfterInterval, as decided in
        /// onIsPropertyVisible.
        /// </summary>
        [Display(Name = "Reset interval (s)", GroupName = "(1) Settings", Order = 4)]
        [Range(1, int.MaxValue)]
        [XmlElement("ResetInterval")]
        public int ResetInterval
        {
            get { return resetInterval; }
            set
            {
                if (value != resetInterval)
                {
                    resetInterval = value;

                    OnPropertyChanged("ResetInterval");
                }
            }
        }

        [Display(Name = "Message", GroupName = "(1) Settings", Order = 5)]
        [XmlElement("Message")]
        public string Message
        {
            get { return message; }
            set
            {
                if (value != message)
                {
                    message = value;

                    OnPropertyChanged("Message");
                }
            }
        }
        [Display(Name = "Sound file", GroupName = "(1) Settings", Order = 6)]
        [PropertyEditor("NinjaTrader.Gui.Tools.FilePathPicker", Filter = "Sound files (*.wav; *.mp3; *.ogg)|*.wav;*.mp3;*.ogg")]
        [XmlElement("SoundFile")]
        public string SoundFile
        {
            get { return soundFile; }
            set
            {
                if (value != soundFile)
                {
                    soundFile = value;

                    OnPropertyChanged("SoundFile");
                }
            }
        }

        [Display(Name = "Priority", GroupName = "(1) Settings", Order = 7)]
        [XmlElement("Priority")]
        public AlertPriority Priority
        {
            get { return priority; }
            set
            {
                if (value != priority)
                {
                    priority = value;

                    OnPropertyChanged("Priority");
                }
            }
        }

        #endregion Settings

        #region Email

        [Display(Name = "Send email", GroupName = Group_Email, Order = 1)]
        [RefreshProperties(RefreshProperties.All)]
        [XmlAttribute("SendEmail")]
        public bool SendEmail
        {
            get { return sendEmail; }
            set
            {
                if (value != sendEmail)
                {
                    sendEmail = value;

                    OnPropertyChanged("SendEmail");
                }
            }
        }
        [Display(Name = "Address", GroupName = Group_Email, Order = 2)]
        [XmlElement("EmailAddress")]
        public string EmailAddress
        {
            get { return emailAddress; }
            set
            {
                if (value != emailAddress)
                {
                    // An address that fails validation is dropped silently: the previous address
                    // stays and no change is raised.
                    if (ValidateUtil.IsEmailAddress(value))
                    {
                        emailAddress = value;

                        OnPropertyChanged("EmailAddress");
                    }
                }
            }
        }
        [Display(Name = "Subject", GroupName = Group_Email, Order = 3)]
        [XmlElement("EmailSubject")]
        public string EmailSubject
        {
            get { return emailSubject; }
            set
            {
                if (value != emailSubject)
                {
                    emailSubject = value;

                    OnPropertyChanged("EmailSubject");
                }
            }
        }
        [Display(Name = "Message", GroupName = Group_Email, Order = 4)]
        [XmlElement("EmailMessage")]
        public string EmailMessage
        {
            get { return emailMessage; }
            set
            {
                if (value != emailMessage)
                {
                    emailMessage = value;

                    OnPropertyChanged("EmailMessage");
                }
            }
        }

        #endregion Email

        #endregion Properties

        protected AlertConditionBase() { }

        protected AlertConditionBase(AlertConditionBase other) : base(other) { }

        internal override void Free()
        {
            engine = null;

            base.Free();
        }

        #region Copy from

        protected override void onSetDefaultValues()
        {
            base.onSetDefaultValues();

            // Ids come from DateTime.Now.Ticks, bumped when needed so that every Id is unique.
            Id = GetNewAlertId();
            IsInActiveZone = false;

            CanBeTriggered = true;

            // This goes through the validating setter, so an invalid default address leaves
            // EmailAddress unset.
            EmailAddress = Settings.Instance.Alert.EmailAddress;
        }
        protected override bool onCopyFrom(object other)
        {
            if (!base.onCopyFrom(other))
                return false;

            var c = other as AlertConditionBase;

            engine = c.engine;

            // A copy gets a fresh Id rather than the source's, so two alerts never share one.
            Id = GetNewAlertId();

            IsInActiveZone = c.IsInActiveZone;

            Priority = c.Priority;

            // IsEnabled is assigned before CanBeTriggered because setting IsEnabled to true forces
            // CanBeTriggered to true. Assigning the source's flag afterwards restores its exact
            // armed state.
            IsEnabled = c.IsEnabled;
            CanBeTriggered = c.CanBeTriggered;
            DelayInMs = c.DelayInMs;

            ResetType = c.ResetType;
            ResetInterval = c.ResetInterval;
            Message = c.Message;
            SoundFile = c.SoundFile;

            SendEmail = c.SendEmail;
            EmailAddress = c.EmailAddress;
            EmailSubject = c.EmailSubject;
            EmailMessage = c.EmailMessage;

            return true;
        }

        #endregion Copy from

        #region Conditions

        protected virtual void onAutoRemoveAlert() { }

        internal virtual double onGetValue(IEngine engine, double? value = null)
        {
            // With no explicit value, the condition is evaluated against the engine's current
            // price.
            return value ?? engine.CurrentPrice;
        }
        protected virtual string onGetText(double? value, string text = null)
        {
            // Explicit text wins; otherwise the value's string is used, and the result is null
            // when both are null.
            return text ?? value?.ToString();
        }
        internal virtual List<Placeholder> onGetPlaceholders(IEngine engine, double? value = null, string text = null)
        {
            return new List<Placeholder>();
        }

        #endregion Conditions

        #region Public Functions

        internal Placeholder[] GetPlaceholders(IEngine engine, double? value = null, string text = null)
        {
            if (engine == null)
                return new Placeholder[0];

            var v = onGetValue(engine, value);
            var lst = new List<Placeholder> {
                        Placeholders.Instrument.Create(engine.InstrumentPrice.Name),
                        Placeholders.Price.Create(engine.InstrumentPrice.FormatPrice(engine.CurrentPrice, true)),
                        Placeholders.PriceNumber.Create(engine.InstrumentPrice.FormatPriceNumber(engine.CurrentPrice, true)),
                        Placeholders.Distance.Create(engine.InstrumentPrice.Distance(engine.CurrentPrice, v)),
                        Placeholders.Value.Create((ConditionType == ConditionType.Numeric)
                        ? v.ToString()
                        : onGetText(v, text)),
                        Placeholders.Workspace.Create(engine.Workspace),
                        Placeholders.Condition.Create(ConditionFullText)
                    };
            // Subclass placeholders are appended after the common ones.
            lst.AddValues(onGetPlaceholders(engine, value, text));

            return lst.ToArray();
        }

        internal bool Check(IEngine engine, double? value = null, string text = null)
        {
            if (engine == null)
                return false;

            Engine = engine;

            // Reset runs before the enabled test, so it sees this tick's IsNewBar/IsNewSession and
            // the zone state left by the previous Check.
            TryReset(engine);

            if (!IsEnabled)
                return false;

            // With OnInverseCondition, if check 1 finds the condition met, the alert fires and
            // stays in the zone, and check 2, still met, stays disarmed. If check 3 finds it not
            // met, the zone clears, and check 4 re-arms and can fire again.
            IsInActiveZone = false;
            if (CheckCondition(onGetValue(engine, value), text))
            {
                IsInActiveZone = true;
            }

            // Firing needs both flags, so an alert that stays in the zone does not fire again
            // until TryReset re-arms it.
            var execute = CanBeTriggered && IsInActiveZone;
            if (execute)
            {
                if (ResetType == AlertResetType.AutoDisable)
                {
                    // TryReset later re-arms CanBeTriggered for AutoDisable, but Check returns
                    // false until IsEnabled is set back to true.
                    IsEnabled = false;
                }
                else if (ResetType == AlertResetType.AutoRemove)
                {
                    IsEnabled = false;
                    // AutoRemove matches no branch in TryReset, so only a forced Reset or
                    // re-enabling re-arms it.
                    onAutoRemoveAlert();
                }

                CanBeTriggered = false;
                // With a ResetInterval of 30, an alert fired at time t re-arms at the first
                // TryReset at or after t + 30 s.
                resetTime = DateTime.Now.AddSeconds(ResetInterval);
            }

            return execute;
        }
        internal void Reset(IEngine engine, bool forced = false)
        {
            // A forced reset re-arms at once and clears the zone and the pending interval,
            // whatever the ResetType.
            if (forced)
            {
                CanBeTriggered = true;
                IsInActiveZone = false;
                resetTime = DateTime.MinValue;

                return;
            }

            TryReset(engine);
        }

        /// <summary>
        /// This only acts on a disarmed alert. With Immediately, the next Check re-arms before
        /// testing, so the alert fires on every Check while the condition holds.
        /// </summary>
        private void TryReset(IEngine engine)
        {
            if (engine == null)
                return;

            if (!CanBeTriggered)
            {
                var resetType = ResetType;
                if (resetType == AlertResetType.Immediately)
                {
                    CanBeTriggered = true;
                }
                else if ((resetType == AlertResetType.AfterInterval) && (DateTime.Now >= resetTime))
                {
                    CanBeTriggered = true;
                    resetTime = DateTime.MinValue;
                }
                else if ((resetType == AlertResetType.OnInverseCondition) && !IsInActiveZone)
                {
                    CanBeTriggered = true;
                }
                else if ((resetType == AlertResetType.OnNewBar) && engine.IsNewBar)
                {
                    CanBeTriggered = true;
                }
                else if ((resetType == AlertResetType.OnNewSession) && engine.IsNewSession)
                {
                    CanBeTriggered = true;
                }
                else if (resetType == AlertResetType.AutoDisable)
                {
                    CanBeTriggered = true;
                }
            }
        }

        /// <summary>
        /// Ticks-based id, kept strictly increasing so that ids stay unique.
        /// </summary>
        internal static string GetNewAlertId() => "Alert_" + GetNewAlertTicks();

        /// <summary>
        /// The clock's ticks, raised past the last value handed out when needed.
        /// </summary>
        internal static long GetNewAlertTicks()
        {
            long last, next;
            do
            {
                // This is a lock-free compare-and-swap loop. If another thread changes
                // lastAlertIdTicks between the read and the swap, the swap fails and the value is
                // recomputed.
                last = Interlocked.Read(ref lastAlertIdTicks);
                // If the last tick was 100 and the clock reads 100, the result is 101; if the
                // clock reads 500, it is 500. So ids strictly increase even within one clock tick.
                next = Math.Max(last + 1, DateTime.Now.Ticks);
            }
            while (Interlocked.CompareExchange(ref lastAlertIdTicks, next, last) != last);

            return next;
        }
        /// <summary>
        /// Shared by all alert instances in the process.
        /// </summary>
        private static long lastAlertIdTicks;

        #endregion Public Functions

        #region IPropertyVisualizer

        protected override bool onIsPropertyVisible(string property)
        {
            // Fields shown or hidden here depend on other properties; ResetType and SendEmail
            // carry RefreshProperties.All so the grid re-queries this when they change.
            if (property == "ResetInterval")
            {
                return ResetType == AlertResetType.AfterInterval;
            }
            if ((property == "EmailAddress") || (property == "EmailSubject") || (property == "EmailMessage"))
            {
                return SendEmail;
            }

            return base.onIsPropertyVisible(property);
        }

        #endregion IPropertyVisualizer
    }
}
