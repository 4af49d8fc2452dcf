/*
 * Computes, for one volume profile, the sum and the maximum of count and volume over all price
 * levels, separately for the total, ask and bid sides. The base class drives it through the
 * overridden hooks. It gets settings, a result and a data source from the create methods, then
 * passes that data source to the recalculation. Recalculation reads the levels under the data
 * source's lock and writes directly into the shared Result object.
 */
using System;
using System.Linq;

namespace EVDELIX.Common.Profile.Statistics.MaxSum
{
    internal class MaxSumStatistics : VolumeProfileStatisticsBase<MaxSumStatisticsSettings, MaxSumStatisticsResult>
    {
        public override VolumeProfileStatisticsType Type
        {
            get { return VolumeProfileStatisticsType.MaxSum; }
        }

        public MaxSumStatistics(
            VolumeProfile parent,
            MaxSumStatisticsSettings settings,
            VolumeProfileDataType dataType = VolumeProfileDataType.Total)
            : base(parent, settings, dataType)
        {
        }

        protected override MaxSumStatisticsResult onCreateResult()
        {
            return new MaxSumStatisticsResult(DataType);
        }

        protected override MaxSumStatisticsSettings onCreateSettings(MaxSumStatisticsSettings settings)
        {
            // A null argument gets fresh default settings, and createdNewSettings records whether
            // the settings were made here or supplied by the caller.
            if (settings == null)
            {
                createdNewSettings = true;
                return new MaxSumStatisticsSettings();
            }

            createdNewSettings = false;
            return settings;
        }

        protected override IVolumeProfileStatisticsDataSource onCreateDataSource(bool deepCopy = false)
        {
            return new MaxSumStatisticsDataSource(Parent, deepCopy);
        }

        protected override bool onCanRecalculate(bool force)
        {
            return base.onCanRecalculate(force);
        }

        protected override void onRecalculate(IVolumeProfileStatisticsDataSource dataSource, bool force = false)
        {
            // Any other kind of data source returns at once and leaves Result untouched.
            var data = dataSource as MaxSumStatisticsDataSource;
            if (data == null)
                return;

            // The lock is held across all the aggregates, so the sums and maxima describe one
            // consistent set of levels.
            lock (data.Sync)
            {
                var prices = data.Profile.Values;
                if (prices == null)
                    return;

                // Only the sides flagged for this data type are refreshed, and unflagged sides
                // keep their earlier values. For example, two levels with Total.Volume 5 and 3
                // give a Sum of 8 and a Max of 5.
                if (HasTotal)
                {
                    Result.Sum.Total.Count = prices.Sum(x => x.Total.Count);
                    Result.Sum.Total.Volume = prices.Sum(x => x.Total.Volume);
                    Result.Max.Total.Count = prices.Max(x => x.Total.Count);
                    Result.Max.Total.Volume = prices.Max(x => x.Total.Volume);
                }

                if (HasAsk)
                {
                    Result.Sum.Ask.Count = prices.Sum(x => x.Ask.Count);
                    Result.Sum.Ask.Volume = prices.Sum(x => x.Ask.Volume);
                    Result.Max.Ask.Count = prices.Max(x => x.Ask.Count);
                    Result.Max.Ask.Volume = prices.Max(x => x.Ask.Volume);
                }

                if (HasBid)
                {
                    Result.Sum.Bid.Count = prices.Sum(x => x.Bid.Count);
                    Result.Sum.Bid.Volume = prices.Sum(x => x.Bid.Volume);
                    Result.Max.Bid.Count = prices.Max(x => x.Bid.Count);
                    Result.Max.Bid.Volume = prices.Max(x => x.Bid.Volume);
                }
            }
        }
    }
}
