/*
 * Event data for a GapFibo, recording its type, Fibo, closed flag, low, high and close, plus its
 * gap's edges, at construction instead of reading them later.
 */
using System;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using EVDELIX.Common;
using EVDELIX.Indicator.PriceAction.Classes;

namespace EVDELIX.Indicator.PriceAction.Events
{
    internal class GapFiboEventArgs : TimeStampedEventArgs
    {
        public GapFibo Source { get; private set; }
        public Direction Type { get; private set; }
        public FiboIbCore Fibo { get; private set; }
        public Boolean Closed { get; private set; }

        // These duplicate some of the information in Gap. 
        // Added in case the gap changed after the event initiated prior processing.
        public double Low { get; private set; }
        public double High { get; private set; }
        public double LowEdge { get; private set; }
        public double HighEdge { get; private set; }
        public double Close { get; private set; }

        /// <summary>
        /// Reads fibo.Gap as well, so both fibo and its Gap must be non-null or construction
        /// throws.
        /// </summary>
        public GapFiboEventArgs(GapFibo fibo)
        {
            Source = fibo;
            Type = fibo.Type;
            Fibo = fibo.Fibo;
            Closed = fibo.Closed;
            Low = fibo.Low;
            High = fibo.High;
            // Edges come from the nested Gap, while Low, High and Close come from the fibo itself.
            LowEdge = fibo.Gap.LowEdge;
            HighEdge = fibo.Gap.HighEdge;
            Close = fibo.Close;
        }
    }
}
