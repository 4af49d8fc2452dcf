/*
 * Finds high-volume and low-volume nodes in a volume profile. A price row becomes a high-volume
 * node when, within Settings.PriceRange ticks on each side, its volume exceeds a neighbour by at
 * least PeakFactor percent of the profile's maximum row volume; a low-volume node is the mirrored
 * case. onRecalculate reads the profile and that maximum from the VolumeNodesStatisticsDataSource
 * built by onCreateDataSource. It scans every row twice, once for peaks and once for valleys. It
 * then thins each list with RemoveNearLevels so that close nodes collapse to the stronger one. The
 * maximum is read from the parent's MaxSum result, which must be non-null when recalculation runs.
 */
using System;
using System.Collections.Generic;
using EVDELIX.Common.Profile.Statistics.MaxSum;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using NinjaTrader.Data;

namespace EVDELIX.Common.Profile.Statistics.VolumeNodes
{
    /// <summary>
    /// Описывает вычисление статистики объемных узлов.
    /// </summary>
    internal class VolumeNodesStatistics : VolumeProfileStatisticsBase<VolumeNodesStatisticsSettings, VolumeNodesStatisticsResult>
    {
        /*------------------Переопределенные свойства------------------*/

        /// <summary>
        /// Тип вычислителя статистики.
        /// </summary>
        public override VolumeProfileStatisticsType Type
        {
            get { return VolumeProfileStatisticsType.VolumeNodes; }
        }

        /*------------------Конструкторы------------------*/

        /// <summary>
        /// Возвращает новый экземпляр <see cref="VolumeNodesStatistics"/>.
        /// </summary>
        public VolumeNodesStatistics(VolumeProfile parent, VolumeNodesStatisticsSettings settings, VolumeProfileDataType dataType = VolumeProfileDataType.Total)
            : base(parent, settings, dataType)
        {
        }

        /// <summary>
        /// Создает результат вычисления статистики.
        /// </summary>
        protected override VolumeNodesStatisticsResult onCreateResult()
        {
            return new VolumeNodesStatisticsResult();
        }

        /// <summary>
        /// Создает и возвращает настройки по умолчанию для вычисления статистики.
        /// Если настройки не нужны, возвращает null.
        /// </summary>
        protected override VolumeNodesStatisticsSettings onCreateSettings(VolumeNodesStatisticsSettings settings)
        {
            // When no settings are passed, defaults are created and createdNewSettings records
            // that; otherwise the passed instance is kept as is and the flag is cleared.
            if (settings == null)
            {
                createdNewSettings = true;
                return new VolumeNodesStatisticsSettings();
            }

            createdNewSettings = false;
            return settings;
        }

        /// <summary>
        /// Создает и возвращает источник данных для вычисления статистики.
        /// Все необходимые данные следует сохранить в источнике данных в методе <see cref="IVolumeProfileStatistics.Recalculate"/>.
        /// Если источник данных не нужен, возвращает null.
        /// </summary>
        /// <param name="deepCopy">true, чтобы сэкономить память, можно передать только нужные данные, если они ссылочные типы, то скопировать их глубоко в источнике данных.</param>
        protected override IVolumeProfileStatisticsDataSource onCreateDataSource(bool deepCopy = false)
        {
            // Parent and deepCopy are passed straight through; with deepCopy the source takes its
            // own snapshot of the MaxSum result.
            return new VolumeNodesStatisticsDataSource(Parent, deepCopy);
        }

        /// <summary>
        /// Действие при вычислении статистики.
        /// </summary>
        /// <param name="dataSource">Источник данных для вычисления статистики.</param>
        /// <param name="force">Указывает, обязательно ли пересчитать статистику, даже если данные не изменились.</param>
        protected override void onRecalculate(IVolumeProfileStatisticsDataSource dataSource, bool force = false)
        {
            var data = dataSource as VolumeNodesStatisticsDataSource;
            // Any other source type leaves the result untouched.
            if (data == null)
            {
                return;
            }

            // This is the 100% base: a difference counts only when diff / maxVolume * 100 reaches
            // PeakFactor.
            long maxVolume = data.MaxSumResult.GetMaxVolumeValue(Settings.DataType);

            List<PriceTickPair> hvns = new List<PriceTickPair>();
            List<PriceTickPair> lvns = new List<PriceTickPair>();

            VolumeProfileRow[] rows = data.Profile.Values;
            for (int i = 0; i < rows.Length; i++)
            {
                VolumeProfileRow row = rows[i];
                int mid = row.Tick;
                long value = row.GetValue(Settings.DataType);

                //Признаки пика снизу и сверху
                bool peakDown = false;
                bool peakUp = false;

                //Признаки впадины снизу и сверху
                bool valleyDown = false;
                bool valleyUp = false;

                // Walks outward one tick per step on both sides at once. At j = 0 the row is
                // compared with itself (difference 0), which sets a flag only if PeakFactor is 0
                // or less. A break from either side ends the walk for both sides.
                for (int j = 0; j < Settings.PriceRange; j++)
                {
                    // Ticks inside the range that are missing from the profile count as zero
                    // volume. The lower walk only uses ticks strictly above LowestKey, while the
                    // upper walk includes HighestKey.
                    if (mid - j > data.LowestKey)
                    {
                        long other = data.Profile.ContainsKey(mid - j) ? data.Profile[mid - j].GetValue(Settings.DataType) : 0;
                        long diff = value - other;

                        // Example: with maxVolume 1000 and PeakFactor 20, a drop of at least 200
                        // is needed; a row of 500 with 250 below gives 25% and sets peakDown.
                        if (diff / (double)maxVolume * 100 >= Settings.PeakFactor)
                        {
                            peakDown = true;

                            if (peakDown && peakUp)
                            {
                                break;
                            }
                        }

                        // A neighbour with more volume, met before the required drop, ends the
                        // scan, so the row is not a peak even if the other side is still
                        // unchecked.
                        if (diff < 0 && !peakDown)
                        {
                            break;
                        }
                    }

                    if (mid + j <= data.HighestKey)
                    {
                        long other = data.Profile.ContainsKey(mid + j) ? data.Profile[mid + j].GetValue(Settings.DataType) : 0;
                        long diff = value - other;

                        if (diff / (double)maxVolume * 100 >= Settings.PeakFactor)
                        {
                            peakUp = true;

                            if (peakDown && peakUp)
                            {
                                break;
                            }
                        }

                        if (diff < 0 && !peakUp)
                        {
                            break;
                        }
                    }
                }

                // Mirror of the peak scan: diff is neighbour minus row, so a valley needs a rise
                // of PeakFactor percent on both sides before any lower neighbour is met.
                for (int j = 0; j < Settings.PriceRange; j++)
                {
                    if (mid - j > data.LowestKey)
                    {
                        long other = data.Profile.ContainsKey(mid - j) ? data.Profile[mid - j].GetValue(Settings.DataType) : 0;
                        long diff = other - value;

                        if (diff / (double)maxVolume * 100 >= Settings.PeakFactor)
                        {
                            valleyDown = true;

                            if (valleyDown && valleyUp)
                            {
                                break;
                            }
                        }

                        if (diff < 0 && !valleyDown)
                        {
                            break;
                        }
                    }

                    if (mid + j <= data.HighestKey)
                    {
                        long other = data.Profile.ContainsKey(mid + j) ? data.Profile[mid + j].GetValue(Settings.DataType) : 0;
                        long diff = other - value;

                        if (diff / (double)maxVolume * 100 >= Settings.PeakFactor)
                        {
                            valleyUp = true;

                            if (valleyDown && valleyUp)
                            {
                                break;
                            }
                        }

                        if (diff < 0 && !valleyUp)
                        {
                            break;
                        }
                    }
                }

                // Both sides must qualify; a drop or rise on one side alone adds nothing.
                if (peakDown && peakUp)
                {
                    hvns.Add(new PriceTickPair(row.Price, row.Tick));
                }

                if (valleyDown && valleyUp)
                {
                    lvns.Add(new PriceTickPair(row.Price, row.Tick));
                }
            }

            // Thinning depends on direction, because the survivor of each close pair is then
            // compared with the next level. For that reason the list is thinned separately from
            // each end.
            List<PriceTickPair> forward = new List<PriceTickPair>(hvns);
            List<PriceTickPair> backward = new List<PriceTickPair>(hvns);

            RemoveNearLevels(data, forward, false);
            RemoveNearLevels(data, backward, true);

            // The forward result is added to Result.HvnPrices and the backward one through
            // AddUnique. The merged list then gets one more forward pass, so entries from the two
            // passes that sit too close are thinned again.
            Result.HvnPrices.AddValues(forward).AddUnique(backward);
            RemoveNearLevels(data, Result.HvnPrices, false);

            // Same two-way thinning for the low-volume nodes.
            forward = new List<PriceTickPair>(lvns);
            backward = new List<PriceTickPair>(lvns);

            RemoveNearLevels(data, forward, false);
            RemoveNearLevels(data, backward, true);

            Result.LvnPrices.AddValues(forward).AddUnique(backward);
            RemoveNearLevels(data, Result.LvnPrices, false);
        }

        /// <summary>
        /// Removes levels in place. Whenever two neighbouring entries are at most
        /// MinimalNodesDistanceTicks apart, the one with less volume at its tick goes. The index
        /// stays put so the survivor is compared with its next neighbour. Only list neighbours are
        /// compared, so the result depends on list order.
        /// </summary>
        private void RemoveNearLevels(VolumeNodesStatisticsDataSource data, List<PriceTickPair> levels, bool backward = false)
        {
            if (data == null || levels == null)
            {
                return;
            }

            int j = 0;

            if (backward == false)
            {
                while (j < levels.Count - 1)
                {
                    // Example with MinimalNodesDistanceTicks 3: ticks 10, 12, 20 with volumes 300,
                    // 500, 400. Ticks 10 and 12 are 2 apart and 300 is not above 500, so 10 goes.
                    // Ticks 12 and 20 are 8 apart, so j moves on and the loop ends with [12, 20].
                    if (Math.Abs(levels[j + 1].Tick - levels[j].Tick) <= Settings.MinimalNodesDistanceTicks)
                    {
                        VolumeProfileRow row1 = data.Profile[levels[j].Tick];
                        VolumeProfileRow row2 = data.Profile[levels[j + 1].Tick];

                        // A null row counts as zero volume. On equal volumes the earlier entry
                        // (index j) is removed.
                        long value1 = row1 != null ? row1.GetValue(Settings.DataType) : 0;
                        long value2 = row2 != null ? row2.GetValue(Settings.DataType) : 0;

                        if (value1 > value2)
                        {
                            levels.RemoveAt(j + 1);
                        }
                        else
                        {
                            levels.RemoveAt(j);
                        }
                    }
                    else
                    {
                        j++;
                    }
                }
            }
            else
            {
                // Same rule, walking from the end; here a tie removes the later entry (index j).
                j = levels.Count - 1;

                while (j > 0)
                {
                    // After a removal near the end, j can point past the last entry, so it is
                    // pulled back. A list shrunk to one entry ends the loop.
                    if (j > levels.Count - 1)
                    {
                        j = levels.Count - 1;
                    }

                    if (j == 0)
                    {
                        break;
                    }

                    if (Math.Abs(levels[j - 1].Tick - levels[j].Tick) <= Settings.MinimalNodesDistanceTicks)
                    {
                        VolumeProfileRow row1 = data.Profile[levels[j].Tick];
                        VolumeProfileRow row2 = data.Profile[levels[j - 1].Tick];

                        long value1 = row1 != null ? row1.GetValue(Settings.DataType) : 0;
                        long value2 = row2 != null ? row2.GetValue(Settings.DataType) : 0;

                        if (value1 > value2)
                        {
                            levels.RemoveAt(j - 1);
                        }
                        else
                        {
                            levels.RemoveAt(j);
                        }
                    }
                    else
                    {
                        j--;
                    }
                }
            }
        }
    }
}
