// Market Profile split-menu texts and hot keys, custom-level alert defaults and settings log texts.
namespace EVDELIX
{
    /// <summary>
    /// Each split action has a menu label and a *_Description. All except Split and SplitAllMonths
    /// also have a *_Shortcut and *_Hint pair.
    /// </summary>
    internal static class Strings
    {
        public const string Split = "Split";
        public const string AddToStart = "Add to start";
        public const string SplitHere = "Split here";
        public const string Delete = "Delete split";
        public const string ResetSplits = "Reset splits";
        public const string SplitAllDays = "Split all days";
        public const string SplitAllMonths = "Split all months";
        public const string EVDELIX_MenuSplit_Description = "Split";
        public const string EVDELIX_MenuAddToStart_Description = "Add to start";
        public const string EVDELIX_MenuSplitHere_Description = "Split here";
        public const string EVDELIX_MenuSplitDelete_Description = "Delete split";
        public const string EVDELIX_MenuResetSplits_Description = "Reset splits";
        public const string EVDELIX_MenuSplitAllDays_Description = "Split all days";
        /// <summary>
        /// Its wording differs from its label SplitAllMonths: it speaks of auto-split times.
        /// </summary>
        public const string EVDELIX_MenuSplitAllMonths_Description = "Split at auto-split times";
        // *_Shortcut names the hot-key command; *_Hint is its key gesture.
        public const string AddToStart_Shortcut = "Add to start";
        public const string SplitHere_Shortcut = "Split here";
        public const string Delete_Shortcut = "Delete split";
        public const string ResetSplits_Shortcut = "Reset splits";
        public const string SplitAllDays_Shortcut = "Split all days";
        /// <summary>
        /// Each hint is a Ctrl+Shift chord on a letter from its command's words, for example A for
        /// Add to start and L for Split all days.
        /// </summary>
        public const string AddToStart_Hint = "Ctrl+Shift+A";
        public const string SplitHere_Hint = "Ctrl+Shift+S";
        public const string Delete_Hint = "Ctrl+Shift+D";
        public const string ResetSplits_Hint = "Ctrl+Shift+R";
        public const string SplitAllDays_Hint = "Ctrl+Shift+L";

        // {0} key, {1} level label, {2} price label; {{...}} are alert placeholders.
        public const string DefaultValue_CustomLevels_Alert_EmailSubject = "{0}: {1} {{levelCaption}} on {{instrument}} at {2} {{price}}";
        /// <summary>
        /// Uses the same slots as the subject. String.Format fills {0}, {1} and {2}, and writes
        /// each {{...}} out as a literal single-brace token such as {levelCaption}.
        /// </summary>
        public const string DefaultValue_CustomLevels_Alert_EmailMessage = "{0}: the {1} {{levelCaption}} on {{instrument}} was reached at {2} {{price}}.";
        public const string LabelText_CustomLevel = "Custom level";
        public const string LabelText_Price = "Price";

        /// <summary>
        /// Loading and saving each have a start text and an end text; LogText_SettingExpand holds
        /// the text for a settings file that could not be read.
        /// </summary>
        public const string LogText_SettingLoad = "Loading settings.";
        public const string LogText_SettingLoadEnd = "Settings loaded.";
        public const string LogText_SettingExpand = "Settings file could not be read.";
        public const string LogText_SettingSave = "Saving settings.";
        public const string LogText_SettingSaveEnd = "Settings saved.";
    }
}
