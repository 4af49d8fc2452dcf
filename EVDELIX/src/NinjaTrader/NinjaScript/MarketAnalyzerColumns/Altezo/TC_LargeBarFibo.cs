/*
 * Shows in a market analyzer column either the price of one chosen Fibonacci level from the latest
 * large bar reported by the engine, or the distance from the engine's current price to that level.
 * Settings are forwarded to a LargeBarParameters object built in onCreateParameters.
 * onRegisterEngine subscribes to the engine's NewLargeBar event and computes the lookup key for
 * the chosen level. Each accepted event stores that bar's Fibo object, which onSetCurrentValue
 * later reads.
 */
namespace NinjaTrader.NinjaScript.MarketAnalyzerColumns.Altezo
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.DataAnnotations;
	using EVDELIX.Common;
	using EVDELIX.Common.ComponentModel;
	using EVDELIX.Core;
	using EVDELIX.Core.MarketAnalyzer;
	using EVDELIX.Indicator.LargeBar.Classes;
	using EVDELIX.Indicator.LargeBar.Core;
	using EVDELIX.Indicator.LargeBar.Events;
	using EVDELIX.Util;
	using EVDELIX.Util.Extensions;

	public class TC_LargeBarFibo : MarketProfitPackMarketAnalyzerColumnBase
	{
		internal LargeBarParameters Parameters => (LargeBarParameters)base.Parameters;
		internal LargeBarEngine Engine => (LargeBarEngine)base.Engine;

		/// <summary>
		/// Kept here as well as in Parameters so that onCreateParameters can copy it into freshly
		/// built parameters.
		/// </summary>
		private double fiboLevel = 0;
		/// <summary>
		/// Computed only in onRegisterEngine, so a later FiboLevel change does not affect lookups
		/// until the engine is registered again.
		/// </summary>
		private int fiboKey = 0;
		/// <summary>
		/// Fibo levels of the last accepted large bar; null means there is nothing to show, and
		/// onClear resets it to that.
		/// </summary>
		private FiboIbCore fibo = null;

		[EVDELIX.Common.ComponentModel.CustomCopy(true)]
		[Display(GroupName = "(1) Settings", Name = "Multi price per level", Order = 0)]
		[Range(1, 100000)]
		public int MultiPricePerLevelForDistance { get; set; }

		[EVDELIX.Common.ComponentModel.CustomCopy(true)]
		[Display(GroupName = "(1) Settings", Name = "Fibo level", Order = 1)]
		public double FiboLevel
		{
			get { return fiboLevel; }
			set
			{
				// Only a real change rewrites Parameters.FiboLevels, as a single-level string
				// formatted with the current culture by double.ToString.
				if (value != fiboLevel)
				{
					fiboLevel = value;
					Parameters.FiboLevels = fiboLevel.ToString();
				}
			}
		}

		[EVDELIX.Common.ComponentModel.CustomCopy(true)]
		[Display(GroupName = "(1) Settings", Name = "Value type", Order = 2)]
		[RefreshProperties(RefreshProperties.All)]
		public ColumnValueType ValueType { get; set; }

		[EVDELIX.Common.ComponentModel.CustomCopy(true)]
		[EVDELIX.Common.ComponentModel.DynamicProperty]
		[Display(GroupName = "(1) Settings", Name = "Absolute value", Order = 3)]
		public bool AbsoluteValue { get; set; }

		[EVDELIX.Common.ComponentModel.CustomCopy(true)]
		[Display(GroupName = "(1) Settings", Name = "Type filtering", Order = 4)]
		[RefreshProperties(RefreshProperties.All)]
		public bool TypeFiltering { get; set; }

		[EVDELIX.Common.ComponentModel.CustomCopy(true)]
		[EVDELIX.Common.ComponentModel.DynamicProperty]
		[Display(GroupName = "(1) Settings", Name = "Bar type", Order = 5)]
		public Direction BarType { get; set; }

		[EVDELIX.Common.ComponentModel.CustomCopy(true)]
		[EVDELIX.Common.ComponentModel.ObjectProperty]
		[Display(GroupName = "(1) Settings", Name = "Calculation mode", Order = 6)]
		[RefreshProperties(RefreshProperties.All)]
		public LargeBarCalculationMode Mode
		{
			get { return Parameters.CalculationMode; }
			set { Parameters.CalculationMode = value; }
		}

		[EVDELIX.Common.ComponentModel.CustomCopy(true)]
		[EVDELIX.Common.ComponentModel.DynamicProperty]
		[EVDELIX.Common.ComponentModel.ObjectProperty]
		[Display(GroupName = "(1) Settings", Name = "Bars back #", Order = 7)]
		public int BarsBackCount
		{
			get { return Parameters.BarsBackCount; }
			set { Parameters.BarsBackCount = value; }
		}

		[EVDELIX.Common.ComponentModel.CustomCopy(true)]
		[EVDELIX.Common.ComponentModel.DynamicProperty]
		[EVDELIX.Common.ComponentModel.ObjectProperty]
		[Display(GroupName = "(1) Settings", Name = "Size %", Order = 8)]
		public double PercentSize
		{
			get { return Parameters.PercentSize; }
			set { Parameters.PercentSize = value; }
		}

		#region License Handling

		/// <summary>
		/// Passed as the only product code when the engine is created in onCreateEngine.
		/// </summary>
		public static Product LicenseProductCode => Product.TraderCop;

		public static string LicenseProductName => LicenseProductCode.GetLabel();

		#endregion License Handling

		[TypeConverter("EVDELIX.Util.Converter.EnumDataConverter")]
		public enum ColumnValueType
		{
			[Data("Price")]
			Price,

			[Data("Distance")]
			Distance,
		}

		internal override IEngineParameters onCreateParameters()
		{
			// Large bars are computed from the indicator's own bars, and the current level is
			// handed over as text.
			var parameters = new LargeBarParameters { HistoricalDataSource = HistoricalDataSource.IndicatorBars };

			parameters.FiboLevels = fiboLevel.ToString();

			return parameters;
		}

		internal override IEngine onCreateEngine()
		{
			return new LargeBarEngine(Source, Parameters, new[] { LicenseProductCode });
		}

		protected override void onSetDefaultValues()
		{
			base.onSetDefaultValues();

			MultiPricePerLevelForDistance = 1;

			ValueType = ColumnValueType.Distance;
			defaultCalculated = false;
			defaultValue = UNSET_VALUE;
			TypeFiltering = false;
			AbsoluteValue = false;
			IsDataSeriesRequired = true;
			BarType = Direction.Down;
			IsTickReplay = false;
		}

		protected override void onClear()
		{
			base.onClear();

			fibo = null;
		}

		protected override void onRegisterEngine()
		{
			base.onRegisterEngine();

			Engine.NewLargeBar += OnNewLargeBar;

			// The key must match how fibo is indexed in onSetCurrentValue; it is derived once from
			// FiboLevel.
			fiboKey = FiboIbUtil.GetKey(FiboLevel);
		}

		protected override void onUnregisterEngine()
		{
			Engine.NewLargeBar -= OnNewLargeBar;

			base.onUnregisterEngine();
		}

		protected override void onAfterDataProcessing()
		{
			base.onAfterDataProcessing();
			UpdateResult();
		}

		protected override void onSetCurrentValue()
		{
			// Without an accepted large bar the column is cleared rather than left showing an old
			// value.
			calculated = fibo != null;

			if (!calculated)
			{
				Clear();
				return;
			}

			double fiboPrice = fibo[fiboKey];

			if (ValueType == ColumnValueType.Price)
			{
				SetCurrentValue(fiboPrice);
			}
			else if (ValueType == ColumnValueType.Distance)
			{
				// The distance is an int, so AbsoluteValue only strips the sign, for example
				// turning -3 into 3.
				int priceDistance = Engine.InstrumentPrice.Distance(fiboPrice, Engine.CurrentPrice, MultiPricePerLevelForDistance);
				SetCurrentValue(AbsoluteValue ? Math.Abs(priceDistance) : priceDistance);
			}
		}

		private void OnNewLargeBar(LargeBarEventArgs args)
		{
			// A missing event or bar clears the column, but fibo itself is not reset here.
			if (args == null || args.Bar == null)
			{
				Clear();
				return;
			}

			bool allow = false;

			// With Up, any bar that is not down passes, and with Down, any bar that is not up
			// passes, so a bar that is neither passes both. Any other BarType leaves allow false.
			if (BarType == Direction.Up)
			{
				allow = !args.Bar.IsDown;
			}
			else if (BarType == Direction.Down)
			{
				allow = !args.Bar.IsUp;
			}

			// A rejected bar keeps the previously stored fibo, and with TypeFiltering off every
			// bar is accepted.
			if (TypeFiltering && !allow)
			{
				return;
			}

			// The cast requires the event's Fibo to be a FiboIbCore.
			fibo = (FiboIbCore)args.Fibo;
		}

		protected override string onColumnGetValueText()
		{
			var type = ValueType;

			// Price values use price formatting and distances use plain value formatting; any
			// other enum value shows "?".
			switch (type)
			{
				case ColumnValueType.Price:
					return FormatValue(FormatType.Price);

				case ColumnValueType.Distance:
					return FormatValue(FormatType.Value);

				default:
					return "?";
			}
		}

		protected override bool onIsPropertyVisible(string property)
		{
			// Each dependent setting is shown only while the setting that controls it makes it
			// relevant. ValueType, TypeFiltering and Mode carry RefreshProperties so that the grid
			// checks visibility again when they change.
			if (property == "AbsoluteValue") return ValueType == ColumnValueType.Distance;
			if (property == "BarType") return TypeFiltering;
			if (property == "BarsBackCount") return Mode == LargeBarCalculationMode.AverageRange;
			if (property == "PercentSize") return Mode == LargeBarCalculationMode.AverageRange;

			return base.onIsPropertyVisible(property);
		}
	}
}
