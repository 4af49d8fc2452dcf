/*
 * Gives NakedLinesStatistics the PocVa settings and result it needs, read from the PocMeanVa
 * statistics of the parent profile. Settings are always looked up on the parent. The result is
 * looked up the same way unless the source is a deep copy, in which case the stored field is
 * returned. Both lookups return null when the parent has no such statistics.
 */
using System;
using System.Runtime.CompilerServices;
using EVDELIX.Common.Profile.Statistics.PocVa;

namespace EVDELIX.Common.Profile.Statistics.NakedLines {
    internal partial class NakedLinesStatisticsDataSource : VolumeProfileStatisticsDataSourceBase {
        /// <summary>
        /// PocVaResult returns this in place of the live lookup when IsDeepCopy is set.
        /// </summary>
        private PocVaStatisticsResult pocVaResult;

        /// <summary>
        /// For a deep copy this follows the stored field, not the parent's current statistics.
        /// </summary>
        internal Boolean PocVaIsValid {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return PocVaResult != null; }
        }

        internal PocVaStatisticsSettings PocVaSettings {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                PocVaStatistics pocVaStatistics = (PocVaStatistics)Parent.GetStatistics(VolumeProfileStatisticsType.PocMeanVa);

                if (pocVaStatistics == null)
                    return null;

                return pocVaStatistics.Settings;
            }
        }

        internal PocVaStatisticsResult PocVaResult {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                PocVaStatistics pocVaStatistics;

                if (IsDeepCopy)
                    return pocVaResult;

                pocVaStatistics = (PocVaStatistics)Parent.GetStatistics(VolumeProfileStatisticsType.PocMeanVa);

                if (pocVaStatistics == null)
                    return null;

                return pocVaStatistics.Result;
            }
        }

        public NakedLinesStatisticsDataSource(VolumeProfile parent, bool deepCopy) : base(parent, deepCopy) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void Free() {
            pocVaResult = null;

            base.Free();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onClear() {
            // The held result is cleared before the reference is dropped, whereas Free only drops
            // the reference.
            if (pocVaResult != null)
                pocVaResult.Clear();

            pocVaResult = null;
        }
    }
}
