/*
 * Declares the handler delegates and the per-instance state of a partial engine class that tracks
 * gaps, initial balances and pivots across bars, and exposes events for gaps and pivots opening,
 * closing and ending, and for an initial balance starting. The constructor hands the source,
 * parameters and optional products to the base class, then creates empty lists and a linked list
 * for the gap, initial-balance and pivot collections. It also seeds the three fibo dictionaries
 * with a null entry for every Direction value.
 */
using System;
using System.Collections.Generic;

using EVDELIX.Core;
using EVDELIX.Common;
using EVDELIX.Common.Profile;
using EVDELIX.Indicator.PriceAction.Events;
using EVDELIX.Indicator.PriceAction.Classes;

namespace EVDELIX.Indicator.PriceAction.Core
{
    /// <summary>
    /// Each handler takes a single event-args object and no sender argument.
    /// </summary>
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
		private Gap currentGap;
		private InitialBalance currentIb;
		private Pivot currentPivotL;
		private Pivot currentPivotH;
		/// <summary>
		/// Keyed by Direction; a null value means that direction currently has no fibo.
		/// </summary>
		private Dictionary<Direction, GapFibo> currentGapFibo;
		private Dictionary<Direction, GapFibo> currentGap2Fibo;
		private Dictionary<Direction, PivotFibo> currentPivotFibo;
		private VolumeProfile volumeProfile;
		private int sessionStartBar;
		private DateTime ibStartTime;
		private DateTime ibEndTime;
		private bool endSameRangeGap;
		// Backing fields of the custom-accessor events in PriceActionEngine.EventsAndProperties.cs
		private InitialBalanceChangeEventHandler ibChanged;
		private InitialBalanceStopEventHandler ibStopped;
		private VolumeProfileRecalculatedEventHandler volumeProfileRecalculated;
		private GapFiboChangeEventHandler gapFiboChanged;
		private GapFiboEndEventHandler gapFiboEnded;
		private GapFiboChangeEventHandler gap2FiboChanged;
		private GapFiboEndEventHandler gap2FiboEnded;
		private PivotFiboChangeEventHandler pivotFiboChanged;
		private PivotFiboChangeEventHandler pivotFiboEnded;
#endregion

		// The number of bars the engine has processed so far.
		private int Count => CurrentBarIndex + 1;

		public PriceActionEngine(NinjaScriptBaseSource source, PriceActionParameters parameters, Product[] licenseCheckProducts = null) : base(source, parameters, licenseCheckProducts)
		{
			allGaps = new List<Gap>();
			allIbs = new List<InitialBalance>();
			allPivots = new List<Pivot>();
			activeGaps = new List<Gap>();
			activePivots = new List<Pivot>();
			closedPivots = new LinkedList<Pivot>();
			currentGapFibo = new Dictionary<Direction, GapFibo>();
			currentGap2Fibo = new Dictionary<Direction, GapFibo>();
			currentPivotFibo = new Dictionary<Direction, PivotFibo>();
			// Enum.GetValues yields each defined Direction, so every direction gets a key, and
			// reading any of these dictionaries by direction finds an entry instead of throwing
			// KeyNotFoundException.
			foreach (Direction key in Enum.GetValues(typeof(Direction)))
			{
				currentGapFibo[key] = null;
				currentGap2Fibo[key] = null;
				currentPivotFibo[key] = null;
			}
		}

#region Feature events
		/// <summary>
		/// These field-like events stay null until a handler subscribes, so raising them needs a
		/// null check.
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
