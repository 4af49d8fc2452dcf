/*
 * GapFibo pairs a Gap with a FiboIbCore built over a low/high range, which by default is the gap's
 * own Low and High. Setting Close records a close price and marks the object closed. When
 * AfterCloseUpdateRange is on, the fibo range is then rebuilt with the close replacing the low for
 * down gaps or the high for up gaps. Turning the flag on after the close has been set applies that
 * update at once.
 */
namespace EVDELIX.Indicator.PriceAction.Classes;

using System;
using System.Collections.Generic;
using EVDELIX.Common;
using EVDELIX.Core;


////////////////////////////////////////////////////////////////////////////////////////////////////
class GapFibo : BasicObjectBase
{
	private double  close;
	private bool    closed;
	private FiboIbCore fiboDict;
	private bool    afterCloseUpdateRange;

	public bool AfterCloseUpdateRange
	{
		get { return afterCloseUpdateRange; }
		set
		{
			// An unchanged value returns here, so setting the same value again never triggers a
			// second update.
			if (afterCloseUpdateRange == value)
				return;

			afterCloseUpdateRange = value;
			if (Closed)
          UpdateRangeAfterCloseOutside();
		}
	}

	public double   Low      { get { return fiboDict.Low.Value; } }
	public double   High     { get { return fiboDict.High.Value; } }

	public double Close
	{
		get { return close; }
		set
		{
			close = value;
			closed = true;
			UpdateRangeAfterCloseOutside();
		}
	}
	public bool     Closed   { get { return closed; } }
	public Direction Type { get { return Gap.Type; } }
	public Gap Gap { get; private set; }
	public FiboIbCore   Fibo   { get { return fiboDict; } }

	////////////////////////////////////////////////////////////////////////////////////////////////
	public GapFibo(ICollection<int> ibLevels, Gap gap, double low, double high, IEngine engine = null)
	{
		this.Gap = gap;
		// The field is already false, so this returns at the equality check before fiboDict
		// exists.
		AfterCloseUpdateRange = false;
		fiboDict = new FiboIbCore(ibLevels, low, high, engine);
	}

	public GapFibo(ICollection<int> ibLevels, Gap gap, IEngine engine = null) : this(ibLevels, gap, gap.Low, gap.High, engine) { }

	////////////////////////////////////////////////////////////////////////////////////////////////
	internal override void Free()
	{
		Disposer.FreeObject(fiboDict, null);
		// special handling of object
		fiboDict = null;
		Gap = null;
		base.Free();
	}

	private void UpdateRangeAfterCloseOutside()
	{
		if (!AfterCloseUpdateRange)
			return;

		double low;
		// A down gap with range 100–110 closed at 104 updates to (104, 110). An up gap closed at
		// 106 updates to (100, 106). Low and High are read back from the fibo, so they reflect
		// earlier updates.
		if (Type == Direction.Down)
			low = Close;
		else
			low = Low;
		double high;
		if (Type == Direction.Up)
			high = Close;
		else
			high = High;

		fiboDict.Update(low, high);
	}
////////////////////////////////////////////////////////////////////////////////////////////////
}
