// Titles looked up by key; in namespace EVDELIX so it binds before System.Windows.Localization.
namespace EVDELIX
{
    internal static class Localization
    {
        internal enum LevelTitles { CustomLevel }

        public static string GetString(LevelTitles key)
        {
            switch (key)
            {
                case LevelTitles.CustomLevel: return "Custom level caption";
                default: return key.ToString();
            }
        }
    }
}
