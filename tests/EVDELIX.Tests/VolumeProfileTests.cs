/*
 * Tests volume profile building and its statistics on one Large Bar engine, which is created
 * lazily on first use from a host run that stays alive. Two further tests cover licence refusal at
 * start and the VWAP engine's CSV export. Profiles are built either from (price, volume, trades)
 * rows through AddVolume or from ticks through Distribute. Statistics have to be attached with
 * AddStatistics before RecalculateAllStatistics fills their results. The engine is shared by every
 * test, and a test that changes its Multiplicator puts it back in a finally block.
 */
using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Common.Profile;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Common.Profile.Statistics.MaxSum;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Common.Profile.Statistics.VolumeNodes;
using EVDELIX.Core;
using EVDELIX.Core.Session;
using EVDELIX.Indicator.VwapMarketProfile.Classes;
using EVDELIX.Indicator.VwapMarketProfile.Core;
using System.Globalization;
using System.Reflection;
using EVDELIX.Common.Profile.Statistics.NakedLines;
using NinjaTrader.NinjaScript.Indicators.Altezo;
using Xunit;

namespace EVDELIX.Tests
{
    public class VolumeProfileTests
    {
        // The profile classes run on a real engine that needs no licence: Large Bar's, over the start's bars (ES, tick 0.25).
        static readonly Lazy<IEngine> LargeBarEngine = new Lazy<IEngine>(() =>
            ((EVDELIX_LargeBar)TestHost.Run("indicator", "LargeBar", new HostRun.Options { Terminate = false }, "ProcessHistoricalData=true").Script).Engine);

        /// <summary>
        /// Both indicators print the unlicensed engine line. For VwapMarketProfile the second
        /// expected string is that same line, so only VolumeProfiles has an extra notification to
        /// check.
        /// </summary>
        [Theory]
        [InlineData("VolumeProfiles", "notification Error: License verification failed.")]
        [InlineData("VwapMarketProfile", "engine: licensed False, active False, bars processed 0")]
        public void The_start_is_refused_without_a_licence(string name, string shown)
        {
            var text = TestHost.Run("indicator", name).Text;

            Assert.Contains("engine: licensed False, active False, bars processed 0", text);
            Assert.Contains(shown, text);
        }

        /// <summary>
        /// A profile that defaults to Total data counts only the total side of each row. The
        /// side-filling tests pass All instead.
        /// </summary>
        static VolumeProfile Profile(VolumeProfileDataType type = VolumeProfileDataType.Total) =>
            new VolumeProfile(LargeBarEngine.Value, type, VolumeType.VolumeWeightedTpo);

        // Each session row fills the header's columns in its order (a session without value areas leaves theirs
        // empty), its bars' rows the last seven. Without a licence the engine holds no bars or sessions: it is handed them.
        [Fact]
        public void The_vwap_export_writes_each_session_and_its_bars_under_the_header()
        {
            var script = (EVDELIX_VwapMarketProfile)TestHost.Run("indicator", "VwapMarketProfile", new HostRun.Options { Terminate = false }).Script;
            // The private engineBars and allSessions fields are set by name through reflection, so
            // renaming either field breaks this test at run time, not at compile time.
            typeof(EngineBase<VwapMarketProfileParameters>).GetField("engineBars", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(script.Engine, new EngineBars(script.Engine, 0));
            // The session spans 09:00–16:00 and covers bars 2 to 3, so the export should write one
            // row for each of those bars.
            var session = new Session(script.Engine, 0, new SessionTimes(new DateTime(2026, 3, 2, 9, 0, 0), new DateTime(2026, 3, 2, 16, 0, 0), true, true))
                { Open = 5000, High = 5002, Low = 4999, Poc = 5001, Mean = 5000.5, VaMean = 5000.75, OpenRange = new LowHighRange(4999.5, 5001) };
            session.UpdateStartBar(2);
            session.UpdateEndBar(3);
            typeof(VwapMarketProfileEngine).GetField("allSessions", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(script.Engine, new List<Session> { session });
            var folder = Path.Combine(TestHost.UserDataDir, "SyroVex", "Export");
            // Files that already exist are collected first, so Except isolates the new export and
            // Assert.Single fails if there are zero or two new files.
            var before = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
            var culture = CultureInfo.CurrentCulture;
            // The invariant culture makes decimals print with '.', e.g. 5000.5. The caller's
            // culture is restored even if the export throws.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try { script.Engine.ExportToCsvFile(); }
            finally { CultureInfo.CurrentCulture = culture; }

            var lines = File.ReadAllLines(Assert.Single(Directory.GetFiles(folder, "MarketProfile Vwap_*.csv").Except(before)));
            Assert.StartsWith("Session;Open Time;Close Time;Open Bar;Close Bar;Open;High;Low;", lines[0]);
            // After the four empty fields come 4999.5 and 5001, then 5001, 5000.5 and 5000.75.
            // These match OpenRange low and high, Poc, Mean and VaMean as set above, in that
            // order.
            Assert.Equal("0;2026-03-02 09:00:00;2026-03-02 16:00:00;2;3;5000;5002;4999;;;;;4999.5;5001;5001;5000.5;5000.75", lines[1]);
            Assert.Equal(new[] { "2", "3" }, lines.Skip(2).Select(l => l.Split(';')[0]));
            // Only the header and the bar rows are required to have 21 fields; the session row is
            // not counted here.
            Assert.All(lines.Skip(2).Prepend(lines[0]), l => Assert.Equal(21, l.Split(';').Length));
        }

        // (price, volume, trades): each trade adds volume / trades.
        static VolumeProfile Profile(params (double price, long volume, int trades)[] rows)
        {
            var profile = Profile();
            foreach (var (price, volume, trades) in rows)
                for (int i = 0; i < trades; i++) profile.AddVolume(price, volume / trades);
            return profile;
        }

        static Tick Trade(double price, long volume, TickPlacement placement) =>
            new Tick(TickType.Tick, 0) { Price = price, Volume = volume, TickPlacement = placement, Time = new DateTime(2025, 1, 2, 10, 0, 0) };

        static PocVaStatisticsResult PocVa(VolumeProfile profile, VaCalculationMode mode)
        {
            var stats = new PocVaStatistics(profile, new PocVaStatisticsSettings { VaMode = mode, CalculationMode = PocVaStatisticsMode.Poc | PocVaStatisticsMode.Va1 | PocVaStatisticsMode.Va2 });
            // The statistic must be registered before recalculation, or its Result is never
            // filled.
            profile.AddStatistics(stats);
            profile.RecalculateAllStatistics(true);
            return stats.Result;
        }

        [Fact]
        public void Ticks_fill_price_rows_by_side_and_the_multiplier_merges_levels()
        {
            var profile = Profile(VolumeProfileDataType.All);
            profile.Distribute(Trade(100.00, 5, TickPlacement.AtAsk));
            profile.Distribute(Trade(100.00, 3, TickPlacement.BelowBid));
            profile.Distribute(Trade(100.25, 2, TickPlacement.BetweenBidAsk));

            var row = profile[100.00];
            // At 100.00 the two ticks give a total of 8 with count 2. AtAsk adds 5 to Ask and
            // BelowBid adds 3 to Bid.
            Assert.Equal((8L, 2, 5L, 3L), (row.Total.Volume, row.Total.Count, row.Ask.Volume, row.Bid.Volume));
            // A BetweenBidAsk tick adds to the total only.
            Assert.Equal((2L, 0L, 0L), (profile[100.25].Total.Volume, profile[100.25].Ask.Volume, profile[100.25].Bid.Volume));

            // Two ticks per level: 100.25 and 100.50 share the level priced 100.50.
            LargeBarEngine.Value.InstrumentPrice.Multiplicator = 2;
            // The engine is shared through the Lazy, so the multiplier has to be reset even when
            // an assertion fails.
            try
            {
                var merged = Profile();
                merged.Distribute(Trade(100.25, 4, TickPlacement.AtAsk));
                merged.Distribute(Trade(100.50, 6, TickPlacement.AtBid));
                Assert.Equal(1, merged.Count);
                // Both ticks land in one row priced 100.50 holding 4 + 6 = 10.
                Assert.Equal((100.50, 10L), (merged.Values[0].Price, merged.Values[0].Total.Volume));
            }
            finally { LargeBarEngine.Value.InstrumentPrice.Multiplicator = 1; }
        }

        [Theory]
        [InlineData(VaCalculationMode.Volume, 100.50, 100.25, 100.75, 100.00, 101.00)]
        [InlineData(VaCalculationMode.Tpo, 100.75, 100.25, 101.00, 100.00, 101.00)]
        [InlineData(VaCalculationMode.Vwap, 100.5208333, 100.25, 100.75, 100.00, 101.00)]
        public void Poc_and_value_areas_follow_the_calculation_mode(VaCalculationMode mode, double poc, double va1Low, double va1High, double va2Low, double va2High)
        {
            // Volume mode picks 100.50, which holds 50. Tpo picks 100.75, whose three trades are
            // the most. Vwap gives (100·10 + 100.25·20 + 100.5·50 + 100.75·30 + 101·10) / 120 =
            // 12062.5 / 120 ≈ 100.5208333.
            var result = PocVa(Profile((100.00, 10, 1), (100.25, 20, 2), (100.50, 50, 1), (100.75, 30, 3), (101.00, 10, 1)), mode);

            Assert.Equal(poc, result.Poc, 6);
            Assert.Equal((va1Low, va1High), (result.Va1.Low, result.Va1.High));
            Assert.Equal((va2Low, va2High), (result.Va2.Low, result.Va2.High));
        }

        [Theory]
        [InlineData(1, 100.25)]
        [InlineData(3, 100.75)]
        public void A_tie_for_the_poc_goes_to_the_busier_side_of_the_range(int tradesAbove, double poc)
        {
            // 100.25 and 100.75 tie at 40. The row at 101.00 holds volume 30 in both cases (30 / 1
            // or 3 × 10), and only its count changes from 1 to 3, which alone moves the POC from
            // 100.25 to 100.75.
            var result = PocVa(Profile((100.00, 10, 1), (100.25, 40, 1), (100.50, 5, 1), (100.75, 40, 1), (101.00, 30, tradesAbove)), VaCalculationMode.Volume);

            Assert.Equal(poc, result.Poc);
        }

        [Fact]
        public void An_empty_profile_has_no_poc_or_value_area()
        {
            // With no rows, Poc stays 0 and Va1 stays null, so callers must check for null before
            // reading a value area.
            var result = PocVa(Profile(), VaCalculationMode.Volume);

            Assert.Equal(0, result.Poc);
            Assert.Null(result.Va1);
        }

        [Fact]
        public void Max_sum_holds_the_totals_and_the_largest_row_per_side()
        {
            var profile = Profile(VolumeProfileDataType.All);
            profile.Distribute(Trade(100.00, 5, TickPlacement.AtAsk));
            profile.Distribute(Trade(100.25, 7, TickPlacement.AtAsk));
            profile.Distribute(Trade(100.25, 4, TickPlacement.AtBid));
            profile.RecalculateAllStatistics(true);

            // Sums: volume 5 + 7 + 4 = 16 over 3 ticks. The largest total row is 100.25 with 7 + 4
            // = 11, and the largest ask row is 100.25 with 7.
            var result = ((MaxSumStatistics)profile.GetStatistics(VolumeProfileStatisticsType.MaxSum)).Result;
            Assert.Equal((16L, 3, 11L, 7L), (result.GetSumVolumeValue(VolumeProfileStatisticsDataType.TotalVolume), result.GetSumCountValue(VolumeProfileStatisticsDataType.TotalCount),
                result.GetMaxVolumeValue(VolumeProfileStatisticsDataType.TotalVolume), result.GetMaxVolumeValue(VolumeProfileStatisticsDataType.AskVolume)));
        }

        [Fact]
        public void Statistics_made_over_a_filled_profile_hold_their_result_at_once()
        {
            // Settings are null and RecalculateAllStatistics is never called, yet the constructor
            // already computes the result from the rows present.
            var stats = new MaxSumStatistics(Profile((100.00, 10, 1), (100.25, 20, 1)), null);

            Assert.Equal(20L, stats.Result.GetMaxVolumeValue(VolumeProfileStatisticsDataType.TotalVolume));
        }

        [Fact]
        public void Copied_value_area_sizes_equal_the_sources_whatever_the_target_held()
        {
            // Va2Size is set before Va1Size in the source. The copy must give 70 and 80 regardless
            // of that order and of the target's earlier values.
            var source = new PocVaStatisticsSettings { Va2Size = 80, Va1Size = 70 };
            var target = new PocVaStatisticsSettings { Va1Size = 20, Va2Size = 30 };

            target.CopyFrom(source);

            Assert.Equal((70, 80), (target.Va1Size, target.Va2Size));
        }

        [Theory]
        [InlineData(1, new[] { 101.00, 101.50 })]
        [InlineData(2, new[] { 101.00 })]
        public void Volume_nodes_are_found_and_close_ones_filtered(int minimalDistance, double[] hvns)
        {
            // The peaks are 101.00 (100) and 101.50 (90), two ticks apart. A minimum distance of 2
            // keeps only the larger one, while the LVNs 100.50 and 101.25 stay the same in both
            // cases.
            var profile = Profile((100.00, 10, 1), (100.25, 80, 1), (100.50, 10, 1), (100.75, 20, 1), (101.00, 100, 1), (101.25, 20, 1), (101.50, 90, 1), (101.75, 20, 1), (102.00, 10, 1));
            var stats = new VolumeNodesStatistics(profile, new VolumeNodesStatisticsSettings { PriceRange = 3, PeakFactor = 30, MinimalNodesDistanceTicks = minimalDistance });
            profile.AddStatistics(stats);
            profile.RecalculateAllStatistics(true);

            Assert.Equal(hvns, stats.Result.HvnPrices.Select(p => p.Price));
            Assert.Equal(new[] { 100.50, 101.25 }, stats.Result.LvnPrices.Select(p => p.Price));
        }

        // The profile covers bars 4-5 of the start's bars; bar 14 is the first later bar to reach 5007.50, none reaches 4997.00.
        [Theory]
        [InlineData(5007.50, 14)]
        [InlineData(4997.00, -1)]
        public void A_naked_poc_stays_open_until_a_later_bar_trades_through_it(double pocPrice, int endBar)
        {
            // The profile is tied to bars 4 to 5, so a naked line starts at bar 4 and is checked
            // only against later bars.
            var profile = new VolumeProfile(LargeBarEngine.Value, 4, 5, VolumeProfileDataType.Total, VolumeType.VolumeWeightedTpo);
            profile.AddStatistics(new PocVaStatistics(profile, new PocVaStatisticsSettings { VaMode = VaCalculationMode.Volume, CalculationMode = PocVaStatisticsMode.Poc }));
            var stats = new NakedLinesStatistics(profile, null);
            profile.AddStatistics(stats);
            // The POC price gets 9 against 5 one tick below, so it becomes the POC.
            profile.AddVolume(pocPrice - 0.25, 5); profile.AddVolume(pocPrice, 9);
            // Finishing the profile runs the statistics. An EndBarIndex of -1 means no later bar
            // reached the price, and IsClosed is expected only when a bar did.
            profile.FinishProfile(5);

            var poc = stats.Result.GetOfType(NakedLineType.Poc);
            Assert.Equal((pocPrice, 4, endBar, endBar >= 0), (poc.Price, poc.StartBarIndex, poc.EndBarIndex, poc.IsClosed));
        }

        [Fact]
        public void A_cumulative_profile_drops_a_session_by_subtracting_its_profile()
        {
            var first = Profile();
            var second = Profile();
            first.AddVolume(100.00, 10); first.AddVolume(100.25, 5);
            second.AddVolume(100.25, 7); second.AddVolume(100.50, 3);
            var cumulative = Profile();
            cumulative.AddProfile(first);
            cumulative.AddProfile(second);
            // The shared price 100.25 adds 5 + 7 = 12, and the rows stay in price order.
            Assert.Equal(new[] { 10L, 12L, 3L }, cumulative.Values.Select(r => r.Total.Volume));

            cumulative.SubtractProfile(first);
            cumulative.RemoveOutsideOfRange(100.25, 100.50);
            // After the first profile is subtracted, 7 remains at 100.25 and 3 at 100.50, and the
            // range cut drops anything at 100.00.
            Assert.Equal(new[] { 7L, 3L }, cumulative.Values.Select(r => r.Total.Volume));
        }
    }
}
