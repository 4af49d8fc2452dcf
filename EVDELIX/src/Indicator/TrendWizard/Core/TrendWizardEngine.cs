using System;
using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Core;
using EVDELIX.Util.Extensions;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using EVDELIX.Util;

namespace EVDELIX.Indicator.TrendWizard.Core
{
    /// <summary>
    /// TrendWizard strategy engine.
    /// </summary>
    internal class TrendWizardEngine : EngineBase<TrendWizardParameters>
    {
        private long bidVolume;
        private long askVolume;
        private int? longSignalMark;
        private int? shortSignalMark;
        private bool longAlertAvailable;
        private bool shortAlertAvailable;

        private int bar1VolumeFilter;
        private int bar2VolumeFilter;
        private int bar3VolumeFilter;
        private int bar4VolumeFilter;
        private int bar3DeltaIncrease;

        public TrendWizardEngine(NinjaScriptBaseSource source, TrendWizardParameters parameters, Product[] licenseCheckProducts = null)
            : base(source, parameters, licenseCheckProducts)
        {
        }

        #region Methods

        #region Protected Methods

        /// <summary>
        /// Gets the supported data series types (DataSeries) for the engine.
        /// </summary>
        /// <returns>Returns the supported data series types.</returns>
        protected override DataSeriesType[] onSupportedDataSeriesTypes()
        {
            return new[]
            {
                DataSeriesType.Delta,
                DataSeriesType.MomentumSignal,
            };
        }

        /// <summary>
        /// Checks additional run conditions.
        /// </summary>
        /// <returns>Returns info if all run conditions are met.</returns>
        protected override bool onCheckRunConditions()
        {
            var result = base.onCheckRunConditions();

            // Deltas are built tick by tick from the trade side, so history must come from tick
            // replay to give the same values as live data.
            if (Parameters.CanProcessHistoricalData && !Parameters.HistoricalDataSource.IsIn(HistoricalDataSource.TickReplay))
            {
                SendError("Engine is only compatible with '{0}' option".ToFormat(HistoricalDataSource.TickReplay.GetLabel()), NotificationCode.NoCode, true);
                return false;
            }

            return result;
        }

        /// <summary>
        /// Processes the new bar update.
        /// </summary>
        /// <param name="tick">The new bar tick.</param>
        protected override void onNewBar(Tick tick)
        {
            base.onNewBar(tick);

            // Bid and ask totals cover only the current bar. Clearing them here makes each stored
            // delta a per-bar value and not a running sum.
            bidVolume = 0;
            askVolume = 0;

            longSignalMark = null;
            shortSignalMark = null;

            // Each bar may raise at most one long alert and one short alert.
            longAlertAvailable = true;
            shortAlertAvailable = true;
        }

        /// <summary>
        /// Checks whether the tick can be processed.
        /// </summary>
        /// <param name="tick">The tick to check.</param>
        /// <param name="isInSession">Flag whether the tick time is in session.</param>
        /// <returns>Returns info if the tick can be processed.</returns>
        protected override bool onCanProcessTick(Tick tick, bool isInSession)
        {
            // Only real trade ticks carry a side and a volume to add to the bid or ask totals.
            return base.onCanProcessTick(tick, isInSession) && tick.IsTick;
        }

        /// <summary>
        /// Processes the tick update.
        /// </summary>
        /// <param name="tick">The tick to process.</param>
        protected override void onProcessTick(Tick tick)
        {
            base.onProcessTick(tick);

            // Accumulate bid/ask volume
            if (tick.TickPlacement.IsBid()) bidVolume += tick.Volume;
            else if (tick.TickPlacement.IsAsk()) askVolume += tick.Volume;

            // Store current bar delta
            SetDsValueAt(DataSeriesType.Delta, tick.BarIndex, askVolume - bidVolume);

            CheckSignal(tick.Time, tick.BarIndex);
        }

        /// <summary>
        /// Gets the volume that should be processed for the tick (It might be filtered).
        /// </summary>
        /// <param name="tick">The tick to get the volume for.</param>
        /// <returns>Returns the tick volume.</returns>
        protected override long GetTickVolume(Tick tick)
        {
            return GetTickVolume(tick, this.Parameters.TradePlacementMode, null);
        }

        /// <summary>
        /// Gets the trade placement for the tick.
        /// </summary>
        /// <param name="tick">The tick to get the placement for.</param>
        /// <returns>Returns the tick placement.</returns>
        protected override TickPlacement GetTickPlacement(Tick tick)
        {
            return GetTickPlacement(tick, this.Parameters.TradePlacementMode);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Checks individual technical setup conditions for long/short signals.
        /// </summary>
        private void CheckSignal(DateTime time, int barIndex)
        {
            // The check reads deltas back to three bars before the current one, so no signal can
            // be evaluated until bar index 3 exists.
            if (CurrentBarIndex < 3)
            {
                return;
            }

            var refreshNeeded = false;

            // Deltas
            var BAR0_DELTA = GetDsValueAt(DataSeriesType.Delta, barIndex);
            // Deltas of earlier bars come from the data series, so they are the final
            // ask-minus-bid totals those bars closed with.
            var BAR1_DELTA = GetDsValueAt(DataSeriesType.Delta, barIndex - 1);
            var BAR2_DELTA = GetDsValueAt(DataSeriesType.Delta, barIndex - 2);
            var BAR3_DELTA = GetDsValueAt(DataSeriesType.Delta, barIndex - 3);

            // Volume filters
            var BAR3_VOLUME_FILTER = Bars.GetVolume(barIndex - 3) >= bar1VolumeFilter;
            var BAR2_VOLUME_FILTER = Bars.GetVolume(barIndex - 2) >= bar2VolumeFilter;
            var BAR1_VOLUME_FILTER = Bars.GetVolume(barIndex - 1) >= bar3VolumeFilter;
            var BAR0_VOLUME_FILTER = Bars.GetVolume(barIndex) >= bar4VolumeFilter;
            // All four bar volumes must pass their thresholds; one failing bar blocks both the
            // long and the short setup.
            var VOLUME_FILTER = BAR3_VOLUME_FILTER & BAR2_VOLUME_FILTER & BAR1_VOLUME_FILTER & BAR0_VOLUME_FILTER;

            // Long setup
            var LONG_SIGNAL = (BAR3_DELTA < 0)
                & (BAR2_DELTA > 0)
                & (BAR1_DELTA > 0 && BAR2_DELTA > 0 && Math.Abs(BAR1_DELTA / BAR2_DELTA) >= (100f + bar3DeltaIncrease) / 100f)
                & (BAR0_DELTA > 0 && BAR1_DELTA > 0 && Math.Abs(BAR0_DELTA / BAR1_DELTA) >= (100f + Parameters.Strength) / 100f);

            // LONG ALERTS
            if (VOLUME_FILTER & LONG_SIGNAL)
            {
                // The mark keeps one signal per bar. Later ticks that still meet the setup do not
                // rewrite the series value or alert again.
                if (longSignalMark == null)
                {
                    longSignalMark = barIndex;
                    // A long signal stores the positive close and a short stores the negated
                    // close, so the sign of the series value gives the direction.
                    SetDsValueAt(DataSeriesType.MomentumSignal, barIndex, Bars.GetClose(barIndex));

                    // The alert flag is reset only on a new bar. A signal that is withdrawn and
                    // then reappears on the same bar is drawn again but does not alert a second
                    // time.
                    if (longAlertAvailable)
                    {
                        Alert(time, false);
                        longAlertAvailable = false;
                    }

                    refreshNeeded = true;
                }
            }
            else if (longSignalMark != null && longSignalMark.Value == CurrentBarIndex)
            {
                // The signal is gone on its own bar, so revert it
                longSignalMark = null;
                // A mark is only withdrawn while its bar is still forming. Once a later bar
                // starts, the new-bar reset clears the mark, and earlier signals stay in the
                // series.
                ResetDsValueAt(DataSeriesType.MomentumSignal, barIndex);
                refreshNeeded = true;
            }

            // Short setup
            var SHORT_SIGNAL = (BAR3_DELTA > 0)
                & (BAR2_DELTA < 0)
                & (BAR1_DELTA < 0 && BAR2_DELTA < 0 && Math.Abs(BAR1_DELTA / BAR2_DELTA) >= (100f + bar3DeltaIncrease) / 100f)
                & (BAR0_DELTA < 0 && BAR1_DELTA < 0 && Math.Abs(BAR0_DELTA / BAR1_DELTA) >= (100f + Parameters.Strength) / 100f);

            // SHORT ALERTS
            if (VOLUME_FILTER & SHORT_SIGNAL)
            {
                if (shortSignalMark == null)
                {
                    shortSignalMark = barIndex;
                    SetDsValueAt(DataSeriesType.MomentumSignal, barIndex, -Bars.GetClose(barIndex));

                    if (shortAlertAvailable)
                    {
                        Alert(time, true);
                        shortAlertAvailable = false;
                    }

                    refreshNeeded = true;
                }
            }
            else if (shortSignalMark != null && shortSignalMark.Value == CurrentBarIndex)
            {
                // The signal is gone on its own bar, so revert it
                shortSignalMark = null;
                ResetDsValueAt(DataSeriesType.MomentumSignal, barIndex);
                refreshNeeded = true;
            }

            // Repainting is skipped during historical replay, where each tick would otherwise
            // force a chart refresh.
            if (refreshNeeded && Source.IsProcessingRealtimeData)
            {
                Refresh();
            }
        }
        
        /// <summary>
        /// Alerts user about long/short signal.
        /// </summary>
        private void Alert(DateTime time, bool isShort)
        {
            // Alerts are sent only for live data, so replayed history marks signals without
            // raising alerts.
            if (!Parameters.AlertsEnabled || !Source.IsProcessingRealtimeData)
            {
                return;
            }

            // The alert id includes the instance id, which keeps alerts from separate instances
            // apart.
            var message = "TW_" + InternalId;

            // Add long or short alert.
            var description = "{0} signal occurred.".ToFormat(isShort ? "Short" : "Long");
            TriggerAlert(
                message,
                time,
                Common.Condition.AlertPriority.Medium,
                description,
                Parameters.AlertsSoundFile,
                Brushes.Blue,
                Brushes.White,
                null,
                true,
                false,
                "",
                "",
                ""
                );
        }
        #endregion

        #endregion
    }
}
