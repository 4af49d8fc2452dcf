// Stand-in for the host program's (NinjaTrader 8) API: the host's own part, which the start and the tests call.
//
//   script.SetState(State s)                 sets State and calls OnStateChange; step SetDefaults, Configure,
//                                            (Active,) DataLoaded, Historical, Transition, Realtime, Terminated.
//   new Bars(instrument, period, bars)       bars: (time, open, high, low, close, volume); Bars.ReadCsv(path, instrument, period).
//   new Instrument(fullName, new MasterInstrument(tickSize))   also registers it for Instrument.GetInstrument.
//   script.SetBars(bars)                     loads the primary series: Bars, BarsArray, BarsPeriod(s), Instrument,
//                                            CurrentBars (-1), Times, IsTickReplays. Call it before DataLoaded.
//   script.ProcessBar(barsInProgress, index) sets BarsInProgress, CurrentBars[barsInProgress]=index,
//                                            IsFirstTickOfBar=true, then calls OnBarUpdate.
//   script.ProcessMarketData(e) / ProcessMarketDepth(e)   call OnMarketData / OnMarketDepth.
//   script.ProcessTick(e)                    a realtime tick: OnMarketData, then OnBarUpdate of the primary series'
//                                            current bar with IsFirstTickOfBar=false.
//   AddDataSeries(type, value), asked by a script, records the period. Each added series gets a Bars over the
//   same bars as the primary series (the only data here) with the requested period, so BarsArray, BarsPeriods,
//   CurrentBars, Times and IsTickReplays have one entry per series (primary first, then in the order asked).
//   (The project asks for it by reflection, name and types (BarsPeriodType, int).)
//   Sessions: 24 hours from Bars.SessionStart (midnight unless set); with includesEndTimeStamp a session is
//   (begin, end], else [begin, end); its trading day is the date of its last instant.
//   Records: Alert.Calls, Globals.SentMail; Output.Process and NTMessageBox print to standard output.
//   Globals.UserDataDir: $NT_USERDATADIR, else "NinjaTrader 8" under the temp folder, ending with a separator.
//   AddOnBase.OnWindowCreated/OnWindowDestroyed are never called here: no window can exist on this machine.
using System.Collections.Generic;
using System.Linq;
using NinjaTrader.Data;

namespace NinjaTrader.NinjaScript
{
	public abstract partial class NinjaScript
	{
		public void SetState(State state) { State = state; OnStateChange(); }
	}

	public abstract partial class NinjaScriptBase
	{
		readonly List<BarsPeriod> added = new List<BarsPeriod>();
		Bars primary;

		public void SetBars(Bars bars) { primary = bars; Load(); }

		protected void AddDataSeries(BarsPeriodType barsPeriodType, int barsPeriodValue)
		{
			added.Add(new BarsPeriod { BarsPeriodType = barsPeriodType, Value = barsPeriodValue });
			if (primary != null) Load();
		}

		void Load()
		{
			BarsArray = new[] { primary }.Concat(added.Select(p => primary.WithPeriod(p))).ToArray();
			BarsPeriods = BarsArray.Select(b => b.BarsPeriod).ToArray();
			BarsPeriod = BarsPeriods[0];
			Instrument = primary.Instrument;
			CurrentBars = BarsArray.Select(b => -1).ToArray();
			Times = BarsArray.Select((b, i) => new TimeSeries(this, i)).ToArray();
			IsTickReplays = BarsArray.Select(b => b.IsTickReplay).ToArray();
		}

		internal void SetValues(int count) => Values = Enumerable.Range(0, count).Select(i => i < Values.Length ? Values[i] : new Series<double>(this)).ToArray();

		public void ProcessBar(int barsInProgress, int index)
		{
			BarsInProgress = barsInProgress;
			CurrentBars[barsInProgress] = index;
			IsFirstTickOfBar = true;
			OnBarUpdate();
		}

		public void ProcessMarketData(MarketDataEventArgs e) => OnMarketData(e);
		public void ProcessMarketDepth(MarketDepthEventArgs e) => OnMarketDepth(e);

		public void ProcessTick(MarketDataEventArgs e)
		{
			OnMarketData(e);
			BarsInProgress = 0;
			IsFirstTickOfBar = false;
			OnBarUpdate();
		}
	}
}
