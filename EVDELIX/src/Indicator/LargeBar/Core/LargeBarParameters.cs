using EVDELIX.Common;
using EVDELIX.Core;
using EVDELIX.Indicator.LargeBar.Classes;
using EVDELIX.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace EVDELIX.Indicator.LargeBar.Core
{
    /// <summary>
    /// The class for parameters of engine.
    /// </summary>
    internal class LargeBarParameters : EngineParametersBase<LargeBarEngine>
    {
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public LargeBarParameters() : base(Product.LargeBar)
        {
        }

        #region Parameters

        /// <summary>
        /// Gets a value indicates if we must check the period type on the target chart.
        /// </summary>
        public override Boolean CheckForSupportedPeriodTypes => false;
        /// <summary>
        /// Gets or sets the calculation mode for the Range bar size (Automatic or Manual).
        /// </summary>
        public LargeBarCalculationMode CalculationMode
        {
            get => calculationMode;
            set
            {
                // Assigning the current mode raises no PropertyChanged, so bound listeners only
                // react to real changes.
                if (value == calculationMode)
                    return;

                calculationMode = value;
                OnPropertyChanged(nameof(CalculationMode));
            }
        }
        /// <summary>
        /// Gets or sets the count of back bars for the Automatic mode.
        /// </summary>
        [Range(1, Int32.MaxValue)]
        public Int32 BarsBackCount
        {
            get => barsBackCount;
            set
            {
                // Range only declares 1 or more; this setter does not enforce it, so zero or
                // negative values are stored and announced.
                if (value != barsBackCount)
                {
                    barsBackCount = value;
                    OnPropertyChanged(nameof(BarsBackCount));
                }
            }
        }
        /// <summary>
        /// Gets or sets the % size for the Large bar in the percents.
        /// </summary>
        [Range(100.0, 1000.0)]
        public Double PercentSize
        {
            get => percentSize;
            set
            {
                // Exact floating-point comparison; the 100 to 1000 Range is likewise not checked
                // here.
                if (value != percentSize)
                {
                    percentSize = value;
                    OnPropertyChanged(nameof(PercentSize));
                }
            }
        }
        /// <summary>
        /// A comma-separated list of percent levels, relative to the volume size.
        /// </summary>
        public String FiboLevels
        {
            // The field is typed Object, so the cast is needed; a non-string value would throw
            // here.
            get => fiboLevels;
            set
            {
                // Reassigning an equal string does nothing: no reparse and no events.
                if (value != fiboLevels)
                {
                    fiboLevels = value;
                    // Parsing runs before the notifications, so listeners reading FiboLevelsKeys
                    // after either event see the keys for the new string. The current handler
                    // delegate is passed in, so subscribers attached later are not part of this
                    // call.
                    FiboIbUtil.ParseIbLevels(fiboLevels, fiboLevelsKeys, fiboLevelsChanged);
                    OnPropertyChanged(nameof(FiboLevels));
                    OnPropertyChanged(nameof(FiboLevelsKeys));
                }
            }
        }
        /// <summary>
        /// Gets parsed IB levels.
        /// </summary>
        public List<Int32> FiboLevelsKeys => fiboLevelsKeys;
        /// <summary>
        /// Fibo / IB levels has changed.
        /// </summary>
        public event FiboIbLevelsChangeEventHandler FiboLevelsChanged
        {
            // Lock-free add: retries until no other thread has swapped the delegate between the
            // read and the CompareExchange, so concurrent subscriptions are never lost.
            add
            {
                FiboIbLevelsChangeEventHandler prevHandler;
                FiboIbLevelsChangeEventHandler newHandler;
                do
                {
                    prevHandler = fiboLevelsChanged;
                    newHandler = (FiboIbLevelsChangeEventHandler)Delegate.Combine(prevHandler, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref fiboLevelsChanged, newHandler, prevHandler) != prevHandler);
            }
            // Same compare-and-swap loop as add; removing a handler that was never added leaves
            // the delegate unchanged.
            remove
            {
                FiboIbLevelsChangeEventHandler prevHandler;
                FiboIbLevelsChangeEventHandler newHandler;
                do
                {
                    prevHandler = fiboLevelsChanged;
                    newHandler = (FiboIbLevelsChangeEventHandler)Delegate.Remove(prevHandler, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref fiboLevelsChanged, newHandler, prevHandler) != prevHandler);
            }
        }

        #endregion

        /// <summary>
        /// Frees all resources.
        /// </summary>
        internal override void Free()
        {
            // After Free the list field is null, so FiboLevelsKeys returns null and setting
            // FiboLevels afterwards hands a null list to the parser.
            Disposer.FreeCollection<Int32>(fiboLevelsKeys, null);
            fiboLevelsKeys = null;
            // The own list is released before the base class frees its part.
            base.Free();
        }
        /// <summary>
        /// Performs when we must set the default values.
        /// </summary>
        protected override void onDefaultValues()
        {
            base.onDefaultValues();
            // Set after the base defaults so this data source overrides whatever the base chose.
            HistoricalDataSource = HistoricalDataSource.IndicatorBars;
        }

        #region Fields

        private LargeBarCalculationMode calculationMode;
        private Int32 barsBackCount;
        private Double percentSize;
        private String fiboLevels;
        private List<Int32> fiboLevelsKeys = new List<Int32>();
        private FiboIbLevelsChangeEventHandler fiboLevelsChanged;

        #endregion
    }
}
