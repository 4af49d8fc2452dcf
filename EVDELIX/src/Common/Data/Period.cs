/*
 * Describes a bar period as a unit type and a count. Tick, volume and range periods are special;
 * any other type counts as time-based. Two periods are equal when both type and count match.
 */
using System;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Common.Data;
partial class Period : IEquatable<Period>
{
	private PeriodType type;

	private int value;

	public PeriodType Type
	{
		get
		{
			return type;
		}
		private set
		{
			type = value;
		}
	}

	public int Value
	{
		get
		{
			return this.value;
		}
		private set
		{
			this.value = value;
		}
	}

	public bool IsTime => !IsSpecial;

	public bool IsSpecial => Type.IsIn(PeriodType.Tick, PeriodType.Volume, PeriodType.Range);

	/// <summary>
	/// Intraday covers every special type, plus second and minute periods.
	/// </summary>
	public bool IsIntraday => IsSpecial || Type.IsIn(PeriodType.Second, PeriodType.Minute);

	/// <summary>
	/// Each of these properties builds a new instance on every access. The one-hour period is
	/// stored as 60 minutes, not as a separate hour type.
	/// </summary>
	public static Period OneTickPeriod => new Period(PeriodType.Tick, 1);

	public static Period OneMinutePeriod => new Period(PeriodType.Minute, 1);

	public static Period OneHourPeriod => new Period(PeriodType.Minute, 60);

	public static Period OneDayPeriod => new Period(PeriodType.Day, 1);

	public Period(PeriodType type = PeriodType.Minute, int value = 1)
	{
		Type = type;
		Value = value;
	}

	public bool Equals(Period other)
	{
		if (other == null)
		{
			return false;
		}
		if (Type != other.Type)
		{
			return false;
		}
		return Value == other.Value;
	}

	public long GetTotalSecondsLength()
	{
		if (!IsTime)
		{
			return 0L;
		}
		// A minute is 60 seconds, a day 86400 and a week 604800; for example, a two-day period
		// gives 172800. Special periods and time types not listed here return 0.
		switch (Type)
		{
		case PeriodType.Second:
			return Value;
		case PeriodType.Minute:
			return Value * 60;
		case PeriodType.Day:
			return Value * 1440 * 60;
		case PeriodType.Week:
			return Value * 7 * 1440 * 60;
		default:
			return 0L;
		}
	}

	public override string ToString()
	{
		return string.Format("{0} {1}", Value, Type.GetLabel());
	}
}
