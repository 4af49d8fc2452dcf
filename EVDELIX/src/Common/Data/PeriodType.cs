/*
 * Bar period kinds, from time units through tick, volume and range.
 */
namespace EVDELIX.Common.Data
{
    internal enum PeriodType
    {
        Second,
        Minute,
        Day,
        Week,
        Month,
        Year,
        Tick,
        Volume,
        Range,
    }
}
