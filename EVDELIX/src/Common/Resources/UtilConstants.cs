// EVDELIX.Util.Constants.Constants (alias C in VolumeProfilesEngine.cs): log formats of periodical profiles.
namespace EVDELIX.Util.Constants
{
    internal static class Constants
    {
        internal static class Str2
        {
            public const string CreatingPeriodicalProfile = "Creating periodical profile {0} - {1}";
            public const string RemovedPeriodicalProfile = "Removed periodical profile {0} - {1}";
        }
    }
}
