/*
 * Holds up to three volume-count accumulators (total, bid and ask), creating only those whose
 * flags are set in the data type given at construction. Add merges another instance slot by slot,
 * Clear resets whichever slots exist, and Free releases them before the base cleanup.
 */
namespace EVDELIX.Common.Profile.Statistics.MaxSum
{
    internal class MaxSumStatisticsData : BasicObjectBase
    {
        #region "Fields"
        VolumeProfileDataType dataType;
        #endregion


        #region "Properties"
        public bool HasTotal => dataType.HasFlag(VolumeProfileDataType.Total);
        public bool HasBid => dataType.HasFlag(VolumeProfileDataType.Bid);
        public bool HasAsk => dataType.HasFlag(VolumeProfileDataType.Ask);

        public VolumeCountValue Total { get; private set; } = null;
        public VolumeCountValue Bid { get; private set; } = null;
        public VolumeCountValue Ask { get; private set; } = null;
        #endregion


        public MaxSumStatisticsData(VolumeProfileDataType dataType)
        {
            this.dataType = dataType;
            // With a flag set such as Total|Bid, Ask stays null, so any slot whose flag is unset
            // must be null-checked.
            if (HasTotal) Total = new VolumeCountValue();
            if (HasBid) Bid = new VolumeCountValue();
            if (HasAsk) Ask = new VolumeCountValue();
        }

        /// <summary>
        /// Only slots present here are merged; if this instance lacks a slot, the other's value for
        /// it is ignored.
        /// </summary>
        internal void Add(MaxSumStatisticsData other)
        {
            Total?.Add(other.Total);
            Bid?.Add(other.Bid);
            Ask?.Add(other.Ask);
        }

        #region "Free"
        internal override void Free()
        {
            Disposer.FreeObject(Total, null);
            Disposer.FreeObject(Ask, null);
            Disposer.FreeObject(Bid, null);

            // Nulling after freeing turns later Add or Clear calls into no-ops through the
            // null-conditional calls.
            Total = null;
            Ask = null;
            Bid = null;

            base.Free();
        }
        #endregion


        #region "Clear"
        public void Clear()
        {
            Total?.Clear();
            Ask?.Clear();
            Bid?.Clear();
        }
        #endregion
    }
}
