namespace EVDELIX.Common
{
    using System;

    /// <summary>
    /// Immutable data handed to Tick subscribers, built once per tick.
    /// </summary>
    internal class OneSecondTimerEventArgs
    {
        /// <summary>
        /// The ticked time.
        /// </summary>
        public DateTime Time { get; private set; }

        /// <summary>
        /// True when the tick came after missed seconds.
        /// </summary>
        public bool DataBreak { get; private set; }

        /// <summary>
        /// Whether live market data was connected at the moment the tick was raised.
        /// </summary>
        public bool DataConnected { get; private set; }

        public string TimerId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OneSecondTimerEventArgs"/> class.
        /// </summary>
        public OneSecondTimerEventArgs(DateTime time, bool dataBreak, bool connected, string timerId = "")
        {
            this.Time = time;
            this.DataBreak = dataBreak;
            this.DataConnected = connected;
            this.TimerId = timerId;
        }
    }
}
