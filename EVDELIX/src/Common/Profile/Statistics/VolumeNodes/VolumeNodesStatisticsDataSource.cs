/*
 * Supplies VolumeNodesStatistics with the result of the parent profile's MaxSum statistic. In live
 * mode the result is read from the parent on every access. In deep-copy mode it is a snapshot
 * taken once under the parent's Sync lock at construction and released by Free or onClear.
 */
using EVDELIX.Common.Profile.Statistics.MaxSum;

namespace EVDELIX.Common.Profile.Statistics.VolumeNodes
{
    internal class VolumeNodesStatisticsDataSource : VolumeProfileStatisticsDataSourceBase
    {
        /*------------------Поля------------------*/

        private MaxSumStatisticsResult maxSumResult;

        /*------------------Свойства------------------*/

        /// <summary>
        /// Возвращает true, если кэш калстера макс суммы имеет допустимое значение.
        /// </summary>
        internal bool MaxSumIsValid
        {
            get
            {
                // In live mode this reflects the parent's current MaxSum statistic, so it can
                // change between calls.
                return MaxSumResult != null;
            }
        }

        /// <summary>
        /// Возвращает настройки вычислителя профиля, кластером которого вычисляется статистика.
        /// </summary>
        internal MaxSumStatisticsSettings MaxSumSettings
        {
            get
            {
                // Returns null when the parent has no MaxSum statistic; the cast assumes the
                // registered statistic is a MaxSumStatistics.
                MaxSumStatistics stat = (MaxSumStatistics)Parent.GetStatistics(VolumeProfileStatisticsType.MaxSum);

                return stat == null ? null : (MaxSumStatisticsSettings)stat.Settings;
            }
        }

        /// <summary>
        /// Возвращает результат вычисления кластера статистики максимальной суммы.
        /// </summary>
        internal MaxSumStatisticsResult MaxSumResult
        {
            get
            {
                // A deep copy returns only the snapshot, never the live result, so later changes
                // to the parent do not show here.
                if (IsDeepCopy)
                {
                    return maxSumResult;
                }

                MaxSumStatistics stat = (MaxSumStatistics)Parent.GetStatistics(VolumeProfileStatisticsType.MaxSum);

                if (stat == null)
                {
                    return null;
                }

                return stat.Result;
            }
        }

        /*------------------Методы------------------*/

        public VolumeNodesStatisticsDataSource(VolumeProfile parent, bool deepCopy) : base(parent, deepCopy)
        {
            // The ?. operator passes null to CreateFrom when the parent has no MaxSum statistic;
            // in live mode the field stays unset.
            if (deepCopy) { lock (parent.Sync) maxSumResult = MaxSumStatisticsResult.CreateFrom(((MaxSumStatistics)parent.GetStatistics(VolumeProfileStatisticsType.MaxSum))?.Result); }
        }

        /// <summary>
        /// Высвобождение неуправляемых ресурсов.
        /// </summary>
        internal override void Free()
        {
            // Only a deep copy owns the snapshot. It is freed under the same lock used to take it,
            // before the base class frees its own data.
            if (IsDeepCopy)
            {
                lock (Parent.Sync)
                {
                    Disposer.FreeObject(maxSumResult);
                    maxSumResult = null;
                }
            }

            base.Free();
        }

        /*------------------При переопределении------------------*/

        /// <summary>
        /// Сбрасывает значения ссылочных и значимых полей
        /// </summary>
        protected override void onClear()
        {
            // Frees the snapshot without taking Parent.Sync, unlike Free.
            Disposer.FreeObject(maxSumResult);
            maxSumResult = null;
        }
    }
}
