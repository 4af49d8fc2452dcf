using System;
using System.Collections.Generic;

using EVDELIX.Core;
using EVDELIX.Common;
using EVDELIX.Indicator.PriceAction.Events;
using EVDELIX.Indicator.PriceAction.Classes;

namespace EVDELIX.Indicator.PriceAction.Core
{
    internal delegate void GapOpenEventHandler(GapEventArgs e);
    internal delegate void GapCloseEventHandler(GapCloseEventArgs e);
    internal delegate void GapEndEventHandler(GapEventArgs e);
    internal delegate void GapFiboChangeEventHandler(GapFiboEventArgs e);
    internal delegate void GapFiboEndEventHandler(GapFiboEventArgs e);
    internal delegate void PivotOpenEventHandler(PivotEventArgs e);
    internal delegate void PivotCloseEventHandler(PivotEventArgs e);
    internal delegate void PivotEndEventHandler(PivotEventArgs e);
    internal delegate void PivotsCloseEventHandler(PivotsCloseEventArgs e);

	internal partial class PriceActionEngine : EngineBase<PriceActionParameters>
	{
#region Fields
		private List<Gap> allGaps;
		private List<InitialBalance> allIbs;
		private List<Pivot> allPivots;
		private List<Gap> activeGaps;
		private List<Pivot> activePivots;
		private LinkedList<Pivot> closedPivots;
		/// <summary>
		/// These current-item fields are typed as object, so using them needs a cast to the
		/// concrete type.
		/// </summary>
		private object currentGap;
		private object currentIb;
		private object currentPivotL;
		private object currentPivotH;
		/// <summary>
		/// Keyed by Direction, so each direction holds at most one Fibonacci set at a time.
		/// </summary>
		private Dictionary<Direction, GapFibo> currentGapFibo;
		private Dictionary<Direction, GapFibo> currentGap2Fibo;
		private Dictionary<Direction, PivotFibo> currentPivotFibo;
		private object volumeProfile;
		private int sessionStartBar;
		private DateTime ibStartTime;
		private DateTime ibEndTime;
		private bool endSameRangeGap;
#endregion

#region Feature events
		/// <summary>
		/// Subscribers are raised when gaps or pivots open, close or end, and when the opening
		/// range starts.
		/// </summary>
		public event GapOpenEventHandler GapOpened;
		public event GapCloseEventHandler GapClosed;
		public event GapEndEventHandler GapEnded;
		public event PivotOpenEventHandler PivotOpened;
		public event PivotCloseEventHandler PivotClosed;
		public event PivotsCloseEventHandler PivotsClosed;
		public event PivotEndEventHandler PivotEnded;
		public event InitialBalanceStartEventHandler IbStarted;
#endregion
	}
}
