/*
 * Tracks a price level from a start bar until the engine's bar data reports that price being
 * reached; the hit bar becomes EndBarIndex, and a negative EndBarIndex means the line is still
 * open.
 */
using EVDELIX.Common.Data;
using EVDELIX.Core;
using System;
using System.Diagnostics;

namespace EVDELIX.Common.Profile.Statistics.NakedLines
{
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    internal class NakedLine : BasicObjectBase
    {
        IEngine engine;
        PriceTickPair priceTick;

        NakedLineType type;
        int startBarIndex;
        int endBarIndex;

        string DebuggerDisplay => String.Format("{0}[Type={1}, Price={2}, StartBarIndex={3}, EndBarIndex={4}, IsClosed={5}] priceTick.Price", GetType().Name, Type, Price, StartBarIndex, EndBarIndex, IsClosed);

        public NakedLineType Type { get { return type; } private set { type = value; } }
        public double Price { get { return priceTick.Price; } }
        public int Tick { get { return priceTick.Tick; } }
        
        public int StartBarIndex { get { return startBarIndex; } private set { startBarIndex = value; } }
        public int EndBarIndex { get { return endBarIndex; } private set { endBarIndex = value; } }

        public bool IsClosed => EndBarIndex >= 0;

        public NakedLine(IEngine engine, NakedLineType type, double price, int startBarIndex)
        {
            this.engine = engine;
            this.type = type;
            this.startBarIndex = startBarIndex;
            // -1 marks the line open, since IsClosed tests EndBarIndex >= 0.
            endBarIndex = -1;
            // Price and Tick both read from this pair.
            priceTick = PriceTickPair.CreateFromPrice(price, engine);
        }

        internal override void Free()
        {
            // The pair is freed before its reference is cleared; base.Free runs last.
            Disposer.FreeObject(priceTick, null);

            engine = null;
            priceTick = null;

            base.Free();
        }

        /// <summary>
        /// Once closed, later calls return early, so the first hit stays recorded; a negative
        /// search result leaves the line open for the next call.
        /// </summary>
        public void CheckHit(int barFrom, int barTo = -1)
        {
            if (IsClosed)
                return;

            EndBarIndex = engine.Bars.GetFirstPriceHitInRange(Price, barFrom, barTo, false);
        }
    }
}
