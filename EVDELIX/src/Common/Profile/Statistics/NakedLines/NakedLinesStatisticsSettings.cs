/*
 * Settings for naked-line statistics, adding nothing to the shared base settings.
 */
namespace EVDELIX.Common.Profile.Statistics.NakedLines
{
    public class NakedLinesStatisticsSettings : VolumeProfileStatisticsSettingsBase
    {
        public NakedLinesStatisticsSettings()
        {
        }
    }
}
