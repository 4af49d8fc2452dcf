/*
 * Builds a price candle from a stream of values. The first AddValue sets open, close, high and low
 * to that value; each later value moves close and widens high or low. TicksCount counts every
 * call, and the direction flags stay false until a value has arrived.
 */
using System.Diagnostics;
namespace EVDELIX.Common.Data;

[DebuggerDisplay("{DebuggerDisplay,nq}")]
class OHLCCandle : LoggableObjectBase
{
	private double open;

	private double close;

	private double low;

	private double high;

	private bool initialized;

	private int ticksCount;

	private string DebuggerDisplay
	{
		get
		{
			return string.Format("\n[{0}] o:{1} c:{2} h:{3} l:{4} ticks:{5}", GetType().Name, Open, Close, High, Low, TicksCount);
		}
	}

	public double Open => open;

	public double Close => close;

	public double High => high;

	public double Low => low;

	public bool IsValid => initialized;

	/// <summary>
	/// IsDown, IsUp and IsNeutral all return false before the first value, so an empty candle is
	/// none of the three.
	/// </summary>
	public bool IsDown
	{
		get
		{
			if (IsValid)
			{
				return Open > Close;
			}
			return false;
		}
	}

	public bool IsUp
	{
		get
		{
			if (IsValid)
			{
				return Close > Open;
			}
			return false;
		}
	}

	public bool IsNeutral
	{
		get
		{
			if (IsValid)
			{
				return Close == Open;
			}
			return false;
		}
	}

	public int TicksCount
	{
		get
		{
			return ticksCount;
		}
		private set
		{
			ticksCount = value;
		}
	}

	public void AddValue(double value)
	{
		TicksCount = TicksCount + 1;
		// Example: for values 5, 3, 8 you get open 5, close 8, low 3, high 8 and a tick count of
		// 3.
		if (initialized)
		{
			close = value;
			if (value < low)
			{
				low = value;
			}
			if (value > high)
			{
				high = value;
			}
			return;
		}
		open = value;
		close = value;
		low = value;
		high = value;
		initialized = true;
	}
}
