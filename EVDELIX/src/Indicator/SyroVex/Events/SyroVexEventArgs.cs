/*
 * Timestamped event arguments that carry one SyroVexValue, which is set in the constructor and can
 * only be read from outside the class.
 */
#region Using declarations
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using EVDELIX.Indicator.SyroVex.Classes;
using EVDELIX.Common;
using EVDELIX.Core;
#endregion

namespace EVDELIX.Indicator.SyroVex.Events
{
	internal class SyroVexEventArgs : TimeStampedEventArgs
	{
		#region Properties
		public SyroVexValue Value { get; private set; }
		#endregion

		public SyroVexEventArgs(SyroVexValue value) { Value = value; }
	}
}
