namespace EVDELIX.Common.Data
{
    using System;

    using EVDELIX.Common.Data;

    internal class BidAskTick : ITick
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="time">The time of the tick.</param>
        /// <param name="bid">The bid value.</param>
        /// <param name="ask">The ask value.</param>
        public BidAskTick(DateTime time, double? bid, double? ask)
        {
            this.Time = time;
            this.Bid = bid;
            this.Ask = ask;
        }

        /// <summary>
        /// Gets the type of the tick.
        /// </summary>
        /// <returns>The TickType enumeration value.</returns>
        public TickType TickType
        {
            // Always reports TickType.Tick, whether or not Bid or Ask is set, so callers cannot
            // tell a bid/ask tick from a trade tick by this value alone.
            get { return TickType.Tick; }
        }

        /// <summary>
        /// Gets the date and time of the tick.
        /// </summary>
        /// <value>The time.</value>
        public DateTime Time
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the trading day of the tick.
        /// </summary>
        /// <value>The TradingDay.</value>
        public DateTime TradingDay
        {
            // The only public setter here; the constructor never sets it, so it stays
            // DateTime.MinValue until a caller assigns it.
            get;
            set;
        }

        /// <summary>
        /// Gets the bid value of the tick.
        /// </summary>
        /// <value>The Bid.</value>
        public double? Bid
        {
            // Null means no bid was supplied; it is not the same as a bid of zero.
            get;
            private set;
        }

        /// <summary>
        /// Gets the ask value of the tick.
        /// </summary>
        /// <value>The Ask.</value>
        public double? Ask
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the tick time.
        /// </summary>
        /// <returns>The tick time.</returns>
        public DateTime GetTickTime()
        {
            // Returns the same value as Time.
            return this.Time;
        }
    }
}
