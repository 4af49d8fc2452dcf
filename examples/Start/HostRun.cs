// The `indicator` and `column` verbs: the host's part for one script of the EVDELIX assembly. Steps its
// State through SetDefaults, (bars), Configure, DataLoaded, Historical (one bar update per bar and series),
// Transition, Realtime, a few ticks from the last rows of the file (and a depth update each, for scripts that take
// market depth), Terminated; prints what the host shows.
using System.ComponentModel;
using System.Globalization;
using EVDELIX.Core;
using EVDELIX.Core.Indicator;
using EVDELIX.Core.MarketAnalyzer;
using EVDELIX.Indicator.LargeBar.Events;
using EVDELIX.Util;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Indicators;
using NinjaTrader.NinjaScript.Indicators.Altezo;

public static class HostRun
{
    public class Options
    {
        public string Instrument = "ES 12-26";
        public double TickSize = 0.25;
        public int Ticks = 3;
        public TimeSpan SessionStart = TimeSpan.Zero;
        // Property settings the user would make in the script's dialog, applied after SetDefaults.
        public List<KeyValuePair<string, string>> Set = new List<KeyValuePair<string, string>>();
        public TextWriter Out = Console.Out;
        // For callers that set what a string cannot carry, after the settings above; and keep the script for inspection.
        public Action<NinjaScriptBase> Setup;
        public bool Terminate = true;
    }

    public static int Run(string[] args)
    {
        if (args.Length < 3)
            return Usage();
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("NT_USERDATADIR")))
            Environment.SetEnvironmentVariable("NT_USERDATADIR", Path.Combine(Path.GetTempPath(), "evdelix-start-" + Environment.ProcessId));
        var o = new Options();
        for (int i = 3; i < args.Length - 1; i += 2)
            switch (args[i])
            {
                case "--instrument": o.Instrument = args[i + 1]; break;
                case "--tick-size": o.TickSize = double.Parse(args[i + 1], CultureInfo.InvariantCulture); break;
                case "--ticks": o.Ticks = int.Parse(args[i + 1]); break;
                case "--session-start": o.SessionStart = TimeSpan.Parse(args[i + 1], CultureInfo.InvariantCulture); break;
                case "--set": var kv = args[i + 1].Split('=', 2); o.Set.Add(new KeyValuePair<string, string>(kv[0], kv.Length > 1 ? kv[1] : "")); break;
                default: return Usage();
            }
        Run(args[0], args[1], args[2], o);
        return 0;
    }

    static int Usage()
    {
        Console.Error.WriteLine("usage: Start indicator|column <Name> <bars.csv> [--instrument \"ES 12-26\"] [--tick-size 0.25] [--ticks 3] [--session-start 00:00] [--set Property=Value]...");
        return 2;
    }

    public static NinjaScriptBase Run(string kind, string name, string csv, Options o)
    {
        string typeName = (kind == "column" ? "TC_" : "EVDELIX_") + name;
        Type[] types;
        // Types with fields of WPF struct types cannot load here; the scripts are among those that can.
        try { types = typeof(MarketProfitPackIndicatorBase).Assembly.GetTypes(); }
        catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        var type = types.Single(t => t.Name == typeName && typeof(NinjaScriptBase).IsAssignableFrom(t));
        var w = o.Out;
        var instrument = new Instrument(o.Instrument, new MasterInstrument(o.TickSize));
        var bars = Bars.ReadCsv(csv, instrument, PeriodOf(Bars.ReadCsv(csv, instrument, new BarsPeriod())));
        bars.SessionStart = o.SessionStart;
        w.WriteLine($"{typeName} on {instrument.FullName} (tick size {o.TickSize.ToString(CultureInfo.InvariantCulture)}), {bars.Count} bars of {bars.BarsPeriod.Value} {bars.BarsPeriod.BarsPeriodType}, user data folder {NinjaTrader.Core.Globals.UserDataDir}");

        var script = (NinjaScriptBase)Activator.CreateInstance(type);
        Step(w, State.SetDefaults, () => script.SetState(State.SetDefaults));
        foreach (var kv in o.Set)
        {
            var p = type.GetProperty(kv.Key);
            p.SetValue(script, TypeDescriptor.GetConverter(p.PropertyType).ConvertFromInvariantString(kv.Value));
        }
        o.Setup?.Invoke(script);
        script.SetBars(bars);
        Step(w, State.Configure, () => script.SetState(State.Configure));
        if (script is EVDELIX_LargeBar largeBar && largeBar.Engine != null)
            largeBar.Engine.NewLargeBar += e => PrintLargeBar(w, "large bar", e.Bar, e.Fibo, e.Range);
        Step(w, State.DataLoaded, () => script.SetState(State.DataLoaded));
        Step(w, State.Historical, () => script.SetState(State.Historical));
        for (int i = 0; i < bars.Count; i++)
        {
            for (int s = 0; s < script.BarsArray.Length; s++)
                Step(w, State.Historical, () => script.ProcessBar(s, i));
            PrintUpdate(w, script, bars.GetTime(i));
        }
        Step(w, State.Transition, () => script.SetState(State.Transition));
        Step(w, State.Realtime, () => script.SetState(State.Realtime));
        PrintUpdate(w, script, bars.LastBarTime);
        for (int i = Math.Max(0, bars.Count - o.Ticks); i < bars.Count; i++)
        {
            var e = new MarketDataEventArgs { MarketDataType = MarketDataType.Last, Time = bars.GetTime(i), Price = bars.GetClose(i), Volume = 1, Bid = bars.GetClose(i), Ask = bars.GetClose(i) };
            w.WriteLine($"tick {e.Time:yyyy-MM-dd HH:mm} Last {e.Price.ToString(CultureInfo.InvariantCulture)}");
            Step(w, State.Realtime, () => script.ProcessTick(e));
            // Market depth, for scripts that take it: the row's volume resting on the bid at its low.
            if (((script as MarketProfitPackIndicatorBase)?.Parameters ?? (script as MarketProfitPackMarketAnalyzerColumnBase)?.Parameters)?.SupportsMarketDepthData == true)
            {
                var d = new MarketDepthEventArgs { MarketDataType = MarketDataType.Bid, Operation = Operation.Add, Time = e.Time, Price = bars.GetLow(i), Volume = bars.GetVolume(i) };
                w.WriteLine($"depth {d.Time:yyyy-MM-dd HH:mm} Bid {d.Price.ToString(CultureInfo.InvariantCulture)} x {d.Volume}");
                Step(w, State.Realtime, () => script.ProcessMarketDepth(d));
            }
            PrintUpdate(w, script, e.Time);
        }
        PrintEngine(w, script);
        if (o.Terminate)
            Step(w, State.Terminated, () => script.SetState(State.Terminated));
        return script;
    }

    // The bars' period from the distance between the first two bars: whole days, else minutes.
    static BarsPeriod PeriodOf(Bars bars)
    {
        var minutes = bars.Count > 1 ? (int)(bars.GetTime(1) - bars.GetTime(0)).TotalMinutes : 1;
        return minutes >= 1440 ? new BarsPeriod { BarsPeriodType = BarsPeriodType.Day, Value = minutes / 1440 } : new BarsPeriod { BarsPeriodType = BarsPeriodType.Minute, Value = Math.Max(1, minutes) };
    }

    // The host logs an exception thrown by a script and goes on.
    static void Step(TextWriter w, State state, Action step)
    {
        try { step(); }
        catch (Exception e) { w.WriteLine($"Error in {state}: {e.GetType().Name}: {e.Message}"); }
    }

    // What the host shows after an update: a column's cell, an indicator's plot values.
    static void PrintUpdate(TextWriter w, NinjaScriptBase script, DateTime time)
    {
        if (script is MarketProfitPackMarketAnalyzerColumnBase column)
            w.WriteLine($"{time:yyyy-MM-dd HH:mm} cell \"{column.Format(column.CurrentValue)}\" (value {column.CurrentValue.ToString(CultureInfo.InvariantCulture)}, text \"{column.CurrentText}\")");
        else if (script is IndicatorBase indicator && indicator.Plots.Length > 0)
            w.WriteLine($"{time:yyyy-MM-dd HH:mm} " + string.Join(", ", indicator.Plots.Select((p, i) => $"{p.Name} {indicator.Values[i][0].ToString(CultureInfo.InvariantCulture)}")));
    }

    // The engine's state and notifications, and for Large Bar what its renderer would draw.
    static void PrintEngine(TextWriter w, NinjaScriptBase script)
    {
        var engine = (script as MarketProfitPackIndicatorBase)?.Engine ?? (script as MarketProfitPackMarketAnalyzerColumnBase)?.Engine;
        if (engine == null)
        {
            w.WriteLine("engine: none");
            return;
        }
        w.WriteLine($"engine: licensed {engine.IsLicensed}, active {engine.IsActive}, bars processed {engine.CurrentBarIndex + 1}");
        foreach (var n in engine.Notifications)
            w.WriteLine($"notification {n.Type}: {n.Message}");
        if (script is EVDELIX_LargeBar largeBar)
            PrintLargeBar(w, "renderer draws", largeBar.Engine.LargeBar, largeBar.Engine.Fibo, largeBar.Engine.InstrumentPrice.Distance(largeBar.Engine.LargeBarRange));
    }

    static void PrintLargeBar(TextWriter w, string what, EVDELIX.Common.Data.Tick bar, EVDELIX.Common.FiboIbCore fibo, int range)
    {
        if (bar == null)
        {
            w.WriteLine(what + ": none");
            return;
        }
        string P(double v) => v.ToString(CultureInfo.InvariantCulture);
        w.WriteLine($"{what}: {bar.Time:yyyy-MM-dd HH:mm} high {P(bar.High)} low {P(bar.Low)} range {range} ticks");
        if (fibo != null && fibo.FiboLevelsKeys.Length > 0)
            w.WriteLine("  fibo " + string.Join(", ", fibo.FiboLevelsKeys.Select(k => $"{P(FiboIbUtil.GetLevel(k))}% {P(fibo[k])}")));
    }
}
