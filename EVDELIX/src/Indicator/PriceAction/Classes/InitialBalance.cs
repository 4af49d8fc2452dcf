/*
 * Tracks an initial balance range: the lowest and highest prices seen while it is open, and the
 * bars where they occurred, kept in a FiboIbCore that also holds the levels. Callers set EndBar to
 * the current bar before assigning Low or High, because the setters record that bar as the
 * extreme's position. Setting StartBar raises Started, FiboIbCore changes are re-raised as
 * Changed, and setting Done to true freezes the range and raises Stopped.
 */
using System;
using System.Collections.Generic;
using EVDELIX.Core;
using EVDELIX.Common;
using EVDELIX.Indicator.PriceAction.Events;

namespace EVDELIX.Indicator.PriceAction.Classes
{
    internal delegate void InitialBalanceStartEventHandler(InitialBalanceEventArgs e);
    internal delegate void InitialBalanceChangeEventHandler(InitialBalanceEventArgs e);
    internal delegate void InitialBalanceStopEventHandler(InitialBalanceEventArgs e);

  /// <summary>
  /// Initial Balance class.
  /// </summary>
  internal class InitialBalance : BasicObjectBase
  {
    private Int32 startBar;
    private Int32 lowestBar;
    private Int32 highestBar;
    private Boolean done;

    private FiboIbCore ibDict;

    public event InitialBalanceStartEventHandler Started;
    public event InitialBalanceChangeEventHandler Changed;
    public event InitialBalanceStopEventHandler Stopped;

    public Double? Low
    {
      get { return ibDict.Low; }
      // A value replaces the low only if there is no low yet or it is lower. For example, with a
      // low of 10.5, a value of 10.2 updates it and moves LowestBar to EndBar, while 10.8 is
      // ignored.
      set
      {
        if (!Done)
        {
          if (!ibDict.Low.HasValue || value < ibDict.Low.Value)
          {
            lowestBar = EndBar;
            ibDict.Low = value;
          }
        }
      }
    }

    public Double? High
    {
      get { return ibDict.High; }
      set
      {
        // Mirrors Low: only the first value or a higher one replaces High and moves HighestBar to
        // EndBar.
        if (!Done)
        {
          if (!ibDict.High.HasValue || value > ibDict.High.Value)
          {
            highestBar = EndBar;
            ibDict.High = value;
          }
        }
      }
    }

    public Int32 LowestBar
    {
      get { return lowestBar; }
    }
    public Int32 HighestBar
    {
      get { return highestBar; }
    }

    public Int32 SessionStartBar { get; set; }

    public Int32 StartBar
    {
      get { return startBar; }
      set
      {
        // Only the first change from unset (-1) to a bar index is accepted and raises Started;
        // later assignments are ignored.
        if (startBar < 0 && value >= 0)
        {
          startBar = value;
          callStartedEvent();
        }
      }
    }

    public Int32 CalculationEndBar { get; set; }

    public Int32 EndBar { get; set; }

    public Boolean Active { get; set; }

    public Boolean Done
    {
      get { return done; }
      set
      {
        done = value;
        // Stopped fires on every assignment of true, not just the first.
        if (done)
        {
          callStoppedEvent();
        }
      }
    }

    public Boolean Calculated
    {
      get { return ibDict.Calculated; }
    }

    public FiboIbCore Ib
    {
      get { return ibDict; }
    }

    public InitialBalance(ICollection<Int32> ibLevels, IEngine engine = null)
    {
      // A value of -1 marks a bar index as not yet set.
      startBar = -1;
      lowestBar = -1;
      highestBar = -1;
      SessionStartBar = -1;
      EndBar = -1;
      CalculationEndBar = -1;
      Active = false;
      Done = false;

      ibDict = new FiboIbCore(ibLevels, engine);

      // Changes in the level data are re-raised as this object's Changed event.
      ibDict.Changed += new FiboIbCoreChangeEventHandler(onFiboChanged);
    }

    internal override void Free()
    {
      Disposer.FreeObject(ibDict, o => { o.Changed -= new FiboIbCoreChangeEventHandler(onFiboChanged); });
      ibDict = null;

      base.Free();
    }

    private void onFiboChanged(FiboIbCore data)
    {
      callChangedEvent();
    }

    private void callStartedEvent()
    {
      // Copying the delegate first means that a subscriber removed after the null check cannot
      // leave a null delegate to invoke.
      var handler = Started;

      if (handler != null)
      {
        handler(new InitialBalanceEventArgs(this));
      }
    }

    private void callChangedEvent()
    {
      var handler = Changed;

      if (handler != null)
      {
        handler(new InitialBalanceEventArgs(this));
      }
    }

    private void callStoppedEvent()
    {
      var handler = Stopped;

      if (handler != null)
      {
        handler(new InitialBalanceEventArgs(this));
      }
    }
  }
}
