using System.Reflection;
using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Core;
using EVDELIX.Core.MarketAnalyzer;
using EVDELIX.Core.Session;
using EVDELIX.Indicator.PriceAction.Classes;
using EVDELIX.Indicator.PriceAction.Core;
using EVDELIX.Indicator.PriceAction.Events;
using EVDELIX.Util;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.MarketAnalyzerColumns.Altezo;
using Xunit;

namespace EVDELIX.Tests;

// Price Action: the rules behind the licence check, through the classes that hold them.
public class PriceActionTests
{
    [Fact]
    public void Indicator_FromTheStart_IsRefusedItsLicence()
    {
        var text = TestHost.Run("indicator", "PriceAction").Text;
        Assert.Contains("engine: licensed False, active False, bars processed 0", text);
        Assert.Contains("notification Error: " + Resources.Notification_LicenseVerificationFailed, text);
        Assert.DoesNotContain("Error in", text);
    }

    // The columns check their licence before they create an engine; the engine refuses to start on its own too.
    [Theory]
    [InlineData("Gap")]
    [InlineData("InitialBalance")]
    [InlineData("Pivot")]
    [InlineData("PivotFibo")]
    [InlineData("PointOfControl")]
    public void Column_FromTheStart_ComputesNothing_AndItsEngineIsRefused(string name)
    {
        var run = TestHost.Run("column", name);
        var cells = run.Text.Split('\n').Where(l => l.Contains(" cell \"")).ToList();
        Assert.Equal(28, cells.Count);
        Assert.All(cells, c => Assert.Contains("cell \"\" (value -1.7976931348623157E+308", c));
        Assert.DoesNotContain("Error in", run.Text);

        var engine = Engine((MarketProfitPackMarketAnalyzerColumnBase)Activator.CreateInstance(run.Script.GetType()), run.Script.Bars);
        Assert.Equal((false, false), (engine.IsLicensed, engine.IsActive));
        Assert.Contains(engine.Notifications, n => n.Message == Resources.Notification_LicenseVerificationFailed);
    }

    static PriceActionEngine Engine(MarketProfitPackMarketAnalyzerColumnBase column, Bars bars)
    {
        column.SetState(State.SetDefaults);
        column.SetBars(bars);
        var engine = (PriceActionEngine)column.onCreateEngine();
        Assert.False(engine.Start());
        return engine;
    }

    // The engine's detection over bars. Its Start is refused (no licence) before it loads its bars, so the
    // test hands it the bars Start would load, steps its bar index and calls its handlers in the order the
    // engine base does for each bar: the new session (first bar), the new bar, then the checks of the tick.
    sealed class Steps
    {
        const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Instance;
        public readonly PriceActionEngine Engine;
        public readonly List<string> Events = new List<string>();
        readonly Bars bars;

        public Steps(Action<PriceActionParameters> set, params (double Low, double High)[] prices)
        {
            var start = new DateTime(2026, 3, 2);
            bars = new Bars(new Instrument("ES 12-26", new MasterInstrument(0.25)), new BarsPeriod { BarsPeriodType = BarsPeriodType.Minute, Value = 60 },
                prices.Select((p, i) => (start.AddHours(i + 1), p.Low, p.High, p.Low, p.High, 100L)));
            var column = new TC_Gap();
            Engine = PriceActionTests.Engine(column, bars);
            set(Engine.Parameters);
            Field("engineBars").SetValue(Engine, new EngineBars(Engine, 0));
            string P(Pivot p) => $"{p.Type} {p.Price} {p.StartBar}";
            Engine.GapOpened += e => Events.Add($"opened {e.Type} {e.LowEdge}-{e.HighEdge}");
            Engine.GapClosed += e => Events.Add($"closed {e.Type} {e.Source.LowEdge}-{e.Source.HighEdge} complete {e.Complete}");
            Engine.GapEnded += e => Events.Add($"ended {e.Type}");
            Engine.PivotOpened += e => Events.Add($"pivot opened {P(e.Source)}");
            Engine.PivotClosed += e => Events.Add($"pivot closed {P(e.Source)} at {e.Source.EndBar}");
            Engine.PivotsClosed += e => { if (e.Pivots.Length > 0) Events.Add($"pivots closed {string.Join(",", e.Pivots.Select(P))}"); };
            Engine.PivotFiboChanged += e => { if (e.Calculated) Events.Add($"pivot fibo {e.Direction} {e.Fibo.Low}-{e.Fibo.High}"); };
            Engine.PivotFiboEnded += e => Events.Add($"pivot fibo ended {e.Direction}");
            Engine.IbStarted += e => Events.Add($"ib started {e.Source.StartBar}");
            Engine.IbStopped += e => Events.Add($"ib stopped {e.Source.Low}-{e.Source.High} bars {e.Source.StartBar}-{e.Source.CalculationEndBar}");
            for (int i = 0; i < prices.Length; i++)
                Bar(i);
        }

        static FieldInfo Field(string name) => typeof(EngineBase<PriceActionParameters>).GetField(name, Any);

        void Call(string name, params object[] args) => typeof(PriceActionEngine).GetMethod(name, Any).Invoke(Engine, args);

        void Bar(int i)
        {
            Field("currentBarIndex").SetValue(Engine, i);
            Events.Add("bar " + i);
            var tick = Engine.Bars.CurrentBar;
            if (i == 0)
                Call("onNewSession", tick, new SessionTimes(bars.GetTime(0).Date, bars.GetTime(0).Date.AddDays(1)));
            Call("onNewBar", tick);
            Call("CheckForGap", true);
            Call("CheckForIb", true);
            Call("CheckForPivot", true);
        }
    }

    static List<int> Keys(string levels)
    {
        var keys = new List<int>();
        FiboIbUtil.ParseIbLevels(levels, keys, null);
        return keys;
    }

    [Theory]
    [InlineData(IbMode.RomanDvorak, null, new[] { 120d, 115, 110, 105, 100, 105, 100 })]
    [InlineData(IbMode.LudvikTurek, null, new[] { 130d, 120, 115, 110, 105, 100, 105, 100, 90 })]
    [InlineData(IbMode.Custom, "25;75", new[] { 107.5, 102.5 })]
    public void InitialBalance_LevelsFollowTheMode(IbMode mode, string custom, double[] levels)
    {
        var parameters = new PriceActionParameters();
        parameters.IbMode = mode;
        if (custom != null)
            parameters.IbLevels = custom;
        var ib = new InitialBalance(parameters.IbLevelsKeys) { EndBar = 0 };
        ib.Low = 100;
        ib.High = 110;

        Assert.Equal(levels, ib.Ib.FiboLevelsKeys.Select(k => ib.Ib[k]));
    }

    [Theory]
    [InlineData(Direction.Up, PivotType.Low, PivotType.High)]
    [InlineData(Direction.Down, PivotType.High, PivotType.Low)]
    public void PivotFibo_SpansTheNewestPairOfItsDirection_AndEndsOnceWhenItLosesOne(Direction direction, PivotType first, PivotType second)
    {
        var fibo = new PivotFibo(direction, Keys("min;50;max"));
        var changes = new List<PivotFiboEventArgs>();
        var ends = new List<PivotFiboEventArgs>();
        fibo.Changed += changes.Add;
        fibo.Ended += ends.Add;
        double Price(PivotType type, double offset = 0) => type == PivotType.Low ? 100 - offset : 110 + offset;
        var a = new Pivot(first, Price(first), 2);
        var b = new Pivot(second, Price(second), 3);

        fibo.AddPivot(new Pivot(second, Price(second, 2), 1));
        fibo.AddPivot(a);
        Assert.False(fibo.Calculated);
        fibo.AddPivot(b);
        Assert.True(fibo.Calculated);
        Assert.Equal(105, fibo.Fibo[500]);
        Assert.Equal((direction, true), (changes.Last().Direction, changes.Last().Calculated));

        fibo.RemovePivot(a);
        fibo.RemovePivot(b);
        Assert.False(fibo.Calculated);
        Assert.Single(ends);
        Assert.Same(fibo, ends[0].Source);
    }

    [Theory]
    [InlineData(Direction.Up, 25, 10, 25)]
    [InlineData(Direction.Down, 5, 5, 20)]
    public void GapFibo_SpansTheGapsBars_AndMovesTheSideOfItsDirectionToTheClose(Direction type, double close, double low, double high)
    {
        var gap = new Gap(type, 3) { Low = 10, High = 20, LowEdge = 12, HighEdge = 15 };
        var fibo = new GapFibo(Keys("min;50;max"), gap);
        Assert.Equal(15, fibo.Fibo[500]);

        fibo.AfterCloseUpdateRange = true;
        fibo.Close = close;
        var e = new GapFiboEventArgs(fibo);

        Assert.Equal((low, high, true, close), (fibo.Low, fibo.High, e.Closed, e.Close));
        Assert.Equal((12d, 15d, type), (e.LowEdge, e.HighEdge, e.Type));
    }

    // Bar 2 opens an up gap over bar 0 (inner edges 102-105). Without partial gaps the first touch closes it;
    // with them it shrinks to what price left unfilled and closes only when a bar covers the rest.
    [Theory]
    [InlineData(false, 3, "bar 2|opened Up 102-105|bar 3|closed Up 102-105 complete True|bar 4|bar 5")]
    [InlineData(true, 5, "bar 2|opened Up 102-105|bar 3|bar 4|bar 5|closed Up 103-104 complete True")]
    public void Gap_OpensOverTheBarTwoBack_AndClosesWhenPriceFillsIt(bool partial, int end, string events)
    {
        var run = new Steps(p => { p.CalculateGap = true; p.GapPreservePartial = partial; }, (100, 102), (102, 104), (105, 107), (101, 103), (104, 106), (100, 106));
        Assert.Equal(events, string.Join("|", run.Events.SkipWhile(e => e != "bar 2")));
        var gap = Assert.Single(run.Engine.Gaps);
        Assert.Equal((1, end, 100d, 107d, true), (gap.StartBar, gap.EndBar, gap.Low, gap.High, gap.Done));
        Assert.Empty(run.Engine.ActiveGaps);
    }

    [Fact]
    public void Gap_NeedsTheMinimalPipsCount()
    {
        var run = new Steps(p => { p.CalculateGap = true; p.GapMinPipsCount = 13; }, (100, 102), (102, 104), (105, 107));
        Assert.DoesNotContain(run.Events, e => e.StartsWith("opened"));
        run = new Steps(p => { p.CalculateGap = true; p.GapMinPipsCount = 12; }, (100, 102), (102, 104), (105, 107));
        Assert.Contains("opened Up 102-105", run.Events);
    }

    // Bar 1's low (98) is a low pivot once bar 2 rises above it, bar 3's high (106) a high pivot once bar 4
    // falls below it; each closes on the bar whose range reaches its price, reported at once and again,
    // with the bar's other closes, at the next bar. The low-then-high pair spans the up retracement, which
    // ends when the low pivot closes.
    [Fact]
    public void Pivots_OpenOnTheTurnAndCloseWhenPriceReachesThem()
    {
        var run = new Steps(p => { p.CalculateGap = false; p.CalculatePivot = true; }, (100, 104), (98, 102), (99, 103), (100, 106), (101, 105), (97, 101), (96, 107), (96, 108));
        Assert.Equal("bar 2|pivot opened Low 98 1|bar 3|bar 4|pivot fibo Up 98-106|pivot opened High 106 3|bar 5|pivot closed Low 98 1 at 5|pivot fibo ended Up|bar 6|pivots closed Low 98 1|pivot closed High 106 3 at 6|bar 7|pivots closed High 106 3",
            string.Join("|", run.Events.SkipWhile(e => e != "bar 2")));
        Assert.Equal(new[] { (2, 1), (4, 3) }, run.Engine.Pivots.Select(p => (p.RightBar, p.StartBar)));
        Assert.All(run.Engine.Pivots, p => Assert.True(p.Done));
    }

    // The initial balance of the day session runs from the session start to its end time (03:00 here):
    // it starts on the first bar after the start, widens over the bars up to the end time and stops on
    // the first bar after it; later bars only extend it.
    [Fact]
    public void InitialBalance_StartsWidensAndStopsOverItsTimeRange()
    {
        var run = new Steps(p => { p.CalculateGap = false; p.CalculateIb = true; p.IbMode = IbMode.Custom; p.IbEndTime = new TimeSpan(3, 0, 0); p.IbLevels = "min;50;max"; },
            (100, 102), (99, 101), (101, 104), (90, 110), (95, 96));
        Assert.Equal("bar 0|ib started 0|bar 1|bar 2|bar 3|ib stopped 99-104 bars 0-2|bar 4", string.Join("|", run.Events));
        var ib = Assert.Single(run.Engine.Ibs);
        Assert.Equal((true, true, 4, 101.5), (ib.Done, ib.Active, ib.EndBar, ib.Ib[500]));
    }
}
