using System;
using System.Collections.Generic;
using System.Threading;

using EVDELIX.Common;
using EVDELIX.Common.Profile;
using EVDELIX.Core;
using EVDELIX.Indicator.PriceAction.Classes;
using EVDELIX.Indicator.PriceAction.Events;

namespace EVDELIX.Indicator.PriceAction.Core
{
    partial class PriceActionEngine : EngineBase<PriceActionParameters>
    {
        #region Events
        public event InitialBalanceChangeEventHandler IbChanged
        {
            add {
                // The same compare-and-swap pattern repeats for every event below, each on its own
                // field, so adding or removing a handler never takes a lock.
                InitialBalanceChangeEventHandler current = jx;
                InitialBalanceChangeEventHandler previous;
                // Delegates are immutable, so Combine builds a new list each pass and the old one
                // is never mutated. A handler that is already subscribed is added again and will
                // be invoked twice.
                do {
                    previous = current;
                    InitialBalanceChangeEventHandler combined = (InitialBalanceChangeEventHandler)Delegate.Combine(previous, value);
                    // Lock-free subscribe: CompareExchange only stores the combined list if jx
                    // still holds the list read at the start of this pass. If another thread
                    // changed jx in between, the returned value differs from previous, so the loop
                    // retries with the newer list and no concurrent subscription is lost.
                    current = Interlocked.CompareExchange(ref jx, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                InitialBalanceChangeEventHandler current = jx;
                InitialBalanceChangeEventHandler previous;
                do {
                    previous = current;
                    InitialBalanceChangeEventHandler reduced = (InitialBalanceChangeEventHandler)Delegate.Remove(previous, value);
                    // Same retry loop as add. Delegate.Remove drops only the last matching
                    // occurrence. Removing a handler that was never added leaves the list
                    // unchanged, and removing the last one sets jx to null.
                    current = Interlocked.CompareExchange(ref jx, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Raised separately from IbChanged. Subscribe to both to see the initial balance updates
        /// and its end.
        /// </summary>
        public event InitialBalanceStopEventHandler IbStopped
        {
            add {
                InitialBalanceStopEventHandler current = jy;
                InitialBalanceStopEventHandler previous;
                do {
                    previous = current;
                    InitialBalanceStopEventHandler combined = (InitialBalanceStopEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref jy, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                InitialBalanceStopEventHandler current = jy;
                InitialBalanceStopEventHandler previous;
                do {
                    previous = current;
                    InitialBalanceStopEventHandler reduced = (InitialBalanceStopEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref jy, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        public event VolumeProfileRecalculatedEventHandler VolumeProfileRecalculated
        {
            add {
                VolumeProfileRecalculatedEventHandler current = jz;
                VolumeProfileRecalculatedEventHandler previous;
                do {
                    previous = current;
                    VolumeProfileRecalculatedEventHandler combined = (VolumeProfileRecalculatedEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref jz, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                VolumeProfileRecalculatedEventHandler current = jz;
                VolumeProfileRecalculatedEventHandler previous;
                do {
                    previous = current;
                    VolumeProfileRecalculatedEventHandler reduced = (VolumeProfileRecalculatedEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref jz, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        public event GapFiboChangeEventHandler GapFiboChanged
        {
            add {
                GapFiboChangeEventHandler current = ka;
                GapFiboChangeEventHandler previous;
                do {
                    previous = current;
                    GapFiboChangeEventHandler combined = (GapFiboChangeEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref ka, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                GapFiboChangeEventHandler current = ka;
                GapFiboChangeEventHandler previous;
                do {
                    previous = current;
                    GapFiboChangeEventHandler reduced = (GapFiboChangeEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref ka, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        public event GapFiboEndEventHandler GapFiboEnded
        {
            add {
                GapFiboEndEventHandler current = kb;
                GapFiboEndEventHandler previous;
                do {
                    previous = current;
                    GapFiboEndEventHandler combined = (GapFiboEndEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref kb, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                GapFiboEndEventHandler current = kb;
                GapFiboEndEventHandler previous;
                do {
                    previous = current;
                    GapFiboEndEventHandler reduced = (GapFiboEndEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref kb, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Shares the delegate types of the first gap events but uses its own fields, kc and kd.
        /// Handlers on GapFiboChanged are not called for this one, and the reverse holds too.
        /// </summary>
        public event GapFiboChangeEventHandler Gap2FiboChanged
        {
            add {
                GapFiboChangeEventHandler current = kc;
                GapFiboChangeEventHandler previous;
                do {
                    previous = current;
                    GapFiboChangeEventHandler combined = (GapFiboChangeEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref kc, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                GapFiboChangeEventHandler current = kc;
                GapFiboChangeEventHandler previous;
                do {
                    previous = current;
                    GapFiboChangeEventHandler reduced = (GapFiboChangeEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref kc, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        public event GapFiboEndEventHandler Gap2FiboEnded
        {
            add {
                GapFiboEndEventHandler current = kd;
                GapFiboEndEventHandler previous;
                do {
                    previous = current;
                    GapFiboEndEventHandler combined = (GapFiboEndEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref kd, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                GapFiboEndEventHandler current = kd;
                GapFiboEndEventHandler previous;
                do {
                    previous = current;
                    GapFiboEndEventHandler reduced = (GapFiboEndEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref kd, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        public event PivotFiboChangeEventHandler PivotFiboChanged
        {
            add {
                PivotFiboChangeEventHandler current = ke;
                PivotFiboChangeEventHandler previous;
                do {
                    previous = current;
                    PivotFiboChangeEventHandler combined = (PivotFiboChangeEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref ke, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                PivotFiboChangeEventHandler current = ke;
                PivotFiboChangeEventHandler previous;
                do {
                    previous = current;
                    PivotFiboChangeEventHandler reduced = (PivotFiboChangeEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref ke, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Uses PivotFiboChangeEventHandler, the same delegate type as PivotFiboChanged, so
        /// handlers receive the change-style arguments.
        /// </summary>
        public event PivotFiboChangeEventHandler PivotFiboEnded
        {
            add {
                PivotFiboChangeEventHandler current = kf;
                PivotFiboChangeEventHandler previous;
                do {
                    previous = current;
                    PivotFiboChangeEventHandler combined = (PivotFiboChangeEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref kf, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                PivotFiboChangeEventHandler current = kf;
                PivotFiboChangeEventHandler previous;
                do {
                    previous = current;
                    PivotFiboChangeEventHandler reduced = (PivotFiboChangeEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref kf, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the engine's own list instance, not a copy. Changes made through it alter the
        /// engine's state, and enumerating it while the engine adds items will throw.
        /// </summary>
        public List<Gap> Gaps
        {
            get {
                return allGaps;
            }
        }

        /// <summary>
        /// Same shared-instance rule as Gaps: the caller holds the live list.
        /// </summary>
        public List<InitialBalance> Ibs
        {
            get {
                return allIbs;
            }
        }

        public List<Pivot> Pivots
        {
            get {
                return allPivots;
            }
        }

        /// <summary>
        /// Live list of the engine's current gaps. It is a separate list from Gaps, so an item may
        /// appear in both.
        /// </summary>
        public List<Gap> ActiveGaps
        {
            get {
                return activeGaps;
            }
        }

        /// <summary>
        /// Live list shared with the engine, like ActivePivots' counterpart Pivots.
        /// </summary>
        public List<Pivot> ActivePivots
        {
            get {
                return activePivots;
            }
        }

        /// <summary>
        /// The stored value is cast on every read. A null stored value comes back as null, while a
        /// stored object of another type throws InvalidCastException.
        /// </summary>
        public InitialBalance ActiveIb
        {
            get {
                return (InitialBalance)currentIb;
            }
        }
        
        /// <summary>
        /// Keyed by Direction, so at most one GapFibo per direction. The dictionary is returned
        /// live, and a lookup of a missing direction through the indexer throws
        /// KeyNotFoundException, so use TryGetValue.
        /// </summary>
        public Dictionary<Direction, GapFibo> ActiveGapFibo
        {
            get {
                return currentGapFibo;
            }
        }
        #endregion
    }
}
