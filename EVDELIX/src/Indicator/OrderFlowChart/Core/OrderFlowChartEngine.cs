/*
 * Builds per-bar order-flow profiles from incoming ticks on top of a bar-profile engine base, and
 * keeps one session-values record per session. A record is added at each session start, so the
 * last entry is always the current session. Only trade ticks are processed, and their volume is
 * scaled by the divider before the base applies the trade placement mode. Historical processing
 * requires tick replay data, and statistics on session volume profiles are switched on during the
 * state transition.
 */
using System.Collections.Generic;
using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Indicator.OrderFlowChart.Classes;
using EVDELIX.Common.Profile;
using EVDELIX.Core;
using EVDELIX.Util.Extensions;
using EVDELIX.Util;

namespace EVDELIX.Indicator.OrderFlowChart.Core
{
	internal class OrderFlowChartEngine : EngineWithBarProfilesBase<OrderFlowChartParameters, OrderFlowBar>
	{
		#region Constructor / Destructor

		public OrderFlowChartEngine(NinjaScriptBaseSource source, OrderFlowChartParameters parameters, Product[] licenseCheckProducts = null)
			: base(source, parameters, licenseCheckProducts)
		{
			sessionValues = new List<OrderFlowSessionValues>();
		}

		internal override void Free()
		{
			// The list is nulled after freeing, so onIsValid reports false and the current-session
			// accessors return -1 and null after Free.
			Disposer.FreeCollection(sessionValues);
			sessionValues = null;
			base.Free();
		}

		#endregion

		#region Fields

		List<OrderFlowSessionValues> sessionValues;

		#endregion

		#region Properties

		public List<OrderFlowBar> OrderFlowBars { get { return BarProfiles; } }

		public List<OrderFlowSessionValues> SessionValues { get { return sessionValues; } }

		/// <summary>
		/// Gives -1 both when the list is null and when it is empty (0 - 1).
		/// </summary>
		public int CurrentSessionValuesIndex { get { return sessionValues?.Count - 1 ?? -1; } }

		/// <summary>
		/// Returns null before the first session start, because the index is -1 then.
		/// </summary>
		public OrderFlowSessionValues CurrentSessionValues { get { return sessionValues != null && CurrentSessionValuesIndex >= 0 ? sessionValues[CurrentSessionValuesIndex] : null; } }

		public override bool CreateMissingBarProfiles { get { return false; } } // Keep this disabled

		/// <summary>
		/// Gets or sets the highest reached value.
		/// </summary>
		public long MaxReachedValue { get; set; }

		/// <summary>
		/// Gets or sets the row with most volume.
		/// </summary>
		public long MaxRowVolume { get; set; }

		#endregion

		#region Event Handlers

		/// <summary>
		/// Gets a value indicating whether the instance can perform the check run conditions.
		/// </summary>
		protected override bool onCheckRunConditions()
		{
			bool status = base.onCheckRunConditions();

			// The base result is computed first. A historical source other than tick replay then
			// reports an error and fails the check.
			if (Parameters.CanProcessHistoricalData && !Parameters.HistoricalDataSource.IsIn(HistoricalDataSource.TickReplay))
			{
				SendError(string.Format(Resources.INCORRECT_HISTORIC_DATA_TYPE_FOR_VOLUME, HistoricalDataSource.TickReplay.GetLabel()), NotificationCode.NoCode, true);
				status = false;
			}

			return status;
		}

		/// <summary>
		/// Perform the state transition.
		/// </summary>
		protected override void onStateTransition()
		{
			// Perform the base state transition
			base.onStateTransition();

			// These seed ticks are only added when historical data is not processed.
			if (!Parameters.CanProcessHistoricalData)
			{
				// Add zero-volume ticks at the low and high of the bars
				Tick tick = new Tick(TickType.Tick, Bars.LastBarIndex);
				tick.Time = Bars.GetEndTime();
				tick.Price = Bars.GetLow();
				tick.Volume = 0;
				ProcessNewTick(tick);

				tick = new Tick(TickType.Tick, Bars.LastBarIndex);
				tick.Time = Bars.GetEndTime();
				tick.Price = Bars.GetHigh();
				tick.Volume = 0;
				ProcessNewTick(tick);
			}

			// Applies to every session collected so far, whichever branch ran above.
			SessionValues.ForEach(s => s.VolumeProfile.CanCalculateStatistics = true);
		}

		protected override void onPropertyChangedHandler(string propertyName)
		{
			base.onPropertyChangedHandler(propertyName);
		}

		protected override bool onIsValid()
		{
			return base.onIsValid() && OrderFlowBars != null && sessionValues != null;
		}

		protected override bool onCanProcessTick(Tick tick, bool isInSession)
		{
			return base.onCanProcessTick(tick, isInSession) && tick.IsTick;
		}

		#endregion

		#region Event Handlers

		protected override OrderFlowBar onCreateNewBarProfile(int barIndex)
		{
			return new OrderFlowBar(this, barIndex);
		}

		protected override void onSessionStart(Tick tick, EVDELIX.Core.Session.SessionTimes sessionData)
		{
			base.onSessionStart(tick, sessionData);
			sessionValues.Add(new OrderFlowSessionValues(this));
		}

		protected override void onNewBar(Tick tick)
		{
			// Out-of-session bars return before the base can handle them.
			if (!IsBarInSession)
				return;

			base.onNewBar(tick);
		}

		#endregion

		#region Inherited Methods

		protected override long GetTickVolume(Tick tick)
		{
			// The tick's own Volume is overwritten with a truncated quotient. With a divider of
			// 10, 25 becomes 2 and 7 becomes 0. Dividers of 1 or less leave it unchanged.
			if (Parameters.VolumeDivider > 1)
				tick.Volume = tick.Volume / Parameters.VolumeDivider;

			return base.GetTickVolume(tick, Parameters.TradePlacementMode, null);
		}

		protected override TickPlacement GetTickPlacement(Tick tick)
		{
			return base.GetTickPlacement(tick, Parameters.TradePlacementMode);
		}

		#endregion

		#region Private Methods

		private void RecalculateAllBars()
		{
			foreach (OrderFlowBar obj in OrderFlowBars)
			{
				// Null slots in the bar list are skipped.
				if (obj == null)
					continue;

				obj.Recalculate();
			}
		}

		#endregion
	}
}
