// Stand-in for the host program's (NinjaTrader 8) API: called members only, plain behaviour.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NinjaTrader.Cbi;

namespace NinjaTrader.Data
{
	public enum MarketDataType { Ask, Bid, Last }
	public enum Operation { Add, Remove }
	public enum RangeType { Bars }
	public enum BarsPeriodType { Tick, Volume, Range, Second, Minute, Day, Week, Month, Year }

	public class BarsPeriod
	{
		public BarsPeriodType BarsPeriodType { get; set; }
		public int Value { get; set; }
	}

	public class BarsUpdateEventArgs : EventArgs { }

	/// <summary>Holds the bars it is given and answers from them. Bid and ask are not given, so GetBid/GetAsk answer the close.</summary>
	public class Bars : IDisposable
	{
		readonly List<(DateTime Time, double Open, double High, double Low, double Close, long Volume)> bars;

		public Bars(Instrument instrument, BarsPeriod period, IEnumerable<(DateTime Time, double Open, double High, double Low, double Close, long Volume)> bars)
		{
			Instrument = instrument; BarsPeriod = period; this.bars = new List<(DateTime, double, double, double, double, long)>(bars);
			FromDate = Count > 0 ? GetTime(0) : DateTime.MinValue;
		}

		/// <summary>Reads lines "time,open,high,low,close,volume" (invariant culture); a first line whose first field is not a date is a header.</summary>
		public static Bars ReadCsv(string path, Instrument instrument, BarsPeriod period)
		{
			var list = new List<(DateTime, double, double, double, double, long)>();
			bool first = true;
			foreach (var line in File.ReadLines(path))
			{
				if (string.IsNullOrWhiteSpace(line)) continue;
				var f = line.Split(',');
				bool isBar = DateTime.TryParse(f[0], CultureInfo.InvariantCulture, DateTimeStyles.None, out var t);
				if (!isBar && first) { first = false; continue; }
				first = false;
				if (!isBar) throw new FormatException("Not a bar line: " + line);
				double D(int i) => double.Parse(f[i], CultureInfo.InvariantCulture);
				list.Add((t, D(1), D(2), D(3), D(4), (long)D(5)));
			}
			return new Bars(instrument, period, list);
		}

		public Instrument Instrument { get; }
		public BarsPeriod BarsPeriod { get; }
		/// <summary>Time of day the sessions start; a session lasts 24 hours.</summary>
		public TimeSpan SessionStart { get; set; }
		/// <summary>Where the loaded data starts: the first bar's time unless set.</summary>
		public DateTime FromDate { get; set; }
		public bool IsTickReplay { get; set; }
		public bool IsResetOnNewTradingDay { get; set; } = true;
		public int Count => bars.Count;
		public DateTime LastBarTime => Count > 0 ? GetTime(Count - 1) : DateTime.MinValue;
		public DateTime GetTime(int index) => bars[index].Time;
		public double GetOpen(int index) => bars[index].Open;
		public double GetHigh(int index) => bars[index].High;
		public double GetLow(int index) => bars[index].Low;
		public double GetClose(int index) => bars[index].Close;
		public long GetVolume(int index) => bars[index].Volume;
		public double GetBid(int index) => bars[index].Close;
		public double GetAsk(int index) => bars[index].Close;
		public bool IsValidDataPointAt(int barIndex) => barIndex >= 0 && barIndex < Count;

		/// <summary>The first bar whose time is at or after the time (bar times are close times); the last bar past the end.</summary>
		public int GetBar(DateTime time)
		{
			for (int i = 0; i < Count; i++) if (bars[i].Time >= time) return i;
			return Count - 1;
		}

		public DateTime GetSessionEndTime(int index)
		{
			var it = new SessionIterator(this);
			it.CalculateTradingDay(GetTime(index), true);
			return it.ActualSessionEnd;
		}

		internal Bars WithPeriod(BarsPeriod period) => new Bars(Instrument, period, bars) { SessionStart = SessionStart, FromDate = FromDate, IsTickReplay = IsTickReplay };

		public void Dispose() { }
	}

	/// <summary>
	/// Sessions of 24 hours starting at the bars' SessionStart (midnight unless set). With includesEndTimeStamp a
	/// session is (begin, end], else [begin, end). The trading day is the date of the session's last instant.
	/// </summary>
	public class SessionIterator
	{
		readonly TimeSpan start;
		bool calculated;

		public SessionIterator(Bars bars) { start = bars.SessionStart; }

		public DateTime ActualSessionBegin { get; private set; }
		public DateTime ActualSessionEnd { get; private set; }
		public DateTime ActualTradingDayExchange { get; private set; }
		public DateTime ActualTradingDayEndLocal { get; private set; }

		bool Contains(DateTime time, bool incl) => incl ? time > ActualSessionBegin && time <= ActualSessionEnd : time >= ActualSessionBegin && time < ActualSessionEnd;

		public bool IsNewSession(DateTime time, bool includesEndTimeStamp) => !calculated || !Contains(time, includesEndTimeStamp);

		public void CalculateTradingDay(DateTime time, bool includesEndTimeStamp)
		{
			var b = time.Date + start;
			if (includesEndTimeStamp) { ActualSessionEnd = b >= time ? b : b.AddDays(1); ActualSessionBegin = ActualSessionEnd.AddDays(-1); }
			else { ActualSessionBegin = b <= time ? b : b.AddDays(-1); ActualSessionEnd = ActualSessionBegin.AddDays(1); }
			ActualTradingDayExchange = ActualSessionEnd.AddTicks(-1).Date;
			ActualTradingDayEndLocal = ActualSessionEnd;
			calculated = true;
		}
	}

	public class MarketDataEventArgs : EventArgs
	{
		public MarketDataType MarketDataType { get; set; }
		public DateTime Time { get; set; }
		public double Price { get; set; }
		public long Volume { get; set; }
		public double Bid { get; set; }
		public double Ask { get; set; }
		public bool IsReset { get; set; }
	}

	public class MarketDepthEventArgs : EventArgs
	{
		public MarketDataType MarketDataType { get; set; }
		public Operation Operation { get; set; }
		public DateTime Time { get; set; }
		public double Price { get; set; }
		public long Volume { get; set; }
		public bool IsReset { get; set; }
	}

	public class MarketDepthRow { }
	public class MarketDepth<T> { }
}
