/*
 * Event data holding a set of pivots for a close event; the array is kept as passed, so later
 * changes to it by the caller show through.
 */
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using EVDELIX.Common;
using EVDELIX.Indicator.PriceAction.Classes;

namespace EVDELIX.Indicator.PriceAction.Events
{
    internal class PivotsCloseEventArgs : TimeStampedEventArgs
    {
        public Pivot[] Pivots { get; private set; }

        public PivotsCloseEventArgs(Pivot[] pivots) { Pivots = pivots; }
    }
}
