/*
 * Decides, for each price update, whether price has reached or crossed a zone around a custom
 * level, and re-arms afterwards according to a reset rule. The zone edges come from the parent
 * level's price or zone edges, shifted by tick counts that pass through onGetDistance, which
 * subclasses may override. Check runs under a lock held by each instance. It first calls TryReset,
 * then checks that the alert is enabled and inside the parent's time window, and compares tick
 * positions of the current price, the engine's previous price and the zone edges. When it fires,
 * it disarms the alert and, depending on the reset type, disables or removes it. GetPlaceholders
 * and ParsePlaceholders fill message text from the parent, the level caption and the subclass.
 */
namespace EVDELIX.Common.CustomLevel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Xml.Serialization;

    using EVDELIX.Common.Condition;
    using EVDELIX.Core;
    using EVDELIX.Util.Extensions;

    using NinjaTrader.Data;


    /// <summary>
    /// Serialized under the element name "Alert"; the XmlInclude lets the serializer also read and
    /// write LinkedLevelAlert instances through this type.
    /// </summary>
    [XmlType("Alert")]
    [XmlInclude(typeof(CustomLevelAlert))]
    [XmlInclude(typeof(LinkedLevelAlert))]
    public class CustomLevelAlert : CopyableObjectBase
    {
        #region Private Variables

        private bool   isEnabled;
        private int    zoneRangeLower;
        private int    zoneRangeUpper;
        private AlertResetType resetType;
        private int    resetInterval;
        private CustomLevelAlertBaseType baseLevel;
        private string message;
        private string soundFile;
        private bool   sendEmail;
        private string emailSubject;
        private string emailMessage;

        /// <summary>
        /// Serializes Check calls on one instance, so the arming flag, zone flag and reset time are
        /// read and written as one step.
        /// </summary>
        object alertLock = new object();
        /// <summary>
        /// Wall-clock moment after which the AfterInterval reset re-arms; set each time the alert
        /// fires and cleared to MinValue when it re-arms.
        /// </summary>
        DateTime resetTime;

        #endregion

        public CustomLevelAlert() { }
        public CustomLevelAlert(CustomLevelAlert other) : base(other) { }

        #region Public Properties

        /// <summary>
        /// Owning level; IsZone, the zone prices and Check all read it, so it must be set before
        /// they are used.
        /// </summary>
        internal BasicCustomLevel Parent { get; set; }

        internal string Id { get; private set; }

        /// <summary>
        /// Result of the most recent zone test in Check; TryReset reads it before Check recomputes
        /// it, so OnInverseCondition sees the previous update's state.
        /// </summary>
        internal bool IsInActiveZone { get; private set; }

        /// <summary>
        /// Arming flag: cleared when the alert fires, set again by TryReset, by enabling the alert,
        /// or by defaults.
        /// </summary>
        internal bool CanBeTriggered { get; private set; }

        /// <summary>
        /// When this is false, both zone edges fall back to Parent.Price, so the alert only fires
        /// when price is at or crosses that single price.
        /// </summary>
        internal bool IsZone
        {
            get { return Parent.UseAdvancedFeatures && (ZoneRangeLower > 0 || ZoneRangeUpper > 0); }
        }

        /// <summary>
        /// The edge-based anchors are used only when the level has an instrument price; otherwise
        /// the anchor is always Parent.Price.
        /// </summary>
        internal double BasePrice
        {
            get
            {
                var levelInstPrice = (InstrumentPrice)Parent.GetLevelInstrumentPrice();
                if (levelInstPrice != null)
                {
                    switch (BaseLevel)
                    {
                        case CustomLevelAlertBaseType.ZoneLowerEdge: return Parent.ZonePriceLow;
                        case CustomLevelAlertBaseType.ZoneUpperEdge: return Parent.ZonePriceHigh;

                        default: return Parent.Price;
                    }
                }

                return Parent.Price;
            }
        }

        internal double ZonePriceUpper
        {
            get
            {
                if (IsZone)
                {
                    var levelInstPrice = (InstrumentPrice)Parent.GetLevelInstrumentPrice();
                    if (levelInstPrice != null)
                    {
                        // The upper range passes through onGetDistance before being added. With
                        // the base identity, ZoneRangeUpper = 4 adds 4 ticks above BasePrice; a
                        // zero range leaves the edge at BasePrice.
                        if (ZoneRangeUpper != 0) return levelInstPrice.AddTicks(BasePrice, this.onGetDistance(ZoneRangeUpper)).Price;
                        return BasePrice;
                    }
                }

                return Parent.Price;
            }
        }

        internal double ZonePriceLower
        {
            get
            {
                if (IsZone)
                {
                    var levelInstPrice = (InstrumentPrice)Parent.GetLevelInstrumentPrice();
                    if (levelInstPrice != null)
                    {
                        // The distance is negated so this edge lies below BasePrice; with both
                        // ranges set, the zone spans from lower to upper around the anchor.
                        if (ZoneRangeLower != 0) return levelInstPrice.AddTicks(BasePrice, -this.onGetDistance(ZoneRangeLower)).Price;
                        return BasePrice;
                    }
                }

                return Parent.Price;
            }
        }

        [XmlAttribute("IsEnabled")]
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (value != isEnabled)
                {
                    isEnabled = value;
                    // Enabling re-arms the alert so a previously fired alert can fire on the next
                    // Check; disabling leaves CanBeTriggered unchanged.
                    if (isEnabled) CanBeTriggered = true;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// Counts of ticks; the Range attribute is only metadata and the setter does not reject
        /// negative values.
        /// </summary>
        [Range(0, Int32.MaxValue)]
        public int ZoneRangeUpper
        {
            get { return zoneRangeUpper; }
            set
            {
                if (value != zoneRangeUpper)
                {
                    zoneRangeUpper = value;
                    OnPropertyChanged("ZoneRangeUpper");
                }
            }
        }

        [Range(0, Int32.MaxValue)]
        public int ZoneRangeLower
        {
            get { return zoneRangeLower; }
            set
            {
                if (value != zoneRangeLower)
                {
                    zoneRangeLower = value;
                    OnPropertyChanged("ZoneRangeLower");
                }
            }
        }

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
        /// In seconds
        /// </summary>
        [Range(1, Int32.MaxValue)]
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

        public CustomLevelAlertBaseType BaseLevel
        {
            get { return baseLevel; }
            set
            {
                if (value != baseLevel)
                {
                    baseLevel = value;
                    OnPropertyChanged("BaseLevel");
                }
            }
        }

        public string Message
        {
            get { return message; }
            set
            {
                // Null assignments are ignored here and in the other string setters, so the
                // previous text stays in place.
                if (value != null && value != message)
                {
                    message = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        public string SoundFile
        {
            get { return soundFile; }
            set
            {
                if (value != null && value != soundFile)
                {
                    soundFile = value;
                    OnPropertyChanged("SoundFile");
                }
            }
        }

        /// <summary>
        /// Prints the alert message to the output window when the alert fires.
        /// </summary>
        [XmlAttribute("AlertPrint")]
        public bool AlertPrint { get; set; }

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

        public string EmailSubject
        {
            get { return emailSubject; }
            set
            {
                if (value != null && value != emailSubject)
                {
                    emailSubject = value;
                    OnPropertyChanged("EmailSubject");
                }
            }
        }

        public string EmailMessage
        {
            get { return emailMessage; }
            set
            {
                if (value != null && value != emailMessage)
                {
                    emailMessage = value;
                    OnPropertyChanged("EmailMessage");
                }
            }
        }

        #endregion

        #region CommonObject methods override

        /// <summary>
        /// Gives every default-initialized alert a fresh Id and leaves it armed and detached from
        /// any level.
        /// </summary>
        protected override void onSetDefaultValues()
        {
            base.onSetDefaultValues();

            Parent = null;

            Id = GetNewAlertId();
            IsInActiveZone = false;
            CanBeTriggered = true;
        }

		/// <summary>
		/// Copies settings, the parent reference and the runtime state; Id and resetTime are not
		/// copied.
		/// </summary>
		protected override bool onCopyFrom(object other)
		{
			if (!base.onCopyFrom(other)) return false;

            var src = other as CustomLevelAlert;
            Parent=(BasicCustomLevel)src.Parent;
            IsEnabled = src.IsEnabled;
            ResetType = src.ResetType;
            ResetInterval = src.ResetInterval;
            BaseLevel = src.BaseLevel;
            ZoneRangeLower = src.ZoneRangeLower;
            ZoneRangeUpper = src.ZoneRangeUpper;
            SoundFile = src.SoundFile;
            Message = src.Message;
            SendEmail = src.SendEmail;
            AlertPrint = src.AlertPrint;
            EmailSubject = src.EmailSubject;
            EmailMessage = src.EmailMessage;
            IsInActiveZone = src.IsInActiveZone;
            // Assigned after IsEnabled, so the source's arming state wins over the re-arming done
            // by the IsEnabled setter.
            CanBeTriggered = src.CanBeTriggered;

            return true;
		}

        #endregion

        #region Virtual methods
        /// <summary>
        /// Hook that turns a configured range into the tick count used for the zone edges; the base
        /// returns it unchanged.
        /// </summary>
        protected virtual int onGetDistance(int distance)
        {
            return distance;
        }

        /// <summary>
        /// Hook for extra placeholders from subclasses; the base adds none.
        /// </summary>
        internal virtual List<Placeholder> onGetPlaceholders(IEngine engine, double? price = null)
        {
            return new List<Placeholder>();
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Returns true only on the update where the alert fires; an unset Parent, a null engine or
        /// a non-positive price return false without touching any state.
        /// </summary>
        internal bool Check(IEngine engine, double price)
        {
            if (Parent == null) return false;
            if (engine == null) return false;
            if (price <= 0) return false;
            var myLock = alertLock;
            bool lockTaken = false;
            try
            {         
                // Taking the lock with ref lockTaken lets the finally block release it only if it
                // was actually acquired.
                System.Threading.Monitor.Enter(myLock, ref lockTaken);                  
                PriceTickPair currentPrice, middlePrice, upperZonePrice, lowerZonePrice;

                // Runs before the enabled and time-window checks, so re-arming can happen even
                // while the alert is disabled or outside its window.
                TryReset(engine);

                if (!IsEnabled) return false;

                // Outside the parent's time window, the call returns before IsInActiveZone is
                // recomputed, so it keeps its last value.
                if (engine.CurrentTime < Parent.GetStartTime() || engine.CurrentTime > Parent.GetEndTime())
                {
                    return false;
                }

                currentPrice  = PriceTickPair.CreateFromPrice(price, engine);
                middlePrice   = PriceTickPair.CreateFromPrice(engine.PreviousPrice, engine);                
                upperZonePrice = PriceTickPair.CreateFromPrice(ZonePriceUpper, engine);
                lowerZonePrice = PriceTickPair.CreateFromPrice(ZonePriceLower, engine);

                IsInActiveZone = false;

                // The first two branches catch a jump across the whole zone between the previous
                // and current price. For example, with the zone at ticks 400..404, a previous tick
                // of 410 and a current tick of 396 count as a hit even though no update fell
                // inside. The third branch covers a current price inside the zone, edges included.
                if (middlePrice.Tick > upperZonePrice.Tick && currentPrice.Tick < lowerZonePrice.Tick)
                {
                    IsInActiveZone = true;
                }
                else if (middlePrice.Tick < lowerZonePrice.Tick && currentPrice.Tick > upperZonePrice.Tick)
                {
                    IsInActiveZone = true;
                }
                else if (currentPrice.Tick >= lowerZonePrice.Tick && currentPrice.Tick <= upperZonePrice.Tick)
                {
                    IsInActiveZone = true;
                }

                // The zone flag is always updated, but the alert fires only while armed.
                bool isInArea = CanBeTriggered && IsInActiveZone;

                if (isInArea)
                {
                    if (ResetType == AlertResetType.AutoDisable)
                    {
                        IsEnabled = false;
                    }
                    else if (ResetType == AlertResetType.AutoRemove)
                    {
                        IsEnabled = false;
                        // Parent is saved and restored around RemoveAlert so that the alert still
                        // refers to its level after being removed.
                        var tempParent = Parent;
                        Parent.RemoveAlert(this);
                        Parent = tempParent;
                    }

                    CanBeTriggered = false;
                    // Set for every reset type, but only the AfterInterval case reads it.
                    resetTime = DateTime.Now.AddSeconds(ResetInterval);
                }

                return isInArea;
            }
            finally
            {              
                if (lockTaken) System.Threading.Monitor.Exit(myLock);
            }
        }

        /// <summary>
        /// Does nothing while armed. AutoDisable and Immediately re-arm on the next call, though
        /// AutoDisable leaves the alert disabled until it is enabled again. AutoRemove never
        /// re-arms, and unlisted values leave the alert disarmed.
        /// </summary>
        void TryReset(IEngine engine)
        {
            if (engine == null) return;
            if (CanBeTriggered) return;

            switch (ResetType)
            {
                case AlertResetType.OnInverseCondition:
                    if (!IsInActiveZone)
                    {
                        CanBeTriggered = true;
                    }
                    break;
                case AlertResetType.OnNewSession:
                    if (engine.IsNewSession)
                    {
                        CanBeTriggered = true;
                    }
                    break;
                case AlertResetType.AutoDisable:
                    CanBeTriggered = true;
                    break;
                case AlertResetType.AfterInterval:
                    if (DateTime.Now >= resetTime)
                    {
                        CanBeTriggered = true;
                        // Cleared so that a stale deadline cannot affect later rounds; the next
                        // firing sets a new one.
                        resetTime = DateTime.MinValue;
                    }
                    break;
                case AlertResetType.Immediately:
                    CanBeTriggered = true;
                    break;
                case AlertResetType.OnNewBar:
                    if (engine.IsNewBar)
                    {
                        CanBeTriggered = true;
                    }
                    break;
                case AlertResetType.AutoRemove:
                    break;
            }
        }

        /// <summary>
        /// Builds the list in order: the parent's placeholders, the level caption, then the
        /// subclass's own; without a parent or an engine the result is empty.
        /// </summary>
        internal Placeholder[] GetPlaceholders(IEngine engine, double? price = null)
        {
            if (Parent != null && engine != null)
            {
                var placeholders = new List<Placeholder>(Parent.GetPlaceholders(engine, price));
                placeholders.AddValues(new Placeholder[] { Placeholders.LevelCaption.Create(Parent.GetLevelCaption(engine)) });
                placeholders.AddValues(this.onGetPlaceholders(engine, price));
                return placeholders.ToArray();
            }

            return new Placeholder[0];
        }

        /// <summary>
        /// Without an engine the text is returned unchanged; with an engine but no parent, Replace
        /// receives an empty placeholder set.
        /// </summary>
        internal string ParsePlaceholders(IEngine engine, string text, double? price = null)
        {
            if (engine != null)
            {
                return Placeholder.Replace(text, GetPlaceholders(engine, price));
            }

            return text;
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Based on the clock's ticks, raised when needed so that every id is unique.
        /// </summary>
        internal static string GetNewAlertId()
        {
            return "alert-" + AlertConditionBase.GetNewAlertTicks();
        }

        #endregion
    }
}
