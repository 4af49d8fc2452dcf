using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using NinjaTrader.Gui.NinjaScript;
using EVDELIX.Indicator.PriceAction.Core;
using EVDELIX.Common;
using EVDELIX.Indicator.PriceAction.Events;
using EVDELIX.Indicator.PriceAction.Classes;
using System.ComponentModel.DataAnnotations;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Core;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using EVDELIX.Core.MarketAnalyzer;

namespace NinjaTrader.NinjaScript.MarketAnalyzerColumns.Altezo
{
    public class TC_PivotFibo : MarketProfitPackMarketAnalyzerColumnBase
    {
        #region Enums

        /// <summary>
        /// Column data value type
        /// </summary>
        [TypeConverter("EVDELIX.Util.Converter.EnumDataConverter")]
        public enum ColumnValueType
        {
            /// <summary>
            /// Price value
            /// </summary>
            [Data("Price")]
            Price,
            /// <summary>
            /// Pips value
            /// </summary>
            [Data("Pips #")]
            PipsCount
        }

        #endregion

        #region Fields

        private double fiboLevel;
        private int fiboKey;
        private double fiboPrice;
        private bool newCalculated;
        private double newFiboPrice;

        #endregion

        #region Properties

        /// <summary>
        /// Strategy parameters
        /// </summary>
        internal PriceActionParameters Parameters
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (PriceActionParameters)base.Parameters; }
        }

        /// <summary>
        /// Strategy engine
        /// </summary>
        internal PriceActionEngine Engine
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (PriceActionEngine)base.Engine; }
        }

        /// <summary>
        /// Allow to period for distance calculation multiply for higher price value per level
        /// </summary>
        [Display(GroupName = "(1) Settings", Name = "Multi price per level", Order = 0)]
        [Range(1, 100000)]
        [CustomCopy(true)]
        public int MultiPricePerLevelForDistance { get; set; }

        /// <summary>
        /// Get column data value type
        /// </summary>
        [Display(GroupName = "(1) Settings", Name = "Value type", Order = 1)]
        [RefreshProperties(RefreshProperties.All)]
        [CustomCopy(true)]
        public ColumnValueType ValueType { get; set; }

        /// <summary>
        /// Get or set, if the absolute value of distance from current price will be used. Only when is ValueType.PipsCount
        /// </summary>
        [Display(GroupName = "(1) Settings", Name = "Absolute value", Order = 2)]
        [DynamicProperty]
        [CustomCopy(true)]
        public bool AbsoluteValue { get; set; }

        /// <summary>
        /// Indicates if the pivots will be filtered by <see cref="Direction"/> value.
        /// </summary>
        [Display(GroupName = "(1) Settings", Name = "Type filtering", Order = 3)]
        [RefreshProperties(RefreshProperties.All)]
        [CustomCopy(true)]
        public bool TypeFiltering { get; set; }

        /// <summary>
        /// Pivot fibo level direction
        /// </summary>
        [Display(GroupName = "(1) Settings", Name = "Direction", Order = 4)]
        [DynamicProperty]
        [CustomCopy(true)]
        public Direction Direction { get; set; }

        /// <summary>
        /// Fibo level
        /// </summary>
        [Display(GroupName = "(1) Settings", Name = "FIBO level", Order = 5)]
        [CustomCopy(true)]
        public double FiboLevel
        {
            get { return fiboLevel; }
            set
            {
                if (value != fiboLevel)
                {
                    fiboLevel = value;
                    // The engine parameters take the levels as text, so each change is written
                    // through as well; an unchanged value is skipped to avoid needless updates.
                    Parameters.IbLevels = fiboLevel.ToString();
                }
            }
        }

        /// <summary>
        /// Update column value on each tick
        /// </summary>
        [Display(GroupName = "(1) Settings", Name = "Realtime", Order = 900)]
        [CustomCopy(true)]
        public bool IsRealtime { get; set; }

        /// <summary>
        /// Trader package code that is required to use this addon
        /// </summary>
        public static Product LicenseProductCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Product.TraderCop; }
        }

        /// <summary>
        /// Trader package name that is required to use this addon
        /// </summary>
        public static String LicenseProductName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return LicenseProductCode.GetLabel(); }
        }

        #endregion

        #region Constructors

        #endregion

        #region Methods

        #region Strategy events

        /// <summary>
        /// On create parameters
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override IEngineParameters onCreateParameters()
        {
            // Only pivot calculation is needed; volume profile, gap and IB are turned off, and
            // pivots span sessions.
            var result = new PriceActionParameters()
            {
                // Levels and day-session times are taken only in custom mode.
                IbMode = IbMode.Custom,
                HistoricalDataSource = HistoricalDataSource.IndicatorBars,
                CalculateVolumeProfile = false,
                CalculateGap = false,
                CalculateIb = false,
                PivotIgnoreSession = true,
                CalculatePivot = true
            };
            // The engine reads its fibo levels from this string, so it has to match the FiboLevel
            // value set before the engine is created.
            result.IbLevels = fiboLevel.ToString();
            return result;
        }

        /// <summary>
        /// On create engine
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override IEngine onCreateEngine()
        {
            return new PriceActionEngine(Source, Parameters, new Product[] { Product.TraderCop });
        }

        /// <summary>
        /// Set default strategy values
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onSetDefaultValues()
        {
            base.onSetDefaultValues();

            MultiPricePerLevelForDistance = 1;
            ValueType = ColumnValueType.Price;
            AbsoluteValue = false;
            TypeFiltering = false;
            // Direction is used only when TypeFiltering is on, which is off by default.
            Direction = Direction.Down;
            IsRealtime = true;
            IsDataSeriesRequired = true;
            IsTickReplay = false;

            // With defaultCalculated set, the column starts from a value of zero.
            defaultValue = 0;
            defaultCalculated = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onClear()
        {
            base.onClear();

            // Restores the last pivot state after a clear, so a clear triggered by the base class
            // does not lose a fibo level that the engine already reported.
            calculated = newCalculated;
            fiboPrice = newFiboPrice;
        }

        /// <summary>
        /// Configure strategy engine
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onRegisterEngine()
        {
            base.onRegisterEngine();

            // The key is taken once per registration and is used to look up the level price in
            // each pivot event.
            fiboKey = FiboIbUtil.GetKey(fiboLevel);
            // Handlers are added here and removed in onUnregisterEngine with matching delegates,
            // so each registration adds exactly one subscription per event.
            Engine.NewBar += new EngineNewBarEventHandler(OnNewBar);
            Engine.PivotFiboChanged += new PivotFiboChangeEventHandler(OnPivotFiboChanged);
            Engine.PivotFiboEnded += new PivotFiboChangeEventHandler(OnPivotFiboEnded);
        }

        /// <summary>
        /// Unconfigure strategy engine
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onUnregisterEngine()
        {
            Engine.NewBar -= new EngineNewBarEventHandler(OnNewBar);
            Engine.PivotFiboChanged -= new PivotFiboChangeEventHandler(OnPivotFiboChanged);
            Engine.PivotFiboEnded -= new PivotFiboChangeEventHandler(OnPivotFiboEnded);
            // Handlers are removed before the base unregisters, while Engine is still set.
            base.onUnregisterEngine();
        }

        /// <summary>
        /// Event for new bar event.
        /// </summary>
        /// <param name="args">The events arguments</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnNewBar(EVDELIX.Indicator.Core.Events.EngineNewBarEventArgs args)
        {
            // Pending values computed by pivot events are committed here, at the start of a new
            // bar.
            calculated = newCalculated;
            fiboPrice = newFiboPrice;
        }

        /// <summary>
        /// Method will be called when market analyzer data is processed. It provides that the column values will be ready and correct
        /// to write down on the screen.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onAfterDataProcessing()
        {
            base.onAfterDataProcessing();
            UpdateResult();
        }

        /// <summary>
        /// Method that must update current column value with correct value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onSetCurrentValue()
        {
            // With IsRealtime the pending values from the latest pivot event are taken on every
            // update; otherwise they are taken only on a new bar or a clear, so the shown level
            // changes at most once per bar.
            if (IsRealtime)
            {
                calculated = newCalculated;
                fiboPrice = newFiboPrice;
            }

            // Until the engine reports a calculated swing, the column is cleared rather than
            // showing a stale or zero price.
            if (!calculated)
            {
                Clear();
                return;
            }

            switch (ValueType)
            {
                case ColumnValueType.PipsCount:
                    {
                        // Distance is measured from the fibo price to the current engine price, so
                        // the sign shows which side of the level the market is on; AbsoluteValue
                        // drops that sign.
                        int distance = Engine.InstrumentPrice.Distance(fiboPrice, Engine.CurrentPrice);
                        SetCurrentValue((AbsoluteValue ? Math.Abs(distance) : distance));
                        break;
                    }
                case ColumnValueType.Price:
                    {
                        SetCurrentValue(fiboPrice);
                        break;
                    }
            }
        }

        /// <summary>
        /// Event for pivot fibo change event
        /// </summary>
        /// <param name="args">The events arguments</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPivotFiboChanged(PivotFiboEventArgs args)
        {
            // A null event or null fibo set clears the column without touching the staged values.
            if (args == null || args.Fibo == null)
            {
                Clear();
                return;
            }

            // With filtering on, swings in the other direction are ignored and the last matching
            // swing stays shown.
            if (TypeFiltering && args.Direction != Direction)
                return;

            // Values are only staged here; they become visible in onSetCurrentValue, OnNewBar or
            // onClear, depending on IsRealtime.
            newCalculated = args.Calculated;
            // The fibo collection is indexed by the key made from fiboLevel in onRegisterEngine,
            // so changing FiboLevel takes effect only after the engine is registered again.
            newFiboPrice = args.Fibo[fiboKey];
        }

        /// <summary>
        /// Event for pivot fibo ended.
        /// </summary>
        /// <param name="args">The events arguments</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPivotFiboEnded(PivotFiboEventArgs args)
        {
            if (args == null)
            {
                Clear();
                return;
            }

            // An ended swing in the filtered-out direction leaves the column unchanged; only an
            // ended swing in the chosen direction clears it.
            if (TypeFiltering && args.Direction != Direction)
                return;

            // The staged state is reset first, so Clear() (which runs onClear and restores the
            // staged values) leaves the cell empty instead of showing the ended level.
            newCalculated = false;
            Clear();
        }

        #endregion

        #region Column events

        /// <summary>
        /// Method that provides column value as a text.
        /// </summary>
        /// <returns>Target column value</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override string onColumnGetValueText()
        {
            // Pip counts are shown as plain numbers and prices in the instrument's price format.
            var type = ValueType;
            if (type == ColumnValueType.PipsCount)
                return FormatValue(FormatType.Value);

            return FormatValue(FormatType.Price);
        }

        /// <summary>
        /// Indicates if the property will be visible or hidden in property grid
        /// </summary>
        /// <param name="property">Property name</param>
        /// <returns>True - visible, False - hidden</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool onIsPropertyVisible(string property)
        {
            // AbsoluteValue matters only for pip distance and Direction only with filtering, so
            // each is hidden otherwise; both depend on properties marked RefreshProperties.All.
            if (property == "AbsoluteValue")
                return ValueType == ColumnValueType.PipsCount;

            if (property == "Direction")
                return TypeFiltering;

            return base.onIsPropertyVisible(property);
        }
        #endregion

        #endregion
    }
}
