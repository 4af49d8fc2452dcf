/*
 * Builds one order-flow bar from a stream of ticks. Each tick adds to a per-price row and to bar
 * totals: ask/bid volume, delta extremes, same-side momentum runs, high/low and the
 * point-of-control rows. It also raises the maxima kept in the shared session values and in the
 * engine. `Distribute` is the single entry point and does all of this under the `Sync` lock. The
 * order inside it is: update the row and totals, trace the POCs, run the patterns (non-temporary
 * ticks only), then compare the row with its neighbours for imbalances, raising alerts when an
 * imbalance first appears in real time. After `Free`, `rows` is null and `Distribute` returns
 * without doing anything.
 */
#region Using Declarations

using EVDELIX.Common;
using EVDELIX.Common.Condition;
using EVDELIX.Common.Data;
using EVDELIX.Common.Profile;
using EVDELIX.Core;
using EVDELIX.Indicator.OrderFlowChart.Core;
using EVDELIX.Indicator.OrderFlowChart.Patterns;
using EVDELIX.Indicator.OrderFlowChart.Patterns.Absorbtion;
using EVDELIX.Util.Extensions;
using System;
using System.Collections.Generic;
using System.Windows.Media;

#endregion

namespace EVDELIX.Indicator.OrderFlowChart.Classes
{
    internal class OrderFlowBar : ObjectBase, IBarProfile, IDistributable
    {
        #region Properties

        /// <summary>
        /// `Distribute` holds this lock for its whole update, and `Sync` exposes the same object to
        /// other internal code.
        /// </summary>
        private readonly object sync = new object();

        internal object Sync
        {
            get { return sync; }
        }

        private SortedPricesList<OrderFlowRow> rows;

        public OrderFlowChartEngine Engine { get; private set; }
        public OrderFlowSessionValues SessionValues { get; private set; }
        public int BarIndex { get; private set; } // The index in the original bar series.
        
        public SortedPricesList<OrderFlowRow> Rows
        {
            get { return rows; }
        }

        private List<IOrderFlowPattern> patterns = new List<IOrderFlowPattern>();

        /// <summary>
        /// One `ImbalanceRow` per price tick holding the current ask/bid imbalance flags, so an
        /// alert fires only when a flag changes from false to true.
        /// </summary>
        private SortedPricesList<ImbalanceRow> imbalanceRows;

        /// <summary>
        /// Holds every row tied at the highest row volume, so a bar can have more than one POC.
        /// </summary>
        private List<OrderFlowRow> pocs = new List<OrderFlowRow>();
        public List<OrderFlowRow> POCs { get { return pocs; } }

        private double high;
        public double High
        {
            get { return high; }
        }

        private double low;
        public double Low
        {
            get { return low; }
        }

        private long pocVolume;
        public long POCVolume
        {
            get { return pocVolume; }
        }

        /// <summary>
        /// The POC volume as last recorded by `TracePOCs`; a row reaching or passing it joins or
        /// replaces the POC list.
        /// </summary>
        private long lastPOCVolume;

        private long askVolume;
        public long AskVolume
        {
            get { return askVolume; }
        }

        private long bidVolume;
        public long BidVolume
        {
            get { return bidVolume; }
        }

        public long Delta
        {
            get { return askVolume - bidVolume; }
        }

        /// <summary>
        /// `minDelta` and `maxDelta` start at 0, so `MinDelta` is never above 0 and `MaxDelta`
        /// never below 0. Example: ask 5 then bid 8 gives Delta 5 then -3, so min -3 and max 5.
        /// </summary>
        private long minDelta;
        public long MinDelta
        {
            get
            {
                return minDelta;
            }
        }

        private long maxDelta;
        public long MaxDelta
        {
            get
            {
                return maxDelta;
            }
        }

        private long bidMomentum;
        public long BidMomentum
        {
            get { return bidMomentum; }
        }

        private long askMomentum;
        public long AskMomentum
        {
            get { return askMomentum; }
        }

        public long Volume
        {
            get { return askVolume + bidVolume; }
        }

        private long barSessionVolume;
        public long BarSessionVolume
        {
            get { return barSessionVolume; }
        }

        /// <summary>
        /// `CumulativeDelta` adds this bar's running `Delta` to `sessionDelta`.
        /// </summary>
        private long sessionDelta;
        public long CumulativeDelta
        {
            get { return sessionDelta + Delta; }
        }

        #endregion

        /// <summary>
        /// Volume of the current unbroken run of same-side ticks; `bidMomentum` and `askMomentum`
        /// keep the largest run seen on each side.
        /// </summary>
        private long currentMomentum;

        private bool lastIsBid;
        public List<IOrderFlowPattern> Patterns { get { return patterns; } }

        public OrderFlowBar(OrderFlowChartEngine engine, int barIndex)
        {
            Engine = engine;
            BarIndex = barIndex;
            SessionValues = engine.CurrentSessionValues;
            rows = new SortedPricesList<OrderFlowRow>(engine);
            imbalanceRows = new SortedPricesList<ImbalanceRow>(engine);
            // Start at the opposite extremes so the first tick sets both `High` and `Low`.
            high = double.MinValue;
            low = double.MaxValue;
            // Fills `patterns` with one instance of each registered pattern; `Distribute` and
            // `Recalculate` run them against rows of this bar.
            PatternFactory.CreateAllRegisteredPatterns(patterns, engine);
        }

        #region Public methods

        /// <summary>
        /// Releases rows and patterns and drops the engine and session references. The nulls make
        /// `Distribute` return early and `TracePOCs` skip.
        /// </summary>
        internal override void Free()
        {
            Disposer.FreeObject(rows);

            Disposer.FreeCollection(patterns);

            if (pocs != null)
            {
                pocs.Clear();
            }

            SessionValues = null;

            Engine = null;

            rows = null;

            patterns = null;
            pocs = null;

            base.Free();
        }
        
        /// <summary>
        /// Empties only the rows and the POC list; the volume totals, deltas, momentum, high/low
        /// and imbalance flags keep their values.
        /// </summary>
        public void Clear()
        {
            rows.Clear();

            pocs.Clear();
        }

        /// <summary>
        /// Reruns every pattern over every row, one pattern at a time across all rows.
        /// </summary>
        public void Recalculate()
        {
            foreach (var pattern in patterns)
            {
                foreach (var row in Rows)
                {
                    pattern.Calculate(this, row);
                }
            }
        }

        // The methods used to distribute the ticks.
        public void Distribute(Tick tick)
        {
            // Set to null by `Free`, so ticks arriving after release are ignored.
            if (rows == null)
            {
                return;
            }

            OrderFlowRow row = null;

            lock (Sync)
            {
                // A price seen for the first time gets a new row seeded with this tick's volume;
                // otherwise the volume is added to the existing row.
                rows.TryGetValue(tick.Price, out row);

                if (row == null)
                {
                    row = new OrderFlowRow(this, Engine.InstrumentPrice.ToTicks(tick.Price), tick.TickPlacement, tick.Volume);
                    rows.Add(tick.Price, row);
                }
                else
                {
                    row.AddVolume(tick.TickPlacement, tick.Volume);
                }
                // A placement may count as ask, as bid or as neither (Unknown), so each side is
                // checked on its own.
                if (tick.TickPlacement.IsAsk())
                {
                    askVolume += tick.Volume;
                }
                if (tick.TickPlacement.IsBid())
                {
                    bidVolume += tick.Volume;
                }
                // Checked after every tick so the extremes capture intrabar swings of delta, not
                // just its final value.
                minDelta = Math.Min(minDelta, Delta);
                maxDelta = Math.Max(maxDelta, Delta);
                // A side flip restarts the run, while an Unknown tick extends it without updating
                // either maximum. Because `lastIsBid` then becomes false, a following bid tick
                // restarts the run. Example: ask 3, ask 4 gives `askMomentum` 7; then bid 2
                // restarts the run at 2.
                if (tick.TickPlacement != TickPlacement.Unknown && 
                    tick.TickPlacement.IsBid() != lastIsBid)
                    currentMomentum = 0;
                currentMomentum += tick.Volume;
                if (tick.TickPlacement.IsBid())
                    bidMomentum = Math.Max(bidMomentum, currentMomentum);
                else if (tick.TickPlacement.IsAsk())
                    askMomentum = Math.Max(askMomentum, currentMomentum);
                lastIsBid = tick.TickPlacement.IsBid();
                // Must be updated before `TracePOCs`, which copies `pocVolume` into
                // `lastPOCVolume`.
                pocVolume = Math.Max(pocVolume, row.Volume);

                barSessionVolume += tick.Volume;

                // Session maxima only ever grow. `CumulativeDelta` is overwritten with this bar's
                // value, not summed.
                if (SessionValues != null)
                {
                    SessionValues.MaxPOCVolume = Math.Max(SessionValues.MaxPOCVolume, POCVolume);
                    SessionValues.MaxBarVolume = Math.Max(SessionValues.MaxBarVolume, Volume);
                    SessionValues.MaxAskVolume = Math.Max(SessionValues.MaxAskVolume, AskVolume);
                    SessionValues.MaxBidVolume = Math.Max(SessionValues.MaxBidVolume, BidVolume);
                    SessionValues.MaxBidMomentum = Math.Max(SessionValues.MaxBidMomentum, BidMomentum);
                    SessionValues.MaxAskMomentum = Math.Max(SessionValues.MaxAskMomentum, AskMomentum);
                    SessionValues.CumulativeVolume += tick.Volume;
                    SessionValues.CumulativeDelta = sessionDelta + Delta;

                    SessionValues.VolumeProfile.Distribute(tick);
                }

                TracePOCs(row);

                // Engine-wide maxima across all bars: the largest single-side row volume and the
                // largest total row volume.
                Engine.MaxReachedValue = Math.Max(Engine.MaxReachedValue, row.AskVolume);
                Engine.MaxReachedValue = Math.Max(Engine.MaxReachedValue, row.BidVolume);
                Engine.MaxRowVolume = Math.Max(Engine.MaxRowVolume, row.Volume);

                high = Math.Max(high, tick.Price);
                low = Math.Min(low, tick.Price);

                // Temporary ticks still update every volume statistic but do not drive the
                // patterns.
                if (!tick.IsTemporary)
                {
                    foreach (var pattern in patterns)
                    {
                        pattern.Calculate(this, row);
                    }
                }

                // Runs last so the neighbour comparison sees the row's updated volumes.
                CheckImbalanceForAlert(row);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Example: row A reaches 10 against a last POC of 0, so the list becomes [A] and
        /// `lastPOCVolume` becomes 10. Row B then reaches 10 and is appended. If B later reaches
        /// 12, the list becomes [B]. `AddUnique` keeps a row from being listed twice when it ties
        /// again.
        /// </summary>
        private void TracePOCs(OrderFlowRow currentRow)
        {
            if (pocs == null)
                return;

            if (currentRow == null)
                return;

            if (currentRow.Volume > lastPOCVolume)
            {
                pocs.Clear();
                pocs.AddUnique(currentRow);

                lastPOCVolume = pocVolume;
            }
            else
            {
                if (currentRow.Volume == lastPOCVolume)
                    pocs.AddUnique(currentRow);
            }
        }
        #endregion

        #region Imbalances detection methods
        /// <summary>
        /// A tick changes the processed row's relation to both neighbours, so four pairs are
        /// checked. The processed ask is compared with the bid below it, and that lower row's bid
        /// with the processed ask. The processed bid is compared with the ask above it, and that
        /// upper row's ask with the processed bid.
        /// </summary>
        private void CheckImbalanceForAlert(OrderFlowRow processedRow)
        {
            var orderFlowClass = this;

            OrderFlowRow rowAbove = null;
            OrderFlowRow rowBelow = null;

            if (processedRow == null)
            {
                return;
            }

            if (imbalanceRows == null)
            {
                return;
            }

            if (orderFlowClass.Rows == null)
            {
                return;
            }

            // Add the tick to the collection of sorted ticks.
            if (!imbalanceRows.ContainsKey(processedRow.Tick))
            {
                // Creates the flag entry that the imbalance checks below read and write for the
                // processed row's tick.
                imbalanceRows.Add(processedRow.Tick, new ImbalanceRow());
            }

            // Get the row below the current
            if (processedRow.Tick > orderFlowClass.Rows.LowestKey)
            {
                // A row below is only looked up when this tick is above the lowest price in the
                // bar; otherwise `rowBelow` stays null and the ask check clears the flag.
                rowBelow = orderFlowClass.Rows[processedRow.Tick - 1];
            }

            CheckForAskImbalance(processedRow, rowBelow);

            if (rowBelow != null)
                CheckForBidImbalance(rowBelow, processedRow);

            // Get the row above the current
            if (processedRow.Tick < orderFlowClass.Rows.HighestKey)
            {
                // Likewise, the row above is only looked up when this tick is below the bar's
                // highest price.
                rowAbove = orderFlowClass.Rows[processedRow.Tick + 1];
            }

            CheckForBidImbalance(processedRow, rowAbove);

            if (rowAbove != null)
                CheckForAskImbalance(rowAbove, processedRow);
        }

        /// <summary>
        /// Ask imbalance: the ask volume at this price must reach `ImbalanceRatio` times the bid
        /// volume one tick below and also `ImbalanceFilter`. Example: ratio 3, filter 10, bid below
        /// 5: ask 15 qualifies; ask 14 clears the flag.
        /// </summary>
        private void CheckForAskImbalance(OrderFlowRow processedRow, OrderFlowRow rowBelow)
        {
            if (processedRow == null)
            {
                return;
            }

            if (imbalanceRows == null)
            {
                return;
            }

            if (Engine == null || Engine.Source == null || Engine.Parameters == null)
            {
                return;
            }

            // Without a row below there is no imbalance.
            if (rowBelow == null)
            {
                imbalanceRows[processedRow.Tick].AskImbalance = false;
                return;
            }

            // Check the AskImbalance condition.
            if (processedRow.AskVolume < rowBelow.BidVolume * Engine.Parameters.ImbalanceRatio
                || processedRow.AskVolume < Engine.Parameters.ImbalanceFilter)
            {
                imbalanceRows[processedRow.Tick].AskImbalance = false;
                return;
            }

            // Alerts only on a false-to-true change, with ask alerts enabled and real-time data
            // flowing. Once set, the flag suppresses repeats until the condition fails and clears
            // it.
            if (!imbalanceRows[processedRow.Tick].AskImbalance
                && Engine.Parameters.AlertAskImbalance
                && Engine.Source.IsProcessingRealtimeData)
            {
                // An `AlertImbalanceFilter` of 0 lets every new imbalance alert; otherwise the ask
                // volume must reach it.
                if (Engine.Parameters.AlertImbalanceFilter == 0
                    || processedRow.AskVolume >= Engine.Parameters.AlertImbalanceFilter)
                {
                    Engine.TriggerAlert(
                        "Event_" + Engine.InternalId,
                        DateTime.Now,
                        AlertPriority.Medium,
                        "Chart Tick: " + Engine.InstrumentPrice.FormatPrice(processedRow.Price, true),
                        Engine.Parameters.AlertAskImbalanceSoundFile,
                        Brushes.PaleGreen,
                        Brushes.Black,
                        null,
                        true,
                        false,
                        "",
                        "",
                        "");
                }
            }

            imbalanceRows[processedRow.Tick].AskImbalance = true;
        }

        /// <summary>
        /// Mirror of the ask check: the bid volume at this price is compared with `ImbalanceRatio`
        /// times the ask volume one tick above, and with `ImbalanceFilter`. The same transition,
        /// alert-filter and real-time rules apply.
        /// </summary>
        private void CheckForBidImbalance(OrderFlowRow processedRow, OrderFlowRow rowAbove)
        {
            if (processedRow == null)
                return;

            if (imbalanceRows == null)
                return;

            if (Engine == null || Engine.Source == null || Engine.Parameters == null)
                return;

            // Without a row above there is no imbalance.
            if (rowAbove == null)
            {
                imbalanceRows[processedRow.Tick].BidImbalance = false;
                return;
            }

            // Check the BidImbalance condition.
            if (processedRow.BidVolume < rowAbove.AskVolume * Engine.Parameters.ImbalanceRatio
                || processedRow.BidVolume < Engine.Parameters.ImbalanceFilter)
            {
                imbalanceRows[processedRow.Tick].BidImbalance = false;
                return;
            }

            if (!imbalanceRows[processedRow.Tick].BidImbalance
                && Engine.Parameters.AlertBidImbalance
                && Engine.Source.IsProcessingRealtimeData)
            {
                if (Engine.Parameters.AlertImbalanceFilter == 0
                    || processedRow.BidVolume >= Engine.Parameters.AlertImbalanceFilter)
                {
                    Engine.TriggerAlert(
                        "Event_" + Engine.InternalId,
                        DateTime.Now,
                        AlertPriority.Medium,
                        "Chart Tick: " + Engine.InstrumentPrice.FormatPrice(processedRow.Price, true),
                        Engine.Parameters.AlertBidImbalanceSoundFile,
                        Brushes.Pink,
                        Brushes.Black,
                        null,
                        true,
                        false,
                        "",
                        "",
                        "");
                }
            }

            // Set even when no alert was raised, so a later tick at this price won't alert while
            // the imbalance persists.
            imbalanceRows[processedRow.Tick].BidImbalance = true;
        }
        #endregion
    }
}
