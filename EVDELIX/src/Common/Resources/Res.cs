// Custom-levels menu tags and texts and licence-server messages.
namespace EVDELIX
{
    /// <summary>
    /// Menu constants come in pairs that share a name stem. *Header holds a tag-like value without
    /// spaces and *Description holds the readable text.
    /// </summary>
    internal static class Res
    {
        public const string CustomLevelsMenuItemShowSyroVexLevelsHeader = "ShowSyroVexLevels";
        public const string CustomLevelsMenuItemShowSyroVexLevelsDescription = "Show SyroVex levels";
        public const string CustomLevelsMenuItemShowChartLevelsHeader = "ShowChartLevels";
        public const string CustomLevelsMenuItemShowChartLevelsDescription = "Show chart levels";
        public const string CustomLevelsMenuItemShowAllLinkedChartLevelsHeader = "ShowAllLinkedChartLevels";
        public const string CustomLevelsMenuItemShowAllLinkedChartLevelsDescription = "Show all linked levels";
        public const string CustomLevelsMenuItemShowChartLevelsUnderCursorHeader = "ShowChartLevelsUnderCursor";
        public const string CustomLevelsMenuItemShowChartLevelsUnderCursorDescription = "Show linked levels of the level under the cursor";
        public const string CustomLevelsMenuItemShowActiveAlertsUnderCursorHeader = "ShowActiveAlertsUnderCursor";
        public const string CustomLevelsMenuItemShowActiveAlertsUnderCursorDescription = "Show active alerts of the level under the cursor";
        // Prefix of the tags MenuUtil gives the per-file items ("<renderer type>.Id<file>").
        public const string CustomLevelsMenuItemShowCustomLevelsHeader = "CustomLevelsRenderer.Id";
        public const string CustomLevelsMenuItemShowCustomLevelsDescription = "Custom levels files";
        public const string CustomLevelsMenuItemRemoveLevelHeader = "RemoveLevel";
        public const string CustomLevelsMenuItemRemoveLevelDescription = "Edit levels";
        public const string CustomLevelsMenuItemAddOrEditLevelHeader = "AddOrEditLevel";
        public const string CustomLevelsMenuItemAddOrEditLevelDescription = "Add or edit level";
        public const string CustomLevelsMenuItemRemoveLevelAllMatchingToTemplateHeader = "ReloadAllLevels";
        public const string CustomLevelsMenuItemRemoveLevelAllMatchingToTemplateDescription = "Reload all levels";
        /// <summary>
        /// Has no Description partner, unlike the other menu names.
        /// </summary>
        public const string CustomLevelsMenuItemShowLevelsUnderCursorName = "ShowLevelsUnderCursor";
        public const string PropertyAddEditLevelHotKey = "*AddEditLevelHotKey";
        /// <summary>
        /// A System.Drawing colour, not a WPF one, so it must be converted where a
        /// System.Windows.Media brush is expected.
        /// </summary>
        public static readonly System.Drawing.Color DefaultCustomLevelColor = System.Drawing.Color.DodgerBlue;

        /// <summary>
        /// %HOST% is a text token, not a {n} format slot, and String.Format leaves it untouched.
        /// The server name has to be substituted by replacing the token.
        /// </summary>
        public const string Host = "%HOST%";
        /// <summary>
        /// Because it is a const built from Host, this message keeps the literal %HOST% token until
        /// that token is replaced.
        /// </summary>
        public const string CannotConnectoToServer = "Cannot connect to the license server " + Host + ".";
        public const string LicenseManager = "License Manager";
    }
}
