/*
 * Checks the Market Profile Plus indicator in two ways. A full host run shows that the start is
 * refused. The other tests rebuild what that refused start skipped: SlotsOfFirstDay keeps a
 * non-terminated run, sets the engine's bars by reflection and fills hourly TPO slots from the
 * run's bars, all in that order. Sessions, splits and the saved template are then checked against
 * those slots. The split list and the virgin line are tested alone.
 */
using System.Reflection;
using EVDELIX.Common.Data;
using EVDELIX.Core;
using EVDELIX.Indicator.MarketProfilePlus.Classes;
using EVDELIX.Indicator.MarketProfilePlus.Core;
using EVDELIX.Indicator.MarketProfilePlus.Render;
using NinjaTrader.NinjaScript.Indicators.Altezo;
using Xunit;

namespace EVDELIX.Tests;

// Market Profile Plus: refused from the start; its rules through the session, TPO slot, split list and virgin line.
public class MarketProfilePlusTests
{
    [Fact]
    public void The_start_is_refused_without_a_licence()
    {
        var text = TestHost.Run("indicator", "MarketProfilePlus").Text;

        Assert.Contains("engine: licensed False, active False, bars processed 0", text);
        Assert.Contains("notification Error: License verification failed.", text);
    }

    static DateTime T(int day, int h, int m = 0) => new DateTime(2026, 3, day, h, m, 0);

    // The refused engine over the start's 30-minute bars (ES, tick 0.25), with the bars Start gives a licensed one,
    // and one-hour TPO slots over the first day: two bars each, a bar on a slot's end belonging to it.
    static (EVDELIX_MarketProfilePlus Script, MarketProfilePlusEngine Engine) SlotsOfFirstDay()
    {
        // Terminate = false leaves the script unterminated after the run, so its engine and Bars
        // are still there to read.
        var script = (EVDELIX_MarketProfilePlus)TestHost.Run("indicator", "MarketProfilePlus", new HostRun.Options { Terminate = false }).Script;
        var engine = script.Engine;
        Assert.False(engine.IsValid);
        // The private field is declared on the generic base, and reflection on the derived type
        // does not return a base class's private fields, so the lookup goes through
        // EngineBase<MarketProfilePlusParameters>.
        typeof(EngineBase<MarketProfilePlusParameters>).GetField("engineBars", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(engine, new EngineBars(engine, 0));
        var bars = script.Bars;
        // Six slots start at 9:30, 10:30 … 14:30; the loop stops once start reaches 15:30.
        for (var start = T(2, 9, 30); start < T(2, 15, 30); start = start.AddHours(1))
        {
            // Passing TpoSlots.Count as the index keeps each slot's index equal to its place in
            // the list, which the session's slot ranges are later read against.
            var slot = new TpoSlot(engine, engine.TpoSlots.Count, start, start.AddHours(1));
            engine.TpoSlots.Add(slot);
            // Every bar is tested against every slot, and only ContainsTime decides membership, so
            // bars from other days land in no slot.
            for (int i = 0; i < bars.Count; i++)
                if (slot.ContainsTime(bars.GetTime(i)))
                    slot.Add(new Tick(TickType.Bar, i) { Time = bars.GetTime(i), Open = bars.GetOpen(i), High = bars.GetHigh(i), Low = bars.GetLow(i), Close = bars.GetClose(i), Volume = bars.GetVolume(i) });
        }
        return (script, engine);
    }

    [Fact]
    public void Tpo_slots_take_the_bars_of_their_length_until_they_are_done()
    {
        var (script, engine) = SlotsOfFirstDay();
        var slot = engine.TpoSlots[2];

        // The first slot's two bars are bars 0 and 1.
        Assert.Equal((0, 1), (engine.TpoSlots[0].StartBarIndex, engine.TpoSlots[0].EndBarIndex));
        Assert.Equal((5001.00, 5007.50, 4999.50, 5005.00), (slot.Open.Price, slot.High.Price, slot.Low.Price, slot.Close.Price));
        Assert.Equal(4500, slot.Profile.Sum(r => r.Total.Volume));

        // A finished slot takes no more bars.
        slot.IsDone = true;
        // Without IsDone this bar's 5010.00 high and 4990.00 low would widen the range; the check
        // below expects the values from before it.
        slot.Add(new Tick(TickType.Bar, 6) { Time = T(2, 12, 30), Open = 5005.00, High = 5010.00, Low = 4990.00, Close = 5009.00, Volume = 100 });
        Assert.Equal((5007.50, 4999.50, 5005.00), (slot.High.Price, slot.Low.Price, slot.Close.Price));

        // A cleared slot takes its range from the next bar.
        slot.IsDone = false;
        // After Clear the next bar sets the range alone: 5006.00/5004.00 is narrower than the old
        // 5007.50/4999.50, so nothing old survives.
        slot.Clear();
        slot.Add(new Tick(TickType.Bar, 6) { Time = T(2, 12, 30), Open = 5005.00, High = 5006.00, Low = 5004.00, Close = 5005.50, Volume = 100 });
        Assert.Equal((5006.00, 5004.00, 5005.50), (slot.High.Price, slot.Low.Price, slot.Close.Price));
    }

    [Fact]
    public void A_session_holds_its_tpo_and_volume_profiles_initial_balance_and_singles()
    {
        var (_, engine) = SlotsOfFirstDay();
        var session = new Session(engine, T(2, 9, 30), T(2, 15, 30));
        // The session's fields are read only after Recalculate has filled them from the engine's
        // slots.
        session.Recalculate();

        // The end index is inclusive: slots 0 through 5 are all six.
        Assert.Equal((0, 5), (session.StartTpoSlotIndex, session.EndTpoSlotIndex));
        Assert.Equal((5000.00, 5005.00, 4999.25, 5007.50), (session.Open.Price, session.Close.Price, session.Low.Price, session.High.Price));
        // The session's TPO map is keyed by price in ticks, and each entry's count is how many
        // slots traded that price.
        int Tpos(double price) => session.TpoSlots[engine.InstrumentPrice.ToTicks(price)].Count;
        Assert.Equal(new[] { 1, 2, 3, 2, 1, 2, 4, 2, 1 }, new[] { 4999.25, 4999.50, 5001.75, 5002.75, 5003.00, 5003.50, 5003.75, 5007.00, 5007.50 }.Select(Tpos));
        Assert.Equal((4999.25, 5002.75), (session.InitialBalance.Low, session.InitialBalance.High));
        // Here the open range (4999.25–5001.75) lies inside the initial balance (4999.25–5002.75).
        Assert.Equal((4999.25, 5001.75), (session.OpenRange.Low, session.OpenRange.High));
        Assert.Equal(new[] { (5007.25, 5007.25), (5003.00, 5003.25) }, session.Singles.Select(r => (r.Low, r.High)));
        // The volume profile is its slots' profiles; its POC/VA statistics compute only on a licensed engine.
        Assert.Equal((17450L, 945L, 94L), (session.Profile.Sum(r => r.Total.Volume), session.Profile[5005.50].Total.Volume, session.Profile[5007.50].Total.Volume));
    }

    [Fact]
    public void Sessions_split_at_a_time_take_the_slots_on_each_side_and_split_times_are_read_in_order()
    {
        var (script, engine) = SlotsOfFirstDay();
        var left = new Session(engine, T(2, 9, 30), T(2, 12, 30));
        var right = new Session(engine, T(2, 12, 30), T(2, 15, 30));
        left.Recalculate();
        right.Recalculate();

        // A split at 12:30 puts the slot starting there on the right: 0–2 on the left and 3–5 on
        // the right.
        Assert.Equal((0, 2, 3, 5), (left.StartTpoSlotIndex, left.EndTpoSlotIndex, right.StartTpoSlotIndex, right.EndTpoSlotIndex));
        // The left close is slot 2's close, the same 5005.00 seen on that slot in the slot test.
        Assert.Equal((5005.00, 5005.00), (left.Close.Price, right.Open.Price));

        // Commas, semicolons and spaces all separate entries; the bad token "x" and the repeated
        // 9:30 are dropped, and the rest are sorted.
        script.AutoSplitTimes = "14:00, 9:30;x 9:30";
        Assert.Equal(new[] { new TimeSpan(9, 30, 0), new TimeSpan(14, 0, 0) }, engine.Parameters.AutoSplitTimes);
        // Read back, the times come out as hh:mm:ss joined by commas.
        Assert.Equal("09:30:00,14:00:00", script.AutoSplitTimes);
    }

    [Fact]
    public void Custom_split_list_stays_sorted_trims_overlaps_and_survives_its_file()
    {
        var list = new CustomSessionSplitList();
        list.AddSplit(T(2, 13), T(2, 15));
        list.AddSplit(T(2, 10), T(2, 11));
        // This split overlaps 10:00–11:00, which is already in the list, and is cut at 10:00; it
        // then ends before the 11:30 split added next.
        list.AddSplit(T(2, 9), T(2, 12));
        list.AddSplit(T(2, 11, 30), T(2, 13));

        Assert.Equal(new[] { (T(2, 9), T(2, 10)), (T(2, 10), T(2, 11)), (T(2, 11, 30), T(2, 13)), (T(2, 13), T(2, 15)) }, list.Select(s => (s.Start, s.End)));

        string file = Path.Combine(TestHost.UserDataDir, "mpp-splits.xml");
        // The saved file is read back into a fresh list, and the pairs are compared in order.
        list.SaveToFile(file);
        var loaded = new CustomSessionSplitList();
        loaded.LoadFromFile(file);
        Assert.Equal(list.Select(s => (s.Start, s.End)), loaded.Select(s => (s.Start, s.End)));
    }

    [Fact]
    public void Split_sessions_are_saved_as_the_template_that_the_next_start_loads()
    {
        var (_, engine) = SlotsOfFirstDay();
        engine.Sessions.Add(new Session(engine, T(2, 9, 30), T(2, 12, 30)));
        engine.Sessions.Add(new Session(engine, T(2, 12, 30), T(2, 15, 30)));
        // The refused engine stops its split and merge paths at IsValid, so the step they end with is called itself.
        typeof(MarketProfilePlusEngine).GetMethod("CheckCustomSessionSplit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(engine, null);

        var loaded = new CustomSessionSplitList();
        // The template is read from the engine's default split file, the same name its private
        // method builds.
        loaded.LoadFromFile((string)typeof(MarketProfilePlusEngine).GetMethod("GetCustomSplitsDefaultFileName", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(engine, null));
        Assert.Equal(new[] { (T(2, 9, 30), T(2, 12, 30)), (T(2, 12, 30), T(2, 15, 30)) }, loaded.Select(s => (s.Start, s.End)));
    }

    [Fact]
    public void A_virgin_line_stays_virgin_until_a_later_session_trades_its_price()
    {
        var line = new MarketProfilePlusRenderer.VirginLine(5003.00, MarketProfilePlusRenderer.VirginLine.VirginLineType.Poc, null, 100f, 900f);

        // The range 5003.25–5008.00 misses 5003.00, so the line stays active and keeps its end at
        // 900.
        line.Reach(5003.25, 5008.00, 300f);
        Assert.Equal((true, 900f), (line.Active, line.EndPos));
        // A high equal to the line's price counts as reaching it: the line turns inactive and ends
        // at this position, 500.
        line.Reach(4997.50, 5003.00, 500f);
        Assert.Equal((false, 500f), (line.Active, line.EndPos));
        // Once inactive, a line ignores later ranges, even one that covers its price.
        line.Reach(4990.00, 5010.00, 700f);
        Assert.Equal((false, 500f), (line.Active, line.EndPos));
    }
}
