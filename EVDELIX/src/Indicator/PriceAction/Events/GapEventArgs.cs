/*
 * Event data wrapping a gap, whose direction and edges are read live from it on every access
 * rather than stored.
 */
using System;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using EVDELIX.Common;
using EVDELIX.Indicator.PriceAction.Classes;

namespace EVDELIX.Indicator.PriceAction.Events
{
    internal class GapEventArgs : TimeStampedEventArgs
    {
        public Gap Gap { get; private set; }
        public Direction Type { get { return Gap.Type; } }
        public double LowEdge { get { return Gap.LowEdge; } }
        public double HighEdge { get { return Gap.HighEdge; } }

        /// <summary>
        /// Stores the gap with no null check, so the pass-through getters fail on a null gap.
        /// </summary>
        public GapEventArgs(Gap gap) { Gap = gap; }
    }
}
