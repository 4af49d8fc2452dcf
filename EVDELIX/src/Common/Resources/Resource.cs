// Linked-level window texts, custom-level dialog warnings and a few shared messages.
namespace EVDELIX.Util
{
    /// <summary>
    /// Holds shared messages at the top, then the linked-level window texts prefixed CLLW or CL_.
    /// </summary>
    internal static class Resource
    {
        public const string FiboLevelsKeys = "FiboLevels*";
        public const string ErrorCouldNotTransmit = "Could not get the variables from the server.";
        public const string InvalidValueMessage = "The value is not a valid hot key.";
        public const string GuiFormatPropertyName = "Invalid value";
        public const string DialogHoursError = "Invalid time value.";

        public const string CLLWWindowCaption = "Linked level";
        /// <summary>
        /// Holds a XAML file name, not display text.
        /// </summary>
        public const string CL_LinkedLevelWindowContentXaml = "LinkedLevelWindow.xaml";
        public const string CLLWPriceRangeUpperToolTip = "Upper zone range in ticks";
        public const string CLLWPriceRangeLowerToolTip = "Lower zone range in ticks";
        /// <summary>
        /// {0} and {1} are a label and its value, joined by a colon.
        /// </summary>
        public const string CLLWZonePriceValueToolTip = "{0}: {1}";
        /// <summary>
        /// Has no slot: text placed after it, followed by CLLWZonePriceValueToolTipMinEnd,
        /// completes the sentence. The trailing space here and the leading space there surround the
        /// inserted text.
        /// </summary>
        public const string CLLWZonePriceValueToolTipMin = "Enter more than 0 ticks in ";
        public const string CLLWZonePriceValueToolTipMinEnd = " to see the zone price.";
        /// <summary>
        /// Ends with a colon and a space, so the caption text can follow directly.
        /// </summary>
        public const string CaptionPriceValueToolTip = "Caption: ";
        public const string CaptionPriceValueToolTipEmpty = "No caption";
        public const string CLLWAlertNameColumn = "Name";
        public const string CLLWAlertDistanceColumn = "Distance";
        public const string CLLWAlertSoundColumn = "Sound";
        public const string CLLWAlertPlayColumn = "Play";
        public const string CLLWAlertEmailColumn = "E-mail";
        public const string CLLWAlertRemoveQuestion = "Remove the selected alerts?";
        public const string CLLWAlertRemoveCaption = "Remove alerts";
        /// <summary>
        /// These warnings are plain sentences without slots, shown as they stand.
        /// </summary>
        public const string CLLWZoneValueIncorrectWarning = "The zone range must be a whole number of ticks.";
        public const string CLLWValueIncorrectWarning = "The value is not valid.";
        public const string CLLWPriceEqualsParentWarning = "The price must differ from the parent level's price.";
        public const string CLLWDistanceZeroWarning = "The distance must not be zero.";
        public const string CLLWPriceNotChangedWarning = "The price equals the parent level's price and was not changed.";
    }
}
