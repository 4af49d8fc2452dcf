/*
 * Keeps pivots in arrival order and picks one low and one high from them as the range of a
 * FiboIbCore. An added pivot selects a new pair only when the last two pivots are high then low
 * for Down, or low then high for Up. Removing a selected pivot falls back to the nearest earlier
 * pivot of the same type. Changed is raised whenever the FiboIbCore reports a change, and Ended
 * when a calculated range loses a side.
 */
using EVDELIX.Common;
using EVDELIX.Core;
using EVDELIX.Indicator.PriceAction.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVDELIX.Indicator.PriceAction.Classes
{
    internal delegate void PivotFiboChangeEventHandler(PivotFiboEventArgs e);

    internal class PivotFibo : BasicObjectBase
    {
        private enum Operation
        {
            Add, Remove
        }

        public event PivotFiboChangeEventHandler Changed;
        public event PivotFiboChangeEventHandler Ended;

        private FiboIbCore fiboDict;

        private LinkedList<Pivot> pivots;
        /// <summary>
        /// Both keys exist from construction and null means nothing is selected, so PivotLow and
        /// PivotHigh read a null instead of failing on a missing key.
        /// </summary>
        private Dictionary<PivotType, Pivot> usedPivots;
        public Direction Direction { get; private set; }

        public bool Calculated => fiboDict.Calculated;
        public FiboIbCore Fibo => fiboDict;
        public Pivot PivotLow
        {
            get { return usedPivots[PivotType.Low]; }
            private set { usedPivots[PivotType.Low] = value; }
        }
        public Pivot PivotHigh
        {
            get { return usedPivots[PivotType.High]; }
            private set { usedPivots[PivotType.High] = value; }
        }

        public PivotFibo(Direction direction, ICollection<int> ibLevels, IEngine engine = null)
        {
            pivots = new LinkedList<Pivot>();
            usedPivots = new Dictionary<PivotType, Pivot>()
            {
                { PivotType.Low, null},
                { PivotType.High, null}
            };

            Direction = direction;

            fiboDict = new FiboIbCore(ibLevels, engine);
            // Free unhooks this handler before freeing the FiboIbCore.
            fiboDict.Changed += onFiboChanged;
        }

        internal override void Free()
        {
            Disposer.FreeObject<FiboIbCore>(fiboDict, (o) => { o.Changed -= onFiboChanged; });

            if (pivots != null)
                pivots.Clear();
            pivots = null;

            if (usedPivots != null)
                usedPivots.Clear();
            usedPivots = null;

            fiboDict = null;

            base.Free();
        }

        public void AddPivot(Pivot data)
        {
            Update(Operation.Add, data);
        }

        public void RemovePivot(Pivot data)
        {
            Update(Operation.Remove, data);
        }

        private void onFiboChanged(FiboIbCore data)
        {
            callChangedEvent();
        }

        private void Update(Operation operation, Pivot data)
        {
            // A null pivot is ignored: it neither enters the list nor clears the range.
            if (data == null)
                return;

            LinkedListNode<Pivot> node = null;
            switch (operation)
            {
                case Operation.Add:
                    pivots.AddLast(data);

                    // One pivot cannot form a pair, and this return also skips the range update
                    // below.
                    if (pivots.Count < 2)
                        return;

                    // For Up, adding low 100 then high 110 selects the pair (100, 110) and updates
                    // the range. Adding another low then returns here, because the last pivot is
                    // not a high, so the old pair and range stay.
                    switch (Direction)
                    {
                        case Direction.Down:
                            if (pivots.Last.Value.Type != PivotType.Low)
                                return;
                            if (pivots.Last.Previous.Value.Type != PivotType.High)
                                return;
                            PivotLow = pivots.Last.Value;
                            PivotHigh = pivots.Last.Previous.Value;
                            break;
                        case Direction.Up:
                            if (pivots.Last.Value.Type != PivotType.High)
                                return;
                            if (pivots.Last.Previous.Value.Type != PivotType.Low)
                                return;
                            PivotLow = pivots.Last.Previous.Value;
                            PivotHigh = pivots.Last.Value;
                            break;
                    }
                    break;
                case Operation.Remove:
                    // Unselected pivots are removed without touching the range, and the check
                    // compares references.
                    if (data != PivotLow && data != PivotHigh)
                    {
                        pivots.Remove(data);
                        return;
                    }

                    // The search starts from the removed pivot's own node, so it must run before
                    // the removal below. If no earlier pivot of that type exists, the slot stays
                    // null.
                    usedPivots[data.Type] = null;
                    node = pivots.Find(data).Previous;
                    while (node != null)
                    {
                        if (node.Value.Type == data.Type)
                        {
                            usedPivots[data.Type] = node.Value;
                            break;
                        }
                        node = node.Previous;
                    }

                    pivots.Remove(data);
                    break;
            }

            // The range is recalculated from the selected prices, even when a removal left a pair
            // that is not adjacent in the list.
            if (PivotLow != null && PivotHigh != null)
            {
                fiboDict.Update(PivotLow.Price, PivotHigh.Price);
                return;
            }

            // With one side missing, a calculated range is cleared and Ended is raised; otherwise
            // nothing happens.
            if (Calculated)
            {
                fiboDict.Clear();
                callEndedEvent();
                return;
            }
        }

        private void callChangedEvent()
        {
            // The local copy makes the null check and the call use the same handler list.
            PivotFiboChangeEventHandler handler = Changed;
            if (handler != null)
                handler(new PivotFiboEventArgs(this));
        }

        private void callEndedEvent()
        {
            PivotFiboChangeEventHandler handler = Ended;
            if (handler != null)
                handler(new PivotFiboEventArgs(this));
        }
    }

}
