/*
 * Shared constants: owner and product strings, folders under the NinjaTrader user data directory,
 * licence files, format strings, API settings, and user-interface texts and server variable keys.
 * The members are static field initialisers, not const, so they run once, in text order, when the
 * class is first used. Fields built from earlier ones, such as the paths from Path_Root or the
 * aliases from IbLevels_Short, depend on that order: if Path_Settings came before Path_Root, it
 * would read null and become just "Settings/".
 */
using NinjaTrader.Core;

namespace EVDELIX.Common {
    /// <summary>
    /// Defines all important constants.
    /// </summary>
    internal static class Constants {
        public static string Owner = "SyroVexProducts";

        public static string OwnerProductNameFormat = Owner + " {0} Copyright ©";

        /// <summary>
        /// The product version is fixed into the string at type initialisation, so {0} is the only
        /// placeholder left.
        /// </summary>
        public static string OwnerProductNameVersionFormat =
                Owner + " {0} v" + Version.ProductVersion + " Copyright ©";

        public static string OwnerLabelVersionFormat = Owner + " {0} v" + Version.ProductVersion;

        public static string PackageProductName = "MarketProfitPack";

        /// <summary>
        /// Each folder path below ends with "/", so a file or subfolder name is appended directly,
        /// as in Path_License + "License.dat".
        /// </summary>
        public static string Path_Root = NinjaTrader.Core.Globals.UserDataDir + "SyroVex/";

        public static string Path_Settings = Path_Root + "Settings/";

        public static string Path_Export = Path_Root + "Export/";

        public static string Path_License = Path_Root + "License/";

        public static string Path_Log = Path_Root + "Log/";

        public static string Path_Templates = Path_Root + "Templates/";

        public static string Path_CustomLevels = Path_Root + "CustomLevels/";

        public static string Path_Templates_CustomLevel = Path_Templates + "CustomLevels/";

        public static string Path_Templates_MarketProfilePlus = Path_Templates + "MarketProfilePlus/";

        public static string Path_Templates_OrderFlowChart_ColoringScheme = Path_Templates + "OrderFlowChart/";

        public static string Path_Templates_HeatMapIntervals = Path_Templates + "HeatMapIntervals/";

        public static string Path_Data = Path_Root + "Data/";

        public static string Path_Data_DomProfile = Path_Data + "DomProfile/";

        public static string Path_SyroVexPrefix = "BB";

        public static string License_File = Path_License + "License.dat";

        public static string License_UserAddonsFile = Path_License + "UserAddons.dat";

        public static int    License_OfflineDays    = 10;

        /// <summary>
        /// The "%" format multiplies by 100 and keeps one decimal at most: 0.25 prints "25%", 0.125
        /// prints "12.5%", 0.1234 prints "12.3%".
        /// </summary>
        public static string IbLevels_Full       = "EM, %EM: {0:0.#%}, Q1, Q1: {1:0.#%}, Q3, Q3: {2:0.#%}";
        public static string IbLevels_Short      = "EM: {0:0.#%}, Q1: {1:0.#%}, Q3: {2:0.#%}";
        /// <summary>
        /// Aliases of the short format; they are initialised after IbLevels_Short, so they take its
        /// value.
        /// </summary>
        public static string IbLevels_RalvoVik = IbLevels_Short;
        public static string IbLevels_MelreRia = IbLevels_Short;

        public static string  Default_CustomLevelsFile = "Custom Levels";
        /// <summary>
        /// Session type and length, e.g. "Day 1"; the length prints one decimal at most.
        /// </summary>
        public static string  Format_NoLabel           = "{0} {1:0.#}";
        /// <summary>
        /// Like Format_NoLabel, with the number in brackets: "Day" and 2.5 give "Day (2.5)", "Day"
        /// and 3.0 give "Day (3)".
        /// </summary>
        public static string  Format_Name              = "{0} ({1:0.#})";
        public static int     CustomLevelTolerance     = 5;

        public static string API_ProductionUrl           = "https://api.vendor.example/api";
        public static string API_StageUrl                = "https://stage.vendor.example/api";
        /// <summary>
        /// These flags pair with the two URLs above: authentication is off for production and on
        /// for stage.
        /// </summary>
        public static bool   API_ProductionUseAuthentication = false;
        public static bool   API_StageUseAuthentication      = true;
        public static string API_Credentials             = "Index=<API_INDEX>;Text=<API_SECRET>";
        public static string API_PackageCodeName         = "<PACKAGE_CODE_NAME>";

        public static string CustomLevelsService_SettingsFilename  = Path_Root + "CustomLevelsService.json";

        public static string ApplicationName = PackageProductName;
        /// <summary>
        /// Taken from the assembly name's version, unlike the Version.ProductVersion string used in
        /// the formats above.
        /// </summary>
        public static System.Version ApplicationVersion = Version.Assembly.GetName().Version;
        /// <summary>
        /// Begins with a space so it can be appended right after a product name.
        /// </summary>
        public static string Copyright = " Copyright © " + Owner;
        public static string GeneralTabName = "General";
        public static string FontFamilyName = "Arial";
        public static string Templates_File_Extension = ".xml";
        public static string Filter_Xml = "*.xml";
        public static string CustomLevelsFileName = "Custom Levels.xml";
        public static string DATA_ARRAY_SEPARATOR = "|";
        /// <summary>
        /// A TimeSpan custom format; the colons and dot are escaped as literals, and 3.5 seconds
        /// prints "00:00:03.500".
        /// </summary>
        public static string Format_ElapsedTime = @"hh\:mm\:ss\.fff";
        /// <summary>
        /// No separators: two fraction-of-second digits followed by the AM/PM designator.
        /// </summary>
        public static string DateFormatyyyyMMddHHmmssFftt = "yyyyMMddHHmmssfftt";
        public static char   LowerCaseATpoChar = 'a';
        /// <summary>
        /// Paired with 'a', this covers the letters 'a' + 0 = 'a' through 'a' + 25 = 'z'.
        /// </summary>
        public static int    TpoLettersCount = 26;
        // Levels in percent of the IB range, as Util/FiboIbUtil.ParseIbLevels reads them.
        public static string IbLevels_RomanDvorak = "-100;-50;min;50;max;150;200";
        public static string IbLevels_LudvikTurek = "-200;-100;-50;min;50;max;150;200;300";
        // {0} is a property name: matches it and its sub-properties.
        public static string RegExpPropertyPatternPattern = @"^{0}(\..+)?$";
        // Handled when typed text has anything but digits.
        public static string RegExDigitsOnly = "[^0-9]";
        public static string EMAIL_VALIDATE = "Please enter a valid e-mail address.";
        public static string MSG_EMAIL_FAIL = "Invalid e-mail address";
        // Key of the server variable with the download address of the latest version.
        public static string LatestDownloadWinUrlKey = "NT8_LatestDownloadWinUrl";
        public static string LicenseManagerLoadingMessage = "Loading licenses, please wait...";
        public static string Event_LoadUserLicenses = "Loading user licenses...";
        public static string Event_LoadUnregisteredProducts = "Loading unregistered products...";
        public static string Event_LoadRegisteredComputers = "Loading registered computers...";
        public static string Lang_Common_Confirmation = "Confirmation";
        // Keys of server variables that hold the licence confirmation texts.
        public static string Lang_Window_License_Confirm_RegisterForexExpertDemo = "Lang_Window_License_Confirm_RegisterForexExpertDemo";
        public static string Lang_WindowAddOn_License_Confirm_RequestTrial = "Lang_WindowAddOn_License_Confirm_RequestTrial";
        public static string Lang_Window_License_Confirm_RegisterDemo = "Lang_Window_License_Confirm_RegisterDemo";
        public static string Lang_Window_License_Confirm_RegisterFree = "Lang_Window_License_Confirm_RegisterFree";
        public static string Lang_License_SetDefaultUser = "Set as default user";
        public static string Lang_License_SetDefaultUserTooltip = "Log in as this user automatically";
        public static string Lang_License_UnsetDefaultUser = "Unset default user";
        public static string Lang_License_UnsetDefaultUserTooltip = "Stop logging in as this user automatically";
        /// <summary>
        /// The leading space lets it be appended directly to a user name.
        /// </summary>
        public static string Lang_License_UserCurrent = " (current user)";
        public static string Settings_FileName = "Settings.xml";
    }
}
