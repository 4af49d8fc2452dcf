using System;
using System.Collections.Generic;
using System.Linq;
using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Common.Profile;
using EVDELIX.Indicator.OrderFlowMarkers.Core;

namespace EVDELIX.Indicator.OrderFlowMarkers.Classes
{
    /// <summary>
    /// Handles the tracking of trades, and builds bars (presenting them in real-time or delayed)
    /// </summary>
    internal class TradesBar : BasicObjectBase
    {

        /// <summary>
        /// Returns trades for prices that were traded on the ask, for the given time period 
        /// </summary>
        public SortedPricesList<RowTrades> RowAskTrades
        {
            get
            {
                return _rowAskTrades;
            }
        }
        private SortedPricesList<RowTrades> _rowAskTrades;

        /// <summary>
        /// Returns trades for prices that were traded on the bid, for the given time period 
        /// </summary>
        public SortedPricesList<RowTrades> RowBidTrades
        {
            get
            {
                return _rowBidTrades;
            }
        }
        private SortedPricesList<RowTrades> _rowBidTrades;

        /// <summary>
        /// Trade rows being displayed in this bar, ordered by when the row was created, useful for targeting removal/purging of rows
        /// </summary>
        public List<RowTrades> RenderingOrderTrades
        {
            get
            {
                return _renderingOrderTrades;
            }
        }
        private List<RowTrades> _renderingOrderTrades;

        /// <summary>
        /// Contains a reference to session values, which will also determine the scaling for the volume
        /// </summary>
        public MarkersSessionValues SessionValues
        {
            get
            {
                return _sessionValues;
            }
            private set
            {
                _sessionValues = value;
            }
        }
        private MarkersSessionValues _sessionValues;

        /// <summary>
        /// Index of the source bar
        /// </summary>
        public int BarIndex
        {
            get
            {
                return _barIndex;
            }
            private set
            {
                _barIndex = value;
            }
        }
        private int _barIndex;

        /// <summary>
        /// The highest trade, these can be different from the session stats
        /// </summary>
        public long MaxTradeVolumeInBar
        {
            get
            {
                return _MaxTradeVolumeInBar;
            }
            set
            {
                _MaxTradeVolumeInBar = value;
            }
        }
        private long _MaxTradeVolumeInBar;
        /// <summary>
        /// The time of the first tick in this bar
        /// </summary>
        public DateTime Time
        {
            get
            {
                return _time;
            }
            private set
            {
                _time = value;
            }
        }
        private DateTime _time;

        #region Public methods

        public void ProcessTick(Tick tick, long lowFilter, long highFilter)
        {
            BidAsk traded = BidAsk.None;
            RowTrades row;

            // The bar maximum is taken before the size filter, so a trade smaller than lowFilter
            // still counts here even though it gets no row.
            this.MaxTradeVolumeInBar = Math.Max(this.MaxTradeVolumeInBar, tick.Volume);

            // Find whether we traded the bid or the ask
            if (tick.Volume >= lowFilter)
            {
                if (tick.TickPlacement.IsAsk())
                {
                    traded = BidAsk.Ask;
                }
                else if (tick.TickPlacement.IsBid())
                {
                    traded = BidAsk.Bid;
                }
                else
                {
                    // A trade that is neither on the bid nor on the ask is dropped once it passes
                    // the size filter, so it never gets a row.
                    return;
                }
            }
            else
            {
                // Trades below lowFilter are only counted toward the bar maximum; highFilter is
                // not used by this method.
                return;
            }

            // Find and update the row trade in the rowTrades, or add a new entry if no trade exists
            switch (traded)
            {
                case BidAsk.Ask:
                    // The indexer is expected to return null for a price with no row yet, which is
                    // what the null check below relies on.
                    row = RowAskTrades[tick.Price];
                    break;
                case BidAsk.Bid:
                    row = RowBidTrades[tick.Price];
                    break;
                default:
                    row = null;
                    break;
            }

            // A new row is added both to its side's price list and to the end of the rendering
            // order, so both collections hold the same rows.
            if (row == null)
            {
                row = new RowTrades(tick);

                switch (traded)
                {
                    case BidAsk.Ask:
                        RowAskTrades.Add(tick.Price, row);
                        break;
                    case BidAsk.Bid:
                        RowBidTrades.Add(tick.Price, row);
                        break;
                }

                // New rows go to the end, so the list stays ordered oldest to newest and removals
                // can start from the front.
                _renderingOrderTrades.Add(row);
            }
            else
            {
                // This row is being updated now, means that it will need to be re-rendered
                // thus we move it to the end of the _renderingOrderTrades so that it will be rendered now
                if (tick.Volume > row.MaxTradeVolume)
                {
                    
                    // Remove and Add keep a single copy of the row in the list, and each call
                    // scans the list, so the cost grows with the number of rows.
                    _renderingOrderTrades.Remove(row);
                    _renderingOrderTrades.Add(row);
                    
                }

                // The comparison above runs before AddTrade, because AddTrade can raise
                // row.MaxTradeVolume.
                row.AddTrade(tick.Volume);
            }
        }
        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// This is disposing anything that uses unmanaged resources
        /// it needs to be called
        /// </summary>
        internal override void Free()
        {
            // The price lists and rows are freed before the fields are cleared, and the object is
            // not usable after this call.
            Disposer.FreeObject(_rowAskTrades, null);
            Disposer.FreeObject(_rowBidTrades, null);
            Disposer.FreeCollection(_renderingOrderTrades, null);
            _rowAskTrades = null;
            _rowBidTrades = null;
            _renderingOrderTrades = null;
            this.SessionValues = null;
            base.Free();
        }
        #endregion
        /// <summary>
        /// Bar object containing trade information per tick
        /// </summary>
        /// <param name="engine">Engine whose instrument keys the price lists and whose current session values the bar takes</param>
        /// <param name="tick">First tick of the bar</param>
        public TradesBar(OrderFlowMarkersEngine engine, Tick tick)
        {
            this._rowAskTrades = new SortedPricesList<RowTrades>(engine);
            this._rowBidTrades = new SortedPricesList<RowTrades>(engine);
            this._renderingOrderTrades = new List<RowTrades>();
            this._sessionValues = engine.CurrentSessionValues;
            this._barIndex = tick.BarIndex;
            this._time = tick.Time;
        }
    }
}
