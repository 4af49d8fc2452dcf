/*
 * Holds one trade's bid/ask side, time, price, volume and historical flag, with every property
 * assigned only by the constructor.
 */
using System;

namespace EVDELIX.Common.Data
{
    internal class Trade
    {
        public BidAsk Type { get; private set; }

        public DateTime Time { get; private set; }

        public double Price { get; private set; }

        public long Volume { get; private set; }

        public bool Historical { get; private set; }

        /// <summary>
        /// When historical is omitted it defaults to false; all other arguments are stored exactly
        /// as passed, without range checks.
        /// </summary>
        public Trade(BidAsk type, DateTime time, double price, long volume, bool historical = false)
        {
            Time = time;
            Price = price;
            Type = type;

            Volume = volume;

            Historical = historical;
        }
    }
}
