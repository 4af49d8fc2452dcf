/*
 * Event data for a pivot whose type and price are read once when built; Price, being a double,
 * keeps its value if the pivot later moves.
 */
using System;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using EVDELIX.Common;
using EVDELIX.Indicator.PriceAction.Classes;

namespace EVDELIX.Indicator.PriceAction.Events
{
    internal class PivotEventArgs : TimeStampedEventArgs
    {
        public Pivot Source { get; private set; }
        public PivotType Type { get; private set; }
        public double Price { get; private set; }

        public PivotEventArgs(Pivot pivot)
        {
            Source = pivot;
            Type = pivot.Type;
            Price = pivot.Price;
        }
    }
}
