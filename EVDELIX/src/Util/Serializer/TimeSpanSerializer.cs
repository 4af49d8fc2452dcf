/*
 * Round-trips a TimeSpan through its standard text form. Text that fails to parse, including null,
 * reads back as zero.
 */
using System;
using NinjaTrader.Gui.Tools;


namespace EVDELIX.Util.Serializer
{
    internal sealed class TimeSpanSerializer
    {
        public static TimeSpan FromString(object str)
        {
            TimeSpan result = TimeSpan.Zero;
            TimeSpan.TryParse((string)str, out result);
            return result;
        }

        public static string ToString(TimeSpan obj)
        {
            return ((TimeSpan)obj).ToString();
        }
    }
}
