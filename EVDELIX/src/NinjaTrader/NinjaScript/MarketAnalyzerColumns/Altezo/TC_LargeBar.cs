/*
 * Market Analyzer column that reports large bars found by a LargeBarEngine on its instrument. The
 * engine raises NewLargeBar events, and the handler filters each bar by direction before storing
 * it in a single field. After each data pass, the column value is rebuilt from that stored bar.
 * Depending on ValueType, it shows whether the latest large bar is the current or the previous
 * bar, or how many ticks its high-to-low range spans. The engine is built from Parameters, and
 * several public properties read and write those parameters directly.
 */
using System.ComponentModel.DataAnnotations;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Data;
using EVDELIX.Core;
using EVDELIX.Core.MarketAnalyzer;
using EVDELIX.Indicator.LargeBar.Classes;
using EVDELIX.Indicator.LargeBar.Core;
using EVDELIX.Indicator.LargeBar.Events;
using EVDELIX.Util.Extensions;
using System.ComponentModel;

namespace NinjaTrader.NinjaScript.MarketAnalyzerColumns.Altezo
{
    /// <summary>
    /// Market Analyzer column: Large Bar
    /// </summary>
    public class TC_LargeBar : MarketProfitPackMarketAnalyzerColumnBase
    {
        /// <summary>
        /// Most recent large bar accepted by OnNewLargeBar. It is null until one arrives and is
        /// reset by onClear, and while it is null the column shows no value.
        /// </summary>
        private Tick largeBar;

        #region Properties

        #region Parameters

        /// <summary>
        /// These casts assume the base objects came from onCreateParameters and onCreateEngine
        /// below.
        /// </summary>
        internal new LargeBarParameters Parameters => (LargeBarParameters)base.Parameters;
        internal new LargeBarEngine Engine => (LargeBarEngine)base.Engine;

        [Display(GroupName = "(1) Settings", Name = "Value type", Order = 1)]
        [CustomCopy]
        public ColumnValueType ValueType { get; set; }

        /// <summary>
        /// Toggling this refreshes the whole property grid, so onIsPropertyVisible can re-check the
        /// properties whose visibility depends on this flag.
        /// </summary>
        [Display(GroupName = "(1) Settings", Name = "Type filtering", Order = 2)]
        [RefreshProperties(RefreshProperties.All)]
        [CustomCopy]
        public bool TypeFiltering { get; set; }

        [Display(GroupName = "(1) Settings", Name = "Bar type", Order = 3)]
        [CustomCopy]
        [DynamicProperty]
        public Direction BarType { get; set; }

        [Display(GroupName = "(1) Settings", Name = "Calculation mode", Order = 4)]
        [CustomCopy]
        [ObjectProperty]
        [RefreshProperties(RefreshProperties.All)]
        public LargeBarCalculationMode Mode
        {
            // Stored in the engine parameters rather than a field, so the column and the engine
            // share one value.
            get => Parameters.CalculationMode;
            set => Parameters.CalculationMode = value;
        }

        [Display(GroupName = "(1) Settings", Name = "Bars back #", Order = 5)]
        [CustomCopy]
        [DynamicProperty]
        [ObjectProperty]
        public int BarsBackCount
        {
            get => Parameters.BarsBackCount;
            set => Parameters.BarsBackCount = value;
        }

        [Display(GroupName = "(1) Settings", Name = "Size %", Order = 6)]
        [CustomCopy]
        [DynamicProperty]
        [ObjectProperty]
        public double PercentSize
        {
            get => Parameters.PercentSize;
            set => Parameters.PercentSize = value;
        }

        public static Product LicenseProductCode => Product.TraderCop;

        public static string LicenseProductName => (LicenseProductCode.GetLabel() as string);

        #endregion

        #endregion

        #region OnCreate

        internal override IEngineParameters onCreateParameters()
        {
            // Historical data is taken from the indicator's own bars.
            var parameters = new LargeBarParameters
            {
                HistoricalDataSource = HistoricalDataSource.IndicatorBars
            };

            return parameters;
        }

        internal override IEngine onCreateEngine()
        {
            return new LargeBarEngine(Source, Parameters, new[] { Product.TraderCop });
        }

        #endregion

        #region Common methods

        protected override void onSetDefaultValues()
        {
            base.onSetDefaultValues();

            // Starts uncomputed with an unset value, so nothing displays until a large bar is
            // stored.
            defaultCalculated = false;
            defaultValue = UNSET_VALUE;

            IsDataSeriesRequired = true;
            IsTickReplay = false;

            ValueType = ColumnValueType.IsCreated;
            BarType = Direction.Down;
        }

        protected override void onClear()
        {
            base.onClear();
            largeBar = null;
        }

        protected override void onRegisterEngine()
        {
            base.onRegisterEngine();
            // Paired with the removal in onUnregisterEngine, so repeated registration does not
            // stack handlers.
            Engine.NewLargeBar += OnNewLargeBar;
        }

        protected override void onUnregisterEngine()
        {
            Engine.NewLargeBar -= OnNewLargeBar;
            base.onUnregisterEngine();
        }

        protected override void onAfterDataProcessing()
        {
            base.onAfterDataProcessing();
            // Recomputing after each pass picks up any bar that OnNewLargeBar stored during it.
            UpdateResult();
        }

        protected override void onSetCurrentValue()
        {
            calculated = largeBar != null;

            if (!calculated)
            {
                Clear();
                return;
            }

            switch (ValueType)
            {
                case ColumnValueType.IsCreated:
                    // Gives two flags: the first is true when the large bar is the current bar,
                    // the second when it is the previous bar. For example, with CurrentBarIndex 50
                    // and BarIndex 49 the result is (false, true).
                    SetCurrentValue(largeBar.BarIndex == Engine.Bars.CurrentBarIndex, largeBar.BarIndex == Engine.Bars.CurrentBarIndex - 1);
                    break;
                case ColumnValueType.Range:
                    // Converts the price distance from high to low into a tick count using the
                    // instrument's price settings.
                    SetCurrentValue(Engine.InstrumentPrice.TicksCount(largeBar.High - largeBar.Low));
                    break;
            }
        }

        private void OnNewLargeBar(LargeBarEventArgs args)
        {
            // An event without a bar clears the column instead of keeping the older bar.
            if (args?.Bar == null)
            {
                Clear();
                return;
            }

            var bar = (Tick)args.Bar;

            if (TypeFiltering)
            {
                // Up accepts any bar that is not down, and Down accepts any bar that is not up, so
                // a bar that is neither passes both. Any other BarType matches nothing. A rejected
                // bar leaves the previously stored bar in place.
                var matches = BarType == Direction.Up ? !bar.IsDown : BarType == Direction.Down && !bar.IsUp;
                if (!matches)
                    return;
            }

            largeBar = bar;
        }

        protected override string onColumnGetValueText()
        {
            switch (ValueType)
            {
                case ColumnValueType.IsCreated:
                    // YesNo formats the flags set in onSetCurrentValue, and Value formats the tick
                    // count.
                    return FormatValue(FormatType.YesNo);
                case ColumnValueType.Range:
                    return FormatValue(FormatType.Value);
            }

            // Any other value type yields empty text.
            return string.Empty;
        }

        protected override bool onIsPropertyVisible(string property)
        {

            // Keys carry a "smartchart." prefix, and any key not matched here falls back to the
            // base visibility rule.
            if (property == "smartchart.Mode")
                return TypeFiltering;

            if (property == "smartchart.AverageRange")
                return Mode == LargeBarCalculationMode.AverageRange;

            if (property == "smartchart.OffsetPips")
                return Mode == LargeBarCalculationMode.AverageRange;

            return base.onIsPropertyVisible(property);
        }
        #endregion

        /// <summary>
        /// Display labels come from the Data attributes through the named converter, and the
        /// numeric values are 0 and 1.
        /// </summary>
        [TypeConverter("EVDELIX.Util.Converter.EnumDataConverter")]
        public enum ColumnValueType
        {
            [EVDELIX.Common.ComponentModel.Data("Created")]
            IsCreated = 0,
            [EVDELIX.Common.ComponentModel.Data("Range (pips #)")]
            Range = 1
        }
    }
}
