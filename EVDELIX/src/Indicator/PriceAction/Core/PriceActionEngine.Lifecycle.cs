/*
 * Runs the price-action engine's lifecycle. Start builds a live volume profile with
 * PocVaStatistics once, then resets the tracked gaps, IBs, pivots and fibo levels. Stop empties
 * them again, and Free releases them. On each tick, the tick is distributed first, and then gap,
 * IB and pivot detection run in that order. A new session closes the running IB, gives open gaps
 * and pivots a session end, and rebuilds the pivot fibos. A new bar refreshes gap heights, marks
 * pending pivots created and publishes the pivots closed during the bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NinjaTrader.NinjaScript;

using Glib = Sharp4NT8.Lib.GlobalLib;
using Prm = EVDELIX.Indicator.PriceAction.Core.PriceActionParameters;

using EVDELIX.Common;
using EVDELIX.Common.Data;
using static EVDELIX.Common.Features;
using EVDELIX.Common.Profile;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Core;
using EVDELIX.Core.Session;
using EVDELIX.Indicator.PriceAction.Classes;
using EVDELIX.Indicator.PriceAction.Events;

namespace EVDELIX.Indicator.PriceAction.Core
{
    internal partial class PriceActionEngine : EngineBase<PriceActionParameters>
    {

        #region Properties

        public Dictionary<Direction, GapFibo> ActiveGap2Fibo => currentGap2Fibo;
        public Dictionary<Direction, PivotFibo> ActivePivotFibo => currentPivotFibo;
        public VolumeProfile Volumes => volumeProfile;
        /// <summary>
        /// Reads Parameters on every access, so it follows the current RecalculationSource. It is
        /// false for any source other than EachTick, and then statistics are only calculated when
        /// forced.
        /// </summary>
        private bool UpdateProfileOnTick => Parameters.PocVaSettings.RecalculationSource == VolumeProfileStatisticsRecalculationSource.EachTick;

        #endregion
        #region Methods

        /// <summary>
        /// Frees every collection first, then nulls the fields, then calls base.Free last. After
        /// this, onIsValid reports false because the history lists are null.
        /// </summary>
        internal override void Free()
        {
            Disposer.FreeCollection<Gap>(allGaps, null);
            Disposer.FreeCollection<InitialBalance>(allIbs, null);
            Disposer.FreeCollection<Pivot>(allPivots, null);
            Disposer.FreeCollection<Gap>(activeGaps, null);
            Disposer.FreeCollection<Pivot>(activePivots, null);
            Disposer.FreeCollection<Pivot>(closedPivots, null);

            // The fibo dictionaries are freed as sequences of key/value pairs, so each stored fibo
            // object goes through the disposer.
            Disposer.FreeCollection<KeyValuePair<Direction, GapFibo>>(currentGapFibo, null);
            Disposer.FreeCollection<KeyValuePair<Direction, GapFibo>>(currentGap2Fibo, null);
            Disposer.FreeCollection<KeyValuePair<Direction, PivotFibo>>(currentPivotFibo, null);

            // The profile is the only object freed with a callback, detachVolumeProfile, rather
            // than null.
            Disposer.FreeObject<VolumeProfile>(volumeProfile, detachVolumeProfile);

            allGaps = null;
            allIbs = null;
            allPivots = null;
            activeGaps = null;
            activePivots = null;
            closedPivots = null;
            
            currentGap = null;
            currentIb = null;
            currentPivotL = null;
            currentPivotH = null;

            currentGapFibo = null;
            currentGap2Fibo = null;
            currentPivotFibo = null;

            volumeProfile = null;

            base.Free();
        }

        #region Startup Methods

        /// <summary>
        /// Requires the base checks plus the three history lists. Free nulls these lists, so an
        /// engine that has been freed is never valid.
        /// </summary>
        protected override Boolean onIsValid() =>
            base.onIsValid() && (allPivots != null && allGaps != null && allIbs != null);

        protected override Boolean onStart()
        {
            if (!base.onStart())
                return false;

            // The profile is created only when none exists, so a restart reuses it and does not
            // subscribe the Recalculated handler a second time.
            if (this.volumeProfile == null)
            {
                VolumeProfile profile = new VolumeProfile(this, VolumeProfileDataType.Total, VolumeType.VolumeWeightedTpo);
                profile.IsLive = true;
                // With a per-tick source, statistics are live from the start. Otherwise they wait
                // for session close or a state transition.
                profile.CanCalculateStatistics = UpdateProfileOnTick;
                this.volumeProfile = profile;

                this.volumeProfile.AddStatistics(new PocVaStatistics(this.volumeProfile, Parameters.PocVaSettings, VolumeProfileDataType.Total), false);
                this.volumeProfile.Recalculated += this.OnVolumeProfileRecalculatedHandler;
            }

            // Runs on every start, including when the profile was reused, so no state from an
            // earlier run survives.
            Clear();

            return true;
        }

        #endregion

        protected override void onStop()
        {
            Clear();
            base.onStop();
        }

        protected override void onStateTransition()
        {
            base.onStateTransition();

            // After the state transition the profile always recalculates on every tick, overriding
            // UpdateProfileOnTick chosen at start.
            if (volumeProfile != null)
                volumeProfile.CanCalculateStatistics = true;
        }

        /// <summary>
        /// Empties state but keeps the collections and the profile for reuse, unlike Free. Every
        /// Direction value is indexed directly, so each fibo dictionary must already hold every
        /// Direction key.
        /// </summary>
        private void Clear()
        {
            currentGap = null;
            currentPivotH = null;
            currentPivotL = null;
            currentIb = null;

            foreach (Direction key in Enum.GetValues(typeof(Direction)))
            {
                Disposer.FreeObject<GapFibo>(currentGapFibo[key], null);
                Disposer.FreeObject<GapFibo>(currentGap2Fibo[key], null);
                Disposer.FreeObject<PivotFibo>(currentPivotFibo[key], null);

                currentGapFibo[key] = null;
                currentGap2Fibo[key] = null;
                currentPivotFibo[key] = null;
            }

            Disposer.FreeCollection<Gap>(allGaps, null);
            Disposer.FreeCollection<InitialBalance>(allIbs, null);
            Disposer.FreeCollection<Pivot>(allPivots, null);
            Disposer.FreeCollection<Gap>(activeGaps, null);
            Disposer.FreeCollection<Pivot>(activePivots, null);
            Disposer.FreeCollection<Pivot>(closedPivots, null);

            if (volumeProfile != null)
                volumeProfile.Clear();
        }

        /// <summary>
        /// Distribution comes first so that the detectors see the tick's data. Each detector gets
        /// IsBarInSession.
        /// </summary>
        protected override void onProcessTick(Tick tick)
        {
            base.onProcessTick(tick);

            DistributeTick(tick);

            CheckForGap(IsBarInSession);
            CheckForIb(IsBarInSession);
            CheckForPivot(IsBarInSession);
        }

        protected override void onNewSession(Tick tick, SessionTimes sessionData)
        {
            base.onNewSession(tick, sessionData);

            _WriteDebugAndPrint((String)Glib.Constants.LoadStrings.GetString(Glib.Constants.LoadStrings.Type.Engine_NewSessionStart), FeatureDetail.EnterExit, PrintTo.OutputTab1);

            // Records the bar index of the session's first tick.
            sessionStartBar = tick.BarIndex;

            // The running IB is marked Done before the reference is dropped further down, so the
            // stored entry keeps its final state.
            if (currentIb != null)
                currentIb.Done = true;

            // Only entries with no session end yet (SessionEndBar below zero) get one, at their
            // end bar, so entries already ended with a session keep their own.
            for (Int32 i = activeGaps.Count - 1; i >= 0; i--)
            {
                if (activeGaps[i].SessionEndBar >= 0)
                    continue;

                activeGaps[i].SessionEndBar = activeGaps[i].EndBar;
            }

            for (Int32 i = activePivots.Count - 1; i >= 0; i--)
            {
                if (activePivots[i].SessionEndBar >= 0)
                    continue;

                activePivots[i].SessionEndBar = activePivots[i].EndBar;
            }

            currentGap = null;
            currentIb = null;
            currentPivotL = null;
            currentPivotH = null;

            // Each direction gets a new PivotFibo built from IbLevelsKeys. The changed event is
            // raised once for the new object before its own Changed and Ended events are relayed,
            // so listeners see the replacement first.
            foreach (Direction key in Enum.GetValues(typeof(Direction)))
            {
                Disposer.FreeObject<PivotFibo>(currentPivotFibo[key], null);
                currentPivotFibo[key] = new PivotFibo(key, Parameters.IbLevelsKeys, this);
                callPivotFiboChangedEvent(new PivotFiboEventArgs(currentPivotFibo[key]));
                currentPivotFibo[key].Changed += callPivotFiboChangedEvent;
                currentPivotFibo[key].Ended += callPivotFiboEndedEvent;
            }

            if (volumeProfile != null)
                volumeProfile.StartTime = sessionData.Start;

            // IB times are computed from this session's data after the per-session references have
            // been reset.
            CalculateIbTimes(sessionData);

            _WriteDebugAndPrint((String)Glib.Constants.LoadStrings.GetString(Glib.Constants.LoadStrings.Type.Engine_NewSessionEnd), FeatureDetail.EnterExit, PrintTo.OutputTab1);
        }

        protected override void onCloseSession()
        {
            base.onCloseSession();

            _WriteDebugAndPrint((String)Glib.Constants.LoadStrings.GetString(Glib.Constants.LoadStrings.Type.Engine_Calculating), FeatureDetail.EnterExit, PrintTo.OutputTab1);

            // Flipping CanCalculateStatistics to true and straight back makes the profile
            // recalculate once at session close, then keeps the configured per-tick setting.
            if (!UpdateProfileOnTick && volumeProfile != null)
            {
                volumeProfile.CanCalculateStatistics = true;
                volumeProfile.CanCalculateStatistics = UpdateProfileOnTick;
            }

            _WriteDebugAndPrint((String)Glib.Constants.LoadStrings.GetString(Glib.Constants.LoadStrings.Type.Engine_Totalities), FeatureDetail.EnterExit, PrintTo.OutputTab1);
        }

        protected override void onNewBar(Tick tick)
        {
            base.onNewBar(tick);

            // Every active gap's height is refreshed once per new bar.
            activeGaps.ForEach(vGa => vGa.UpdateHeight());

            // Pivots still pending from the previous bar become created when that bar is complete.
            if (currentPivotL != null)
                currentPivotL.Created = true;
            if (currentPivotH != null)
                currentPivotH.Created = true;

            // The closed pivots are copied into an array before the list is cleared, so handlers
            // receive a snapshot that the Clear call does not empty. The event fires even when the
            // list is empty.
            callPivotsClosedEvent(closedPivots.ToArray());

            closedPivots.Clear();

            // These references are reset so that the next bar's detection starts with no current
            // gap or pivot.
            currentGap = null;
            currentPivotL = null;
            currentPivotH = null;
        }

        #endregion
    }
}
