/*
 * A statistics result that can be reset through Clear.
 */
namespace EVDELIX.Common.Profile.Statistics
{
    internal interface IProfileStatisticsResult
    {
        void Clear();
    }
}
