/*
 * Pairs a double price with a value of any type, and both can be changed after construction.
 */
namespace EVDELIX.Common.Data;

class PriceValuePair<TValue>
{
	private double price;

	private TValue value;

	public double Price
	{
		get
		{
			return price;
		}
		set
		{
			price = value;
		}
	}

	public TValue Value
	{
		get
		{
			return this.value;
		}
		set
		{
			this.value = value;
		}
	}

	public PriceValuePair(double price, TValue value)
	{
		Price = price;
		Value = value;
	}
}
