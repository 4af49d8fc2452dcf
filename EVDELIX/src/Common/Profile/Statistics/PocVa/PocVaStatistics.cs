/*
 * Derives summary prices for a volume profile: range low and high, mean, point of control (POC),
 * time-price-opportunity (TPO) counts around the POC, a value-area mean, and up to two value
 * areas. onRecalculate rebuilds the result while holding the data source's Sync object, and the
 * steps run in a fixed order. The TPO step reads the POC just written, and the value-area walk
 * starts from the POC tick. CalculatePoc can also call CalculateTpo around the range midpoint, but
 * the later TPO call overwrites those counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EVDELIX.Common.Profile.Statistics.MaxSum;

namespace EVDELIX.Common.Profile.Statistics.PocVa
{
    internal class PocVaStatistics : VolumeProfileStatisticsBase<PocVaStatisticsSettings, PocVaStatisticsResult>
    {
        #region Properties

        public override VolumeProfileStatisticsType Type { get { return VolumeProfileStatisticsType.PocMeanVa; } }

        #endregion
        #region Constructor / Destructor

        public PocVaStatistics(VolumeProfile parent, PocVaStatisticsSettings settings, VolumeProfileDataType dataType = VolumeProfileDataType.Total) : 
            base(parent, settings, dataType)
        {
        }

        #endregion
        #region Methods

        protected override bool onCanRecalculate(bool force)
        {
            // Recalculates only when forced or when the settings ask for recalculation on each
            // tick.
            return force || this.Settings.RecalculationSource == VolumeProfileStatisticsRecalculationSource.EachTick;
        }
        protected override PocVaStatisticsResult onCreateResult()
        {
            return new PocVaStatisticsResult();
        }
        protected override PocVaStatisticsSettings onCreateSettings(PocVaStatisticsSettings settings)
        {
            // The flag is reset on every call and set only when a default settings object has to
            // be built because none was given.
            createdNewSettings = false;

            if (settings == null)
            {
                createdNewSettings = true;
                return new PocVaStatisticsSettings();
            }

            return settings;
        }
        protected override IVolumeProfileStatisticsDataSource onCreateDataSource(bool deepCopy = false)
        {
            return new PocVaStatisticsDataSource(this.Parent as VolumeProfile, deepCopy);
        }
        protected override bool onPropertyChanged(string property)
        {
            // Returns true for any property name, whatever changed.
            return true;
        }
        protected override void onRecalculate(IVolumeProfileStatisticsDataSource dataSource, bool force = false)
        {
            // Any other data source type makes the recalculation a silent no-op.
            PocVaStatisticsDataSource data = dataSource as PocVaStatisticsDataSource;

            if (data == null)
            {
                return;
            }

            object lockObj = data.Sync;

            lock (lockObj)
            {
                // CreateResult may still leave Result null, so it is checked a second time before
                // use.
                if (Result == null)
                {
                    CreateResult();
                }

                if (Result == null)
                {
                    return;
                }

                // Clearing comes before the empty-profile check, so an empty profile leaves a
                // cleared result rather than stale values.
                Result.Clear();

                if (data.Profile.Count == 0)
                {
                    return;
                }

                // Low and High come from the lowest and highest tick keys, converted through the
                // engine.
                Result.Low = PriceTickPair.CreateFromTick(data.Profile.LowestKey, data.Engine);
                Result.High = PriceTickPair.CreateFromTick(data.Profile.HighestKey, data.Engine);

                CalculateMean(data);
                CalculatePoc(data);
                CalculateTpo(data, -1);
                CalculateVaMean(data);
                CalculateVa(data);
            }
        }

        /// <summary>
        /// Halves the sum and takes its absolute value, e.g. low 10 and high 12 give 11;
        /// CalculateVa also passes tick keys here and truncates the result.
        /// </summary>
        private double CalculateMid(double low, double high)
        {
            return Math.Abs((low + high) * 0.5);
        }
        /// <summary>
        /// A non-positive midPrice falls back to the current POC; if that is also non-positive, it
        /// returns false and the TPO fields keep their cleared values. Rows priced exactly at
        /// midPrice count only toward the total, e.g. counts 3, 2 and 4 at prices 10, 11 and 12
        /// with mid 11 give total 9, lower 3 and higher 4.
        /// </summary>
        private bool CalculateTpo(PocVaStatisticsDataSource data, double midPrice = -1.0)
        {
            if (midPrice <= 0)
            {
                midPrice = Result.Poc;
            }

            if (midPrice <= 0)
            {
                return false;
            }

            int tpoTotal = 0;
            int tpoLower = 0;
            int tpoHigher = 0;
            int temp = 0;
            VolumeProfileRow[] rows = data.Profile.Values;

            for (int i = 0; i < rows.Length; i++)
            {
                VolumeProfileRow row = rows[i];

                temp = row.GetCountValue(Settings.DataType);
                tpoTotal += temp;

                if (row.Price < midPrice)
                    tpoLower += temp;

                if (row.Price > midPrice)
                    tpoHigher += temp;
            }

            Result.TpoTotal = tpoTotal;
            Result.TpoLower = tpoLower;
            Result.TpoHigher = tpoHigher;

            return true;
        }
        private void CalculatePoc(PocVaStatisticsDataSource data)
        {
            if (!this.Settings.CalculatePoc)
            {
                return;
            }

            // With the default VaMode, the POC is the value-weighted average price: rows at 10
            // with value 2 and at 12 with value 6 give (20 + 72) / 8 = 11.5.
            if (Settings.VaMode == default(VaCalculationMode))
            {
                long tpo = 0;
                double volume = 0;
                VolumeProfileRow[] rows = data.Profile.Values;

                for (int i = 0; i < rows.Length; i++)
                {
                    VolumeProfileRow row = rows[i];
                    long v = row.GetValue(Settings.DataType);

                    tpo += v;
                    volume += v * row.Price;
                }

                // A zero total skips the division and leaves Poc at its cleared value.
                if (tpo != 0)
                    Result.Poc = volume / tpo;
            }
            else
            {
                // Other modes collect every row whose count (Tpo) or volume (Volume) equals the
                // maximum reported by MaxSumResult, paired with its distance from the middle of
                // the price range.
                double midPrice = CalculateMid(data.LowestPrice, data.HighestPrice);
                List<double[]> pairs = new List<double[]>();
                int maxCount = data.MaxSumResult.GetMaxCountValue(Settings.DataType);
                long maxVolume = data.MaxSumResult.GetMaxVolumeValue(Settings.DataType);
                VolumeProfileRow[] rows = data.Profile.Values;

                for (int i = 0; i < rows.Length; i++)
                {
                    VolumeProfileRow row = rows[i];

                    if (Settings.VaMode == VaCalculationMode.Tpo)
                    {
                        if (row.GetCountValue(Settings.DataType) == maxCount)
                        {
                            pairs.Add(new double[] { row.Price, Math.Abs(midPrice - row.Price) });
                        }
                    }
                    else if (Settings.VaMode == VaCalculationMode.Volume)
                    {
                        if (row.GetVolumeValue(Settings.DataType) == maxVolume)
                        {
                            pairs.Add(new double[] { row.Price, Math.Abs(midPrice - row.Price) });
                        }
                    }
                }

                // If no row matches the maximum, the POC is left unset.
                if (pairs.Count == 0)
                {
                    return;
                }

                if (pairs.Count == 1)
                {
                    Result.Poc = pairs[0][0];
                    return;
                }

                // Sorts candidates by distance from the midpoint, so a single closest candidate
                // wins outright.
                pairs.Sort(delegate(double[] a, double[] b) { return a[1].CompareTo(b[1]); }); 

                if (pairs[0][1] < pairs[1][1])
                {
                    Result.Poc = pairs[0][0];
                    return;
                }

                // On a tie for closest, only the two nearest are kept and then reordered by price,
                // so index 0 is the lower price.
                pairs.RemoveRange(2, pairs.Count - 2);
                pairs.Sort(delegate(double[] a, double[] b) { return a[0].CompareTo(b[0]); }); 

                // If the TPO split cannot be computed or both sides are equal, the lower of the
                // two prices is chosen.
                if (!CalculateTpo(data, midPrice) || Result.TpoLower == Result.TpoHigher)
                {
                    Result.Poc = pairs[0][0];
                    return;
                }

                // The side of the midpoint with more TPO decides the winner: tied prices 10 and 12
                // around mid 11, with TpoLower 5 and TpoHigher 3, give index 0 and price 10.
                Result.Poc = pairs[Result.TpoLower > Result.TpoHigher ? 0 : 1][0];
            }
        }
        private void CalculateMean(PocVaStatisticsDataSource data)
        {
            if (!Settings.CalculateMean)
            {
                return;
            }

            // Mean is the plain midpoint of the lowest and highest prices, not weighted by volume.
            Result.Mean = CalculateMid(data.LowestPrice, data.HighestPrice);
        }
        private void CalculateVaMean(PocVaStatisticsDataSource data)
        {
            if (!Settings.CalculateVaMean)
            {
                return;
            }

            // Walks the rows in the order Values returns them and stops at the first row where the
            // running sum reaches half the total. The default mode sums value times price, and the
            // other modes sum raw values.
            if (Settings.VaMode == default(VaCalculationMode))
            {
                double totalVolume = data.Profile.Values.Sum(x => x.GetValue(Settings.DataType) * x.Price);
                double halfVolume = totalVolume * 0.5;
                double volume = 0.0;
                VolumeProfileRow[] rows = data.Profile.Values;
                for (int i = 0; i < rows.Length; i++)
                {
                    VolumeProfileRow row = rows[i];
                    volume += row.GetValue(Settings.DataType) * row.Price;
                    if (volume >= halfVolume)
                    {
                        Result.VaMean = row.Price;
                        return;
                    }
                }
            }
            else
            {
                long totalVolume = data.Profile.Values.Sum(x => x.GetValue(Settings.DataType));
                double halfVolume = totalVolume * 0.5;
                double volume = 0.0;
                VolumeProfileRow[] rows = data.Profile.Values;
                for (int i = 0; i < rows.Length; i++)
                {
                    VolumeProfileRow row = rows[i];
                    // Raw values 2, 3 and 5 give a total of 10 and a half of 5; running sums 2
                    // then 5 stop on the second row. A zero total stops on the first row.
                    volume += row.GetValue(Settings.DataType);
                    if (volume >= halfVolume)
                    {
                        Result.VaMean = row.Price;
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// A missing iterator or row yields 0, so an exhausted side adds nothing and loses every
        /// comparison it can lose.
        /// </summary>
        private long GetRowValueFromIterator(ProfileIterator<VolumeProfileRow> iterator, bool useCount)
        {
            if (iterator == null || iterator.Value == null)
            {
                return 0;
            }

            if (useCount)
            {
                return iterator.Value.GetCountValue(this.Settings.DataType);
            }
            return iterator.Value.GetVolumeValue(this.Settings.DataType);
        }
        private void CalculateVa(PocVaStatisticsDataSource data)
        {
            if (!Settings.CalculateVa1 && !Settings.CalculateVa2)
            {
                return;
            }

            bool tpoMode = Settings.VaMode == VaCalculationMode.Tpo;

            if (!data.MaxSumIsValid)
            {
                return;
            }

            // The target total comes from MaxSumResult as a count in Tpo mode and as a volume
            // otherwise; a zero total leaves both value areas unset.
            long rowValue = tpoMode ? data.MaxSumResult.GetSumCountValue(this.Settings.DataType) : data.MaxSumResult.GetSumVolumeValue(this.Settings.DataType);

            if (rowValue == 0)
            {
                return;
            }

            int lowestKey = data.LowestKey;
            int highestKey = data.HighestKey;
            // Without a positive POC, the walk starts at the truncated midpoint of the key range,
            // e.g. keys 100 and 105 give 102.
            int pocTick = Result.Poc > 0.0 ? data.Engine.InstrumentPrice.ToTicks(Result.Poc) : (int)CalculateMid(lowestKey, highestKey);
            // Thresholds round up, e.g. a total of 1000 with Va1Size 70 gives 700.
            long vaValue1 = (long)Math.Ceiling(rowValue * ((double)Settings.Va1Size / 100.0D));
            long vaValue2 = (long)Math.Ceiling(rowValue * ((double)Settings.Va2Size / 100.0D));
            long value = 0;
            ProfileIterator<VolumeProfileRow> iter = data.Profile.CreateIterator(pocTick);
            ProfileIterator<VolumeProfileRow> iterUp = iter;
            ProfileIterator<VolumeProfileRow> iterDown = iter;

            if (iter == null)
            {
                return;
            }

            // The POC row itself counts toward the value-area total before any expansion.
            value += GetRowValueFromIterator(iter, tpoMode);

            bool movedUp = true;
            bool movedDown = true;
            int step = 0;
            // A value area that is turned off counts as already found, so the loop can stop once
            // the enabled one is reached.
            bool foundVa1 = !Settings.CalculateVa1;
            bool foundVa2 = !Settings.CalculateVa2;
            int pocDown = pocTick;
            int pocUp = pocTick;

            while (true)
            {
                // Only a side that was consumed in the last step advances; the other keeps its
                // pending row for the next comparison.
                if (movedUp)
                {
                    iterUp = data.Profile.GetHigher(iterUp);
                }
                if (movedDown)
                {
                    iterDown = data.Profile.GetLower(iterDown);
                }
                // When both sides run out, the loop ends, and any area whose threshold was not
                // reached stays unset.
                if (iterUp == null && iterDown == null)
                {
                    break;
                }

                movedUp = movedDown = false;

                long upValue = GetRowValueFromIterator(iterUp, tpoMode);
                long downValue = GetRowValueFromIterator(iterDown, tpoMode);

                // The default algorithm takes the larger neighbour, and the upper side wins ties,
                // e.g. up 40 and down 30 take the upper row.
                if (Settings.VaAlgorithm == default(VaAlgorithm))
                {
                    if (iterUp != null && upValue >= downValue)
                    {
                        value += upValue;
                        pocUp = iterUp.Tick;
                        movedUp = true;
                    }
                    else if (iterDown != null && downValue >= upValue)
                    {
                        value += downValue;
                        pocDown = iterDown.Tick;
                        movedDown = true;
                    }
                }
                else if (Settings.VaAlgorithm == VaAlgorithm.Balanced)
                {
                    #region Balanced algorithm

                    // Balanced mode takes the side nearer in ticks, and takes both when they are
                    // equally far. For each side still present, the edges are set to pocTick plus
                    // or minus that distance, e.g. POC 100 with neighbours 101 and 99 gives 99 to
                    // 101.
                    int upDistance = iterUp == null ? int.MaxValue : iterUp.Tick - pocTick;
                    int downDistance = iterDown == null ? int.MaxValue : pocTick - iterDown.Tick;

                    if (upDistance <= downDistance)
                    {
                        value += upValue;
                        step = upDistance;
                        movedUp = true;
                    }
                    if (downDistance <= upDistance)
                    {
                        value += downValue;
                        step = downDistance;
                        movedDown = true;
                    }
                    if (iterUp != null)
                    {
                        pocUp = pocTick + step;
                    }
                    if (iterDown != null)
                    {
                        pocDown = pocTick - step;
                    }

                    #endregion
                }

                // Both areas are tested after every step, so Va1 and Va2 can be set in the same
                // step when one row crosses both thresholds.
                if (!foundVa1 && value >= vaValue1)
                {
                    Result.Va1 = new LowHighRange(data.Engine.InstrumentPrice.ToPrice(pocDown), data.Engine.InstrumentPrice.ToPrice(pocUp));
                    foundVa1 = true;
                }
                if (!foundVa2 && value >= vaValue2)
                {
                    Result.Va2 = new LowHighRange(data.Engine.InstrumentPrice.ToPrice(pocDown), data.Engine.InstrumentPrice.ToPrice(pocUp));
                    foundVa2 = true;
                }
                if (foundVa1 && foundVa2)
                {
                    break;
                }
                // Stops when neither side was taken, so the loop cannot spin without progress.
                if (!movedUp && !movedDown)
                {
                    break;
                }
            }

            iter = null;
            iterUp = null;
            iterDown = null;
        }

        #endregion
    }
}
