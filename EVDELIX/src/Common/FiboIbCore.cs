/*
 * Keeps a running low/high range and turns it into one price per configured level key, raising
 * Changed whenever those prices are recomputed. Low, High and the four-argument constructor all go
 * through Update, which only widens the range and then calls Recalculate. Recalculate does nothing
 * until both bounds exist; after that it rewrites every key in the shared dictionary and notifies
 * subscribers. Clear resets the bounds and sets every price to zero without raising Changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;

using EVDELIX.Core;
using EVDELIX.Util;

namespace EVDELIX.Common
{
    internal delegate void FiboIbCoreChangeEventHandler(FiboIbCore fiboIbCore);
    internal delegate void FiboIbLevelsChangeEventHandler();

    internal class FiboIbCore : BasicObjectBase
    {
        private object locker = new object();
        private double? lowValue;
        private double? highValue;
        private Int32[] fiboLevelsKeys;
        private Double[] fiboLevels;
        private Dictionary<int, double> fibo = new Dictionary<int, double>();

        private FiboIbCoreChangeEventHandler _onChanged;

		/// <summary>
		/// Subscriptions are added and removed without a lock. Each attempt combines onto a
		/// snapshot, and CompareExchange publishes the result only if no other thread changed the
		/// field in the meantime; otherwise the loop retries with the newer list.
		/// </summary>
		public event FiboIbCoreChangeEventHandler Changed
		{
			add
			{
				FiboIbCoreChangeEventHandler onChanged = _onChanged;
				FiboIbCoreChangeEventHandler comparand;
				do
				{
					comparand = onChanged;
					 FiboIbCoreChangeEventHandler value2 = (FiboIbCoreChangeEventHandler)Delegate.Combine(comparand, value);
					onChanged = System.Threading.Interlocked.CompareExchange<FiboIbCoreChangeEventHandler>(ref _onChanged, value2, comparand);
				}
				while (onChanged != comparand);

			}
			remove
			{
				FiboIbCoreChangeEventHandler onChanged = _onChanged; 
				FiboIbCoreChangeEventHandler comparand;
				do
				{
					comparand = onChanged;
					 FiboIbCoreChangeEventHandler value2 = (FiboIbCoreChangeEventHandler)Delegate.Remove(comparand, value);
 
					onChanged = System.Threading.Interlocked.CompareExchange<FiboIbCoreChangeEventHandler>(ref _onChanged, value2, comparand);
				}
				while (onChanged != comparand);
			}
		}

		public IEngine Engine { get; private set; } = null;

		public Int32[] FiboLevelsKeys
        {
            get
            {
                return fiboLevelsKeys;
            }
        }

        public Double[] FiboLevels
        {
            get
            {
                return fiboLevels;
            }
        }

        public Double? Low
        {
            get
            {
                return lowValue;
            }

            set
            {
                // A null assignment is ignored. Because Update only widens the range, a value
                // above the current low is ignored too: with low 100, setting Low to 105 keeps
                // 100.
                if (value != null)
                {
                    Update(value, highValue);
                }
            }
        }

        public Double? High
        {
            get
            {
                return highValue;
            }

            set
            {
                if (value != null)
                {
                    Update(lowValue, value);
                }
            }
        }

        public Boolean Calculated
        {
            get
            {
                lock (locker)
                {
                    return lowValue != null && highValue != null;
                }
            }
        }

        /// <summary>
        /// Keys not passed to the constructor read as 0. Every key also reads as 0 before both
        /// bounds are known and after Clear.
        /// </summary>
        public double this[int key]
        {
            get
            {
                return fibo.ContainsKey(key) ? fibo[key] : 0d;
            }
        }

        public FiboIbCore(ICollection<int> levels, IEngine engine = null)

        {
			if (levels == null)
			{
				throw new ArgumentNullException("levels");
			}

			Engine = engine;
        
			fibo.Clear();

            // Duplicate keys stay in the key array but share one dictionary entry, so Recalculate
            // writes that entry once per duplicate with the same result.
            fiboLevelsKeys = levels.ToArray();
            // FiboLevels holds the level values in key order and is computed only here; later
            // updates change the dictionary, not this array.
            fiboLevels = fiboLevelsKeys.Select(x => FiboIbUtil.GetLevel(x)).ToArray();

            foreach (Int32 k in fiboLevelsKeys)
			{
				if (!fibo.ContainsKey(k))
				{
					fibo.Add(k, 0d);
				}
			}
		}

        public FiboIbCore(ICollection<int> levels, double low, double high, IEngine engine = null) : this(levels, engine)

        {
            Update(low, high);
        }

		/// <summary>
		/// After Free the dictionary is null, so Free has to be the last call made on the instance.
		/// </summary>
		internal override void Free()
		{
            Disposer.FreeCollection(fibo, null);

            Engine = null;

			fibo = null;

            base.Free();
        }
        public void Update(Double? low, Double? high)
        {
            if (low != null)
            {
                // A null current bound takes the first value given; after that the low can only
                // fall and the high can only rise.
                if (lowValue == null || low < lowValue)
                {
                    lowValue = low;
                }
            }

            if (high != null)
            {
                if (highValue == null || high > highValue)
                {
                    highValue = high;
                }
            }

            Recalculate();
        }     
       
        public void Clear()
        {
            Int32[] k = FiboLevelsKeys;

            for (int i = 0; i < k.Length; i++)
            {
                int key = k[i];

                fibo[key] = 0d;
            }

            lowValue = null;
            highValue = null;
        }

        private void Recalculate()
        {
            // Returning here also skips callChanged, so subscribers hear nothing until both bounds
            // are set.
            if (lowValue == null || highValue == null) return;

            double range = (double)highValue - (double)lowValue;

            Int32[] k = FiboLevelsKeys;

            for (int i = 0; i < k.Length; i++)
            {
                int key = k[i];
                double element = FiboIbUtil.GetLevel(key);
                double value = 0d;

                // Negative levels are measured from the high and the others from the low. With low
                // 100, high 110 (range 10) and a level value of 61.8, the price is 100 + 10 ×
                // 0.618 = 106.18; a level value of -50 gives 110 - 5 = 105.
                if (element < 0d)
                {
                    value = (double)highValue;
                }
                else
                {
                    value = (double)lowValue;
                }

                // With an engine the price is rounded to the instrument's tick size; without one
                // it is stored unrounded.
                fibo[key] = Engine != null ? Engine.InstrumentPrice.RoundToInstrumentTickSize(value + range * (element / 100d)) : value + range * (element / 100d);
            }

            callChanged();
        }

        private void callChanged()
        {
            // Copying the field first means a concurrent unsubscribe cannot clear it between the
            // null check and the call.
            FiboIbCoreChangeEventHandler handler = _onChanged;

            if (handler != null)
            { 
                handler(this);
            }
        }
    }
}
