/*
 * Exposes the price-action engine's notifications and its collected state to outside code. Each
 * event keeps its handlers in its own delegate field. Subscribing or unsubscribing swaps that
 * field atomically with a compare-and-swap retry loop, so handlers can be added or removed from
 * several threads at once without taking a lock. The properties hand out the engine's own lists,
 * its current initial balance and its per-direction gap fibo map directly. Whatever the engine
 * later writes into those objects is visible through the same references.
 */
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
        /// <summary>
        /// Each event below repeats this pattern with its own backing field, so subscribers of one
        /// event are never called for another. Only the field name and the delegate type change
        /// from one event to the next.
        /// </summary>
        public event InitialBalanceChangeEventHandler IbChanged
        {
            add {
                // Delegates are immutable, so Combine below builds a new invocation list rather
                // than changing the stored one. A thread that already read the old list keeps that
                // unchanged list while this loop runs.
                InitialBalanceChangeEventHandler current = ibChanged;
                InitialBalanceChangeEventHandler previous;
                do {
                    previous = current;
                    // Combining with a null value returns previous itself, so the exchange stores
                    // the same list and subscribing null leaves the event unchanged.
                    InitialBalanceChangeEventHandler combined = (InitialBalanceChangeEventHandler)Delegate.Combine(previous, value);
                    // Lock-free subscribe: CompareExchange only stores the combined list if ibChanged
                    // still holds the list read at the start of this pass. If another thread
                    // changed ibChanged in between, the returned value differs from previous, so the loop
                    // retries with the newer list and no concurrent subscription is lost.
                    current = Interlocked.CompareExchange(ref ibChanged, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                InitialBalanceChangeEventHandler current = ibChanged;
                InitialBalanceChangeEventHandler previous;
                do {
                    previous = current;
                    // Removing a null value likewise returns previous unchanged.
                    InitialBalanceChangeEventHandler reduced = (InitialBalanceChangeEventHandler)Delegate.Remove(previous, value);
                    // Same retry loop as add. Delegate.Remove drops only the last matching
                    // occurrence. Removing a handler that was never added leaves the list
                    // unchanged, and removing the last one sets ibChanged to null.
                    current = Interlocked.CompareExchange(ref ibChanged, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        public event InitialBalanceStopEventHandler IbStopped
        {
            add {
                InitialBalanceStopEventHandler current = ibStopped;
                InitialBalanceStopEventHandler previous;
                do {
                    previous = current;
                    InitialBalanceStopEventHandler combined = (InitialBalanceStopEventHandler)Delegate.Combine(previous, value);
                    // The loop test casts both sides to object so it compares references. Delegate
                    // equality compares invocation lists by content, so if another thread stored a
                    // different list with equal content, the loop would wrongly end and this
                    // subscription would be lost.
                    current = Interlocked.CompareExchange(ref ibStopped, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                InitialBalanceStopEventHandler current = ibStopped;
                InitialBalanceStopEventHandler previous;
                do {
                    previous = current;
                    InitialBalanceStopEventHandler reduced = (InitialBalanceStopEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref ibStopped, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Subscribing the same handler twice adds it twice to the invocation list. It then runs
        /// twice per raise and needs two removals to detach fully.
        /// </summary>
        public event VolumeProfileRecalculatedEventHandler VolumeProfileRecalculated
        {
            add {
                VolumeProfileRecalculatedEventHandler current = volumeProfileRecalculated;
                VolumeProfileRecalculatedEventHandler previous;
                do {
                    previous = current;
                    VolumeProfileRecalculatedEventHandler combined = (VolumeProfileRecalculatedEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref volumeProfileRecalculated, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                VolumeProfileRecalculatedEventHandler current = volumeProfileRecalculated;
                VolumeProfileRecalculatedEventHandler previous;
                do {
                    previous = current;
                    VolumeProfileRecalculatedEventHandler reduced = (VolumeProfileRecalculatedEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref volumeProfileRecalculated, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Gap events come in two pairs, each a change event and an end event with separate fields.
        /// GapFiboChanged and GapFiboEnded form the first pair, and Gap2FiboChanged and
        /// Gap2FiboEnded form the second.
        /// </summary>
        public event GapFiboChangeEventHandler GapFiboChanged
        {
            add {
                GapFiboChangeEventHandler current = gapFiboChanged;
                GapFiboChangeEventHandler previous;
                do {
                    previous = current;
                    GapFiboChangeEventHandler combined = (GapFiboChangeEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref gapFiboChanged, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                GapFiboChangeEventHandler current = gapFiboChanged;
                GapFiboChangeEventHandler previous;
                do {
                    previous = current;
                    GapFiboChangeEventHandler reduced = (GapFiboChangeEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref gapFiboChanged, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        public event GapFiboEndEventHandler GapFiboEnded
        {
            add {
                GapFiboEndEventHandler current = gapFiboEnded;
                GapFiboEndEventHandler previous;
                do {
                    previous = current;
                    GapFiboEndEventHandler combined = (GapFiboEndEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref gapFiboEnded, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                GapFiboEndEventHandler current = gapFiboEnded;
                GapFiboEndEventHandler previous;
                do {
                    previous = current;
                    GapFiboEndEventHandler reduced = (GapFiboEndEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref gapFiboEnded, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Shares the delegate types of the first gap events but uses its own fields,
        /// gap2FiboChanged and gap2FiboEnded.
        /// Handlers on GapFiboChanged are not called for this one, and the reverse holds too.
        /// </summary>
        public event GapFiboChangeEventHandler Gap2FiboChanged
        {
            add {
                GapFiboChangeEventHandler current = gap2FiboChanged;
                GapFiboChangeEventHandler previous;
                do {
                    previous = current;
                    GapFiboChangeEventHandler combined = (GapFiboChangeEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref gap2FiboChanged, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                GapFiboChangeEventHandler current = gap2FiboChanged;
                GapFiboChangeEventHandler previous;
                do {
                    previous = current;
                    GapFiboChangeEventHandler reduced = (GapFiboChangeEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref gap2FiboChanged, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Backed by gap2FiboEnded, which is separate from gapFiboEnded, so the rule above about
        /// independent handlers holds for the end events as well.
        /// </summary>
        public event GapFiboEndEventHandler Gap2FiboEnded
        {
            add {
                GapFiboEndEventHandler current = gap2FiboEnded;
                GapFiboEndEventHandler previous;
                do {
                    previous = current;
                    GapFiboEndEventHandler combined = (GapFiboEndEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref gap2FiboEnded, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                GapFiboEndEventHandler current = gap2FiboEnded;
                GapFiboEndEventHandler previous;
                do {
                    previous = current;
                    GapFiboEndEventHandler reduced = (GapFiboEndEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref gap2FiboEnded, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        public event PivotFiboChangeEventHandler PivotFiboChanged
        {
            add {
                PivotFiboChangeEventHandler current = pivotFiboChanged;
                PivotFiboChangeEventHandler previous;
                do {
                    previous = current;
                    PivotFiboChangeEventHandler combined = (PivotFiboChangeEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref pivotFiboChanged, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                PivotFiboChangeEventHandler current = pivotFiboChanged;
                PivotFiboChangeEventHandler previous;
                do {
                    previous = current;
                    PivotFiboChangeEventHandler reduced = (PivotFiboChangeEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref pivotFiboChanged, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Declared with the same delegate type as PivotFiboChanged, so one method can be attached
        /// to both. Its field pivotFiboEnded is separate, though, and a handler attached to only
        /// one of the two events is never called by the other.
        /// </summary>
        public event PivotFiboChangeEventHandler PivotFiboEnded
        {
            add {
                PivotFiboChangeEventHandler current = pivotFiboEnded;
                PivotFiboChangeEventHandler previous;
                do {
                    previous = current;
                    PivotFiboChangeEventHandler combined = (PivotFiboChangeEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref pivotFiboEnded, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                PivotFiboChangeEventHandler current = pivotFiboEnded;
                PivotFiboChangeEventHandler previous;
                do {
                    previous = current;
                    PivotFiboChangeEventHandler reduced = (PivotFiboChangeEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref pivotFiboEnded, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the engine's own list, not a copy, so callers see later additions and any change
        /// a caller makes alters the engine's state. Enumerating the list while it is being added
        /// to throws an InvalidOperationException.
        /// </summary>
        public List<Gap> Gaps
        {
            get {
                return allGaps;
            }
        }

        /// <summary>
        /// Same shared-reference rule as Gaps, applied to the initial balances.
        /// </summary>
        public List<InitialBalance> Ibs
        {
            get {
                return allIbs;
            }
        }

        /// <summary>
        /// Same shared-reference rule as Gaps, applied to the pivots.
        /// </summary>
        public List<Pivot> Pivots
        {
            get {
                return allPivots;
            }
        }

        /// <summary>
        /// ActiveGaps and ActivePivots read separate list fields from allGaps and allPivots.
        /// Nothing in these getters ties the active lists to the full ones, so keeping them in step
        /// is left to the code that fills them.
        /// </summary>
        public List<Gap> ActiveGaps
        {
            get {
                return activeGaps;
            }
        }

        public List<Pivot> ActivePivots
        {
            get {
                return activePivots;
            }
        }

        /// <summary>
        /// Returns whatever currentIb holds at the moment of the call. A caller holding the result
        /// keeps that same object even after the engine points currentIb at another one.
        /// </summary>
        public InitialBalance ActiveIb
        {
            get {
                return currentIb;
            }
        }
        
        /// <summary>
        /// Dictionary keys are unique, so there is at most one GapFibo per Direction. Looking up a
        /// direction that has no entry through the indexer throws KeyNotFoundException, while
        /// TryGetValue avoids that.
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
