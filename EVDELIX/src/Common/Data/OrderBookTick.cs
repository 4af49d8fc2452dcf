/*
 * Holds one order-book change: a time, a DOM operation, a bid or ask side, a price and a long
 * quantity. Every property except TradingDay is set once by the constructor, and GetTickTime
 * returns that time.
 */
using System;
namespace EVDELIX.Common.Data;

class OrderBookTick : ITick
{
	public enum DomOperation
	{
		Insert,
		Update,
		Remove,
		Reset
	}

	private DateTime time;

	private DateTime tradingDay;

	private DomOperation operation;

	private BidAsk type;

	private double price;

	private long value;

	/// <summary>
	/// Every instance reports TickType.Tick, whatever its operation.
	/// </summary>
	public TickType TickType => EVDELIX.Common.Data.TickType.Tick;

	public DateTime Time
	{
		get
		{
			return time;
		}
		private set
		{
			time = value;
		}
	}

	/// <summary>
	/// The constructor does not set this value, so it stays the default DateTime until a caller
	/// assigns it.
	/// </summary>
	public DateTime TradingDay
	{
		get
		{
			return tradingDay;
		}
		set
		{
			tradingDay = value;
		}
	}

	public DomOperation Operation
	{
		get
		{
			return operation;
		}
		private set
		{
			operation = value;
		}
	}

	public BidAsk Type
	{
		get
		{
			return type;
		}
		private set
		{
			type = value;
		}
	}

	public double Price
	{
		get
		{
			return price;
		}
		private set
		{
			price = value;
		}
	}

	public long Value
	{
		get
		{
			return this.value;
		}
		private set
		{
			this.value = value;
		}
	}

	public OrderBookTick(DateTime time, DomOperation operation, BidAsk type, double price, long value)
	{
		Time = time;
		Operation = operation;
		Type = type;
		Price = price;
		Value = value;
	}

	public DateTime GetTickTime()
	{
		return Time;
	}
}
