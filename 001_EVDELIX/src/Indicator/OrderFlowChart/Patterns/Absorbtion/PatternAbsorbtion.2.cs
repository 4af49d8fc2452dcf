using System;
using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Drawing;
using EVDELIX.Indicator.OrderFlowChart.Classes;
using EVDELIX.Indicator.OrderFlowChart.Render;
using NinjaTrader.Data;

namespace EVDELIX.Indicator.OrderFlowChart.Patterns.Absorbtion
{
    /// <summary>
    /// Marks which side of a row shows an imbalance; both may be set.
    /// </summary>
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
        /// Releases the three price pairs and clears the two with private setters; Price is left to
        /// the base or caller.
        /// </summary>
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
