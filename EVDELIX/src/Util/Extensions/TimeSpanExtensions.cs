/*
 * Converts between TimeSpan values and integers packed as decimal digits DDHHMMSS, where hours,
 * minutes and seconds take two digits each and days take the rest.
 */
using System;
using System.Runtime.CompilerServices;
namespace EVDELIX.Util.Extensions
{
	internal static class TimeSpanExtensions
	{
		[MethodImpl]
		public static TimeSpan ToTimeSpan(this int number)
		{
			// Example: 1023045 gives 1 day with 23045 left, then 2 hours with 3045 left, then 30
			// minutes and 45 seconds. Negative input yields TimeSpan.Zero.
			if (number >= 0)
			{
				int days = number / 1000000;
				number -= days * 1000000;
				int hours = number / 10000;
				number -= hours * 10000;
				int minutes = number / 100;
				int seconds = number - minutes * 100;
				return new TimeSpan(days, hours, minutes, seconds);
			}
			return TimeSpan.Zero;
		}

		[MethodImpl]
		public static int ToNumber(this TimeSpan time)
		{
			// This is the inverse of ToTimeSpan: 1 day 2:30:45 packs to 45 + 3000 + 20000 +
			// 1000000 = 1023045.
			return time.Seconds + time.Minutes * 100 + time.Hours * 10000 + time.Days * 1000000;
		}

		[MethodImpl]
		public static TimeSpan ToTime(this int number)
		{
			// Uses the same decoding as ToTimeSpan.
			if (number >= 0)
			{
				int days = number / 1000000;
				number -= days * 1000000;
				int hours = number / 10000;
				number -= hours * 10000;
				int minutes = number / 100;
				int seconds = number - minutes * 100;
				return new TimeSpan(days, hours, minutes, seconds);
			}
			return TimeSpan.Zero;
		}

		[MethodImpl]
		public static int FromTime(TimeSpan time)
		{
			return time.Seconds + time.Minutes * 100 + time.Hours * 10000 + time.Days * 1000000;
		}

		[MethodImpl]
		public static int ToTime(this TimeSpan value)
		{
			return Convert.ToInt32(value.Hours.ToString("") + value.Minutes.ToString("") + value.Seconds.ToString(""));
		}
	}
}
