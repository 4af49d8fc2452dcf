/*
 * Translates bar periods between the program's Period type and NinjaTrader's BarsPeriod in both
 * directions. Both methods take object and cast it, map nine period types one-to-one through a
 * switch, and copy the numeric value across unchanged. Because the same nine types appear on both
 * sides, a period of one of them survives a round trip. For example, BarsPeriod Minute 5 becomes
 * Period(Minute, 5) and then Minute 5 again.
 */
using System;
using System.Runtime.CompilerServices;
using EVDELIX.Common.Data;
using NinjaTrader.Data;

namespace EVDELIX.Util.Extensions
{
    internal static class PeriodExtensions
    {
        /// <summary>
        /// The cast throws InvalidCastException unless the argument is an EVDELIX Period. An unmatched
        /// PeriodType keeps the Minute default instead of failing, so an unknown type silently
        /// becomes minutes. Value is copied unchanged, so its unit depends on the type, such as
        /// ticks or contracts.
        /// </summary>
        public static BarsPeriod ToNTBarsPeriod(this object period)
        {
            EVDELIX.Common.Data.Period evdelix_period = (EVDELIX.Common.Data.Period)period;
            BarsPeriodType nt_period_type = BarsPeriodType.Minute;

            switch (evdelix_period.Type)
            {
                case PeriodType.Year:
                    nt_period_type = BarsPeriodType.Year;
                    break;
                case PeriodType.Month:
                    nt_period_type = BarsPeriodType.Month;
                    break;
                case PeriodType.Week:
                    nt_period_type = BarsPeriodType.Week;
                    break;
                case PeriodType.Volume:
                    nt_period_type = BarsPeriodType.Volume;
                    break;
                case PeriodType.Day:
                    nt_period_type = BarsPeriodType.Day;
                    break;
                case PeriodType.Second:
                    nt_period_type = BarsPeriodType.Second;
                    break;
                case PeriodType.Tick:
                    nt_period_type = BarsPeriodType.Tick;
                    break;
                case PeriodType.Minute:
                    nt_period_type = BarsPeriodType.Minute;
                    break;
                case PeriodType.Range:
                    nt_period_type = BarsPeriodType.Range;
                    break;
                default:
                    break;
            }

            // Only the type and value are set here; every other BarsPeriod member keeps what its
            // parameterless constructor gives.
            return new BarsPeriod { BarsPeriodType = nt_period_type, Value = evdelix_period.Value };
        }

        public static EVDELIX.Common.Data.Period ToEvdelixPeriod(this object period)
        {
            // An argument that is not a BarsPeriod throws InvalidCastException here.
            BarsPeriod nt_period = (BarsPeriod)period;
            // Preset to Minute because the default case leaves it untouched, so any NinjaTrader
            // type outside the nine listed comes back as a minute period.
            PeriodType period_type = PeriodType.Minute;

            switch (nt_period.BarsPeriodType)
            {
                case BarsPeriodType.Tick:
                    period_type = PeriodType.Tick;
                    break;
                case BarsPeriodType.Volume:
                    period_type = PeriodType.Volume;
                    break;
                case BarsPeriodType.Range:
                    period_type = PeriodType.Range;
                    break;
                case BarsPeriodType.Second:
                    period_type = PeriodType.Second;
                    break;
                case BarsPeriodType.Minute:
                    period_type = PeriodType.Minute;
                    break;
                case BarsPeriodType.Day:
                    period_type = PeriodType.Day;
                    break;
                case BarsPeriodType.Week:
                    period_type = PeriodType.Week;
                    break;
                case BarsPeriodType.Month:
                    period_type = PeriodType.Month;
                    break;
                case BarsPeriodType.Year:
                    period_type = PeriodType.Year;
                    break;
                default:
                    break;
            }

            // The count is passed unchanged, so a Tick period of 500 means 500 ticks, while a type
            // that fell to the default keeps its number but is read as minutes.
            return new EVDELIX.Common.Data.Period(period_type, nt_period.Value);
        }
    }
}
