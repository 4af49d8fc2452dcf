using System;
using EVDELIX.Core;

namespace EVDELIX.Common
{
    /// <summary>
    /// Represents a price with its corresponding tick value.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{DebuggerDisplay,nq}")]
    internal partial class PriceTickPair : BasicObjectBase, IComparable<PriceTickPair>
    {
        /// <summary>
        /// Two spaces separate the fields to keep debugger rows readable.
        /// </summary>
        private string DebuggerDisplay => $"{GetType().Name}  Price={Price},  Tick={Tick}";

        /// <summary>
        /// Gets or sets the price value.
        /// </summary>
        public double Price { get; private set; }

        /// <summary>
        /// Gets or sets the tick value corresponding to the price.
        /// </summary>
        public int Tick { get; private set; }

        public PriceTickPair(double price, int tick)
        {
            Price = price;
            Tick = tick;
        }

        public PriceTickPair(PriceTickPair other) : this(other.Price, other.Tick) { }

        /// <summary>
        /// Creates a PriceTickPair from a price value.
        /// </summary>
        /// <param name="price">The price value.</param>
        /// <param name="engine">The engine instance to get instrument price information.</param>
        /// <returns>A new PriceTickPair with calculated tick value.</returns>
        public static PriceTickPair CreateFromPrice(double price, IEngine engine)
        {
            if (engine == null)
            {
                throw new ArgumentNullException(nameof(engine));
            }

            // The tick is derived from the price by the instrument's conversion, so Price keeps
            // the caller's exact value, which may lie off the tick grid.
            return new PriceTickPair(price, engine.InstrumentPrice.ToTicks(price));
        }

        /// <summary>
        /// Creates a PriceTickPair from a tick value.
        /// </summary>
        /// <param name="tick">The tick value.</param>
        /// <param name="engine">The engine instance to get instrument price information.</param>
        /// <returns>A new PriceTickPair with calculated price value.</returns>
        public static PriceTickPair CreateFromTick(int tick, IEngine engine)
        {
            if (engine == null)
            {
                throw new ArgumentNullException(nameof(engine));
            }

            // Price is recomputed from the tick here, so pairs built by this method always hold a
            // price that lies on the tick grid.
            return new PriceTickPair(engine.InstrumentPrice.ToPrice(tick), tick);
        }

        #region Interface implementations

        /// <summary>
        /// Compares this instance with another PriceTickPair.
        /// </summary>
        /// <param name="other">The other PriceTickPair to compare with.</param>
        /// <returns>A value indicating the relative order of the instances.</returns>
        public int CompareTo(PriceTickPair other)
        {
            // A null other orders below every instance, so sorted lists place nulls first.
            if (other == null)
            {
                return 1;
            }

            // Ordering uses Tick only and ignores Price, so two pairs with the same tick compare
            // equal even when their stored prices differ slightly.
            if (Tick > other.Tick)
            {
                return 1;
            }

            if (Tick < other.Tick)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Determines if first PriceTickPair is less than the second.
        /// </summary>
        public static bool operator <(PriceTickPair a, PriceTickPair b)
        {
            // The left operand is dereferenced directly, so a null a throws
            // NullReferenceException, while a null b only counts as smaller because CompareTo
            // ranks null below any instance.
            return a.CompareTo(b) < 0;
        }

        /// <summary>
        /// Determines if first PriceTickPair is greater than the second.
        /// </summary>
        public static bool operator >(PriceTickPair a, PriceTickPair b)
        {
            return a.CompareTo(b) > 0;
        }

        #endregion
    }
}
