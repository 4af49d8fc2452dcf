using System.Reflection;
using System.Runtime.CompilerServices;
using EVDELIX.Common;
using EVDELIX.Common.Condition;
using EVDELIX.Common.CustomLevel;
using EVDELIX.Common.Data;
using EVDELIX.Core.Indicator;
using EVDELIX.Core.MarketAnalyzer;
using EVDELIX.Indicator.DivDelta.Classes;
using EVDELIX.Indicator.OrderFlowChart.Classes;
using EVDELIX.Indicator.OrderFlowChart.Patterns;
using EVDELIX.Indicator.OrderFlowChart.Patterns.UnfinishedBusiness;
using EVDELIX.Indicator.OrderFlowChart.Render;
using EVDELIX.Indicator.OrderFlowMarkers.Classes;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Indicators.Altezo;
using Xunit;

namespace EVDELIX.Tests;

// The five order-flow indicators and their two columns need licences no run here has: from the start they are
// refused; behind the check their rules are tested through the classes that hold them, on an engine the
// indicator built and the licence refused (it keeps its instrument's prices).
public class OrderFlowTests
{
    [Theory]
    [InlineData("DivDelta")]
    [InlineData("TrendWizard")]
    [InlineData("SyroVex")]
    [InlineData("OrderFlowChart")]
    [InlineData("OrderFlowMarkers")]
    public void Indicator_FromTheStart_IsRefused_AndComputesNothing(string name)
    {
        var run = TestHost.Run("indicator", name, new HostRun.Options { Terminate = false });
        Assert.Contains("engine: licensed False, active False, bars processed 0", run.Text);
        var engine = ((MarketProfitPackIndicatorBase)run.Script).Engine;
        Assert.False(engine.Start());
        Assert.Contains(engine.Notifications, n => n.Message == Resources.Notification_LicenseVerificationFailed);
        run.Script.SetState(State.Terminated);
    }

    [Theory]
    [InlineData("TrendWizard")]
    [InlineData("SyroVex")]
    public void Column_FromTheStart_ComputesNothing_AndItsEngineIsRefused(string name)
    {
        var run = TestHost.Run("column", name);
        var cells = run.Text.Split('\n').Where(l => l.Contains(" cell \"")).ToList();
        Assert.NotEmpty(cells);
        Assert.All(cells, c => Assert.Matches("cell \"(-LICENSE-)?\" \\(value -1.7976931348623157E\\+308", c));

        var column = (MarketProfitPackMarketAnalyzerColumnBase)Activator.CreateInstance(run.Script.GetType());
        column.SetState(State.SetDefaults);
        column.SetBars(run.Script.Bars);
        var engine = column.onCreateEngine();
        Assert.False(engine.Start());
        Assert.Contains(engine.Notifications, n => n.Message == Resources.Notification_LicenseVerificationFailed);
    }

    static T Refused<T>(Action<T> setup = null) where T : MarketProfitPackIndicatorBase, new()
    {
        var script = new T();
        script.SetState(State.SetDefaults);
        setup?.Invoke(script);
        script.SetBars(Bars.ReadCsv(TestHost.BarsCsv, new Instrument("ES 12-26", new MasterInstrument(0.25)), new BarsPeriod { BarsPeriodType = BarsPeriodType.Minute, Value = 30 }));
        script.SetState(State.Configure);
        return script;
    }

    static Tick T(double price, TickPlacement placement, long volume, int bar = 0, string time = "2026-03-02 10:00") =>
        new Tick(TickType.Tick, bar) { Price = price, TickPlacement = placement, Volume = volume, Time = DateTime.Parse(time) };

    // A footprint row adds a trade's volume to its ask or bid side by where the trade printed; in the spread or
    // unknown it counts on neither side. (OrderFlowBar.Distribute and the absorbtion pattern also name WPF brushes
    // for their alerts, so their bodies cannot be compiled on this machine.)
    [Theory]
    [InlineData("AtAsk", 0, 7)]
    [InlineData("AboveAsk", 0, 7)]
    [InlineData("AtBid", 7, 0)]
    [InlineData("BelowBid", 7, 0)]
    [InlineData("BetweenBidAsk", 0, 0)]
    [InlineData("Unknown", 0, 0)]
    public void FootprintRow_AddsVolumeToTheSideTheTradePrintedOn(string placement, long bid, long ask)
    {
        var engine = Refused<EVDELIX_OrderFlowChart>().Engine;
        var row = new OrderFlowRow(new OrderFlowBar(engine, 0), engine.InstrumentPrice.ToTicks(5000.25), TickPlacement.AtAsk, 10);
        row.AddVolume(TickPlacement.AtBid, 4);
        row.AddVolume(Enum.Parse<TickPlacement>(placement), 7);
        Assert.Equal((5000.25, 4 + bid, 10 + ask), (row.Price, row.BidVolume, row.AskVolume));
        Assert.Equal((6 + ask - bid, 14 + ask + bid), (row.Delta, row.Volume));
    }

    // The colouring scheme's rows: OppositeSide compares with Value times the other side, Trades with Value.
    [Theory]
    [InlineData(ConditionRowType.OppositeSide, ConditionOperatorType.IsGreaterThanOrEqualsTo, 1.7, 17, 10, true)]
    [InlineData(ConditionRowType.OppositeSide, ConditionOperatorType.IsGreaterThanOrEqualsTo, 1.7, 16, 10, false)]
    [InlineData(ConditionRowType.OppositeSide, ConditionOperatorType.IsGreaterThanOrEqualsTo, 1.7, 50, -1, false)]
    [InlineData(ConditionRowType.Trades, ConditionOperatorType.IsGreaterThanOrEqualsTo, 50, 50, 999, true)]
    [InlineData(ConditionRowType.Trades, ConditionOperatorType.IsLessThan, 50, 50, 0, false)]
    [InlineData(ConditionRowType.Trades, ConditionOperatorType.NotEquals, 50, 49, 0, true)]
    public void ColoringConditionRow_MatchesByTypeAndOperator(ConditionRowType type, ConditionOperatorType op, double value, long v1, long v2, bool expected)
    {
        Assert.Equal(expected, new ConditionRow { Type = type, Operator = op, Value = value }.Evaluate(v1, v2));
    }

    // The order-flow table settings: a copy holds its own rows, so a row turned off on the copy leaves the original's.
    [Fact]
    public void OrderFlowTableValues_Copy_HoldsItsOwnRows()
    {
        var original = new OrderFlowTableValues();
        var copy = (OrderFlowTableValues)original.Clone();
        copy.ShowAsks = false;
        Assert.Equal((true, 11, 10), (original.ShowAsks, original.RowsCount, copy.RowsCount));
    }

    // The renderer parameters' setter copies the brushes too and the parameters' constructor makes some: neither
    // can run here, so the settings are put in place as the renderer parameters would hold them.
    static EVDELIX_OrderFlowChart ChartWithUnfinishedBusiness() => Refused<EVDELIX_OrderFlowChart>(c =>
    {
        var p = RuntimeHelpers.GetUninitializedObject(typeof(PatternUnfinishedBusinessParameters));
        Field(typeof(OrderFlowPatternParametersBase), "isActive").SetValue(p, true);
        Field(typeof(OrderFlowChartRendererParameters), "patternUnfinishedBusinessParameters").SetValue(c.RendererParameters, p);
    });

    static string Flags(PatternUnfinishedBusiness p) => string.Concat(new[] { "hasLowBid", "hasLowAsk", "hasHighBid", "hasHighAsk", "hasUnfinishedBusiness" }
        .Select(f => (bool)typeof(PatternUnfinishedBusiness).GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p) ? "1" : "0"));

    // Unfinished business: the bar's high or low row traded on both sides; the larger side (both when equal) is marked.
    [Theory]
    [InlineData(0, 0, 0, 0, "00000")]
    [InlineData(5, 3, 0, 4, "10001")]
    [InlineData(2, 2, 1, 9, "11011")]
    [InlineData(0, 7, 4, 4, "00111")]
    public void UnfinishedBusiness_MarksHighAndLowRowsTradedOnBothSides(long lowBid, long lowAsk, long highBid, long highAsk, string flags)
    {
        var chart = ChartWithUnfinishedBusiness();
        var pattern = (PatternUnfinishedBusiness)PatternFactory.CreatePattern(typeof(PatternUnfinishedBusiness), chart.Engine);
        var bar = new OrderFlowBar(chart.Engine, 0);
        foreach (var (price, bid, ask) in new[] { (5000.00, lowBid, lowAsk), (5000.25, 0L, 50L), (5000.50, highBid, highAsk) })
        {
            var row = new OrderFlowRow(bar, chart.Engine.InstrumentPrice.ToTicks(price), TickPlacement.AtBid, bid);
            row.AddVolume(TickPlacement.AtAsk, ask);
            bar.Rows.Add(price, row);
        }
        pattern.Calculate(bar, bar.Rows.HighestValue);
        Assert.Equal(flags, Flags(pattern));
    }

    // Order Flow Markers: trades of at least the minimal size get a row per side and price, in the order they last grew.
    [Fact]
    public void MarkersBar_MarksTradesFromTheMinimalSize_PerSideAndPrice()
    {
        var markers = Refused<EVDELIX_OrderFlowMarkers>();
        var first = T(5000.00, TickPlacement.AtAsk, 12, 3, "2026-03-02 11:30");
        var bar = new TradesBar(markers.Engine, first);
        foreach (var t in new[] { first, T(5000.00, TickPlacement.AtAsk, 4), T(5000.00, TickPlacement.AtBid, 30), T(5000.25, TickPlacement.BetweenBidAsk, 99),
            T(4999.75, TickPlacement.BelowBid, 10), T(5000.00, TickPlacement.AtAsk, 20), T(5000.00, TickPlacement.AtAsk, 15) })
            bar.ProcessTick(t, 10, -1);

        Assert.Equal((3, DateTime.Parse("2026-03-02 11:30"), 99L), (bar.BarIndex, bar.Time, bar.MaxTradeVolumeInBar));
        Assert.Equal(new[] { "Bid 30/5000", "Bid 10/4999.75", "Ask 12/20/15/5000" }, bar.RenderingOrderTrades.Select(r => $"{r.Type} {r.TradesString}"));
        Assert.Equal(20L, bar.RowAskTrades[5000.00].MaxTradeVolume);
        Assert.Null(bar.RowAskTrades[5000.25]);
    }

    // Div Delta's alert on a series (here: delta turning negative against the price) fires once per crossing.
    [Fact]
    public void DivDeltaAlert_FiresWhenTheDeltaCrosses_AndRearmsOnTheInverseCondition()
    {
        var divDelta = Refused<EVDELIX_DivDelta>();
        var alert = (DivDeltaAlert)RuntimeHelpers.GetUninitializedObject(typeof(DivDeltaAlert));
        foreach (var (field, value) in new (string, object)[] { ("conditionType", ConditionType.Numeric), ("numericCondition", new NumericCondition(NumericOperatorType.IsLessThan, 0)),
            ("isEnabled", true), ("resetType", AlertResetType.OnInverseCondition), ("dataSeries", DataSeriesType.Delta) })
            Field(alert.GetType(), field).SetValue(alert, value);
        Field(typeof(AlertConditionBase), "<CanBeTriggered>k__BackingField").SetValue(alert, true);

        var fired = new[] { 5, -3, -4, 2, -1, -1 }.Select(d => alert.Check(divDelta.Engine, d)).ToArray();
        Assert.Equal(new[] { false, true, false, false, true, false }, fired);
    }

    static FieldInfo Field(Type type, string name)
    {
        for (var t = type; t != null; t = t.BaseType)
            if (t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly) is FieldInfo f)
                return f;
        throw new MissingFieldException(type.Name, name);
    }
}
