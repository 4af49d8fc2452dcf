using System;
using System.Collections.Generic;
using System.Linq;
using EVDELIX.Util.Extensions;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript;
using EVDELIX.Core;
using EVDELIX.Util;

#region Disable Code Analysis

// ReSharper disable InconsistentNaming
// ReSharper disable InvalidXmlDocComment
// ReSharper disable LocalizableElement
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable MemberCanBeProtected.Global
// ReSharper disable SuggestUseVarKeywordEvident
// ReSharper disable UnusedMember.Global
// ReSharper disable RedundantThisQualifier
// ReSharper disable RedundantNameQualifier
// ReSharper disable ConvertToAutoProperty
// ReSharper disable UnusedVariable

#endregion

namespace EVDELIX.Common.Data
{
    /// <summary>
    /// Engine controlled bars for a specific bars series.
    /// Non-negative indices are absolute (0 is first bar); negative indices are relative to the current bar
    /// </summary>
    internal class EngineBars : LoggableObjectBase
    {
        #region Private members

        /// <summary>
        /// The engine that raised this bars
        /// </summary>
        private IEngine engine;

        /// <summary>
        /// Gets the current input period that represents the barsSeriesIndex bars
        /// </summary>
        private Period period;

        /// <summary>
        /// We keep track of the last referenced bars series idx, to check if the period is must be recalculated
        /// </summary>
        private int barsSeriesIndex;


        #endregion

        #region Public members

        /// <summary>
        /// Gets the data source that uses this bars
        /// </summary>
        protected override string LogSource => engine.GetType().Name;

        /// <summary>
        /// Gets the engine that raised this bars
        /// </summary>
        public IEngine Engine => engine;

        /// <summary>
        /// Gets the wrapped, internal bars
        /// </summary>
        public Bars Bars => ((Bars[])((ISourceProvider)Engine).Source.BarsArray)[barsSeriesIndex];

        /// <summary>
        /// Gets the current input period that represents the barsSeriesIndex bars
        /// </summary>
        public Period Period => period;

        /// <summary>
        /// Gets or sets the barsSeriesIndex for this bars
        /// </summary>
        public int BarsSeriesIndex
        {
            get => barsSeriesIndex;
            set
            {
                // Clamps the requested series into [0, BarsArray.Length - 1], so an out-of-range
                // value selects the nearest existing series instead of throwing. Example: with 3
                // series, 7 becomes 2 and -4 becomes 0.
                value = Math.Min(value, ((ISourceProvider)Engine).Source.BarsArray.Length - 1);
                value = Math.Max(0, value);

                // The period is only recalculated when the clamped index actually differs. Setting
                // the index that is already stored, or one that clamps to it, leaves Period
                // untouched.
                if (value != barsSeriesIndex)
                {
                    barsSeriesIndex = value;

                    // This must run after barsSeriesIndex is stored, because onBarsPeriodChange
                    // reads Bars, and Bars resolves through barsSeriesIndex.
                    onBarsPeriodChange();
                }
            }
        }

        /// <summary>
        /// Gets the amount bars in this bars series
        /// </summary>
        public int Count => Bars.Count;

        /// <summary>
        /// Gets the current bar in this bars series
        /// </summary>
        public Tick CurrentBar => GetBar(CurrentBarIndex);

        /// <summary>
        /// Gets the index of the current bar in this bars series
        /// </summary>
        public int CurrentBarIndex => Engine.CurrentBarIndex;

        /// <summary>
        /// Gets the current bar in the source bars series
        /// </summary>
        public Tick SourceCurrentBar => GetBar(SourceCurrentBarIndex);

        /// <summary>
        /// Gets the index of the current bar in the source bars series
        /// </summary>
        public int SourceCurrentBarIndex
        {
            get
            {
                var source = ((ISourceProvider)Engine).Source;

                // Use default "current" index for marketanalyzer columns
                if (source.IsMarketAnalyzerColumn)
                    return CurrentBarIndex;

                // CurrentBars is indexed per series, so this is the current bar of the series this
                // object wraps, not of the primary series.
                return source.CurrentBars[barsSeriesIndex];
            }
        }

        /// <summary>
        /// Gets the last bar in this bars series
        /// </summary>
        public Tick LastBar => GetBar(LastBarIndex);

        /// <summary>
        /// Gets the index of the last bar in this bars series
        /// </summary>
        public int LastBarIndex => Bars.Count - 1;

        /// <summary>
        /// Gets the bar at the given index in this bars series
        /// </summary>
        /// <param name="index">The index of the bar</param>
        public virtual Tick this[int index] => GetBar(index);


        public EngineBars(object engine, int barsSeriesIndex)
        {
            this.engine = (IEngine)engine;
            this.barsSeriesIndex = barsSeriesIndex;

            if (Bars != null)
                onBarsPeriodChange();
        }

        /// <summary>
        /// Frees the object.
        /// </summary>
        internal override void Free()
        {
            engine = null;
            period = null;

            base.Free();
        }

        /// <summary>
        /// Handles a bars update request.
        /// </summary>
        private void OnBarsRequestUpdateHandler(object sender, BarsUpdateEventArgs e)
        {
        }

        /// <summary>
        /// Sets the <see cref="Period"/> by the current bars
        /// </summary>
        private void onBarsPeriodChange()
        {
            period = Bars.BarsPeriod.ToEvdelixPeriod();

            _WriteDebugAndPrint($"Period changed to: {period}");
        }

        /// <summary>
        /// Gets whether a bar is loaded at index or at the index calculated from the provided index.
        /// </summary>
        /// <param name="index">The index of the bar</param>
        /// <returns></returns>
        public bool IsSet(int index)
        {
            int barIndex = GetIndex(index);
            return IsValidBarIndex(barIndex) && Bars.IsValidDataPointAt(barIndex);
        }

        /// <summary>
        /// Calculates actual bar index given the index parameter.
        /// Index below zero: relative to the current bar index, index 0 or above: absolute bar index
        /// </summary>
        /// <param name="index"></param>
        public int GetIndex(int? index = null)
        {
            // Stays -1 when the source is neither a market analyzer column nor an indicator. In
            // that case a relative index resolves below zero and fails every IsValidBarIndex
            // check.
            int barIndex = -1;

            if (Engine.Source.IsMarketAnalyzerColumn)
            {
                // Clamped at 0 because the engine's current index can be negative before any bar
                // has been processed.
                barIndex = Math.Max(0, Engine.CurrentBarIndex);
            }
            else if (Engine.Source.IsIndicator)
            {
                // Under tick replay the newest loaded bar is used as the reference point rather
                // than the source's current bar.
                barIndex = Engine.Source.IsTickReplay(BarsSeriesIndex) ? LastBarIndex : SourceCurrentBarIndex;
            }

            if (!index.HasValue)
                return barIndex;

            // Non-negative values are absolute and pass through unchanged. Negative values are
            // offsets from the reference bar. Example: with a reference bar of 100, an index of -1
            // gives 99 and an index of 5 gives 5.
            return index.Value >= 0 ? index.Value : barIndex + index.Value;
        }

        /// <summary>
        /// Gets the bar at the given index in this bars series
        /// </summary>
        /// <param name="index">The index of the bar</param>
        /// <param name="newIndex">The new index of the bar</param>
        /// <param name="getTradingDay">Determines whether the trading day should be determined by the session manager</param>
        public Tick GetBar(int index, int? newIndex = null, bool getTradingDay = false)
        {
            // After this line barIndex is absolute. The IsSet call below passes it back through
            // GetIndex, which leaves non-negative values unchanged, so it is not shifted a second
            // time.
            int barIndex = GetIndex(index);

            // Don't allow invalid values
            if (!IsValidBarIndex(barIndex) || !IsSet(barIndex))
                return null;


            // All field reads for the tick happen inside one lock on Bars, so the values describe
            // the same bar state.
            lock (Bars)
            {
                // newIndex only changes the index recorded on the Tick. Prices and times are still
                // read from barIndex.
                var tick = new Tick(TickType.Bar, newIndex ?? barIndex)
                {
                    IsHistorical = true,
                    IsDailyBar = !this.Period.IsIntraday,
                    StartTime = GetStartTimeForValidBarIndex(barIndex),
                    Time = GetEndTimeForValidBarIndex(barIndex),
                    TradingDay = getTradingDay
                        ? Engine.SessionManager.GetTradingDay(Bars.GetTime(barIndex))
                        : Bars.GetSessionEndTime(barIndex).Date,
                    Price = GetCloseForValidBarIndex(barIndex),
                    Open = GetOpenForValidBarIndex(barIndex),
                    Low = GetLowForValidBarIndex(barIndex),
                    High = GetHighForValidBarIndex(barIndex),
                    Volume = GetVolumeForValidBarIndex(barIndex)
                };

                // Bid and ask are filled only for intraday periods. For daily and longer bars they
                // keep the Tick's defaults.
                if (this.Period.IsIntraday)
                {
                    tick.Ask = GetAskForValidBarIndex(barIndex);
                    tick.Bid = GetBidForValidBarIndex(barIndex);
                }

                return tick;
            }
        }

        /// <summary>
        /// Gets the open time of the bar at the index calculated from the provided index.
        /// </summary>
        /// <param name="index">The index of the bar</param>
        public DateTime GetStartTime(int? index = null)
        {
            int barIndex = GetIndex(index);

            // An unresolvable or unloaded bar yields DateTime.MinValue rather than an exception.
            // Callers must treat MinValue as meaning no bar.
            if (!IsValidBarIndex(barIndex) || !IsSet(barIndex))
                return DateTime.MinValue;

            return GetStartTimeForValidBarIndex(barIndex);
        }

        /// <summary>
        /// Gets the close time of the bar at the index calculated from the provided index.
        /// </summary>
        /// <param name="index">The index of the bar</param>
        public DateTime GetEndTime(int? index = null)
        {
            int barIndex = GetIndex(index);

            if (!IsValidBarIndex(barIndex) || !IsSet(barIndex))
                return DateTime.MinValue;

            return GetEndTimeForValidBarIndex(barIndex);
        }

        /// <summary>
        /// Gets the open of the bar at the index calculated from the provided index.
        /// </summary>
        /// <param name="index">The index of the bar</param>
        public double GetOpen(int? index = null)
        {
            int barIndex = GetIndex(index);

            // 0 is the result for an unresolvable or unloaded bar. Callers cannot tell it apart
            // from a real zero price.
            if (!IsValidBarIndex(barIndex) || !IsSet(barIndex))
                return 0;

            return GetOpenForValidBarIndex(barIndex);
        }

        /// <summary>
        /// Gets the close of the bar at the index calculated from the provided index.
        /// </summary>
        /// <param name="index">The index of the bar</param>
        public double GetClose(int? index = null)
        {
            int barIndex = GetIndex(index);

            if (!IsValidBarIndex(barIndex) || !IsSet(barIndex))
                return 0;

            return GetCloseForValidBarIndex(barIndex);
        }

        /// <summary>
        /// Gets the low of the bar at the index calculated from the provided index.
        /// </summary>
        /// <param name="index">The index of the bar</param>
        public double GetLow(int? index = null)
        {
            int barIndex = GetIndex(index);

            if (!IsValidBarIndex(barIndex) || !IsSet(barIndex))
                return 0;

            return GetLowForValidBarIndex(barIndex);
        }

        /// <summary>
        /// Gets the high of the bar at the index calculated from the provided index.
        /// </summary>
        /// <param name="index">The index of the bar</param>
        public double GetHigh(int? index = null)
        {
            int barIndex = GetIndex(index);

            if (!IsValidBarIndex(barIndex) || !IsSet(barIndex))
                return 0;

            return GetHighForValidBarIndex(barIndex);
        }

        /// <summary>
        /// Gets the volume of the bar at the index calculated from the provided index.
        /// </summary>
        /// <param name="index">The index of the bar</param>
        public long GetVolume(int? index = null)
        {
            int barIndex = GetIndex(index);

            if (!IsValidBarIndex(barIndex) || !IsSet(barIndex))
                return 0;

            return GetVolumeForValidBarIndex(barIndex);
        }

        /// <summary>
        /// Gets the bid of the bar at the index calculated from the provided index.
        /// </summary>
        /// <param name="index">The index of the bar</param>
        public double GetBid(int? index = null)
        {
            int barIndex = GetIndex(index);

            if (!IsValidBarIndex(barIndex) || !IsSet(barIndex))
                return 0;

            return GetBidForValidBarIndex(barIndex);
        }

        /// <summary>
        /// Gets the ask of the bar at the index calculated from the provided index.
        /// </summary>
        /// <param name="index">The index of the bar</param>
        public double GetAsk(int? index = null)
        {
            int barIndex = GetIndex(index);

            if (!IsValidBarIndex(barIndex) || !IsSet(barIndex))
                return 0;

            return GetAskForValidBarIndex(barIndex);
        }

        /// <summary>
        /// Gets the DateTime for the start of the valid data point at the index given; the index is assumed to be in range
        /// </summary>
        /// <param name="barIndex"></param>
        public DateTime GetStartTimeForValidBarIndex(int barIndex)
        {
            // The first bar starts at the session begin
            if (barIndex == 0)
            {
                // Bar 0 has no previous bar to start from, so its start is the actual begin of the
                // trading session that contains Bars.FromDate.
                SessionIterator sessionIt = new SessionIterator(Bars);
                sessionIt.CalculateTradingDay(Bars.FromDate, true);

                return sessionIt.ActualSessionBegin;
            }

            // Non time based periods start at the previous bar
            if (!Period.IsTime)
                return Bars.GetTime(barIndex - 1);

            // The bar timestamp is the bar's close, so each case below steps back from it by the
            // period length.
            DateTime barStartTime = Bars.GetTime(barIndex);

            switch (Period.Type)
            {
                case PeriodType.Second:
                {
                    // Example: a 30-second bar stamped 10:00:30 starts at 10:00:00.
                    barStartTime = barStartTime.AddSeconds(-Period.Value);

                    break;
                }
                case PeriodType.Minute:
                {
                    barStartTime = barStartTime.AddMinutes(-Period.Value);

                    break;
                }
                case PeriodType.Day:
                {
                    var barTime = barStartTime.Date;

                    // The minus one makes the bar's own date count as one of its days. Example: a
                    // 3-day bar stamped on the 10th starts on the 8th at midnight.
                    barStartTime = barTime.AddDays(-(Period.Value - 1));

                    break;
                }
                case PeriodType.Week:
                {
                    var barTime = barStartTime.Date;

                    // A week is counted as 5 days per period. Example: a 1-week bar stamped on a
                    // Friday starts 4 days earlier, on Monday at midnight.
                    barStartTime = barTime.AddDays(-(5 * Period.Value - 1));

                    break;
                }
                case PeriodType.Month:
                {
                    // Month and year bars start at midnight local time on the first day of the
                    // month or year, no matter what Period.Value is.
                    barStartTime = new DateTime(barStartTime.Year, barStartTime.Month, 1, 0, 0, 0, DateTimeKind.Local);

                    break;
                }
                case PeriodType.Year:
                {
                    barStartTime = new DateTime(barStartTime.Year, 1, 1, 0, 0, 0, DateTimeKind.Local);

                    break;
                }
            }

            // Time-based types without a case here, such as tick-based types flagged as time,
            // return the bar's close timestamp unchanged.
            return barStartTime;
        }

        /// <summary>
        /// Gets the DateTime for the end of the valid data point at the index given; the index is assumed to be in range
        /// </summary>
        /// <param name="barIndex"></param>
        public DateTime GetEndTimeForValidBarIndex(int barIndex)
        {
            DateTime barTime = Bars.GetTime(barIndex);

            // Convert to dates
            if (!Period.IsIntraday)
            {
                // For non-intraday bars the end is the midnight after the bar's date, giving an
                // exclusive end. Example: a daily bar stamped on the 10th at 17:00 ends on the
                // 11th at 00:00.
                barTime = barTime.Date;
                barTime = barTime.AddDays(1);
            }

            return barTime;
        }

        /// <summary>
        /// Gets the close price at the index given; the index is assumed to be in range
        /// </summary>
        /// <param name="barIndex"></param>
        public double GetCloseForValidBarIndex(int barIndex)
        {
            // Prices are snapped to the instrument's tick size, so engine comparisons are made on
            // values that sit on the price grid.
            return Engine.InstrumentPrice.RoundToInstrumentTickSize(Bars.GetClose(barIndex));
        }

        /// <summary>
        /// Gets the open price at the index given; the index is assumed to be in range
        /// </summary>
        /// <param name="barIndex"></param>
        public double GetOpenForValidBarIndex(int barIndex)
        {
            return Engine.InstrumentPrice.RoundToInstrumentTickSize(Bars.GetOpen(barIndex));
        }

        /// <summary>
        /// Gets the low price at the index given; the index is assumed to be in range
        /// </summary>
        /// <param name="barIndex"></param>
        public double GetLowForValidBarIndex(int barIndex)
        {
            return Engine.InstrumentPrice.RoundToInstrumentTickSize(Bars.GetLow(barIndex));
        }

        /// <summary>
        /// Gets the high price at the index given; the index is assumed to be in range
        /// </summary>
        /// <param name="barIndex"></param>
        public double GetHighForValidBarIndex(int barIndex)
        {
            return Engine.InstrumentPrice.RoundToInstrumentTickSize(Bars.GetHigh(barIndex));
        }

        /// <summary>
        /// Gets the volume at the index given; the index is assumed to be in range
        /// </summary>
        /// <param name="barIndex"></param>
        public long GetVolumeForValidBarIndex(int barIndex)
        {
            // Volume is returned as is, with no rounding.
            return Bars.GetVolume(barIndex);
        }

        /// <summary>
        /// Gets the bid at the index given; the index is assumed to be in range
        /// </summary>
        /// <param name="barIndex"></param>
        public double GetBidForValidBarIndex(int barIndex)
        {
            return Engine.InstrumentPrice.RoundToInstrumentTickSize(Bars.GetBid(barIndex));
        }

        /// <summary>
        /// Gets the ask at the index given; the index is assumed to be in range
        /// </summary>
        /// <param name="barIndex"></param>
        public double GetAskForValidBarIndex(int barIndex)
        {
            return Engine.InstrumentPrice.RoundToInstrumentTickSize(Bars.GetAsk(barIndex));
        }

        /// <summary>
        /// Gets the value at index for the given value type
        /// </summary>
        /// <param name="type"></param>
        /// <param name="startIndex"></param>
        /// <param name="count"></param>
        /// <param name="forward"></param>
        public ICollection<double> GetValuesForRange(BarValueType type, int startIndex, int count, bool forward = false)
        {
            switch (type)
            {
                case BarValueType.Ask:
                    return GetAskValuesForRange(startIndex, count, forward);
                case BarValueType.Bid:
                    return GetBidValuesForRange(startIndex, count, forward);
                case BarValueType.Close:
                    return GetCloseValuesForRange(startIndex, count, forward);
                case BarValueType.High:
                    return GetHighValuesForRange(startIndex, count, forward);
                case BarValueType.Low:
                    return GetLowValuesForRange(startIndex, count, forward);
                case BarValueType.Open:
                    return GetOpenValuesForRange(startIndex, count, forward);
                case BarValueType.Volume:
                    // Volumes are widened to double so every value type shares the same return
                    // type.
                    return GetVolumeValuesForRange(startIndex, count, forward).Select(x => (double)x).ToArray();
                default:
                    // A value type that is not handled gives an empty collection, never null.
                    return new double[] { };
            }
        }


        /// <summary>
        /// Gets the open values for the range
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="count"></param>
        /// <param name="forward">whether the values between the index and the distance are calculated in forward order (index, index + 1, index + ... + distance)</param>
        public ICollection<double> GetOpenValuesForRange(int startIndex, int count, bool forward = false)
        {
            return GetValuesForRange(startIndex, count, forward, GetOpenForValidBarIndex);
        }

        /// <summary>
        /// Gets the low values for the range
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="count"></param>
        /// <param name="forward">whether the values between the index and the distance are calculated in forward order (index, index + 1, index + ... + distance)</param>
        public ICollection<double> GetLowValuesForRange(int startIndex, int count, bool forward = false)
        {
            return GetValuesForRange(startIndex, count, forward, GetLowForValidBarIndex);
        }

        /// <summary>
        /// Gets the high values for the range
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="count"></param>
        /// <param name="forward">whether the values between the index and the distance are calculated in forward order (index, index + 1, index + ... + distance)</param>
        public ICollection<double> GetHighValuesForRange(int startIndex, int count, bool forward = false)
        {
            return GetValuesForRange(startIndex, count, forward, GetHighForValidBarIndex);
        }

        /// <summary>
        /// Gets the close values for the range
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="count"></param>
        /// <param name="forward">whether the values between the index and the distance are calculated in forward order (index, index + 1, index + ... + distance)</param>
        public ICollection<double> GetCloseValuesForRange(int startIndex, int count, bool forward = false)
        {
            return GetValuesForRange(startIndex, count, forward, GetCloseForValidBarIndex);
        }

        /// <summary>
        /// Gets the volume values for the range
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="count"></param>
        /// <param name="forward">whether the values between the index and the distance are calculated in forward order (index, index + 1, index + ... + distance)</param>
        public ICollection<long> GetVolumeValuesForRange(int startIndex, int count, bool forward = false)
        {
            return GetValuesForRange(startIndex, count, forward, GetVolumeForValidBarIndex);
        }

        /// <summary>
        /// Gets the bid values for the range
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="count"></param>
        /// <param name="forward">whether the values between the index and the distance are calculated in forward order (index, index + 1, index + ... + distance)</param>
        public ICollection<double> GetBidValuesForRange(int startIndex, int count, bool forward = false)
        {
            return GetValuesForRange(startIndex, count, forward, GetBidForValidBarIndex);
        }

        /// <summary>
        /// Gets the ask values for the range
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="count"></param>
        /// <param name="forward">whether the values between the index and the distance are calculated in forward order (index, index + 1, index + ... + distance)</param>
        public ICollection<double> GetAskValuesForRange(int startIndex, int count, bool forward = false)
        {
            return GetValuesForRange(startIndex, count, forward, GetAskForValidBarIndex);
        }

        /// <summary>
        /// Calculates the minimum low and highest high for the bars range from the first index to the last
        /// </summary>
        /// <param name="from">The barIndex to calculate from</param>
        /// <param name="to">Until this bar index</param>
        /// <param name="low">Out the low</param>
        /// <param name="high">Out the high</param>
        public void GetLowHighOfBarsRange(int from, int to, out double low, out double high)
        {
            // Both ends go through GetIndex, so negative arguments are relative to the reference
            // bar, just like the single-bar getters.
            int fromBarIdx = GetIndex(from);
            int toBarIdx = GetIndex(to);

            // Reverse if required
            if (fromBarIdx > toBarIdx)
                VariousUtil.Swap(ref fromBarIdx, ref toBarIdx);

            // backtest period not in data
            if (!IsValidBarIndex(fromBarIdx))
            {
                // If either end is out of range, both outputs are 0 and the range is not clipped
                // to the loaded bars.
                low = 0;
                high = 0;

                return;
            }
            if (!IsValidBarIndex(toBarIdx))
            {
                low = 0;
                high = 0;

                return;
            }

            // Get lowest and highest
            high = Enumerable.Range(fromBarIdx, toBarIdx - fromBarIdx + 1).Select(x => GetHighForValidBarIndex(x)).Max();
            // This reads every bar in the span, including bars where IsSet is false.
            low = Enumerable.Range(fromBarIdx, toBarIdx - fromBarIdx + 1).Select(x => GetLowForValidBarIndex(x)).Min();
        }

        /// <summary>
        /// Gets the bar type for the close and open of the bar at the given index
        /// </summary>
        /// <param name="index"></param>
        public BarType GetBarType(int? index = null)
        {
            var open = GetOpen(index);
            var close = GetClose(index);

            // The equality check is tick-size aware and runs first, so nearly equal prices count
            // as Doji. An unloaded bar has open and close both 0, so it also reports Doji.
            if (Engine.InstrumentPrice.EqualPrices(open, close))
                return BarType.Doji;

            if (close > open)
                return BarType.Long;

            if (close < open)
                return BarType.Short;

            // Reached only if neither comparison holds, for example when a value is NaN.
            return BarType.Unknown;
        }

        /// <summary>
        /// Gets the bar index which from/to envelops the time given
        /// </summary>
        /// <param name="time"></param>
        public int GetBarIndexFromTime(DateTime time)
        {
            return Bars.GetBar(time);
        }

        /// <summary>
        /// Gets the index of the first bar in the range that reached the price
        /// </summary>
        /// <param name="price"></param>
        /// <param name="startBarIndex">start bar index to search from</param>
        /// <param name="endBarIndex">end bar index to search until</param>
        /// <param name="checkGaps">whether to check if the price was reached by a gap some where between the other bars</param>
        public int GetFirstPriceHitInRange(double price, int startBarIndex, int endBarIndex = -1, bool checkGaps = false)
        {
            // A non-positive price is rejected because the per-bar getters return 0 for missing
            // data, and searching for 0 could match that.
            if (price <= 0)
                return -1;

            // Unlike the other methods, the start index here is absolute. Negative values are
            // rejected, not resolved relative to the current bar.
            if (startBarIndex < 0)
                return -1;

            // Any negative end means search up to the last loaded bar.
            if (endBarIndex < 0)
                endBarIndex = LastBarIndex;

            for (int i = startBarIndex; i <= endBarIndex; i++)
            {
                // IsSet applies GetIndex, which leaves non-negative i unchanged, so this only
                // skips indices with no loaded data point.
                if (!IsSet(i))
                    continue;

                // Check within the bars borders
                if (!checkGaps)
                {
                    if (GetLowForValidBarIndex(i) <= price && price <= GetHighForValidBarIndex(i))
                        return i;

                    continue;
                }

                // Or in a gap between the bars
                if (i <= startBarIndex)
                    continue;

                // The span runs from the lower low to the higher high of two neighbouring bars, so
                // it also covers a price that was jumped over between them. Example: bar i-1
                // covers 10 to 12 and bar i covers 15 to 17; the span is 10 to 17, which matches
                // 13.
                double lowGap = Math.Min(GetLowForValidBarIndex(i), GetLowForValidBarIndex(i - 1));
                double highGap = Math.Max(GetHighForValidBarIndex(i), GetHighForValidBarIndex(i - 1));

                if (lowGap <= price && price <= highGap)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Determines whether the barIndex is valid for a data point
        /// </summary>
        /// <param name="barIndex"></param>
        private bool IsValidBarIndex(int barIndex)
        {
            // This checks the index bounds only. IsSet also confirms that a data point exists
            // there.
            return barIndex >= 0 && barIndex < Count;
        }

        /// <summary>
        /// Gets range of the value at index for the given value type
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="count"></param>
        /// <param name="forward">whether the values between the index and the distance are calculated in forward order (index, index + 1, index + ... + distance)</param>
        /// <param name="getterFunc">the getter to get the value given barIndex</param>
        private ICollection<T> GetValuesForRange<T>(int startIndex, int count, bool forward, Func<int, T> getterFunc)
        {
            if (getterFunc is null)
                return new T[] { };

            var startBarIndex = GetIndex(startIndex);

            if (!IsValidBarIndex(startBarIndex))
                return new T[] { };

            // In backward mode the window ends at the start bar and reaches up to count bars back,
            // cut at 0. Example: start 5 with count 3 gives bars 3 to 5, and start 1 with count 3
            // gives bars 0 to 1.
            var fromIndex = forward ? startBarIndex : Math.Max(0, startBarIndex - count + 1);
            var toIndex = forward
                ? Math.Min(LastBarIndex, startBarIndex + count - 1)
                : startBarIndex;

            // A count of 0 or less makes fromIndex greater than toIndex, which gives an empty
            // result.
            if (fromIndex > toIndex || !IsValidBarIndex(fromIndex) || !IsValidBarIndex(toIndex))
                return new T[] { };

            List<T> values = new List<T>(toIndex - fromIndex + 1);

            for (int barIndex = fromIndex; barIndex <= toIndex; barIndex++)
            {
                // Bars without a data point are left out rather than filled with zeros. Because of
                // this, a result's positions do not map one-to-one onto bar indices.
                if (!IsSet(barIndex))
                    continue;

                values.Add(getterFunc.Invoke(barIndex));
            }

            return values.ToArray();
        }
        #endregion
    }
}
