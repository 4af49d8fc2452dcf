/*
 * Holds one per-session value, the largest trade volume, which callers read and replace through a
 * plain property with no checks.
 */
#region Using declarations

using EVDELIX.Common;
using EVDELIX.Util.Extensions;
using System.Runtime.CompilerServices;

#endregion

namespace EVDELIX.Indicator.OrderFlowMarkers.Classes
{
	/// <summary>
	/// session data values
	/// </summary>
	internal class MarkersSessionValues : BasicObjectBase
	{
		#region MEMBERS

		private long maxTradeVolume;

		#endregion

		#region PROPERTIES

		public long MaxTradeVolume
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.maxTradeVolume; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { this.maxTradeVolume = value; }
		}

		#endregion
	}
}
