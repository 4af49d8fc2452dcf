/*
 * Gives the PocVa statistics access to a volume profile's MaxSum result. A normal source reads it
 * live from the parent on every access. A deep-copy source instead keeps its own snapshot, taken
 * under the parent's Sync lock and released by Free or onClear.
 */
using System.Runtime.CompilerServices;
using EVDELIX.Common.Profile.Statistics.MaxSum;

namespace EVDELIX.Common.Profile.Statistics.PocVa
{
    #region Using Directives

    

    #endregion


    internal class PocVaStatisticsDataSource 
        : VolumeProfileStatisticsDataSourceBase
    {
        #region Fields

        /// <summary>
        /// Snapshot used only in deep-copy mode; it stays null otherwise, and again after Free or
        /// onClear.
        /// </summary>
        private MaxSumStatisticsResult maxSumResult;

        #endregion


        #region Properties

        internal bool MaxSumIsValid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return MaxSumResult != null; }
        }

        internal MaxSumStatisticsResult MaxSumResult
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Live mode fetches the parent's MaxSum statistics on every call, so two reads can
                // return different results.
                if (!IsDeepCopy)
                    return ((MaxSum.MaxSumStatistics)Parent.GetStatistics(VolumeProfileStatisticsType.MaxSum)).Result;
                return maxSumResult;
            }
        }

        #endregion


        #region Methods

        public PocVaStatisticsDataSource(VolumeProfile parent, bool deepCopy) : base(parent, deepCopy)
        {
            // The ?. passes null to CreateFrom when the parent returns no MaxSum statistics
            // object.
            if (deepCopy) { lock (parent.Sync) maxSumResult = MaxSumStatisticsResult.CreateFrom(((MaxSumStatistics)parent.GetStatistics(VolumeProfileStatisticsType.MaxSum))?.Result); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void Free()
        {
            Disposer.FreeObject(maxSumResult, null);
            maxSumResult = null;
            base.Free();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onClear()
        {
            // A live source holds no object of its own, so only the deep-copy snapshot is
            // released.
            if (IsDeepCopy)
            {
                Disposer.FreeObject(maxSumResult, null);
                maxSumResult = null;
            }
        }

        #endregion
    }
}
