/*
 * Holds one session's running order-flow figures (cumulative delta and volume, and the peak bar,
 * bid, ask, delta and momentum values) together with a total volume profile that it creates and
 * owns. Every numeric property is a plain stored value with no logic, so keeping them current is
 * up to the code that sets them. The constructor builds the profile with a max-sum statistic
 * attached, and Free releases it.
 */
#region Namespace

using EVDELIX.Common;
using EVDELIX.Common.Profile;
using EVDELIX.Common.Profile.Statistics.MaxSum;
using EVDELIX.Indicator.OrderFlowChart.Core;

#endregion

namespace EVDELIX.Indicator.OrderFlowChart.Classes
{
    #region OrderFlowSessionValues
    internal class OrderFlowSessionValues : BasicObjectBase
    {
        #region Properties

        #region Public properties

        #region MaxPOCVolume
        public long MaxPOCVolume
        {
            get;
            set;
        }
        #endregion

        #region CumulativeDelta
        /// <summary>
        /// Min/MaxCumulativeDelta are separate settable values, so nothing here keeps
        /// CumulativeDelta between them or keeps the minimum below the maximum.
        /// </summary>
        public long CumulativeDelta
        {
            get;
            set;
        }
        #endregion

        #region CumulativeVolume
        public long CumulativeVolume
        {
            get;
            set;
        }
        #endregion

        #region MaxAskVolume
        public long MaxAskVolume
        {
            get;
            set;
        }
        #endregion

        #region MaxBidVolume
        public long MaxBidVolume
        {
            get;
            set;
        }
        #endregion

        #region MaxBarVolume
        public long MaxBarVolume
        {
            get;
            set;
        }
        #endregion

        #region MaxPositiveDelta
        public long MaxPositiveDelta
        {
            get;
            set;
        }
        #endregion

        #region MaxNegativeDelta
        public long MaxNegativeDelta
        {
            get;
            set;
        }
        #endregion

        #region MaxBidMomentum
        public long MaxBidMomentum
        {
            get;
            set;
        }
        #endregion

        #region MaxAskMomentum
        public long MaxAskMomentum
        {
            get;
            set;
        }
        #endregion

        #region MaxCumulativeDelta
        public long MaxCumulativeDelta
        {
            get;
            set;
        }
        #endregion

        #region MinCumulativeDelta
        public long MinCumulativeDelta
        {
            get;
            set;
        }
        #endregion

        #region VolumeProfile
        public VolumeProfile VolumeProfile
        {
            get
            {
                // Null while no profile has been assigned, so callers must handle a missing
                // profile.
                return this.volumeProfile;
            }
        }
        #endregion

        #endregion

        #region Private properties

        #region volumeProfile
        /// <summary>
        /// The constructor always assigns this, so it is null only after Free has run.
        /// </summary>
        private VolumeProfile volumeProfile = null;
        #endregion

        #endregion

        #endregion

        #region Methods

        #region Public methods

        public OrderFlowSessionValues(OrderFlowChartEngine engine)
        {
            // The profile is bound to the engine passed in, combines all volume (Total), and
            // weights time-at-price by volume.
            var profile = new VolumeProfile(engine, VolumeProfileDataType.Total, VolumeType.VolumeWeightedTpo);
            profile.AddStatistics(new MaxSumStatistics(profile, null), false);
            // The field is set only after the statistic is attached, so the VolumeProfile property
            // never exposes a profile that lacks it.
            this.volumeProfile = profile;
        }

        #endregion

        #region Private methods

        #region Free

        /// <summary>
        /// Frees all the allocated resources.
        /// </summary>
        internal override void Free()
        {
            // The profile is released before the field is cleared and before the base cleanup, so
            // after Free the VolumeProfile property returns null.
            Disposer.FreeObject<VolumeProfile>(this.volumeProfile, null);
            this.volumeProfile = null;
            base.Free();
        }
        #endregion

        #endregion

        #endregion
    }
    #endregion
}
