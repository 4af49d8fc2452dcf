/*
 * Runs the Large Bar indicator and the analyzer columns through a test host, and checks the
 * helpers they rely on: price rounding to ticks and levels, Fibonacci level parsing, value
 * filters, numeric and text conditions, enum label converters and cell conditions. Host-run tests
 * either read the host's text output line by line or take the running script and query its engine.
 * Runs started with Terminate false are set to Terminated in finally so the script does not stay
 * live. Members that need WPF to run are reached by reflection, or through objects built without
 * their constructors.
 */
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Condition;
using EVDELIX.Core.MarketAnalyzer;
using EVDELIX.Core.Session;
using EVDELIX.Indicator.LargeBar.Classes;
using EVDELIX.Indicator.LargeBar.Core;
using EVDELIX.MarketAnalyzer;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Indicators.Altezo;
using NinjaTrader.NinjaScript.MarketAnalyzerColumns.Altezo;
using Xunit;

namespace EVDELIX.Tests;

// The core's jobs (Large Bar, the columns over its engine) and the rules they rest on.
public class CoreTests
{
    /// <summary>
    /// Keeps the lines that start with the prefix, ": " and a '2', cuts off prefix and ": ", and
    /// joins what is left with " | ". For example "large bar: 2026-03-02 12:00 high …" becomes
    /// "2026-03-02 12:00 high …". Lines with the prefix whose text does not start with '2' are left
    /// out.
    /// </summary>
    static string Found(string text, string prefix) =>
        string.Join(" | ", text.Split('\n').Where(l => l.StartsWith(prefix + ": 2")).Select(l => l.Substring(prefix.Length + 2).Trim()));

    /// <summary>
    /// With BarsBackCount 5 and PercentSize 200, Session max range reports six large bars and the
    /// renderer draws only the last. Average range reports three and the renderer draws none. Both
    /// modes find the 32-tick bar from 4999.5 to 5007.5: 61.8% of its 8-point range gives 4999.5 +
    /// 4.944 = 5004.444, printed as 5004.5, the nearest 0.25 tick.
    /// </summary>
    [Theory]
    [InlineData("Session max range", "2026-03-02 10:00 high 5001.75 low 4999.25 range 10 ticks | 2026-03-02 11:00 high 5002.75 low 4999.75 range 12 ticks | 2026-03-02 12:00 high 5007.5 low 4999.5 range 32 ticks | 2026-03-03 10:00 high 5006 low 5003 range 12 ticks | 2026-03-03 11:00 high 5008 low 5003.5 range 18 ticks | 2026-03-03 13:00 high 5007.75 low 4997.5 range 41 ticks", "2026-03-03 13:00 high 5007.75 low 4997.5 range 41 ticks")]
    [InlineData("Average range", "2026-03-02 10:00 high 5001.75 low 4999.25 range 10 ticks | 2026-03-02 12:00 high 5007.5 low 4999.5 range 32 ticks | 2026-03-03 13:00 high 5007.75 low 4997.5 range 41 ticks", "")]
    public void LargeBar_FindsLargeBarsAndFiboLevels_FromTheStart(string mode, string found, string drawn)
    {
        var run = TestHost.Run("indicator", "LargeBar", null, "ProcessHistoricalData=true", "FiboLevels=0;61.8;100", "CalculationMode=" + mode, "BarsBackCount=5", "PercentSize=200");
        Assert.Equal(found, Found(run.Text, "large bar"));
        Assert.Contains("large bar: 2026-03-02 12:00 high 5007.5 low 4999.5 range 32 ticks\n  fibo 100% 5007.5, 61.8% 5004.5, 0% 4999.5", run.Text.Replace("\r", ""));
        Assert.Equal(drawn, Found(run.Text, "renderer draws"));
    }

    [Theory]
    [InlineData(SessionType.Day, 1, "0-11 12-23")]
    [InlineData(SessionType.Minute, 120, "0-0 1-4 5-8 9-11 12-12 13-16 17-20 21-23")]
    [InlineData(SessionType.Week, 1, "0-23")]
    public void SessionManager_SplitsBarsIntoSessions_BarAtTheEndBelongsToIt(SessionType type, int value, string sessions)
    {
        // Sessions start at 17:00, and each pair printed is a session's first and last bar index.
        // Day gives two sessions over bars 0–23 and Week puts all of them in one. 120 minutes cuts
        // the bars into blocks, some holding a single bar (0-0, 12-12).
        var o = new HostRun.Options { SessionStart = TimeSpan.FromHours(17), Terminate = false, Setup = s => ((EVDELIX_LargeBar)s).SessionSettings = new SessionSettings(type, value) };
        var script = (EVDELIX_LargeBar)TestHost.Run("indicator", "LargeBar", o, "ProcessHistoricalData=true").Script;
        try
        {
            Assert.Equal(sessions, string.Join(" ", script.Engine.SessionManager.Sessions.Select(s => s.StartBar + "-" + s.EndBar)));
            // The second day session's Start is a date with no time of day, although sessions
            // begin at 17:00.
            if (type == SessionType.Day)
                Assert.Equal(new DateTime(2026, 3, 3), script.Engine.SessionManager.Sessions[1].Start);
        }
        finally { script.SetState(State.Terminated); }
    }

    [Theory]
    [InlineData(4, null, 4, "2026-03-02 12:00 5001 5007.5 4999.5 5006 3100")]
    [InlineData(-1, null, 22, "2026-03-03 15:00 5000.75 5003 4999.75 5002 1500")]
    [InlineData(5, 9, 9, "2026-03-02 12:30 5006 5007 5004 5005 1400")]
    [InlineData(24, null, -1, null)]
    [InlineData(-24, null, -1, null)]
    public void EngineBars_BuildsBarTicks_ByAbsoluteOrRelativeIndex(int index, int? newIndex, int barIndex, string bar)
    {
        var script = (EVDELIX_LargeBar)TestHost.Run("indicator", "LargeBar", new HostRun.Options { Terminate = false }, "ProcessHistoricalData=true").Script;
        try
        {
            // A non-negative index is absolute and a negative one is relative: -1 resolves to bar
            // 22, and 24 and -24 are out of range and give null. A second argument sets the
            // BarIndex of the returned tick: index 5 with 9 gives a tick stamped 9. GetClose(4)
            // matches bar 4's close of 5006.
            var tick = script.Engine.Bars.GetBar(index, newIndex);
            Assert.Equal(bar, tick == null ? null : string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm} {1} {2} {3} {4} {5}", tick.Time, tick.Open, tick.High, tick.Low, tick.Close, tick.Volume));
            if (tick != null)
                Assert.Equal((barIndex, true, false, 5006.0), (tick.BarIndex, tick.IsBar, tick.IsDailyBar, script.Engine.Bars.GetClose(4)));
        }
        finally { script.SetState(State.Terminated); }
    }

    /// <summary>
    /// Tick size 0.25. The multiplicator groups ticks into levels, so with 4 each level spans 1.0.
    /// </summary>
    static InstrumentPrice Price(int multiplicator) => new InstrumentPrice(new Instrument("TEST 0.25", new MasterInstrument(0.25)), multiplicator);

    /// <summary>
    /// With one tick per level, 101.3 rounds to 101.25 and ceils to 101.5, an on-grid 101.25 ceils
    /// to itself, and 101.45 floors to 101.25. With four ticks per level the grid step is 1.0:
    /// 101.3 lies in the level 101–102 with middle 101.5, and it rounds to 101.
    /// </summary>
    [Theory]
    [InlineData(1, "ToTicks", 101.3, 405)]
    [InlineData(1, "Round", 101.3, 101.25)]
    [InlineData(1, "Ceiling", 101.3, 101.5)]
    [InlineData(1, "Ceiling", 101.25, 101.25)]
    [InlineData(1, "Floor", 101.45, 101.25)]
    [InlineData(4, "ToTicks", 101.3, 102)]
    [InlineData(4, "GetLevelLowPrice", 101.3, 101)]
    [InlineData(4, "GetLevelMiddlePrice", 101.3, 101.5)]
    [InlineData(4, "GetLevelHighPrice", 101.3, 102)]
    [InlineData(4, "Round", 101.3, 101)]
    public void InstrumentPrice_RoundsToTicksAndLevels(int multiplicator, string method, double price, double expected)
    {
        var p = Price(multiplicator);
        // Methods are looked up by name with one double parameter, so renaming one or changing its
        // parameters fails at run time with a null reference, not at compile time.
        Assert.Equal(expected, Convert.ToDouble(typeof(InstrumentPrice).GetMethod(method, new[] { typeof(double) }).Invoke(p, new object[] { price })));
    }

    // An on-grid price whose division by the level size comes out a hair off the whole number stays on its level.
    [Theory]
    [InlineData(0.1, 1, "Floor", 0.3, 0.3)]
    [InlineData(0.02, 1, "Ceiling", 0.14, 0.14)]
    [InlineData(0.01, 2, "ToTicks", 0.14, 7)]
    public void InstrumentPrice_KeepsPricesOnTheGridOnTheirLevel(double tickSize, int multiplicator, string method, double price, double expected)
    {
        // In doubles 0.3/0.1 is 2.9999999999999996, yet Floor must still return 0.3. The other
        // cases expect Ceiling to keep 0.14 with 0.02 ticks, and ToTicks to give 7 for 0.14 with
        // 0.01 ticks and two per level.
        var p = new InstrumentPrice(new Instrument("TEST", new MasterInstrument(tickSize)), multiplicator);
        Assert.Equal(expected, Convert.ToDouble(typeof(InstrumentPrice).GetMethod(method, new[] { typeof(double) }).Invoke(p, new object[] { price })));
    }

    [Fact]
    public void StandardDeviation_OfARange_DividesByTheRangesCount()
    {
        // Arguments 1 and 3 select the values 2 and 4. Their mean is 3 and each deviation is 1, so
        // dividing by the count 2 gives variance 1 and deviation 1. Dividing by one less would
        // give √2.
        Assert.Equal(1, new[] { 9d, 2, 4 }.StandardDeviation(1, 3));
    }

    /// <summary>
    /// A holder with one enum property carrying the attribute, so the test has a property whose
    /// allowed values it can change.
    /// </summary>
    sealed class WithAllowedDays
    {
        [AllowedEnumValues(typeof(DayOfWeek))]
        public DayOfWeek Day { get; set; }
    }

    [Fact]
    public void Binding_ChangesTheAllowedEnumValuesOfAProperty()
    {
        var values = new Enum[] { DayOfWeek.Monday };
        new WithAllowedDays().ChangePropertyAllowedEnumValues("Day", typeof(DayOfWeek), values);
        // Same, not Equal: the attribute must hold the very array passed in. The change is read
        // from the type's descriptor, not from the instance it was called on.
        Assert.Same(values, ((AllowedEnumValuesAttribute)TypeDescriptor.GetProperties(typeof(WithAllowedDays))["Day"].Attributes[typeof(AllowedEnumValuesAttribute)]).Values);
    }

    [Fact]
    public void InstrumentPrice_MeasuresDistancesInTicks()
    {
        var p = Price(1);
        // Distance is signed, in ticks from the second price to the first: 101.5 from 101 is +2,
        // and reversed it is -2. TicksCount includes both ends, so 101 to 101.5 is 3. With a third
        // argument of 2 the two-tick span counts 1. ToPrice(408) is 408 × 0.25 = 102.
        Assert.Equal((2, -2, 3, 1, 102.0), (p.Distance(101.5, 101), p.Distance(101, 101.5), p.TicksCount(101, 101.5), p.Distance(101.5, 101, 2), p.ToPrice(408)));
        // "101.3-2" reads as 101.75, and text that cannot be read gives 0.
        Assert.Equal((101.75, 0.0, 1), (p.GetPrice("101.3-2"), p.GetPrice("x"), p.Multiplicator));
    }

    [Theory]
    [InlineData(0.25, 2, 5000.3, "5000.25")]
    [InlineData(0.5, 1, 5000.3, "5000.5")]
    [InlineData(0.0001, 4, 1.23456, "1.2346")]
    [InlineData(1, 0, 5000.3, "5000")]
    public void InstrumentPrice_CountsTheTickSizesDecimals_AndFormatsPricesWithThem(double tickSize, int decimals, double price, string text)
    {
        // DecimalsCount is the number of decimals in the tick size. Formatting snaps to the tick
        // before printing: 5000.3 prints 5000.25 with 0.25 ticks, 5000.5 with 0.5, and 5000 with
        // 1. 1.23456 with 0.0001 prints 1.2346.
        var p = new InstrumentPrice(new Instrument("TEST " + tickSize, new MasterInstrument(tickSize)), 1);
        var culture = CultureInfo.CurrentCulture;
        // The invariant culture makes the separator '.'. The culture is restored in finally
        // because it is thread state that later tests on the same thread would inherit.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try { Assert.Equal((decimals, text), (p.DecimalsCount, p.FormatPriceNumber(price))); }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    /// <summary>
    /// Parts may be separated by comma, semicolon or space, and each is stored as its percentage ×
    /// 10 (61.8 → 618), highest first. "max" and "min" become 1000 and 0, and unreadable parts are
    /// skipped. 50.04 becomes 500 and merges with 50.
    /// </summary>
    [Theory]
    [InlineData("61.8, 38.2;min max", "1000,618,382,0")]
    [InlineData("50;50.04;x;-23.6", "500,-236")]
    [InlineData("", "")]
    [InlineData(null, "")]
    public void FiboLevels_AreParsedIntoKeys_HighestFirst(string levels, string keys)
    {
        var parameters = new LargeBarParameters();
        int changed = 0;
        // The event fires on each assignment, twice here, even when the new text is empty or null.
        parameters.FiboLevelsChanged += () => changed++;
        parameters.FiboLevels = "10";
        parameters.FiboLevels = levels;
        Assert.Equal(keys, string.Join(",", parameters.FiboLevelsKeys));
        Assert.Equal(2, changed);
    }

    [Theory]
    [InlineData(ValueFilterMode.None, false, -100, true)]
    [InlineData(ValueFilterMode.LargerThan, false, 5, false)]
    [InlineData(ValueFilterMode.LargerThanOrEqual, false, 5, true)]
    [InlineData(ValueFilterMode.SmallerThan, false, -7, true)]
    [InlineData(ValueFilterMode.SmallerThan, true, -7, false)]
    [InlineData(ValueFilterMode.SmallerThanOrEqual, true, -5, true)]
    [InlineData(ValueFilterMode.LargerThan, true, -6, true)]
    public void ValueFilter_PassesByModeOnPlainOrAbsoluteValue(ValueFilterMode mode, bool absolute, double value, bool pass)
    {
        // Size is 5. With AbsoluteValue the magnitude is compared, so -7 passes SmallerThan
        // plainly but not absolutely (7 > 5). -5 passes SmallerThanOrEqual absolutely, and -6
        // passes LargerThan absolutely. None lets even -100 through.
        Assert.Equal(pass, new ValueFilter { Mode = mode, Size = 5, AbsoluteValue = absolute }.Pass(value));
    }

    [Theory]
    [InlineData(NumericOperatorType.Equals, false, "10.00000000001", true)]
    [InlineData(NumericOperatorType.IsNotEqual, false, "10.1", true)]
    [InlineData(NumericOperatorType.IsGreaterThan, false, "10", false)]
    [InlineData(NumericOperatorType.IsGreaterThanOrEqualTo, false, "10", true)]
    [InlineData(NumericOperatorType.IsLessThan, false, "-11", true)]
    [InlineData(NumericOperatorType.IsLessThan, true, "-11", false)]
    [InlineData(NumericOperatorType.IsLessThanOrEqualTo, false, "10", true)]
    [InlineData(NumericOperatorType.CrossAbove, false, "10,10.5", true)]
    [InlineData(NumericOperatorType.CrossAbove, false, "10.5,11", false)]
    [InlineData(NumericOperatorType.CrossBelow, false, "10,9", true)]
    [InlineData(NumericOperatorType.CrossBelow, true, "11,-9", true)]
    public void NumericCondition_ChecksEachOperator(NumericOperatorType op, bool absolute, string values, bool expected)
    {
        // Target 10. Equals tolerates a tiny difference (10.00000000001 is equal), and IsAbsolute
        // compares magnitudes, so -11 is not less. CrossAbove is true from 10 to 10.5 but false
        // from 10.5 to 11. Absolute CrossBelow is true from 11 to -9, since 9 < 10.
        var condition = new NumericCondition(op, 10) { IsAbsolute = absolute };
        bool result = false;
        // Values are fed in order and only the last result is kept. One-value cases test a plain
        // comparison; two-value cases test the move from the first value to the second.
        foreach (var v in values.Split(','))
            result = condition.Check(double.Parse(v, CultureInfo.InvariantCulture));
        Assert.Equal(expected, result);
    }

    [Theory]
    [InlineData(TextOperatorType.Equals, "yes", true)]
    [InlineData(TextOperatorType.IsNotEqual, "YES", false)]
    [InlineData(TextOperatorType.IsGreaterThan, "z", true)]
    [InlineData(TextOperatorType.IsLessThan, "a", true)]
    [InlineData(TextOperatorType.Contains, "-yes-", true)]
    [InlineData(TextOperatorType.StartsWith, "Yesterday", true)]
    [InlineData(TextOperatorType.EndsWith, "eyes", true)]
    [InlineData(TextOperatorType.EndsWith, "no", false)]
    [InlineData(TextOperatorType.IsNotEqual, null, false)]
    public void TextCondition_ChecksEachOperator(TextOperatorType op, string text, bool expected)
    {
        // The target is "YES". The comparisons ignore case: "yes" is equal, "YES" is not unequal,
        // and "-yes-", "Yesterday" and "eyes" match. "z" sorts after it and "a" before it, and a
        // null text fails IsNotEqual.
        Assert.Equal(expected, new TextCondition(op, "YES").Check(text));
    }

    [Theory]
    [InlineData(typeof(NumericOperatorType), NumericOperatorType.IsGreaterThanOrEqualTo, ">=")]
    [InlineData(typeof(TextOperatorType), TextOperatorType.StartsWith, "starts with")]
    [InlineData(typeof(LargeBarCalculationMode), LargeBarCalculationMode.AverageRange, "Average range")]
    [InlineData(typeof(SessionType), SessionType.Week, "Week")]
    public void EnumDataConverter_ShowsTheLabel_AndParsesLabelOrName(Type type, object value, string label)
    {
        // Each enum's converter writes its display label. It reads that label, or the member name,
        // back to the same value, and throws on text that is neither.
        var converter = TypeDescriptor.GetConverter(type);
        Assert.Equal(label, converter.ConvertToInvariantString(value));
        Assert.Equal(value, converter.ConvertFromInvariantString(label));
        Assert.Equal(value, converter.ConvertFromInvariantString(value.ToString()));
        Assert.ThrowsAny<Exception>(() => converter.ConvertFromInvariantString("no such label"));
    }

    // The columns check the TraderCop product first; without a licence nothing is computed.
    [Theory]
    [InlineData("LargeBar")]
    [InlineData("LargeBarFibo")]
    public void Column_FromTheStart_ComputesNothing_AndItsEngineIsRefused(string name)
    {
        // Each of the 28 cells shows empty text or the licence marker, with its value left at
        // double.MinValue.
        var run = TestHost.Run("column", name);
        var cells = run.Text.Split('\n').Where(l => l.Contains(" cell \"")).ToList();
        Assert.Equal(28, cells.Count);
        Assert.All(cells, c => Assert.Matches("cell \"(-LICENSE-)?\" \\(value -1.7976931348623157E\\+308", c));

        // A second column of the run's type is built through its parameterless constructor and
        // given the run's bars. That way its engine can be created and started without Configure.
        var column = (MarketProfitPackMarketAnalyzerColumnBase)run.Script.GetType().GetConstructor(Type.EmptyTypes).Invoke(null);
        column.SetState(State.SetDefaults);
        column.SetBars(run.Script.Bars);
        var engine = column.onCreateEngine();
        // Start returns false without a licence. The engine stays inactive with no current bar
        // (-1) and posts the licence-failure notification.
        Assert.False(engine.Start());
        Assert.Equal((false, false, -1), (engine.IsLicensed, engine.IsActive, engine.CurrentBarIndex));
        Assert.Contains(engine.Notifications, n => n.Message == Resources.Notification_LicenseVerificationFailed);
    }

    // Without a licence the column's engine holds no bars; the column still passes through its states without an error.
    // Its engine is set as Configure sets it (Configure itself draws with WPF brushes).
    [Fact]
    public void Column_WithoutLicence_PassesTheTransitionWithoutError()
    {
        var column = new TC_LargeBar();
        column.SetState(State.SetDefaults);
        column.SetBars(TestHost.Run("column", "LargeBar").Script.Bars);
        typeof(MarketProfitPackMarketAnalyzerColumnBase).GetField("engine", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(column, column.onCreateEngine());
        // Log joins every log file in name order. Only text after the earlier length counts as
        // new, which holds only while new entries land in the last file by name.
        string Log() => string.Concat(Directory.GetFiles(Constants.Path_Log).OrderBy(f => f).Select(File.ReadAllText));
        var before = Log().Length;
        // Passing the three states logs the engine's unlicensed message but no StackTrace, so no
        // exception was logged on this path.
        foreach (var state in new[] { State.DataLoaded, State.Historical, State.Transition })
            column.SetState(state);
        var logged = Log().Substring(before);
        Assert.Contains("The engine is not licensed.", logged);
        Assert.DoesNotContain("StackTrace", logged);
    }

    // The cell condition's brushes cannot be made here (no WPF): the condition is built without its
    // constructor, holding only what Check reads.
    static TraderCopCellCondition Cell(ConditionType type, NumericCondition numeric, TextCondition text)
    {
        // GetUninitializedObject skips every constructor and field initialiser. Only the three
        // base-class fields set below hold values, and every other field stays null or zero.
        var cell = (TraderCopCellCondition)RuntimeHelpers.GetUninitializedObject(typeof(TraderCopCellCondition));
        foreach (var (field, value) in new (string, object)[] { ("conditionType", type), ("numericCondition", numeric), ("textCondition", text) })
            typeof(ConditionDetailBase).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cell, value);
        return cell;
    }

    [Theory]
    [InlineData(ConditionType.Numeric, 6.0, null, true)]
    [InlineData(ConditionType.Numeric, 4.0, "6", false)]
    [InlineData(ConditionType.Numeric, null, "6", false)]
    [InlineData(ConditionType.Text, null, "YES", true)]
    [InlineData(ConditionType.Text, 6.0, null, true)]
    [InlineData(ConditionType.Text, 6.0, "NO", false)]
    public void CellCondition_ChecksTheConditionOfItsType(ConditionType type, double? value, string text, bool expected)
    {
        // Numeric type: 6 > 5 passes, 4 fails, and a missing number fails even with text present.
        // Text type: "YES" contains "YES" and passes. With a number given, the text condition
        // becomes Contains "6"; no text then passes and "NO" fails.
        var cell = Cell(type, new NumericCondition(NumericOperatorType.IsGreaterThan, 5), new TextCondition(TextOperatorType.Contains, type == ConditionType.Text && value != null ? "6" : "YES"));
        Assert.Equal(expected, cell.Check(value, text));
    }

    [Theory]
    [InlineData(TC_LargeBar.ColumnValueType.IsCreated, 1, "YES")]
    [InlineData(TC_LargeBar.ColumnValueType.IsCreated, 2, "YES")]
    [InlineData(TC_LargeBar.ColumnValueType.IsCreated, 0, "NO")]
    [InlineData(TC_LargeBar.ColumnValueType.Range, 12.9, "12")]
    [InlineData(TC_LargeBar.ColumnValueType.Range, -3.7, "-3")]
    public void LargeBarColumn_FormatsItsValueText(TC_LargeBar.ColumnValueType valueType, double value, string expected)
    {
        var column = new TC_LargeBar { ValueType = valueType, CurrentValue = value };
        // IsCreated shows YES for any nonzero value tested (1 or 2) and NO for 0. Range drops the
        // fraction toward zero: 12.9 shows 12, -3.7 shows -3.
        Assert.Equal(expected, typeof(TC_LargeBar).GetMethod("onColumnGetValueText", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(column, null));
    }
}
