/*
 * Adds nothing of its own; the parent profile and deep-copy flag go straight to the base
 * constructor.
 */
namespace EVDELIX.Common.Profile.Statistics.MaxSum
{
    internal class MaxSumStatisticsDataSource : VolumeProfileStatisticsDataSourceBase
    {
        #region "Constructor"
        public MaxSumStatisticsDataSource(VolumeProfile parent, bool deepCopy) : base(parent, deepCopy)
        {
        }
        #endregion
    }
}
