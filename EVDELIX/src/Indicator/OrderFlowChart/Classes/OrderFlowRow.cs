/*
 * One price level inside an order-flow bar: it keeps the tick, its price converted through the
 * parent bar's engine, and running ask and bid volumes, with delta and total computed on each
 * read. The constructor records the first volume through AddVolume, and later volume at the same
 * tick goes through AddVolume again.
 */
namespace EVDELIX.Indicator.OrderFlowChart.Classes
{
    using EVDELIX.Common;
    using EVDELIX.Common.Data;

    internal class OrderFlowRow : LoggableObjectBase
    {
        public OrderFlowBar Parent { get; private set; }

        public double Price { get; private set; }

        public int Tick { get; private set; }

        public long AskVolume { get; set; }

        public long BidVolume { get; set; }

        /// <summary>
        /// For example, ask 120 and bid 80 give a delta of 40 and a volume of 200.
        /// </summary>
        public long Delta => AskVolume - BidVolume;

        public long Volume => AskVolume + BidVolume;

        public OrderFlowRow(OrderFlowBar parent, int tick, TickPlacement tickPlacement, long volume)
        {
            Parent = parent;
            Tick = tick;
            Price = parent.Engine.InstrumentPrice.ToPrice(tick);
            AddVolume(tickPlacement, volume);
        }

        internal override void Free()
        {
            Parent = null;

            base.Free();
        }

        /// <summary>
        /// The two checks are independent, so a placement that is both ask and bid adds to both
        /// totals, and one that is neither changes nothing.
        /// </summary>
        public void AddVolume(TickPlacement tickPlacement, long volume)
        {
            if (tickPlacement.IsAsk())
            {
                AskVolume += volume;
            }

            if (tickPlacement.IsBid())
            {
                BidVolume += volume;
            }
        }
    }
}
