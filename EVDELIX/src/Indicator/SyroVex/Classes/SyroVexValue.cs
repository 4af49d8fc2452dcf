/*
 * Records the side, price and value of one order-book entry together with how long it has been
 * seen, and formats it as text. The constructor sets the end time through UpdateEndTime, so
 * Duration starts out derived from the two times given. Later calls to UpdateEndTime stretch the
 * span until IsDone is set; after that, both the end time and the duration stay fixed.
 */
using System;
using EVDELIX.Common.Data;
using EVDELIX.Common;

namespace EVDELIX.Indicator.SyroVex.Classes
{
    class SyroVexValue : BasicObjectBase
    {
        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }

        public double Price { get; private set; }

        public long Value { get; private set; }

        public BidAsk Type { get; private set; }

        public TimeSpan Duration { get; private set; }

        public bool IsDone { get; set; }

        public SyroVexValue(DateTime startTime, DateTime endTime, BidAsk type, double price, long value)
        {
            StartTime = startTime;
            Type = type;
            Price = price;
            Value = value;
            UpdateEndTime(endTime);
        }

        /// <summary>
        /// The tick's time is used as both start and end, so Duration begins at zero.
        /// </summary>
        public SyroVexValue(OrderBookTick tick) : this(tick.GetTickTime(), tick.GetTickTime(), tick.Type, tick.Price, tick.Value) { }

        public void UpdateEndTime(DateTime time)
        {
            while (true)
            {
                if (!IsDone)
                {
                    EndTime = time;

                    var diff = EndTime - StartTime;
                    // This drops fractional seconds. A span of 2.9 seconds gives 2 seconds, and a
                    // span of -0.5 seconds floors to -1 second.
                    Duration = TimeSpan.FromSeconds(Math.Floor(diff.TotalSeconds));
                }

                break;
            }
        }

        public override string ToString()
        {
            // Price is written with the invariant culture, so its decimal separator does not
            // change with the machine's culture settings.
            return string.Format("StartTime: {0}, EndTime: {1}, Type: {2}, Price: {3}, Value: {4}",
                StartTime.ToString("dd.MM.yyyy HH:mm:ss.fff"),
                EndTime.ToString("dd.MM.yyyy HH:mm:ss.fff"),
                Type,
                Price.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Value
            );
        }
    }
}
