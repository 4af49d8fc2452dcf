/*
 * Holds state for absorption patterns: a pair of imbalance flags per row, and a zone anchored at a
 * price with confirm and remove levels derived from it in ticks. The constructor snaps the input
 * price to the instrument's tick grid and offsets both levels from that snapped tick. Free
 * releases the three price pairs before base cleanup.
 */
using System;
using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Drawing;
using EVDELIX.Indicator.OrderFlowChart.Classes;
using EVDELIX.Indicator.OrderFlowChart.Core;
using EVDELIX.Indicator.OrderFlowChart.Render;
using NinjaTrader.Data;

namespace EVDELIX.Indicator.OrderFlowChart.Patterns.Absorbtion
{
    class ImbalanceRow : BasicObjectBase
    {
        public bool AskImbalance { get; set; }
        public bool BidImbalance { get; set; }
    }
    class TradesAbsorbtion : BasicObjectBase
    {
        public PriceTickPair Price { get; set; }
        public PriceTickPair ConfirmPrice { get; private set; }
        public PriceTickPair RemovePrice { get; private set; }
        public bool Confirmed { get; set; }
        public BidAsk Type { get; set; }
        public int TickSpread { get; private set; }

        /// <summary>
        /// An ask zone confirms TickSpread ticks below its price and goes TickSpread ticks above
        /// it; a bid zone the other way round.
        /// </summary>
        public TradesAbsorbtion(OrderFlowChartEngine engine, double price, BidAsk type, int tickSpread)
        {
            Type = type;
            TickSpread = tickSpread;
            Price = engine.InstrumentPrice.ToPriceTickPair(price);
            // side is +1 for Ask and -1 for any other type. For example, Price.Tick 100 with
            // tickSpread 3 gives an Ask zone ConfirmPrice tick 97 and RemovePrice tick 103, while
            // a Bid zone gets 103 and 97.
            int side = type == BidAsk.Ask ? 1 : -1;
            ConfirmPrice = engine.InstrumentPrice.ToPriceTickPair(Price.Tick - side * tickSpread);
            RemovePrice = engine.InstrumentPrice.ToPriceTickPair(Price.Tick + side * tickSpread);
        }
        internal override void Free()
        {
            Disposer.FreeObject(Price);
            Disposer.FreeObject(ConfirmPrice);
            Disposer.FreeObject(RemovePrice);
            ConfirmPrice = null;
            RemovePrice = null;
            base.Free();
        }
    }

}
