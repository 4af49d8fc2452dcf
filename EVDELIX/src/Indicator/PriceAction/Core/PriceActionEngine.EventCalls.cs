/*
 * Raises the engine's notifications for pivots, the initial balance, volume profiles and gap and
 * pivot Fibonacci levels, and unhooks the engine from a volume profile's recalculation event. Each
 * raiser reads one delegate field into a local, tests it for null and invokes it, so a call with
 * no listeners attached does nothing. The pivot and gap raisers and the initial-balance start
 * raiser return early on a null argument, while the rest pass their argument on unchecked. Pivot
 * and gap objects get a new event-argument object per call, whereas initial-balance and
 * pivot-Fibonacci arguments are handed through as received.
 */
using System.Runtime.CompilerServices;
using EVDELIX.Indicator.PriceAction.Classes;
using EVDELIX.Indicator.PriceAction.Events;
using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Common.Profile;
using EVDELIX.Core;
using NinjaTrader.Data;

namespace EVDELIX.Indicator.PriceAction.Core
{
    internal partial class PriceActionEngine : EngineBase<PriceActionParameters>
    {
        #region Private methods

        /// <summary>
        /// The attribute stops the JIT from inlining this raiser into its caller, so it keeps its
        /// own stack frame; every method here carries it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callPivotOpenedEvent(Pivot pivot)
        {
            PivotOpenEventHandler handler;

            if (pivot != null)
            {
                // Copying the event into a local before the null test means a listener removed
                // between the test and the call cannot leave a null delegate to be invoked; each
                // raiser below repeats this pattern.
                handler = PivotOpened;
                if (handler != null)
                {
                    // A new PivotEventArgs is built per raise, and all listeners in the invocation
                    // list receive that one instance.
                    handler(new PivotEventArgs(pivot));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callPivotClosedEvent(Pivot pivot)
        {
            PivotCloseEventHandler handler;

            if (pivot != null)
            {
                // Closed pivots go to PivotClosed, separate from PivotOpened, so listeners can
                // subscribe to either transition alone.
                handler = PivotClosed;
                if (handler != null)
                {
                    handler(new PivotEventArgs(pivot));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callPivotsClosedEvent(Pivot[] pivots)
        {
            PivotsCloseEventHandler handler;

            // Unlike the single-pivot raisers, pivots is not tested for null, so a null or empty
            // array is passed to the PivotsCloseEventArgs constructor as is.
            handler = PivotsClosed;
            if (handler != null)
            {
                handler(new PivotsCloseEventArgs(pivots));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callPivotEndedEvent(Pivot pivot)
        {
            PivotEndEventHandler handler;

            if (pivot != null)
            {
                handler = PivotEnded;
                if (handler != null)
                {
                    handler(new PivotEventArgs(pivot));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callIbStartedEvent(InitialBalanceEventArgs ib)
        {
            InitialBalanceStartEventHandler handler;

            // Only the start raiser rejects a null args object; callIbChangedEvent and
            // callIbStoppedEvent invoke their listeners with whatever they receive, null included.
            if (ib != null)
            {
                handler = IbStarted;
                if (handler != null)
                {
                    handler(ib);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callIbChangedEvent(InitialBalanceEventArgs ib)
        {
            InitialBalanceChangeEventHandler handler;

            handler = ibChanged;
            if (handler != null)
            {
                // The caller's args object goes straight to the listeners, so any changes a
                // listener makes to it are seen by later listeners and by the caller.
                handler(ib);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callIbStoppedEvent(InitialBalanceEventArgs ib)
        {
            InitialBalanceStopEventHandler handler;

            handler = ibStopped;
            if (handler != null)
            {
                handler(ib);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callVolumeProfileRecalculatedEvent(VolumeProfile profile)
        {
            VolumeProfileRecalculatedEventHandler handler;

            // The profile is not checked, so listeners can be invoked with a null profile.
            handler = volumeProfileRecalculated;
            if (handler != null)
            {
                handler(profile);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callGapFiboChangedEvent(GapFibo fibo)
        {
            GapFiboChangeEventHandler handler;

            if (fibo != null)
            {
                handler = gapFiboChanged;
                if (handler != null)
                {
                    // The GapFibo is wrapped fresh on each raise; a null fibo raises nothing.
                    handler(new GapFiboEventArgs(fibo));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callGapFiboEndedEvent(GapFibo fibo)
        {
            GapFiboEndEventHandler handler;

            // The first gap and the second gap each have their own changed and ended handlers
            // (gapFiboChanged, gapFiboEnded and gap2FiboChanged, gap2FiboEnded), so listeners on
            // one gap are not called for the other.
            if (fibo != null)
            {
                handler = gapFiboEnded;
                if (handler != null)
                {
                    handler(new GapFiboEventArgs(fibo));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callGap2FiboChangedEvent(GapFibo fibo)
        {
            GapFiboChangeEventHandler handler;

            if (fibo != null)
            {
                handler = gap2FiboChanged;
                if (handler != null)
                {
                    handler(new GapFiboEventArgs(fibo));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callGap2FiboEndedEvent(GapFibo fibo)
        {
            GapFiboEndEventHandler handler;

            if (fibo != null)
            {
                handler = gap2FiboEnded;
                if (handler != null)
                {
                    handler(new GapFiboEventArgs(fibo));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callPivotFiboChangedEvent(PivotFiboEventArgs fibo)
        {
            PivotFiboChangeEventHandler handler;

            // The args object is passed through without a null test, shared by every listener of
            // this invocation.
            handler = pivotFiboChanged;
            if (handler != null)
            {
                handler(fibo);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callPivotFiboEndedEvent(PivotFiboEventArgs fibo)
        {
            // The ended raiser uses the change handler type but reads pivotFiboEnded, not
            // pivotFiboChanged, so ended and changed notifications reach different listener lists.
            PivotFiboChangeEventHandler handler;

            handler = pivotFiboEnded;
            if (handler != null)
            {
                handler(fibo);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void detachVolumeProfile(VolumeProfile p)
        {
            if (p != null)
            {
                // Removal with a freshly built delegate still matches the subscribed one, because
                // delegate equality compares target object and method; if this handler was never
                // added, the removal leaves the event unchanged.
                p.Recalculated -= new VolumeProfileRecalculatedEventHandler(OnVolumeProfileRecalculatedHandler);
            }
        }

        #endregion
    }
}
