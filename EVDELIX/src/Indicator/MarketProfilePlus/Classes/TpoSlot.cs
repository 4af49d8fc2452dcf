/*
 * Accumulates the ticks that fall into one time slot of a market profile. It tracks the slot's
 * open, close, low and high as price-tick pairs, records the first and last bar index seen, and
 * distributes each tick into its own volume profile. Add seeds the prices from the first tick and
 * then updates them, and it ignores every tick once IsDone is set. The volume properties read the
 * profile's MaxSum statistics. Clear and Add use Profile, which Free sets to null, so neither can
 * be called after Free.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Common.Profile;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Common.Profile.Statistics.MaxSum;
using EVDELIX.Indicator.MarketProfilePlus.Core;

namespace EVDELIX.Indicator.MarketProfilePlus.Classes
{
  [SuppressMessage("ReSharper", "ConvertPropertyToExpressionBody")]
  internal class TpoSlot : BasicObjectBase
  {
    #region Fields

    private MarketProfilePlusEngine engine;
    private int tpoIndex;
    private bool isInitialized;
    private int startBarIndex;
    private int endBarIndex;
    private DateTime startTime;
    private DateTime endTime;
    private PriceTickPair open;
    private PriceTickPair close;
    private PriceTickPair low;
    private PriceTickPair high;
    private VolumeProfile profile;
    private bool isDone;

    #endregion

    public TpoSlot(MarketProfilePlusEngine engine, int tpoIndex, DateTime startTime, DateTime endTime)
    {
      this.engine = engine;
      this.tpoIndex = tpoIndex;
      this.startTime = startTime;
      this.endTime = endTime;
      // -1 means no bar has been seen yet; only Add sets these indexes.
      startBarIndex = endBarIndex = -1;
      profile = new VolumeProfile(engine, VolumeProfileDataType.Total, VolumeType.VolumeWeightedTpo);
    }

    #region Properties

    internal MarketProfilePlusEngine Engine => engine;

    /// <summary>
    /// A slot is valid only after at least one tick has set the extremes and the low tick does not
    /// exceed the high tick.
    /// </summary>
    public bool IsValid => Profile != null && isInitialized && Low != null && High != null && Low.Tick <= High.Tick;

    public int TpoIndex => tpoIndex;

    public bool IsDone { get => isDone; set => isDone = value; }

    public int StartBarIndex => startBarIndex;

    public int EndBarIndex => endBarIndex;

    public VolumeProfile Profile => profile;

    public DateTime StartTime => startTime;
    public DateTime EndTime => endTime;

    public PriceTickPair Open => open;

    public PriceTickPair Close => close;

    public PriceTickPair Low => low;

    public PriceTickPair High => high;

    internal long MaxVolume
    {
      get
      {
        // All three volume properties return 0 when the statistics are missing or invalid, so
        // callers get a number even for an empty slot.
        var statistics = (MaxSumStatistics)Profile.GetStatistics(VolumeProfileStatisticsType.MaxSum);

        return statistics == null || !statistics.IsValid ? 0L : statistics.Result.GetMaxValue(VolumeProfileStatisticsDataType.TotalVolume);
      }
    }

    internal long TotalVolume
    {
      get
      {
        var statistics = (MaxSumStatistics)Profile.GetStatistics(VolumeProfileStatisticsType.MaxSum);

        return statistics == null || !statistics.IsValid ? 0L : statistics.Result.GetSumValue(VolumeProfileStatisticsDataType.TotalVolume);
      }
    }

    internal long TotalCount
    {
      get
      {
        var statistics = (MaxSumStatistics)Profile.GetStatistics(VolumeProfileStatisticsType.MaxSum);

        return statistics == null || !statistics.IsValid ? 0L : statistics.Result.GetSumValue(VolumeProfileStatisticsDataType.TotalCount);
      }
    }

    #endregion

    #region Public Methods

    internal override void Free()
    {
      // The profile is freed before its reference is dropped, so it is released exactly once here.
      Disposer.FreeObject(Profile);

      profile = null;
      close = null;
      open = null;
      low = null;
      high = null;
      engine = null;
      base.Free();
    }

    public void Clear()
    {
      open = null;
      Profile.Clear();
      close = null;
      low = null;
      high = null;
    }

    public bool ContainsTime(DateTime time)
    {
      // Intraday slots exclude the start and include the end: a 09:30–10:00 slot contains 10:00
      // but not 09:30. Other periods include the start and exclude the end.
      return Engine.Bars.Period.IsIntraday
        ? StartTime < time && time <= EndTime
        : StartTime <= time && time < EndTime;
    }

    public void Add(Tick tick)
    {
      if (tick == null || IsDone)
        return;

      // The first accepted tick sets all four prices and the start bar.
      if (!isInitialized)
      {
        Profile.StartBarIndex = tick.BarIndex;
        startBarIndex = tick.BarIndex;
        open = PriceTickPair.CreateFromPrice(tick.Open, Engine);
        close = PriceTickPair.CreateFromPrice(tick.Close, Engine);
        low = PriceTickPair.CreateFromPrice(tick.Low, Engine);
        high = PriceTickPair.CreateFromPrice(tick.High, Engine);
        isInitialized = true;
      }

      // Close always follows the latest tick, while low and high only widen: with low at 100, a
      // tick low of 99 moves it to 99, and 101 leaves it unchanged.
      close = PriceTickPair.CreateFromPrice(tick.Close, Engine);
      if (Low == null || tick.Low < Low.Price)
        low = PriceTickPair.CreateFromPrice(tick.Low, Engine);
      if (High == null || tick.High > High.Price)
        high = PriceTickPair.CreateFromPrice(tick.High, Engine);
      endBarIndex = tick.BarIndex;

      // Every accepted tick reaches the profile, including the first one.
      Profile.Distribute(tick);
    }

    #endregion
  }
}
