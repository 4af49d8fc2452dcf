using EVDELIX.Common;
using EVDELIX.Common.Profile.Statistics;

namespace EVDELIX.Indicator.PriceAction.Events
{
	/// <summary>
	/// Event arguments for point of control and value area events.
	/// </summary>
	class PocEventArgs : TimeStampedEventArgs
	{
		/// <summary>
		/// Setters are private, so handlers can read these values but cannot change them after the
		/// event is raised.
		/// </summary>
		public EVDELIX.Common.Profile.Statistics.PocVa.VaCalculationMode Mode { get; private set; }
		public ValueVariant Variant { get; private set; }
		public double Low { get; private set; }
		public double High { get; private set; }
		public long Value { get; private set; }
	}

}
