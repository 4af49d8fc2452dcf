/*
 * Converts between prices and integer tick indices for one NinjaTrader instrument, where
 * Multiplicator groups that many instrument ticks into one price level. Setup reads the
 * instrument's tick size and derives from it a decimal count and a matching number format. Most
 * rounding, level and distance methods then work on the level size TickSize. ToTicks and ToPrice
 * are the core pair that the pair, level and distance helpers build on, and Round snaps results to
 * the level grid and trims floating-point noise to DecimalsCount places. ChangeInstrument reruns
 * Setup and keeps the current Multiplicator.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Runtime.CompilerServices;
using EVDELIX.Core;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using NinjaTrader.Cbi;

namespace EVDELIX.Common
{
    internal class InstrumentPrice : LoggableObjectBase
    {
        /// <summary>
        /// Tick size of the instrument itself; the level size used by most methods is this value
        /// times multiplicator.
        /// </summary>
        private double tickSize;
        private string name;

        private Instrument instrument;

        /// <summary>
        /// Number of instrument ticks grouped into one level. A value of 1 makes every tick its own
        /// level, and ToTicks, GetLevelLowPrice and GetLevelMiddlePrice take a separate branch for
        /// it.
        /// </summary>
        private int multiplicator;

        /// <summary>
        /// Digits after the point in the instrument tick size, used by both rounding methods and to
        /// build priceFormat.
        /// </summary>
        private int decimalsCount;

        private string priceFormat;

        public Instrument Instrument { [MethodImpl(MethodImplOptions.NoInlining)] get { return instrument; } [MethodImpl(MethodImplOptions.NoInlining)] private set { instrument = value; } }

        public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get { return name; } }

        /// <summary>
        /// The Range attribute only describes allowed values for tools that read it; the setter
        /// itself stores any value.
        /// </summary>
        [Range(1, 100000)]
        public int Multiplicator { [MethodImpl(MethodImplOptions.NoInlining)] get { return multiplicator; } [MethodImpl(MethodImplOptions.NoInlining)] set { multiplicator = value; } }

        /// <summary> Only tick size from instrument. </summary>
        public double InstrumentTickSize { [MethodImpl(MethodImplOptions.NoInlining)] get { return tickSize; } }

        /// <summary> Only tick size provided by instrument multiplied on Multiplicator value. </summary>
        public double TickSize { [MethodImpl(MethodImplOptions.NoInlining)] get { return InstrumentTickSize * Multiplicator; } }

        public int DecimalsCount { [MethodImpl(MethodImplOptions.NoInlining)] get { return decimalsCount; } [MethodImpl(MethodImplOptions.NoInlining)] private set { decimalsCount = value; } }

        public string PriceFormat { [MethodImpl(MethodImplOptions.NoInlining)] get { return priceFormat; } [MethodImpl(MethodImplOptions.NoInlining)] private set { priceFormat = value; } }

        public InstrumentPrice(Instrument instrument, int multiplicator)
        {
            // All derived values come from Setup; a null instrument makes Setup return before any
            // field is set.
            Setup(instrument, multiplicator);
        }

        public InstrumentPrice(IEngine engine, int multiplicator) : this(engine.Source.Instrument, multiplicator) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void Free()
        {
            // Only the instrument reference is dropped; tick size, name and format keep their
            // values.
            Instrument = null;
            base.Free();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChangeInstrument(Instrument instrument)
        {
            // Only the instrument-derived values are recomputed, with the Multiplicator already
            // set.
            Setup(instrument, Multiplicator);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Setup(Instrument instrument, int multiplicator)
        {
            // A null instrument changes nothing, so the object keeps the instrument and values it
            // had.
            if (instrument == null)
                return;

            Instrument = instrument;

            Setup(Instrument.FullName, Instrument.MasterInstrument.TickSize, multiplicator);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Setup(string name, double tickSize, int multiplicator)
        {
            this.name = Instrument.FullName;

            this.tickSize = tickSize;

            Multiplicator = multiplicator;

            // Invariant culture writes the tick size with a point as separator, and trailing zeros
            // are cut: 0.25 gives "0.25", 1 gives "1".
            var trim = InstrumentTickSize.ToString("", CultureInfo.InvariantCulture).TrimEnd(new[] { '0' });

            // For "0.25" the point is at index 1 and the length is 4, so DecimalsCount is 4 - 1 -
            // 1 = 2; with no point it is 0.
            DecimalsCount = trim.IndexOf(".") < 0 ? 0 : trim.Length - trim.IndexOf(".") - 1;

            // Two decimals give "0.00", none give "0".
            PriceFormat = DecimalsCount == 0 ? "0" : string.Format("0.{0}", "0".Repeat(DecimalsCount));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PriceTickPair ToPriceTickPair(double price)
        {
            return new PriceTickPair(price, ToTicks(price));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PriceTickPair ToPriceTickPair(int tick)
        {
            return new PriceTickPair(ToPrice(tick), tick);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PriceTickPair AddTicks(double price, int ticksCount)
        {
            // Works in tick indices so the result lands on the level grid: with tick 0.25 and
            // Multiplicator 1, AddTicks(101.3, 2) gives index 405 + 2 = 407 and price 101.75.
            var ticks = ToTicks(price) + ticksCount;

            return ToPriceTickPair(ticks);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool EqualPrices(double price1, double price2)
        {
            // Prices match when they fall in the same level: with tick 0.25 and Multiplicator 4,
            // both 101.1 and 101.9 give index 102.
            return ToTicks(price1) == ToTicks(price2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int ToTicks(double price)
        {
            // With one tick per level, the nearest tick is taken. With grouped levels, Ceiling
            // maps every price inside a level to that level's upper tick index. For example, with
            // tick size 0.25 and Multiplicator 4 (TickSize 1.0), 101.3 becomes index 102. A
            // millionth of a level is taken off first, so a price on a level edge whose division
            // comes out a little above the whole number (0.14 / 0.02) stays on its level.
            if (Multiplicator == 1)
                return (int)System.Math.Round(price / TickSize);

            return (int)System.Math.Ceiling((price - TickSize * 1e-6) / TickSize);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double ToPrice(int tick)
        {
            // Round removes floating-point noise from the product, such as 0.30000000000000004.
            return Round(tick * TickSize);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetLevelLowPrice(double price)
        {
            if (Multiplicator == 1)
                return Round(price);

            // With grouped levels the low edge is one level below the high edge that ToTicks
            // picks: tick 0.25, Multiplicator 4 and price 101.3 give high 102 and low 101.
            return Round(GetLevelHighPrice(price) - TickSize);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetLevelLowPrice(int tick)
        {
            if (Multiplicator == 1)
                return ToPrice(tick);

            return Round(GetLevelHighPrice(tick) - TickSize);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetLevelHighPrice(double price)
        {
            return ToPrice(ToTicks(price));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetLevelHighPrice(int tick)
        {
            return ToPrice(tick);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetLevelMiddlePrice(double price)
        {
            if (Multiplicator == 1)
                return Round(price);

            // The same example gives 102 - 0.5 = 101.5. It is rounded to the instrument tick
            // because half a level need not lie on the level grid.
            return RoundToInstrumentTickSize(GetLevelHighPrice(price) - TickSize * 0.5);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetLevelMiddlePrice(int tick)
        {
            if (Multiplicator == 1)
                return ToPrice(tick);

            return RoundToInstrumentTickSize(GetLevelHighPrice(tick) - TickSize * 0.5);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double Round(double price)
        {
            // Snaps to the nearest level and then to DecimalsCount places: with tick 0.25 and
            // Multiplicator 1, 101.3 / 0.25 = 405.2 rounds to 405, which gives 101.25.
            return System.Math.Round(System.Math.Round(price / TickSize) * TickSize, DecimalsCount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double RoundToInstrumentTickSize(double price)
        {
            return System.Math.Round(System.Math.Round(price / InstrumentTickSize) * InstrumentTickSize, DecimalsCount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double Ceiling(double price)
        {
            // Subtracting a millionth of a level keeps a value that already sits on the grid from
            // moving up a level when its division comes out a little above the whole number.
            return Round(System.Math.Ceiling((price - TickSize * 1e-6) / TickSize) * TickSize);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double Floor(double price)
        {
            // Adding a millionth of a level keeps a value that already sits on the grid from moving
            // down a level when its division comes out a little below the whole number (0.3 / 0.1).
            return Round(System.Math.Floor((price + TickSize * 1e-6) / TickSize) * TickSize);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double Range(double from, double to)
        {
            // The difference is snapped to the level grid, so it is negative when to lies below
            // from.
            return Round(to - from);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Distance(double range)
        {
            return ToTicks(range);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Distance(double from, double to)
        {
            // Counted in levels and positive when from lies above to.
            return ToTicks(from) - ToTicks(to);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Distance(double from, double to, int multiplicator)
        {
            // Multiplicator is swapped for the two conversions and then restored, so the result is
            // in levels of the given size while the object's own setting is unchanged afterwards.
            int current = Multiplicator, res;

            Multiplicator = multiplicator;

            res = ToTicks(from) - ToTicks(to);

            Multiplicator = current;

            return res;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int TicksCount(double range)
        {
            // Counts levels inclusively, so both end levels are included.
            return System.Math.Abs(Distance(range)) + 1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int TicksCount(double from, double to)
        {
            // With tick 0.25 and Multiplicator 1, going from 101 to 100 gives 404 - 400 = 4 and a
            // count of 5.
            return System.Math.Abs(Distance(from, to)) + 1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetPrice(string priceString)
        {
            // Accepts a price, optionally followed by a dash and a tick offset: with tick 0.25,
            // "100.5-3" gives 100.5 + 3 * 0.25 = 101.25.
            var strs = priceString.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries);

            double price;

            // An unreadable first part gives 0, while an unreadable offset is ignored.
            if (!double.TryParse(strs[0], out price))
                return 0;

            if (strs.Length == 2)
            {
                int ticks;

                if (int.TryParse(strs[1], out ticks))
                    price += ticks * InstrumentTickSize;
            }

            return Round(price);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string FormatPrice(double price, bool round = true)
        {
            // Formatting is left to the master instrument, unlike FormatPriceNumber, which uses
            // the format derived here.
            return Instrument.MasterInstrument.FormatPrice(price, round);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string FormatPriceNumber(double price, bool round = true)
        {
            // With format "0.00" from tick 0.25, 101.3 is rounded to 101.25 and printed as
            // "101.25"; with round set to false it prints "101.30".
            return string.Format("{0:" + PriceFormat + "}", round ? Round(price) : price);
        }
    }
}
