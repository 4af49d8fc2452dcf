/*
 * Holds the user-settable options of the VWAP market profile engine and supplies their defaults.
 * The scalar options notify listeners through OnPropertyChanged only when the new value differs
 * from the stored one, so assigning the same value again is silent. onDefaultValues runs the base
 * defaults first and then replaces the session and both statistics settings objects. The
 * constructor names both statistics settings in ExcludedProperties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Core;
using EVDELIX.Core.Session;

namespace EVDELIX.Indicator.VwapMarketProfile.Core
{
  internal class VwapMarketProfileParameters : EngineParametersBase<VwapMarketProfileEngine>
  {
    private readonly Object pocVaExcluded;
    private readonly Object cumulativePocVaExcluded;

    private int openRangeLength;
    private Boolean openRangeFromFirstBar;

    private Boolean blankBetweenSessions;

    private Boolean calculateCumulativeProfile;
    private Int32 cumulativeProfileSessionsCount;

    private PocVaStatisticsSettings pocVaSettings;
    private PocVaStatisticsSettings cumulativePocVaSettings;

    #region Properties

    /// <summary>
    /// Range declares an allowed span of 1 to Int32.MaxValue, but the setter does not check it and
    /// stores any int it is given.
    /// </summary>
    [Range(1, Int32.MaxValue)]
    public Int32 OpenRangeLength
    {
      get => this.openRangeLength;
      set
      {
        // Comparing first means assigning the same value again raises no notification.
        if (value != this.openRangeLength)
        {
          this.openRangeLength = value;
          this.OnPropertyChanged(nameof(this.OpenRangeLength));
        }
      }
    }

    public Boolean OpenRangeFromFirstBar
    {
      get => this.openRangeFromFirstBar;
      set
      {
        if (value != this.openRangeFromFirstBar)
        {
          this.openRangeFromFirstBar = value;
          this.OnPropertyChanged(nameof(this.OpenRangeFromFirstBar));
        }
      }
    }

    public Boolean BlankBetweenSessions
    {
      get => this.blankBetweenSessions;
      set
      {
        if (value != this.blankBetweenSessions)
        {
          this.blankBetweenSessions = value;
          this.OnPropertyChanged(nameof(this.BlankBetweenSessions));
        }
      }
    }

    public Boolean CalculateCumulativeProfile
    {
      get => this.calculateCumulativeProfile;
      set
      {
        if (value != this.calculateCumulativeProfile)
        {
          this.calculateCumulativeProfile = value;
          this.OnPropertyChanged(nameof(this.CalculateCumulativeProfile));
        }
      }
    }

    /// <summary>
    /// The declared lower bound is 2; as with OpenRangeLength, the setter itself stores any value.
    /// </summary>
    [Range(2, Int32.MaxValue)]
    public Int32 CumulativeProfileSessionsCount
    {
      get => this.cumulativeProfileSessionsCount;
      set
      {
        if (value != this.cumulativeProfileSessionsCount)
        {
          this.cumulativeProfileSessionsCount = value;
          this.OnPropertyChanged(nameof(this.CumulativeProfileSessionsCount));
        }
      }
    }

    /// <summary>
    /// These setters only store the value: replacing either settings object raises no
    /// OnPropertyChanged, unlike the scalar options above.
    /// </summary>
    public PocVaStatisticsSettings PocVaSettings
    {
      get => this.pocVaSettings;
      set => this.pocVaSettings = value;
    }

    public PocVaStatisticsSettings CumulativePocVaSettings
    {
      get => this.cumulativePocVaSettings;
      set => this.cumulativePocVaSettings = value;
    }

    public string[] ExcludedProperties { get; set; }

    #endregion

    /// <summary>
    /// The base constructor receives the product identifier, and ExcludedProperties is filled here,
    /// so both statistics settings are listed from construction on.
    /// </summary>
    public VwapMarketProfileParameters() : base(Common.Product.VwapMarketProfile)
    {
      this.ExcludedProperties = new[]
      {
        nameof(this.PocVaSettings),
        nameof(this.CumulativePocVaSettings)
      };
    }

    protected override void onDefaultValues()
    {
      // Base defaults run first so the assignments below replace whatever the base set, Session
      // included.
      base.onDefaultValues();

      // The default session is of type Day with a count of 1.
      base.Session = new SessionSettings(SessionType.Day, 1);

      // Per-session statistics use total volume and a VWAP value area, combine five statistics as
      // bitwise flags and recompute on each tick.
      this.PocVaSettings = new PocVaStatisticsSettings
      {
        DataType = VolumeProfileStatisticsDataType.TotalVolume,
        VaMode = VaCalculationMode.Vwap,
        CalculationMode = PocVaStatisticsMode.Poc
                          | PocVaStatisticsMode.Mean
                          | PocVaStatisticsMode.VaMean
                          | PocVaStatisticsMode.Va1
                          | PocVaStatisticsMode.Va2,
        RecalculationSource = VolumeProfileStatisticsRecalculationSource.EachTick
      };

      // The cumulative profile computes only Poc and Va1 and recalculates on a timer with interval
      // 5 instead of each tick, so it updates less often.
      this.CumulativePocVaSettings = new PocVaStatisticsSettings
      {
        DataType = VolumeProfileStatisticsDataType.TotalVolume,
        VaMode = VaCalculationMode.Vwap,
        CalculationMode = PocVaStatisticsMode.Poc
                          | PocVaStatisticsMode.Va1,
        RecalculationSource = VolumeProfileStatisticsRecalculationSource.Timer,
        RecalculationInterval = 5
      };
    }
  }
}
