/*
 * Event data for a PivotFibo, recording its direction, Fibo and calculated flag at construction.
 */
using System;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using EVDELIX.Common;
using EVDELIX.Indicator.PriceAction.Classes;

namespace EVDELIX.Indicator.PriceAction.Events
{
    internal class PivotFiboEventArgs : TimeStampedEventArgs
    {
        public PivotFibo Source { get; private set; }
        public Direction Direction { get; private set; }
        public FiboIbCore Fibo { get; private set; }
        public Boolean Calculated { get; private set; }

        public PivotFiboEventArgs(PivotFibo fibo)
        {
            Source = fibo;
            Direction = fibo.Direction;
            Fibo = fibo.Fibo;
            // Calculated is a bool copy, so it keeps the value from when the args were built.
            Calculated = fibo.Calculated;
        }

    }
}
