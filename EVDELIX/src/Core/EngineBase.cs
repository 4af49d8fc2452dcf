/*
 * Base class for market-data engines hosted by a NinjaScript source; it owns the lifecycle,
 * licensing, bar and session tracking, and the notification and alert plumbing that every concrete
 * engine shares. Start checks the license, builds the bars wrapper, runs the configuration checks,
 * calls the subclass's onStart and creates the session manager. After that, ProcessNewTick sends
 * each trade tick through bar splitting and bar filling into ProcessNewLastData. That method
 * raises close-bar, session, new-bar and processing hooks in a fixed order. Subclasses plug in
 * through the protected on* virtuals, and the host's state callbacks (OnStateDataLoaded,
 * OnStateTransition and others) reset or realign the shared per-bar counters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using EVDELIX.Common;
using EVDELIX.Common.Condition;
using EVDELIX.Common.Data;
using static EVDELIX.Common.Features;
using EVDELIX.Core.License;
using EVDELIX.Core.Render;
using EVDELIX.Core.Session;
using EVDELIX.Indicator.Core.Events;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using NinjaTrader.Core;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using Constants = EVDELIX.Common.Constants;
using Locale = EVDELIX.Common.Resources.Locale;

namespace EVDELIX.Core
{
	/// <summary>
	/// Generic over the parameter type so that subclasses get their own strongly typed Parameters.
	/// The class constraint lets Free assign default(TParameters), which is null.
	/// </summary>
	internal abstract class EngineBase<TParameters> : ObjectBase, IEngine
		where TParameters : class, IEngineParameters
	{
		#region Private Members

		/// <summary>
		/// Default answer of onSupportedPeriodTypes. CheckRunConditions compares the chart's period
		/// type against this list only when Parameters.CheckForSupportedPeriodTypes is set.
		/// </summary>
		private static PeriodType[] AllSupportedPeriodTypesList = new[]
		{
			PeriodType.Minute,
			PeriodType.Day,
			PeriodType.Week,
			PeriodType.Month,
			PeriodType.Year,
			PeriodType.Tick,
			PeriodType.Range,
			PeriodType.Volume
		};

		/// <summary>
		/// Host indicator or analyzer; the engine reads bars, calculation mode, tick-replay state
		/// and the instrument from it. Free sets it to null.
		/// </summary>
		private NinjaScriptBaseSource source;
		private InstrumentPrice instrumentPrice;
		private EngineBars engineBars;
		private TParameters parameters;
		/// <summary>
		/// Optional extra products that must all verify before the engine's own product is checked;
		/// null or empty skips that step.
		/// </summary>
		private Product[] licenseCheckProducts;
		private SessionManager sessionManager;
		/// <summary>
		/// Computed in Start. When true, bar-type ticks get IsDailyBar set in UpdateTickData.
		/// </summary>
		private bool canBeDailyBar;
		private Dictionary<DataSeriesType, DataSeries> dataSeries = new Dictionary<DataSeriesType, DataSeries>();
		private List<Notification> notifications = new List<Notification>();
		/// <summary>
		/// Bit set behind IsLicensed, IsActive and IsRunning; Start resets it to None before each
		/// run.
		/// </summary>
		private EngineState state;
		/// <summary>
		/// Stays -1 until Register gives it a global id. It is kept across Stop and Start, so a
		/// restarted engine logs under the same id.
		/// </summary>
		private long internalId = -1;
		/// <summary>
		/// These two are set by the first new bar whose tick is an open tick, and the second only
		/// when that tick is live. They gate processing when a subclass overrides
		/// onWaitForFirstBarOpenTick or onWaitForFirstLiveBarOpenTick.
		/// </summary>
		private bool firstBarOpenTick;
		private bool firstLiveBarOpenTick;
		/// <summary>
		/// When true, the next trade tick is treated as a new bar whatever its bar index. Only
		/// OnStateTransition sets it, when historical data is skipped.
		/// </summary>
		private bool isFirstTick;
		/// <summary>
		/// -1 means no quote has been seen yet; ProcessNewBidAskData only overwrites a side when
		/// the tick carries a value for it.
		/// </summary>
		private double bidPrice = -1;
		private double askPrice = -1;
		private bool isSessionCreated;
		private int currentBarIndex = -1;
		/// <summary>
		/// Volume added to the current bar by processed ticks. lastCurrentBarVolume keeps the
		/// running total so that it can be compared with the bar's reported volume when the bar
		/// closes.
		/// </summary>
		private long currentBarVolume;
		private long lastCurrentBarVolume;
		private double currentLastPrice = -1;
		private double previousLastPrice = -1;
		private DateTime currentTime = DateTime.MinValue;
		private SessionTimes tmpSession;
		private bool waitingForFirstLiveTick;
		/// <summary>
		/// Last trade price and direction for tick-rule placement in GetTickPlacement. Both are
		/// reset at each new session so that the first trade of a session is classified without any
		/// earlier history.
		/// </summary>
		private double lastPrice = -1;
		private int lastDirection;
		/// <summary>
		/// Set when CheckRunConditions found no bars, so the first processed tick can remove the
		/// NoDataAvailable warning once.
		/// </summary>
		private bool noDataNotificationExists;
		private double currentBarLow = -1;
		private double currentBarHigh = -1;
		/// <summary>
		/// Taken in OnStateHistorical and used by OnStateRealtime to log how long historical
		/// processing took.
		/// </summary>
		private DateTime historicalDataStartTime = DateTime.MinValue;

		// Events
		/// <summary>
		/// Event handler for data notifications.
		/// </summary>
		public event NotificationHandler Notification;

		/// <summary>
		/// Event handler for new bar notifications.
		/// </summary>
		public event EngineNewBarEventHandler NewBar;

		/// <summary>
		/// Event handler for the close of a bar notification.
		/// </summary>
		public event EngineCloseBarEventHandler CloseBar;

		/// <summary>
		/// Event handler for new session notifications.
		/// </summary>
		public event EngineNewSessionEventHandler NewSession;

		/// <summary>
		/// Event handler for session started notifications.
		/// </summary>
		public event EngineSessionStartedEventHandler SessionStarted;

		/// <summary>
		/// Event handler for close session notifications.
		/// </summary>
		public event EngineCloseSessionEventHandler CloseSession;

		/// <summary>
		/// Event handler for license check notifications.
		/// </summary>
		public event EngineLicenseCheckEventHandler LicenseChecked;

		/// <summary>
		/// Event handler for data processing before.
		/// </summary>
		public event EngineDataProcessedEventHandler BeforeDataProcessing;

		/// <summary>
		/// Event handler for data processing after.
		/// </summary>
		public event EngineDataProcessedEventHandler AfterDataProcessing;

		#endregion

		#region Protected Properties

		/// <summary>
		/// Log prefix built from the concrete type name, the label, the instrument and both engine
		/// and source ids, so that log lines from several engines on one chart can be told apart.
		/// </summary>
		protected override string LogSource
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return string.Format(
					Locale.LogEngine,
					GetType().Name,
					NameLabel,
					Source.InstrumentName,
					InternalId,
					Source.InternalId);
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets a flag indicating if the engine is currently running.
		/// </summary>
		public bool IsRunning
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				// Each state property reads or writes one bit of the shared state field. Setting
				// one flag therefore leaves the other two unchanged.
				return state.HasFlag(EngineState.Running);
			}
			[MethodImpl(MethodImplOptions.NoInlining)] private set
			{
				state = state.SetFlagValue(EngineState.Running, value);
			}
		}

		/// <summary>
		/// Gets a flag indicating if the engine licensed for usage.
		/// </summary>
		public bool IsLicensed
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return state.HasFlag(EngineState.Licensed);
			}
			[MethodImpl(MethodImplOptions.NoInlining)] private set
			{
				state = state.SetFlagValue(EngineState.Licensed, value);
			}
		}

		/// <summary>
		/// Gets a flag indicating if the engine is in active state.
		/// </summary>
		public bool IsActive
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return state.HasFlag(EngineState.Active);
			}
			[MethodImpl(MethodImplOptions.NoInlining)] private set
			{
				state = state.SetFlagValue(EngineState.Active, value);
			}
		}

		/// <summary>
		/// Gets a flag indicating whether the engine is in a valid state.
		/// </summary>
		public bool IsValid
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				// A tick is processed only when this is true. That requires a successful Start
				// (price adapter, session manager and bars created, active and licensed), plus the
				// subclass's own onIsValid check. Before Start or after Stop, ProcessNewTick drops
				// every tick.
				return
					InstrumentPrice != null &&
					SessionManager != null &&
					Bars != null &&
					IsActive &&
					IsLicensed &&
					onIsValid();
			}
		}

		/// <summary>
		/// Gets a flag indicating whether the engine is currently processing the first bar of the current session.
		/// </summary>
		public bool IsNewSession { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

		/// <summary>
		/// Gets a flag indicating whether the engine is currently processing a new bar.
		/// </summary>
		public bool IsNewBar { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

		/// <summary>
		/// Gets a flag indicating whether the engine is currently processing a bar in session or not.
		/// </summary>
		public bool IsBarInSession { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

		/// <summary>
		/// Gets a flag indicating whether the engine is currently processing the first bar of the current session.
		/// </summary>
		public bool IsFirstBarOfSession { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

		/// <summary>
		/// Gets a flag indicating whether the engine is currently processing the first tick of a new bar.
		/// </summary>
		public bool IsFirstTickOfBar { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

		/// <summary>
		/// Gets a flag indicating whether the first tick of the first bar of the current session is being processed.
		/// </summary>
		public bool IsSessionStart
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				// True only on the first tick of the first in-session bar. IsFirstBarOfSession
				// stays true for every tick of that bar, while IsFirstTickOfBar is cleared on each
				// later tick.
				return IsFirstBarOfSession && IsFirstTickOfBar;
			}
		}

		/// <summary>
		/// Gets the current session bar index.
		/// </summary>
		public int SessionBarIndex { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

		/// <summary>
		/// Gets the number of bars the current session contains.
		/// </summary>
		public int SessionBarsCount
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				// Returns 0 instead of failing before Start or after Stop, when there is no
				// session manager or no current session.
				if (SessionManager == null || SessionManager.CurrentSession == null)
					return 0;
				return SessionManager.CurrentSession.BarsCount;
			}
		}

		/// <summary>
		/// Gets the list of all notifications.
		/// </summary>
		public List<Notification> Notifications
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return notifications;
			}
		}

		/// <summary>
		/// Gets the unique id of the engine.
		/// </summary>
		public long InternalId
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return internalId;
			}
		}

		/// <summary>
		/// Gets the indicator or market analyzer product.
		/// </summary>
		public Product ProductCode
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return Parameters.ProductCode;
			}
		}

		/// <summary>
		/// Gets the indicator or market analyzer product name.
		/// </summary>
		public string ProductName
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return Parameters.ProductName;
			}
		}

		/// <summary>
		/// Gets the indicator or market analyzer product version.
		/// </summary>
		public string ProductVersion
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return Parameters.ProductVersion;
			}
		}

		/// <summary>
		/// Gets the provider for engine source.
		/// </summary>
		public NinjaScriptBaseSource Source
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return source;
			}
		}

		/// <summary>
		/// Gets the provider for engine parameters.
		/// </summary>
		public TParameters Parameters
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return parameters;
			}
		}

		/// <summary>
		/// Gets the session manager for this engine.
		/// </summary>
		public SessionManager SessionManager
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return sessionManager;
			}
		}

		/// <summary>
		/// Gets the provider for bars.
		/// </summary>
		public EngineBars Bars
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return engineBars;
			}
		}

		/// <summary>
		/// Gets the provider for instrument price adapter.
		/// </summary>
		public InstrumentPrice InstrumentPrice
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return instrumentPrice;
			}
		}

		/// <summary>
		/// Gets an array of supported data series types.
		/// </summary>
		public DataSeriesType[] SupportedDataSeriesTypes
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return onSupportedDataSeriesTypes();
			}
		}

		/// <summary>
		/// Gets an array of supported data series types that are based on a ohlc data.
		/// </summary>
		public DataSeriesType[] SupportedOHLCDataSeriesTypes
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return onSupportedOHLCDataSeriesTypes();
			}
		}

		/// <summary>
		/// Gets an array of supported period types.
		/// </summary>
		public PeriodType[] SupportedPeriodTypes
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return onSupportedPeriodTypes();
			}
		}

		/// <summary>
		/// Gets an array of bar indexes for all session starts.
		/// </summary>
		public int[] StartBarsOfSessions
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				// Projects each known session to its start bar; this reads SessionManager without
				// a null check, so it is only usable while the engine is started.
				return SessionManager.Sessions.Select(session => session.StartBar).ToArray();
			}
		}

		/// <summary>
		/// Gets the bid price.
		/// </summary>
		public double Bid
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return bidPrice;
			}
			[MethodImpl(MethodImplOptions.NoInlining)] protected set
			{
				// Raises PropertyChanged only when the value actually changes, so repeated
				// identical quotes do not notify listeners.
				if (value != bidPrice)
				{
					bidPrice = value;
					OnPropertyChanged("Bid");
				}
			}
		}

		/// <summary>
		/// Gets the ask price.
		/// </summary>
		public double Ask
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return askPrice;
			}
			[MethodImpl(MethodImplOptions.NoInlining)] protected set
			{
				if (value != askPrice)
				{
					askPrice = value;
					OnPropertyChanged("Ask");
				}
			}
		}

		/// <summary>
		/// Gets the current bar index.
		/// </summary>
		public int CurrentBarIndex
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return currentBarIndex;
			}
		}

		/// <summary>
		/// Gets the price at the current bar.
		/// </summary>
		public double CurrentPrice
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return currentLastPrice;
			}
		}

		/// <summary>
		/// Gets the price at the previous bar.
		/// </summary>
		public double PreviousPrice
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return previousLastPrice;
			}
		}

		/// <summary>
		/// Gets the time of the most recently processed tick.
		/// </summary>
		public DateTime CurrentTime
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return currentTime;
			}
		}

		/// <summary>
		/// Gets the total volume traded in the current bar.
		/// </summary>
		public long CurrentBarVolume
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return currentBarVolume;
			}
		}

		/// <summary>
		/// Gets the name label of this engine.
		/// </summary>
		public string NameLabel
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				// Uses the chart label if one is set; otherwise a label formatted from session
				// type and value, for example a 60-minute session when no chart label is given.
				return !string.IsNullOrEmpty(Parameters.ChartLabel) ?
					Parameters.ChartLabel :
					string.Format(Constants.Format_NoLabel, Parameters.Session.Type, Parameters.Session.Value);
			}
		}

		/// <summary>
		/// Gets the name of the current active workspace.
		/// </summary>
		public string Workspace { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

		/// <summary>
		/// Gets the collection of the engine's data series, keyed by their data series type.
		/// </summary>
		public Dictionary<DataSeriesType, DataSeries> DataSeries
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return dataSeries;
			}
		}
		
		#endregion

		#region Protected Constructor

		/// <summary>
		/// Overrides of the three on*Supported* methods run here, before the derived constructor
		/// body, so they must not rely on fields that the derived constructor sets. A null answer
		/// from any of them is rejected at construction.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected EngineBase(NinjaScriptBaseSource source, TParameters parameters, Product[] licenseCheckProducts = null)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			if (onSupportedPeriodTypes() == null)
				throw new ArgumentNullException("SupportedPeriodTypes");
			if (onSupportedDataSeriesTypes() == null)
				throw new ArgumentNullException("SupportedDataSeriesTypes");
			if (onSupportedOHLCDataSeriesTypes() == null)
				throw new ArgumentNullException("SupportedOHLCDataSeriesTypes");

			this.source = source;
			this.parameters = parameters;
			this.licenseCheckProducts = licenseCheckProducts;

			// Registered under the name "Parameters"; onPropertyChangedHandler matches
			// changed-property names with this prefix.
			RegisterChildObject(this.parameters as ObjectBase, "Parameters");

			Workspace = NTUtil.GetActiveWorkspaceName();
		}
		
		#endregion

		#region Overrides

		/// <summary>
		/// Stops a running engine first, so that onStop and the unsubscribing of global events
		/// happen before the collections are released.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override void Free()
		{
			if (IsRunning)
				Stop();
			UnregisterChildObject(parameters as ObjectBase);

			Disposer.FreeDictionary(dataSeries);

			if (notifications != null)
				notifications.Clear();

			Disposer.FreeObject(sessionManager);
			Disposer.FreeObject(engineBars);

			notifications = null;
			dataSeries = null;
			sessionManager = null;
			engineBars = null;
			instrumentPrice = null;
			source = null;
			parameters = default(TParameters);

			base.Free();
		}

		#endregion

		#region Private Methods

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Register()
		{
			_WriteDebugAndPrint(Debug.Debug_EnterRegister, FeatureDetail.EnterExit);

			// Gets a global id only on the first registration; later Start calls keep it.
			if (internalId < 0)
				internalId = EVDELIX.Common.Globals.GetEngineInternalId();

			_WriteDebugAndPrint(Debug.Debug_ExitRegister, FeatureDetail.EnterExit);
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Unregister()
		{
			_WriteDebugAndPrint(Debug.Debug_EnterUnregister, FeatureDetail.EnterExit);
			_WriteDebugAndPrint(Debug.Debug_ExitUnregister, FeatureDetail.EnterExit);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void onPropertyChangedHandler(string propertyName)
		{
			base.onPropertyChangedHandler(propertyName);

			// Pushes a changed price-per-level multiplier into the live price adapter, so that
			// price levels are recomputed without a restart.
			if (propertyName == "Parameters." + nameof(IEngineParameters.PricePerLevelMultiplicator))
				InstrumentPrice.Multiplicator = Parameters.PricePerLevelMultiplicator;
		}

		#endregion

		#region Engine - Abstract Virtual Members
		
		/// <summary>
		/// Subclass switch: when true, ProcessNewLastData skips tick processing until a new bar has
		/// opened on an open tick, so that no partial first bar is built.
		/// </summary>
		protected virtual bool onWaitForFirstBarOpenTick
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return false;
			}
		}

		protected virtual bool onWaitForFirstLiveBarOpenTick
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get
			{
				return false;
			}
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual PeriodType[] onSupportedPeriodTypes()
		{
			return AllSupportedPeriodTypesList;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual DataSeriesType[] onSupportedDataSeriesTypes()
		{
			return new DataSeriesType[0];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual DataSeriesType[] onSupportedOHLCDataSeriesTypes()
		{
			return new DataSeriesType[0];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onExportToCsvFile()
		{
			_WriteDebug(Debug.Debug_ExportToCsvFileNotImplemented, FeatureDetail.None);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual bool onIsValid()
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual bool onCheckRunConditions()
		{
			return true;
		}

		/// <summary>
		/// Lets a subclass replace the product license check. Return true and set licensed to
		/// supply the result yourself, or return false to fall back to the license manager.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual bool onExternalLicenseCheck(ref bool licensed)
		{
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onPropertyValueChanged(string property)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onActiveWorkspaceChanged()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual bool onStart()
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onStop()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onStateActive()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onStateDataLoaded()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onStateHistorical()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onStateTransition()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onStateRealtime()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onNewSession(Tick tick, SessionTimes sessionData)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onCloseSession()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onSessionStart(Tick tick, SessionTimes sessionData)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onNewBar(Tick tick)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onCloseBar()
		{
		}
		
		/// <summary>
		/// Default gate: only non-null ticks inside the current session reach onProcessTick and the
		/// Before and After processing events.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual bool onCanProcessTick(Tick tick, bool isInSession)
		{
			return tick != null && isInSession;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onProcessTick(Tick tick)
		{
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onProcessBidAskTick(BidAskTick tick)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onProcessOrderBookTick(OrderBookTick tick)
		{
		}
		
		/// <summary>
		/// Called for live ticks only while the source processes real-time data; an empty array
		/// means no alerts.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual AlertConditionBase[] onCheckForAlerts(Tick tick)
		{
			return new AlertConditionBase[0];
		}
		
		#endregion

		#region Engine - Methods

		/// <summary>
		/// Also subscribed to LicensesReloaded in Start, so it runs again whenever licenses reload
		/// and can stop a running engine. The LicenseChecked event is raised on every run, whatever
		/// the result.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CheckIndicatorLicense()
		{
			_WriteDebugAndPrint(Debug.Debug_VerifyLicense, FeatureDetail.EnterExit);

			bool multipleProductsChecked = false;

			// When extra products are configured they must verify together. If that fails, the
			// own-product check below is skipped and the engine stays unlicensed.
			if (licenseCheckProducts != null && licenseCheckProducts.Length > 0)
			{
				IsLicensed = EvdelixLicenseManager.Instance.SimplyVerifyLicense(true, licenseCheckProducts);
				multipleProductsChecked = true;
			}

			if (!multipleProductsChecked || IsLicensed)
			{
				bool licensed = false;
				if (onExternalLicenseCheck(ref licensed))
					IsLicensed = licensed;
				else
					IsLicensed = EvdelixLicenseManager.Instance.VerifyLicense(ProductCode);
			}

			// Failure leaves a persistent error notification for the user and tears the engine
			// down through Stop.
			if (!IsLicensed)
			{
				SendError(Resources.Notification_LicenseVerificationFailed, NotificationCode.NoCode);

				Stop();
			}

			callLicenseCheckedEvent();

			_WriteDebugAndPrint(Debug.Debug_VerifyLicenseCompleted, FeatureDetail.EnterExit);
		}
		
		/// <summary>
		/// Runs every configuration check and collects all failures, rather than stopping at the
		/// first one, so that the user sees every problem at once. The missing-data case is only a
		/// warning and does not make the result false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool CheckRunConditions()
		{
			bool result = true;

			string sourceName, periodName, sessionName;

			noDataNotificationExists = false;

			if (Bars.Bars == null || Bars.Count == 0)
			{
				SendWarning(Resources.Notification_HistoricalDataSourceNoDataAvailable, NotificationCode.NoDataAvailable);

				noDataNotificationExists = true;
			}

			if (Source.Calculate != Calculate.OnEachTick)
			{
				SendError(Resources.Notification_CalculateOnBarCloseNotSupported, NotificationCode.NoCode);

				result = false;
			}

			// The engine's session logic depends on bars that reset on each new trading day, so a
			// source without that setting is refused.
			if (!Bars.Bars.IsResetOnNewTradingDay)
			{
				SendError(Resources.Notification_ResetOnNewTradingDayRequired, NotificationCode.NoCode);

				result = false;
			}

			if (Parameters.CheckForSupportedPeriodTypes && !SupportsPeriodType(Bars.Period.Type))
			{
				SendError(string.Format(Resources.Notification_PeriodTypeNotSupported, Bars.Period.Type), NotificationCode.NoCode);

				result = false;
			}

			sourceName = Parameters.HistoricalDataSource.GetLabel();
			periodName = Bars.Period.Type.GetLabel();
			sessionName = Parameters.Session.Type.GetLabel();

			// Checks the chosen historical data source against the tick-replay state and the bar
			// period. These checks apply only when historical data is processed at all.
			if (Parameters.CanProcessHistoricalData)
			{
				if (Parameters.HistoricalDataSource == HistoricalDataSource.TickReplay && !Source.IsTickReplay())
				{
					SendError(string.Format(Resources.Notification_HistoricalDataSourceNotSupported, sourceName), NotificationCode.NoCode);

					result = false;
				}

				// Under tick replay, only TickReplay or IndicatorBars are accepted as the
				// historical source.
				if (Source.IsTickReplay() && !Parameters.HistoricalDataSource.IsIn(new[] {HistoricalDataSource.TickReplay, HistoricalDataSource.IndicatorBars}))
				{
					SendError(string.Format(Resources.Notification_HistoricalDataSourceNotSupportedWithTickReplay, sourceName), NotificationCode.NoCode);

					result = false;
				}

				if (Parameters.HistoricalDataSource == HistoricalDataSource.TickReplay && !Bars.Period.IsIntraday && !Bars.Period.IsSpecial)
				{
					SendError(string.Format(Resources.Notification_HistoricalDataSourceNotSupportedByPeriodType, sourceName, periodName), NotificationCode.NoCode);

					result = false;
				}

				if (Parameters.HistoricalDataSource == HistoricalDataSource.OneMinuteData && !Bars.Period.Type.IsIn(new[] {PeriodType.Minute, PeriodType.Day}))
				{
					SendError(string.Format(Resources.Notification_HistoricalDataSourceNotSupportedByPeriodType, sourceName, periodName), NotificationCode.NoCode);

					result = false;
				}

				// One-hour data can only build intraday bars that are whole hours. For example, a
				// 120-minute chart passes, while a 90-minute chart fails because 90 % 60 = 30 and
				// gets the minute-specific message. Any non-minute intraday type gets the generic
				// message.
				if (Parameters.HistoricalDataSource == HistoricalDataSource.OneHourData && Bars.Period.IsIntraday &&
					(Bars.Period.Type != PeriodType.Minute || Bars.Period.Value % 60 != 0))
				{
					string format = Bars.Period.Type == PeriodType.Minute ?
						Resources.Notification_HistoricalDataSourceNotSupportedByMinutePeriod :
						Resources.Notification_HistoricalDataSourceNotSupportedByPeriodType;

					SendError(string.Format(format, sourceName, periodName), NotificationCode.NoCode);

					result = false;
				}

				if (Parameters.HistoricalDataSource == HistoricalDataSource.OneDayData && Bars.Period.IsIntraday)
				{
					SendError(string.Format(Resources.Notification_HistoricalDataSourceNotSupportedByPeriodType, sourceName, periodName), NotificationCode.NoCode);

					result = false;
				}
			}

			// Each session type limits which bar periods can tile it exactly, so that a bar never
			// straddles two sessions.
			if (Parameters.CheckForSessions)
			{
				if (Parameters.Session.Type == SessionType.Minute)
				{
					if (!Bars.Period.Type.IsIn(new[] {PeriodType.Second, PeriodType.Minute}))
					{
						SendError(string.Format(Resources.Notification_PeriodTypeNotSupportedBySessionPeriod, periodName, sessionName), NotificationCode.NoCode);

						result = false;
					}

					// Second bars are measured against the session length in seconds. For example,
					// a 60-minute session is 3600 s: 30-second bars pass (3600 % 30 = 0), while
					// 7-second bars fail (3600 % 7 = 2).
					if (Bars.Period.Type == PeriodType.Second)
					{
						if (Bars.Period.Value > Parameters.Session.Value * 60)
						{
							SendError(string.Format(Resources.Notification_PeriodValueGreaterThanSessionPeriod, periodName, sessionName), NotificationCode.NoCode);

							result = false;
						}

						if ((Parameters.Session.Value * 60) % Bars.Period.Value != 0)
						{
							SendError(string.Format(Resources.Notification_SessionPeriodNotDivisibleBySeconds, sessionName, periodName), NotificationCode.NoCode);

							result = false;
						}
					}

					if (Bars.Period.Type == PeriodType.Minute)
					{
						if (Bars.Period.Value > Parameters.Session.Value)
						{
							SendError(string.Format(Resources.Notification_PeriodValueGreaterThanSessionPeriod, periodName, sessionName), NotificationCode.NoCode);

							result = false;
						}

						if (Parameters.Session.Value % Bars.Period.Value != 0)
						{
							SendError(string.Format(Resources.Notification_SessionPeriodNotDivisibleByPeriodValue, sessionName, periodName), NotificationCode.NoCode);

							result = false;
						}
					}
				}
				else if (Parameters.Session.Type == SessionType.Day)
				{
					if (Bars.Period.Type.IsIn(new[] {PeriodType.Week, PeriodType.Month, PeriodType.Year}))
					{
						SendError(string.Format(Resources.Notification_PeriodTypeNotSupportedBySessionPeriod, periodName, sessionName), NotificationCode.NoCode);

						result = false;
					}

					// A day session admits only single-day bars; week, month and year bars are
					// rejected just above.
					if (Bars.Period.Type == PeriodType.Day && Bars.Period.Value > 1)
					{
						SendError(string.Format(Resources.Notification_PeriodValueMustBeOne, periodName, sessionName), NotificationCode.NoCode);

						result = false;
					}
				}
				else if (Parameters.Session.Type == SessionType.Week)
				{
					if (Bars.Period.Type.IsIn(new[] {PeriodType.Month, PeriodType.Year}))
					{
						SendError(string.Format(Resources.Notification_PeriodTypeNotSupportedBySessionPeriod, periodName, sessionName), NotificationCode.NoCode);

						result = false;
					}

					if (Bars.Period.Type == PeriodType.Day && Bars.Period.Value != 1)
					{
						SendError(string.Format(Resources.Notification_PeriodValueMustBeOne, periodName, sessionName), NotificationCode.NoCode);

						result = false;
					}

					if (Bars.Period.Type == PeriodType.Week)
					{
						if (Bars.Period.Value > Parameters.Session.Value)
						{
							SendError(string.Format(Resources.Notification_PeriodValueGreaterThanSessionPeriod, periodName, sessionName), NotificationCode.NoCode);

							result = false;
						}

						if (Parameters.Session.Value % Bars.Period.Value != 0)
						{
							SendError(string.Format(Resources.Notification_SessionPeriodNotDivisibleByPeriodValue, sessionName, periodName), NotificationCode.NoCode);

							result = false;
						}
					}
				}
				else if (Parameters.Session.Type == SessionType.Month)
				{
					if (Bars.Period.Type.IsIn(new[] {PeriodType.Week, PeriodType.Year}))
					{
						SendError(string.Format(Resources.Notification_PeriodTypeNotSupportedBySessionPeriod, periodName, sessionName), NotificationCode.NoCode);

						result = false;
					}

					if (Bars.Period.Type == PeriodType.Day && Bars.Period.Value != 1)
					{
						SendError(string.Format(Resources.Notification_PeriodValueMustBeOne, periodName, sessionName), NotificationCode.NoCode);

						result = false;
					}

					if (Bars.Period.Type == PeriodType.Month)
					{
						if (Bars.Period.Value > Parameters.Session.Value)
						{
							SendError(string.Format(Resources.Notification_PeriodValueGreaterThanSessionPeriod, periodName, sessionName), NotificationCode.NoCode);

							result = false;
						}

						if (Parameters.Session.Value % Bars.Period.Value != 0)
						{
							SendError(string.Format(Resources.Notification_SessionPeriodNotDivisibleByPeriodValue, sessionName, periodName), NotificationCode.NoCode);

							result = false;
						}
					}
				}
				else if (Parameters.Session.Type == SessionType.Year)
				{
					if (Bars.Period.Type == PeriodType.Week)
					{
						SendError(string.Format(Resources.Notification_PeriodTypeNotSupportedBySessionPeriod, periodName, sessionName), NotificationCode.NoCode);

						result = false;
					}

					if (Bars.Period.Type == PeriodType.Day && Bars.Period.Value != 1)
					{
						SendError(string.Format(Resources.Notification_PeriodValueMustBeOne, periodName, sessionName), NotificationCode.NoCode);

						result = false;
					}

					// Month bars are measured against the year session in months. For a 1-year
					// session (12 months), 3-month bars pass and 5-month bars fail, since 12 % 5 =
					// 2.
					if (Bars.Period.Type == PeriodType.Month)
					{
						if (Bars.Period.Value > Parameters.Session.Value * 12)
						{
							SendError(string.Format(Resources.Notification_PeriodValueGreaterThanSessionMonths, periodName, sessionName), NotificationCode.NoCode);

							result = false;
						}

						if ((Parameters.Session.Value * 12) % Bars.Period.Value != 0)
						{
							SendError(string.Format(Resources.Notification_SessionMonthsNotDivisibleByPeriodValue, sessionName, periodName), NotificationCode.NoCode);

							result = false;
						}
					}

					if (Bars.Period.Type == PeriodType.Year)
					{
						if (Bars.Period.Value > Parameters.Session.Value)
						{
							SendError(string.Format(Resources.Notification_PeriodValueGreaterThanSessionPeriod, periodName, sessionName), NotificationCode.NoCode);

							result = false;
						}

						if (Parameters.Session.Value % Bars.Period.Value != 0)
						{
							SendError(string.Format(Resources.Notification_SessionPeriodNotDivisibleByPeriodValue, sessionName, periodName), NotificationCode.NoCode);

							result = false;
						}
					}
				}
			}

			// The subclass's own checks are combined with AND, so they can add failures but cannot
			// clear earlier ones.
			result &= onCheckRunConditions();

			return result;
		}

		/// <summary>
		/// Plot-backed series from the source come first. Every supported type still missing then
		/// gets a series with no plot values, so that each supported type has an entry after Start.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AssociatePlotsOrCreateNewDataSeries()
		{
			if (Source is IDataSeriesProvider)
			{
				var dsp = (IDataSeriesProvider)Source;
				
				foreach (var dsi in dsp.DataSeriesPlotIndex)
					dataSeries.Add(dsi.Key, new DataSeries(this, dsi.Key, dsp.Values[dsi.Value], true));
			}

			if (dataSeries.Count < SupportedDataSeriesTypes.Length)
				foreach (DataSeriesType dst in SupportedDataSeriesTypes)
					if (!dataSeries.ContainsKey(dst))
						dataSeries.Add(dst, new DataSeries(this, dst, null, true));
		}

		/// <summary>
		/// The order matters. The license is checked before any bars are created, bars before the
		/// run conditions that read them, onStart before the session manager, and the data series
		/// last. Any failed step calls Stop and returns false. Calling Start while already active
		/// or running does nothing and returns true.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Start()
		{
			if (IsActive || IsRunning)
				return true;

			_WriteDebugAndPrint(Debug.Debug_EnterStart, FeatureDetail.EnterExit);

			notifications.Clear();

			state = EngineState.None;
			IsLicensed = false;
			IsActive = false;
			IsRunning = false;

			Register();

			instrumentPrice = new InstrumentPrice(this, Parameters.PricePerLevelMultiplicator);

			_WriteLog(string.Format(Debug.Debug_InstrumentPriceSettings,
				InstrumentPrice.Multiplicator,
				InstrumentPrice.InstrumentTickSize,
				InstrumentPrice.TickSize,
				InstrumentPrice.DecimalsCount,
				InstrumentPrice.PriceFormat), FeatureDetail.None);

			CheckIndicatorLicense();

			if (!IsLicensed)
			{
				Stop();
				_WriteError(Debug.Error_EngineNotLicensed);
				return false;
			}

			// Index 0 selects the source's primary bars series.
			engineBars = new EngineBars(this, 0);

			if (engineBars == null || engineBars.Bars == null)
			{
				Stop();
				_WriteError(Debug.Error_NoBarsAvailable);
				return false;
			}

			if (!CheckRunConditions())
			{
				Stop();
				_WriteError(Debug.Error_RunConditionsNotMet);
				return false;
			}

			IsActive = onStart();

			if (!IsActive)
			{
				Stop();
				_WriteError(Debug.Error_EngineStartFailed);
				return false;
			}

			sessionManager = new SessionManager(Bars, Parameters.Session, Parameters.HistoricalDataSource);

			if (sessionManager == null)
			{
				Stop();
				_WriteError(Debug.Error_SessionManagerNotCreated);
				return false;
			}

			if (source == null)
				return false;

			InstrumentPrice.Multiplicator = Parameters.PricePerLevelMultiplicator;

			AssociatePlotsOrCreateNewDataSeries();

			// Global subscriptions are matched by the removals in Stop; Start only reaches them on
			// success, and the early-return guard above prevents double subscription.
			NinjaTrader.Core.Globals.ActiveWorkspaceChanged += OnActiveWorkspaceChangedHandler;
			EvdelixLicenseManager.Instance.LicensesReloaded += CheckIndicatorLicense;

			firstBarOpenTick = false;
			firstLiveBarOpenTick = false;

			IsRunning = true;

			// Daily-bar marking applies only to non-intraday charts that take their history from
			// indicator bars or daily data.
			canBeDailyBar = !Bars.Period.IsIntraday && Parameters.HistoricalDataSource.IsIn(new[] {HistoricalDataSource.IndicatorBars, HistoricalDataSource.OneDayData});

			_WriteDebugAndPrint(Debug.Debug_ExitStart, FeatureDetail.EnterExit);

			return true;
		}

		/// <summary>
		/// Can run on a partly started engine, for example from a failed Start. It removes the
		/// global handlers, calls onStop, then releases series, sessions and bars, and clears the
		/// active and running flags.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Stop()
		{
			_WriteDebugAndPrint(Debug.Debug_EnterStop, FeatureDetail.EnterExit);

			EvdelixLicenseManager.Instance.LicensesReloaded -= CheckIndicatorLicense;
			NinjaTrader.Core.Globals.ActiveWorkspaceChanged -= OnActiveWorkspaceChangedHandler;

			onStop();

			Disposer.FreeDictionary(dataSeries);
			Disposer.FreeObject(sessionManager);
			Disposer.FreeObject(engineBars);

			sessionManager = null;
			engineBars = null;

			IsActive = false;
			IsRunning = false;

			Unregister();

			_WriteDebugAndPrint(Debug.Debug_ExitStop, FeatureDetail.EnterExit);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ExportToCsvFile()
		{
			onExportToCsvFile();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnStateActive()
		{
			onStateActive();
		}

		/// <summary>
		/// Called when the host has loaded its data; it clears per-bar volume and the session and
		/// live-tick flags, so that processing starts from a clean state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnStateDataLoaded()
		{
			ResetCurrentBar();

			waitingForFirstLiveTick = false;
			isSessionCreated = false;

			onStateDataLoaded();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnStateHistorical()
		{
			if (!Source.CanProcessData)
				return;

			historicalDataStartTime = DateTime.Now;

			onStateHistorical();
		}

		/// <summary>
		/// Hands over from history to live data. If history is skipped, the engine jumps to the
		/// last bar and sets isFirstTick, so the first live tick opens a bar there. Under tick
		/// replay, a last bar that has not been reached yet is processed first. Finally the data
		/// series are synced with the plot values.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnStateTransition()
		{
			if (!Source.CanProcessData)
				return;

			if (!Parameters.CanProcessHistoricalData)
			{
				currentTime = Bars.Bars.LastBarTime;
				currentBarIndex = Bars.LastBarIndex;
				currentLastPrice = Bars.GetClose(null);
				previousLastPrice = currentLastPrice;
				isFirstTick = true;
			}
			else if (Source.IsTickReplay() &&
				Parameters.HistoricalDataSource == HistoricalDataSource.TickReplay &&
				Bars.LastBarIndex > Bars.CurrentBarIndex)
			{
				ProcessNewTick(Bars.LastBar);
			}

			waitingForFirstLiveTick = true;

			onStateTransition();

			if (DataSeries.Count > 0)
				foreach (var ds in DataSeries)
					ds.Value.SyncWithPlotValues();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnStateRealtime()
		{
			if (!Source.CanProcessData)
				return;

			_WriteLog(string.Format(Debug.Debug_HistoricalDataProcessingTime, (DateTime.Now - historicalDataStartTime).ToString(Constants.Format_ElapsedTime)), FeatureDetail.None);

			onStateRealtime();
		}

		/// <summary>
		/// Adds derived fields to a tick before processing: the trading day for every tick type,
		/// and for trade ticks the daily-bar flag, the original volume, the adjusted volume and the
		/// bid/ask placement.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateTickData(ITick tick)
		{
			if (tick == null)
				return;

			tick.TradingDay = SessionManager.GetTradingDay(tick);

			var dataTick = tick as Tick;
			if (dataTick == null)
				return;

			dataTick.IsDailyBar = canBeDailyBar && dataTick.IsBar;
			// Keeps the raw volume, because GetTickVolume may replace Volume with a tick count or
			// zero.
			dataTick.OriginalVolume = dataTick.Volume;
			dataTick.Volume = GetTickVolume(dataTick);
			dataTick.TickPlacement = GetTickPlacement(dataTick);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual long GetTickVolume(Tick tick)
		{
			return GetTickVolume(tick, TradePlacementMode.BidAsk, null);
		}

		/// <summary>
		/// Bar ticks keep their full volume. A trade tick counts as 1 in TicksCount mode, so a
		/// 5-contract trade yields 1. Otherwise it keeps its size, unless a filter rejects it, in
		/// which case it becomes 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected long GetTickVolume(Tick tick, TradePlacementMode placementMode, ValueFilter volumeFilter)
		{
			if (tick == null)
				return 0;

			if (tick.IsBar)
				return tick.Volume;

			long volume = tick.Volume;

			if (placementMode == TradePlacementMode.TicksCount)
				volume = 1;
			else if (volumeFilter != null && !volumeFilter.Pass(volume))
				volume = 0;

			return volume;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual TickPlacement GetTickPlacement(Tick tick)
		{
			return GetTickPlacement(tick, TradePlacementMode.BidAsk);
		}

		/// <summary>
		/// Classifies a trade as buyer- or seller-initiated. BidAsk mode compares the price with
		/// the quote on the tick. Any other mode applies the tick rule, based on the previous trade
		/// price.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected TickPlacement GetTickPlacement(Tick tick, TradePlacementMode placementMode)
		{
			if (tick == null || tick.IsBar)
				return TickPlacement.Unknown;

			TickPlacement placement = TickPlacement.Unknown;

			if (placementMode == TradePlacementMode.BidAsk)
			{
				// Zero-volume and temporary ticks, such as the synthetic range fillers, and ticks
				// without a valid two-sided quote stay Unknown.
				if (tick.Volume == 0 || tick.IsTemporary)
					return TickPlacement.Unknown;

				if (tick.Bid <= 0 || tick.Ask <= 0)
					return placement;

				// Out-of-spread cases are checked first. For example, with bid 99.75 and ask
				// 100.00, a trade at 100.25 is AboveAsk, a trade at 100.00 is AtAsk, and a trade
				// at 99.50 is BelowBid.
				if (tick.Price < tick.Bid)
					placement = TickPlacement.BelowBid;
				else if (tick.Price > tick.Ask)
					placement = TickPlacement.AboveAsk;
				else if (tick.Price == tick.Bid)
					placement = TickPlacement.AtBid;
				else if (tick.Price == tick.Ask)
					placement = TickPlacement.AtAsk;
				else if (tick.Price > tick.Bid && tick.Price < tick.Ask)
					placement = TickPlacement.BetweenBidAsk;

				return placement;
			}

			// Tick rule: an uptick counts as AtAsk, a downtick as AtBid, and an unchanged price
			// repeats the last direction. An unchanged price with no earlier direction defaults to
			// AtBid. For example, if lastPrice is -1 after a session reset, a first trade at 100
			// is an uptick, so AtAsk.
			int direction = lastDirection;

			// Only real, non-temporary trades move the reference price; other ticks are classified
			// with the stored direction without changing it.
			if (tick.Volume > 0 && !tick.IsTemporary)
			{
				if (tick.Price > lastPrice)
					direction = 1;
				if (tick.Price < lastPrice)
					direction = -1;
				if (direction == 0)
					direction = -1;

				lastPrice = tick.Price;
				lastDirection = direction;
			}

			return direction > 0 ? TickPlacement.AtAsk : TickPlacement.AtBid;
		}

		/// <summary>
		/// Entry point for every tick from the host. Trade ticks go through bar handling; bid/ask
		/// and order-book ticks only update quotes or the book. Ticks of other types are logged as
		/// warnings.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ProcessNewTick(ITick tick)
		{
			if (!IsValid || tick == null)
				return;

			if (noDataNotificationExists)
			{
				notifications.RemoveAll(notification => notification.Code == NotificationCode.NoDataAvailable);
				noDataNotificationExists = false;
			}

			// Keeps CurrentTime from moving backwards when ticks arrive out of order, except on
			// the forced first tick.
			if (isFirstTick || tick.Time > currentTime)
				currentTime = tick.Time;

			if (tick is Tick)
			{
				previousLastPrice = currentLastPrice;
				currentLastPrice = ((Tick)tick).Price;

				TryToProcessNewTick((Tick)tick);

				if (waitingForFirstLiveTick)
					waitingForFirstLiveTick = false;
			}
			else if (tick is BidAskTick)
			{
				UpdateTickData(tick);
				ProcessNewBidAskData((BidAskTick)tick);
			}
			else if (tick is OrderBookTick)
			{
				UpdateTickData(tick);
				ProcessNewOrderBookData((OrderBookTick)tick);
			}
			else
				_WriteWarning(string.Format(Debug.Warning_UnsupportedTickType, tick.GetType().Name));
		}

		/// <summary>
		/// Routes a trade tick to the bars it affects. Volume and range bars may split or fill a
		/// tick across several bars, while other bar types get any skipped bars replayed before the
		/// tick itself.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TryToProcessNewTick(Tick tick)
		{
			if (tick == null)
				return;

			if (tick.IsTick && Bars.Period.Type.IsIn(new[] {PeriodType.Volume, PeriodType.Range}))
			{
				int barIndex = CurrentBarIndex;

				// On the first tick no bar has been processed yet, so the bar is looked up by the
				// tick's time; -1 means no bar matches.
				if (barIndex < 0)
					barIndex = Bars.Count == 0 ? -1 : Bars.GetBarIndexFromTime(tick.Time);

				if (barIndex < 0)
				{
					Logger.Instance.Warning(LogSource, Debug.Warning_BarIndexNotFound + tick);
					return;
				}

				// A tick after the session end of the reset-per-day bars starts the next bar, so
				// the running volume does not carry over across the session break.
				if (Bars.Bars.IsResetOnNewTradingDay &&
					Bars.Period.IsIntraday &&
					SessionManager.CurrentNTSessionEndTime != DateTime.MinValue &&
					tick.Time > SessionManager.CurrentNTSessionEndTime)
				{
					long barVolume = Bars.GetVolume(barIndex);
					string mismatch = lastCurrentBarVolume != barVolume ? Debug.Debug_VolumeMismatchMarker : "";

					_WriteDebugAndPrint(string.Format(Debug.Debug_SessionEndBarReset, barIndex, lastCurrentBarVolume, barVolume, mismatch), FeatureDetail.Bar);

					barIndex++;
					ResetCurrentBar();
				}

				// The tick is ignored if the engine is already past the tick's own bar, or the
				// target bar does not exist yet.
				if (barIndex > tick.BarIndex || barIndex >= Bars.Count)
					return;

				if (Bars.Period.Type == PeriodType.Volume)
					VolumePeriodProcessor(tick, barIndex);
				else if (Bars.Period.Type == PeriodType.Range)
					RangePeriodProcessor(tick, barIndex);

				return;
			}

			// For other period types, bars between the last processed bar and the tick's bar are
			// replayed from the bar data. Each of them then gets its new-bar and close-bar events
			// before the tick is applied.
			int nextBarIndex = CurrentBarIndex + 1;

			while (tick.BarIndex > nextBarIndex)
			{
				Tick bar = Bars.GetBar(nextBarIndex, null, false);
				bar.IsHistorical = tick.IsHistorical;

				ProcessNewLastData(bar);

				nextBarIndex++;
			}

			ProcessNewLastData(tick);
		}

		/// <summary>
		/// Core per-tick step. It raises events in this order: close of the previous bar, close of
		/// the previous session, new session, session start, new bar, then processing and alerts.
		/// The per-tick flags are cleared on entry, so they describe only the current tick. Any
		/// exception is logged and not rethrown, so one bad tick does not stop later ones.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessNewLastData(Tick tick)
		{
			if (Bars == null || Bars.Count == 0)
				return;

			IsNewSession = false;
			IsNewBar = false;
			IsFirstTickOfBar = false;
			IsBarInSession = false;

			// With history disabled, historical ticks only advance the bar index and raise no
			// events.
			if (!Parameters.CanProcessHistoricalData && tick.IsHistorical)
			{
				currentBarIndex = tick.BarIndex;
				return;
			}

			try
			{
				UpdateTickData(tick);

				SessionTimes session;

				// The previous bar is closed only when one exists; on a forced first tick or at
				// index -1, only the new bar is opened.
				if (isFirstTick || tick.BarIndex > currentBarIndex)
				{
					if (!isFirstTick && currentBarIndex >= 0)
					{
						long barVolume = Bars.GetVolume(currentBarIndex);

						if (lastCurrentBarVolume != barVolume)
							_WriteDebugAndPrint(string.Format(Debug.Debug_BarVolumeMismatch, currentBarIndex, Bars.GetEndTime(currentBarIndex), lastCurrentBarVolume, barVolume, tick.Time), FeatureDetail.Bar);

						onCloseBar();
						callCloseBarEvent();
					}

					IsFirstBarOfSession = false;
					IsNewBar = true;
					IsFirstTickOfBar = true;

					// Each series gets a slot for the new bar before any hook can write to it.
					foreach (var ds in DataSeries)
						ds.Value.TryToCreateNewValue(tick.BarIndex);

					lastCurrentBarVolume = currentBarVolume = 0;
				}

				isFirstTick = false;
				currentBarIndex = tick.BarIndex;
				currentBarVolume += tick.Volume;
				lastCurrentBarVolume = currentBarVolume;

				session = SessionManager.CurrentSession;

				// The session is looked up again only when the tick falls outside the current one;
				// IsCreatedNewSession tells whether that lookup opened a new session.
				if (SessionManager.IsTickOverSession(tick, session))
				{
					session = SessionManager.GetSession(tick, true);
					IsNewSession = SessionManager.IsCreatedNewSession;
				}

				IsBarInSession = SessionManager.IsInSession(tick, session);

				if (IsBarInSession)
				{
					SessionManager.UpdateStartBarOfCurrentSession(CurrentBarIndex);
					SessionManager.UpdateEndBarOfCurrentSession(CurrentBarIndex);
				}

				if (IsNewSession)
				{
					// A previous session is closed only after one has been created. The first
					// session of a run therefore raises NewSession without a matching
					// CloseSession.
					if (isSessionCreated)
					{
						onCloseSession();
						callCloseSessionEvent();
					}

					_WriteDebugAndPrint(string.Format(Debug.Debug_NewSession,
						session.IsDaily ? Debug.Debug_DailyMarker : "",
						session.IsDaily ? session.Start.ToShortDateString() : session.Start.ToString(),
						session.IncludeStartTime ? Debug.Debug_IncludedMarker : "",
						session.IsDaily ? session.End.ToShortDateString() : session.End.ToString(),
						session.IncludeEndTime ? Debug.Debug_IncludedMarker : "",
						session.EndTime,
						tick.Time,
						tick.TradingDay.ToShortDateString()), FeatureDetail.Session);

					// Setting -1 makes the next in-session new bar become session bar 0, which
					// marks it as the first bar of the session.
					SessionBarIndex = -1;
					lastPrice = -1;
					lastDirection = 0;

					onNewSession(tick, SessionManager.CurrentSession);
					callNewSessionEvent();

					isSessionCreated = true;
				}

				if (IsNewBar)
				{
					_WriteDebugAndPrint(string.Format(Debug.Debug_NewBar,
						tick.BarIndex,
						Bars.GetStartTime(tick.BarIndex),
						Bars.GetEndTime(tick.BarIndex),
						tick.Time,
						tick.TradingDay.ToShortDateString(),
						IsBarInSession), FeatureDetail.Bar);

					if (IsBarInSession)
					{
						SessionBarIndex = SessionBarIndex + 1;

						if (SessionBarIndex == 0)
						{
							IsFirstBarOfSession = true;

							onSessionStart(tick, SessionManager.CurrentSession);
							callSessionStartedEvent();
						}
					}

					onNewBar(tick);
					callNewBarEvent(CurrentBarIndex, SessionBarIndex, IsBarInSession);

					if (tick.IsOpenTick)
					{
						firstBarOpenTick = true;

						if (!tick.IsHistorical)
							firstLiveBarOpenTick = true;
					}
				}

				// Processing stays blocked until the open tick this subclass waits for has been
				// seen. Session and bar events above still fire during the wait.
				if ((onWaitForFirstBarOpenTick && !firstBarOpenTick) || (onWaitForFirstLiveBarOpenTick && !firstLiveBarOpenTick))
					return;

				if (onCanProcessTick(tick, IsBarInSession))
				{
					callBeforeDataProcessingEvent(tick, IsBarInSession);
					onProcessTick(tick);
					callAfterDataProcessingEvent(tick, IsBarInSession);
				}

				if (Source.IsProcessingRealtimeData && !tick.IsHistorical)
					CheckForAlerts(tick);
			}
			catch (Exception ex)
			{
				_WriteError(ex, "");
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessNewBidAskData(BidAskTick tick)
		{
			// A side missing from the quote tick keeps its previous value.
			Bid = tick.Bid ?? Bid;
			Ask = tick.Ask ?? Ask;

			onProcessBidAskTick(tick);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessNewOrderBookData(OrderBookTick tick)
		{
			onProcessOrderBookTick(tick);
		}

		/// <summary>
		/// Saves the running volume for mismatch logging before zeroing it, and clears the bar's
		/// high and low markers.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ResetCurrentBar()
		{
			lastCurrentBarVolume = currentBarVolume;
			currentBarVolume = 0;
			currentBarLow = -1;
			currentBarHigh = -1;
		}

		/// <summary>
		/// Splits a trade across volume bars so that no bar exceeds the period value. For example,
		/// with 1000-lot bars, 900 already in the bar and a 300-lot trade, 100 is sent to the
		/// current bar. That brings it to 1000, the index advances, and the remaining 200 opens the
		/// next bar.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void VolumePeriodProcessor(Tick tick, int barIndex)
		{
			if (tick == null || !tick.IsTick || barIndex < 0)
				return;

			while (currentBarVolume + tick.Volume > Bars.Period.Value)
			{
				// A bar that is exactly full is closed out here before the next slice goes to the
				// following bar.
				if (currentBarVolume == Bars.Period.Value)
				{
					barIndex++;
					ResetCurrentBar();
				}

				// The split stops when the bars series has no further bar to receive the overflow.
				if (barIndex >= Bars.Count)
					return;

				long volume = Math.Min(Bars.Period.Value - currentBarVolume, tick.Volume);

				ProcessNewLastData(new Tick(tick, barIndex) { Volume = volume });

				tick.Volume -= volume;
			}

			if (tick.Volume <= 0)
				return;

			// The leftover volume belongs to barIndex, which may be later than the bar the tick
			// first came with.
			tick.UpdateBarIndex(barIndex);

			ProcessNewLastData(tick);
		}

		/// <summary>
		/// For range bars, each bar from barIndex up to the tick's own bar is passed two temporary
		/// zero-volume ticks at that bar's low and high. This opens and closes those bars, with
		/// their full range, before the real tick arrives.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RangePeriodProcessor(Tick tick, int barIndex)
		{
			if (tick == null || !tick.IsTick || barIndex < 0)
				return;

			for (int index = barIndex; index < tick.BarIndex; index++)
			{
				ProcessNewLastData(new Tick(tick, index) { Price = Source.Bars.GetLow(index), Volume = 0, IsTemporary = true });
				ProcessNewLastData(new Tick(tick, index) { Price = Source.Bars.GetHigh(index), Volume = 0, IsTemporary = true });
			}

			ProcessNewLastData(tick);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void CheckForAlerts(Tick tick)
		{
			AlertConditionBase[] alerts = onCheckForAlerts(tick);

			if (alerts.Length == 0)
				return;

			foreach (AlertConditionBase alert in alerts)
				TriggerAlert(
					alert.Id,
					tick.Time,
					alert.Priority,
					alert.Message,
					alert.SoundFile,
					alert.BackgroundColor,
					alert.ForegroundColor,
					alert.GetPlaceholders(this, null, null),
					true,
					alert.SendEmail,
					alert.EmailAddress,
					alert.EmailSubject,
					alert.EmailMessage);
		}

		/// <summary>
		/// Raises a platform alert with placeholders filled in. Nothing happens when the id is
		/// empty, a brush is null or triggerCondition is false. The email is always logged but only
		/// sent when the address validates.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void TriggerAlert(string id, DateTime time, AlertPriority priority, string message, string soundFile, System.Windows.Media.Brush backColor, System.Windows.Media.Brush textColor, ICollection<Placeholder> placeholders = null, bool triggerCondition = true, bool sendEmail = false, string emailAddress = "", string emailSubject = "", string emailMessage = "")
		{
			if (string.IsNullOrEmpty(id) || backColor == null || textColor == null || !triggerCondition)
				return;

			NinjaTrader.NinjaScript.Alert.AlertCallback(Source.Instrument, Source.SourceObject, id, time, priority.ToNTPriority(), Placeholder.Replace(message, placeholders), soundFile, backColor, textColor, 0);

			if (sendEmail)
			{
				emailSubject = Placeholder.Replace(emailSubject, placeholders);
				emailMessage = Placeholder.Replace(emailMessage, placeholders);

				_WriteLog(string.Format(Debug.Debug_SendMail, emailAddress, emailSubject, emailMessage), FeatureDetail.Mail);

				if (ValidateUtil.IsEmailAddress(emailAddress))
					NinjaTrader.Core.Globals.SendMail(emailAddress, "", emailSubject, emailMessage, null);
			}
		}

		/// <summary>
		/// The explicit cast requires the source to implement IRenderable; otherwise it throws
		/// InvalidCastException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void Refresh()
		{
			if (Source != null)
				((IRenderable)Source).Refresh();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsInPeriodTypes(PeriodType type, IEnumerable<PeriodType> values)
		{
			return values != null && values.Contains(type);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool SupportsPeriodType(PeriodType type)
		{
			return IsInPeriodTypes(type, SupportedPeriodTypes);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsInDataSeriesTypes(DataSeriesType type, IEnumerable<DataSeriesType> values)
		{
			return values != null && values.Contains(type);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool SupportsDataSeriesType(DataSeriesType type)
		{
			return IsInDataSeriesTypes(type, SupportedDataSeriesTypes);
		}

		#endregion

		#region Notifications

		/// <summary>
		/// Stores the notification so that it stays in Notifications, logs it and raises the
		/// Notification event. Null is ignored.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void SendNotification(Notification notification)
		{
			if (notification == null)
				return;

			notifications.Add(notification);

			_WriteLog(string.Format(Debug.Debug_Notification, notification.Type, notification.Message), FeatureDetail.None);

			callNotificationEvent(notification);
		}

		/// <summary>
		/// The Send* helpers ignore empty text and tag each notification with the product name.
		/// They are persistent by default.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void SendAlert(string text, NotificationCode code = NotificationCode.NoCode, bool persistent = true)
		{
			if (string.IsNullOrEmpty(text))
				return;

			SendNotification(new EVDELIX.Common.Alert(code, ProductName, text) { Persistent = persistent });
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void SendInformation(string text, NotificationCode code = NotificationCode.NoCode, bool persistent = true)
		{
			if (string.IsNullOrEmpty(text))
				return;

			SendNotification(new EVDELIX.Common.Information(code, ProductName, text) { Persistent = persistent });
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void SendWarning(string text, NotificationCode code = NotificationCode.NoCode, bool persistent = true)
		{
			if (string.IsNullOrEmpty(text))
				return;

			SendNotification(new EVDELIX.Common.Warning(code, ProductName, text) { Persistent = persistent });
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void SendError(string text, NotificationCode code = NotificationCode.NoCode, bool persistent = true)
		{
			if (string.IsNullOrEmpty(text))
				return;

			SendNotification(new EVDELIX.Common.Error(code, ProductName, text) { Persistent = persistent });
		}

		#endregion

		#region Event Invocation

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnActiveWorkspaceChangedHandler(object sender, EventArgs e)
		{
			onActiveWorkspaceChanged();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void callCloseBarEvent()
		{
			// The handler is copied to a local first, so that an unsubscribe between the null
			// check and the call cannot cause a null invocation.
			var handler = CloseBar;
			if (handler != null)
				handler();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void callNewBarEvent(int currentIndex, int sessionIndex, bool isInSession)
		{
			var handler = NewBar;
			if (handler != null)
				handler(new EngineNewBarEventArgs(currentIndex, sessionIndex, isInSession));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void callNewSessionEvent()
		{
			var handler = NewSession;
			if (handler != null)
				handler();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void callSessionStartedEvent()
		{
			var handler = SessionStarted;
			if (handler != null)
				handler();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void callCloseSessionEvent()
		{
			var handler = CloseSession;
			if (handler != null)
				handler();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void callBeforeDataProcessingEvent(Tick tick, bool isInSession)
		{
			var handler = BeforeDataProcessing;
			if (handler != null)
				handler(tick, isInSession);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void callAfterDataProcessingEvent(Tick tick, bool isInSession)
		{
			var handler = AfterDataProcessing;
			if (handler != null)
				handler(tick, isInSession);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void callNotificationEvent(Notification notification)
		{
			var handler = Notification;
			if (handler != null)
				handler(notification);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void callLicenseCheckedEvent()
		{
			var handler = LicenseChecked;
			if (handler != null)
				handler();
		}

		#endregion

		#region Data Series

		/// <summary>
		/// The Ds accessors silently ignore types the engine does not support; the getters return 0
		/// for them.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetDsValue(DataSeriesType ds, double value)
		{
			if (!SupportsDataSeriesType(ds))
				return;

			DataSeries[ds].SetValue(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetDsValueAt(DataSeriesType ds, int barIndex, double value)
		{
			if (!SupportsDataSeriesType(ds))
				return;

			DataSeries[ds].SetValueAt(barIndex, value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ResetDsValue(DataSeriesType ds)
		{
			if (!SupportsDataSeriesType(ds))
				return;

			DataSeries[ds].ResetValue();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ResetDsValueAt(DataSeriesType ds, int barIndex)
		{
			if (!SupportsDataSeriesType(ds))
				return;

			DataSeries[ds].ResetValueAt(barIndex);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public double GetDsValue(DataSeriesType ds)
		{
			if (!SupportsDataSeriesType(ds))
				return 0;

			return DataSeries[ds].GetValue();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public double GetDsValueAt(DataSeriesType ds, int barIndex)
		{
			if (!SupportsDataSeriesType(ds))
				return 0;

			return DataSeries[ds].GetValueAt(barIndex);
		}

		/// <summary>
		/// Copies every series' values from the bar before the target into the target bar. The
		/// target is the current bar minus barsAgo, so barsAgo 0 fills the current bar from the one
		/// before it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CopyPreviousDsValues(int barsAgo = 0)
		{
			int barIndex = Bars.CurrentBarIndex - barsAgo;

			foreach (DataSeries ds in DataSeries.Values)
				ds.CopyValues(barIndex - 1, barIndex, true);
		}

		#endregion

		#region Nested Types

		/// <summary>
		/// Each value is a distinct bit, so the three flags combine freely in one field.
		/// </summary>
		[Flags]
		private enum EngineState
		{
			None = 0,
			Licensed = 1,
			Active = 16,
			Running = 256
		}

		#endregion
	}
}
