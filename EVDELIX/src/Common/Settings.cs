/*
 * Holds the program's settings as one shared object that is saved to and loaded from an XML file.
 * Nested objects hold a general alert e-mail address and the custom levels, and each custom level
 * has its own alert. Every class copies itself field by field through an onCopyFrom override that
 * runs only after the base copy succeeds, and nested objects are rebuilt through their copy
 * constructors rather than shared. Loading deserializes a second Settings from the file, copies it
 * into the shared instance and then raises Loaded; when the file does not exist, the current
 * values are saved to create it instead. Constructors given null fill in default e-mail values
 * from NTUtil.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO; 
using System.Threading;
using System.Xml.Serialization; 
using NinjaTrader.Cbi;
using EVDELIX.Util;

namespace EVDELIX.Common
{ 
    /// <summary>
    /// Signature of the handlers of Loaded, which take no arguments; listeners read the new values
    /// from the instance themselves.
    /// </summary>
    public delegate void SettingsLoaded();

    /// <summary>
    /// Fixes the XML type name, so the serialized form keeps this name even if the class is
    /// renamed.
    /// </summary>
    [XmlType("Settings")]
    public class Settings : CopyableObjectBase
    {
        #region Properties

        /// <summary>
        /// Left out of XML, so SaveToXml never writes it and it is never read back. A load copies
        /// in whatever value the freshly deserialized object got when it was constructed.
        /// </summary>
        [XmlIgnore]
        public string ExportToCsvFileHotKey
        {
            get;
            set;
        }
        
        public Settings_Alert Alert
        {
            get;
            set;
        }

        public Settings_CustomLevels CustomLevels
        {
            get;
            set;
        }

        /// <summary>
        /// The attribute only declares the allowed range for code that validates data annotations;
        /// nothing in this class checks it, so a negative value read from the file is copied as it
        /// is.
        /// </summary>
        [Range(0, int.MaxValue)]
        public int CustomLevelsAutoReloadInterval
        {
            get;
            set;
        }

        #endregion


        #region Nested Classes

        /// <summary>
        /// General alert settings, whose only value is the e-mail address.
        /// </summary>
        public class Settings_Alert : CopyableObjectBase 
        { 
            #region Members

            private string emailAddress;

            #endregion


            #region Properties 

            public string EmailAddress
            {
                get
                {
                    return emailAddress;
                }
                set
                {
                    emailAddress = value;
                }
            }

            #endregion


            #region Constructor

            public Settings_Alert() : this(null) { }

            public Settings_Alert(Settings_Alert other)
                : base(other)
            {
                // A copy keeps the address the base copy took from the source; only a new instance
                // takes the one of the shared service.
                if (other != null) return;
                emailAddress = NTUtil.GetSharedServiceEmailAddress();
            }

            #endregion
            

            #region Methods 
          
            /// <summary>
            /// Returns false without copying when the base copy fails, and true once the address
            /// has been taken from the source.
            /// </summary>
            protected override bool onCopyFrom(object other)
            {
                var otherSetting = other as Settings_Alert;

                if (!base.onCopyFrom(other))
                {
                    return false;
                }

                this.EmailAddress = otherSetting.EmailAddress;

                return true;
            }

            #endregion
        }


        /// <summary>
        /// Custom-level settings: a zone range, a caption and the alert to raise, all copied by
        /// onCopyFrom.
        /// </summary>
        [XmlType("CustomLevels")]
        public class Settings_CustomLevels : CopyableObjectBase
        { 
            #region Members

            private int zoneRangeLower;
            private int zoneRangeUpper;
            private string caption;
            private Settings_CustomLevels_Alert alert;

            #endregion


            #region Properties
                        
            public int ZoneRangeLower
            {
                get
                {
                    return zoneRangeLower;
                }
                set
                {
                    zoneRangeLower = value;
                }
            }
            
            public int ZoneRangeUpper
            {
                get
                {
                    return zoneRangeUpper;
                }
                set
                {
                    zoneRangeUpper = value;
                }
            }

            public string Caption
            {
                get
                {
                    return caption;
                }
                set
                {
                    caption = value;
                }
            }

            public Settings_CustomLevels_Alert Alert
            {
                get
                {
                    return alert;
                }
                set
                {
                    alert = value;
                }
            }

            #endregion
            

            #region Constructor

            public Settings_CustomLevels() : this(null) { }

            /// <summary>
            /// This constructor assigns no alert of its own; onSetDefaultValues in Settings
            /// attaches one explicitly after constructing with null.
            /// </summary>
            public Settings_CustomLevels(Settings_CustomLevels other)
                : base(other)
            {
            }

            #endregion


            #region Methods
            
            protected override bool onCopyFrom(object other)
            {
                var otherSetting = other as Settings_CustomLevels;

                if (!base.onCopyFrom(other))
                {
                    return false;
                }

                this.ZoneRangeLower = otherSetting.ZoneRangeLower;
                this.ZoneRangeUpper = otherSetting.ZoneRangeUpper;
                this.Caption        = otherSetting.Caption;
                
                // Builds a new alert from the source's instead of sharing its reference. When the
                // source has no alert, the null passed in makes the constructor build a default
                // one with the shared-service address and the formatted default texts.
                this.Alert = new Settings_CustomLevels_Alert(otherSetting.Alert);

                return true;
            }
            
            #endregion


            #region Nested Classes

            /// <summary>
            /// Alert settings for a custom level: a message, a sound file, the reset and base-level
            /// choices, its own zone range, and an e-mail address, subject and message alongside
            /// the SendEmail flag.
            /// </summary>
            [XmlType("Alert")]
            public class Settings_CustomLevels_Alert : CopyableObjectBase 
            { 
                #region Members

                private string message;
                private string soundFile;
                private Condition.AlertResetType resetType;
                private CustomLevel.CustomLevelAlertBaseType baseLevel;
                private int zoneRangeLower;
                private int zoneRangeUpper;
                private bool sendEmail;
                private string emailAddress;
                private string emailSubject;
                private string emailMessage;

                #endregion


                #region Properties                
                
                public string Message
                {
                    get
                    {
                        return message;
                    }
                    set
                    {
                        message = value;
                    }
                }

                public string SoundFile
                {
                    get
                    {
                        return soundFile;
                    }
                    set
                    {
                        soundFile = value;
                    }
                }

                public Condition.AlertResetType ResetType
                {
                    get
                    {
                        return resetType;
                    }
                    set
                    {
                        resetType = value;
                    }
                }

                public CustomLevel.CustomLevelAlertBaseType BaseLevel
                {
                    get
                    {
                        return baseLevel;
                    }
                    set
                    {
                        baseLevel = value;
                    }
                }

                public int ZoneRangeLower
                {
                    get
                    {
                        return zoneRangeLower;
                    }
                    set
                    {
                        zoneRangeLower = value;
                    }
                }
                
                public int ZoneRangeUpper
                {
                    get
                    {
                        return zoneRangeUpper;
                    }
                    set
                    {
                        zoneRangeUpper = value;
                    }
                }

                public bool SendEmail
                {
                    get
                    {
                        return sendEmail;
                    }
                    set
                    {
                        sendEmail = value;
                    }
                }

                public string EmailAddress
                {
                    get
                    {
                        return emailAddress;
                    }
                    set
                    {
                        emailAddress = value;
                    }
                }
                
                public string EmailSubject
                {
                    get
                    {
                        return emailSubject;
                    }
                    set
                    {
                        emailSubject = value;
                    }
                }

                public string EmailMessage
                {
                    get
                    {
                        return emailMessage;
                    }
                    set
                    {
                        emailMessage = value;
                    }
                }

                #endregion


                #region Constructor

                public Settings_CustomLevels_Alert() : this(null) { }

                public Settings_CustomLevels_Alert(Settings_CustomLevels_Alert other)
                    : base(other)
                {
                    // A new alert builds its default e-mail texts from format templates with the
                    // key and the label texts; the message uses lower-case labels and the subject
                    // keeps their case. A copy keeps the texts the base copy took from the source.
                    if (other != null) return;
                    // The key is read once and used in both the subject and the message templates.
                    var mpKey = NTUtil.GetMPKey();

                    emailAddress = NTUtil.GetSharedServiceEmailAddress();

                    emailSubject = string.Format(Strings.DefaultValue_CustomLevels_Alert_EmailSubject, mpKey, Strings.LabelText_CustomLevel  , Strings.LabelText_Price);
                    emailMessage = string.Format(Strings.DefaultValue_CustomLevels_Alert_EmailMessage, mpKey, Strings.LabelText_CustomLevel.ToLower(),     Strings.LabelText_Price.ToLower());
                }

                #endregion


                #region Methods
                
                /// <summary>
                /// Copies every field of the alert once the base copy succeeds. The e-mail texts
                /// are taken as stored, so a copy does not rebuild them from the templates.
                /// </summary>
                protected override bool onCopyFrom(object other)
                {
                    var otherSetting = other as Settings_CustomLevels_Alert;

                    if (!base.onCopyFrom(other))
                    {
                        return false;
                    }
 
                    this.Message        = otherSetting.Message;
                    this.SoundFile      = otherSetting.SoundFile;
                    this.ResetType      = otherSetting.ResetType;
                    this.BaseLevel      = otherSetting.BaseLevel;
                    this.ZoneRangeLower = otherSetting.ZoneRangeLower;
                    this.ZoneRangeUpper = otherSetting.ZoneRangeUpper;

                    this.SendEmail      = otherSetting.SendEmail;
                    this.EmailAddress   = otherSetting.EmailAddress;
                    this.EmailSubject   = otherSetting.EmailSubject;
                    this.EmailMessage   = otherSetting.EmailMessage;

                    return true;
                }

                #endregion
            }

            #endregion
        }


        #endregion


        #region Events 
       
        /// <summary>
        /// Backing delegate for Loaded; the accessors only ever replace it atomically.
        /// </summary>
        private SettingsLoaded loaded;
        public event SettingsLoaded Loaded
        {
            // Adds without a lock: each pass guesses the current delegate and swaps in the
            // combined one only if the field still holds that guess. For example, with A stored
            // and B being added, the first pass guesses null, and CompareExchange returns A and
            // writes nothing. The second pass guesses A, stores A+B and returns A, which ends the
            // loop.
            add
            {
                SettingsLoaded original = null;
                SettingsLoaded comparand;
                do
                {
                    comparand = original;
                    original = Interlocked.CompareExchange<SettingsLoaded>(ref loaded, comparand + value, comparand);
                } while (original != comparand);
            }

            // Removes the same way as add, retrying until the field still holds the delegate the
            // removal was built from. Removing a handler that is not there leaves the list
            // unchanged.
            remove
            {
                SettingsLoaded original = null;
                SettingsLoaded comparand;
                do
                {
                    comparand = original;
                    original = Interlocked.CompareExchange<SettingsLoaded>(ref loaded, comparand - value, comparand);
                } while (original != comparand);
            }
        }

        #endregion


        #region Instance

        /// <summary>
        /// Created on the first read and returned from then on. A new Settings holds whatever its
        /// constructors give until LoadFromXml copies in the file's values.
        /// </summary>
        public static Settings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Settings();
                }
                return instance;
            }
        }
         
        private static Settings instance;

        #endregion
         
        
        #region Methods
        
        /// <summary>
        /// Once the base copy succeeds, the scalar values are assigned and the nested objects are
        /// rebuilt from the source's through copy constructors, so this instance ends up with its
        /// own Alert and CustomLevels objects. A null nested source yields a newly constructed
        /// object.
        /// </summary>
        protected override bool onCopyFrom(object other)
        {
            var otherSetting = other as Settings;

            if (!base.onCopyFrom(other))
            {
                return false;
            }

            this.ExportToCsvFileHotKey               = otherSetting.ExportToCsvFileHotKey;
            this.Alert                               = new Settings_Alert(otherSetting.Alert);
            this.CustomLevels                        = new Settings_CustomLevels(otherSetting.CustomLevels);
            this.CustomLevelsAutoReloadInterval      = otherSetting.CustomLevelsAutoReloadInterval;

            return true;
        }

        /// <summary>
        /// Errors from opening or reading the file are logged and not thrown.
        /// </summary>
        internal void LoadFromXml()
        {
            try
            {
                var filePath = VariousUtil.GetPath(Constants.Path_Settings, Constants.Settings_FileName);
                
                // With no file yet, the current values are saved to create one, and the method
                // returns without raising Loaded.
                if (!File.Exists(filePath))
                {
                    SaveToXml();
                    return;
                }

                using (var fsOpen = new FileStream(filePath, FileMode.Open))
                {
                    var xsOpen = new XmlSerializer(typeof(Settings));
                    try
                    {
                        this._WriteLog(Strings.LogText_SettingLoad);
                        // The file is read into a separate Settings and copied into this one, so
                        // the shared instance stays the same object that other code holds.
                        CopyFrom(xsOpen.Deserialize(fsOpen) as Settings);
                        this._WriteDebug(Strings.LogText_SettingLoadEnd);
                    }
                    catch (Exception ex)
                    {
                        // A file that cannot be deserialized is logged, and Loaded is still raised
                        // below, so listeners run whether or not new values were copied in.
                        this._WriteLogAndError(Strings.LogText_SettingExpand, ex);
                    }
                    xsOpen = null;

                    // Raised while the file stream is still open, and only on the path where the
                    // file exists.
                    callLoaded();
                }
            }
            catch (Exception ex)
            {
                this._WriteError(ex);
            }
        }

        /// <summary>
        /// Writes every XML-serialized property of this instance; the StreamWriter creates the file
        /// or overwrites an existing one. Failures are logged and not thrown.
        /// </summary>
        internal void SaveToXml()
        {
            try
            {
                this._WriteLog(Strings.LogText_SettingSave);

                using (TextWriter twSave = new StreamWriter(VariousUtil.GetPath(Constants.Path_Settings, Constants.Settings_FileName)))
                {
                    var xsSave = new XmlSerializer(typeof(Settings));
                    xsSave.Serialize(twSave, this);
                    twSave.Close();
                    xsSave = null;
                }

                this._WriteDebug(Strings.LogText_SettingSaveEnd);
            }
            catch (Exception ex)
            {
                this._WriteError(ex);
            }
        }

        /// <summary>
        /// Copying the field to a local first means a handler removed on another thread after the
        /// null check cannot leave a null delegate to be invoked.
        /// </summary>
        private void callLoaded()
        {
            var loaded = this.loaded;
            if (loaded != null)
            {
                loaded();
            }
        }
        
        #endregion

        /// <summary>
        /// Replaces the nested objects with new ones built from null, so they take the defaults of
        /// their constructors. CustomLevels is given its alert here because its own constructor
        /// assigns none.
        /// </summary>
        protected override void onSetDefaultValues()
        {
            base.onSetDefaultValues();
            Alert = new Settings_Alert(null);
            CustomLevels = new Settings_CustomLevels(null) { Alert = new Settings_CustomLevels.Settings_CustomLevels_Alert(null) };
        }
    }
}
