// This namespace holds Market Analyzer columns in this folder and is required. Do not change it. 
namespace NinjaTrader.NinjaScript.MarketAnalyzerColumns.Altezo
{
	using EVDELIX.Common;
	using EVDELIX.Common.ComponentModel;
	using EVDELIX.Common.Profile;
	using EVDELIX.Common.Profile.Statistics;
	using EVDELIX.Common.Profile.Statistics.PocVa;
	using EVDELIX.Core;
	using EVDELIX.Core.MarketAnalyzer;
	using EVDELIX.Core.Session;
	using EVDELIX.Indicator.PriceAction.Core;
	using EVDELIX.Util.Extensions;
	using NinjaTrader.Cbi;
	using NinjaTrader.Data;
	using System;
	using System.ComponentModel;
	using System.ComponentModel.DataAnnotations;

	/// <summary>
	/// Market Analyzer column that shows one level from the session's volume profile: the POC, the
	/// mean, the VA mean or a value-area edge. It shows either that price itself or its distance
	/// from the current price. The engine's events write the level into maxCurrentPrice, and
	/// onSetCurrentValue reads it, or the previous session's copy, to publish the cell value.
	/// </summary>
	public class TC_PointOfControl : MarketProfitPackMarketAnalyzerColumnBase
	{
		[TypeConverter("EVDELIX.Util.Converter.EnumDataConverter")]
		public enum ColumnValueType
		{
			[Data("Price")]
			Price = 0,
			[Data("Distance")]
			Distance = 1
		}

		[TypeConverter("EVDELIX.Util.Converter.EnumDataConverter")]
		public enum PocValueType
		{
			[Data("POC")]
			Poc = 0,
			[Data("Mean")]
			Mean = 1,
			[Data("VA Mean")]
			VaMean = 2,
			[Data("VA #1 Low")]
			Va1Low = 3,
			[Data("VA #1 High")]
			Va1High = 4,
			[Data("VA #2 Low")]
			Va2Low = 5,
			[Data("VA #2 High")]
			Va2High = 6
		}

		/// <summary>
		/// Level from the previous session. It is copied from maxCurrentPrice when a new session
		/// starts and is read only when Variant is Last.
		/// </summary>
		private double maxLastPrice;

		/// <summary>
		/// Level of the running session, written by ProcessVolumeProfileStats and reset to
		/// UNSET_VALUE by onClear; UNSET_VALUE means no level has been found yet.
		/// </summary>
		private double maxCurrentPrice;

		private ColumnValueType valueType;

		private bool absoluteValue;

		private PocValueType pocValue;

		private ValueVariant variant;

		internal PriceActionParameters Parameters => (PriceActionParameters)base.Parameters;

		internal PriceActionEngine Engine => (PriceActionEngine)base.Engine;

		[CustomCopy(true)]
		[Display(GroupName = "(1) Settings", Name = "Multi price per level", Order = 0)]
		[Range(1, 100000)]
		[ObjectProperty]
		public int MultiPricePerLevelForDistance
		{
			// Kept in the engine parameters rather than a field, so the same multiplier reaches
			// the engine and the distance calculation in onSetCurrentValue.
			get { return Parameters.PricePerLevelMultiplicator; }
			set { Parameters.PricePerLevelMultiplicator = value; }
		}

		[Display(GroupName = "(1) Settings", Name = "Value type", Order = 1)]
		[RefreshProperties(RefreshProperties.All)]
		[CustomCopy(true)]
		public ColumnValueType ValueType
		{
			get { return valueType; }
			set { valueType = value; }
		}

		[Display(GroupName = "(1) Settings", Name = "Session", Order = 2)]
		[CustomCopy(true)]
		[ObjectProperty]
		public SessionSettings Session
		{
			get { return Parameters.Session; }
			set { Parameters.Session = value; }
		}

		[Display(GroupName = "(1) Settings", Name = "Absolute value", Order = 2)]
		[DynamicProperty]
		[CustomCopy(true)]
		public bool AbsoluteValue
		{
			get { return absoluteValue; }
			set { absoluteValue = value; }
		}

		[Display(GroupName = "(1) Settings", Name = "POC value type", Order = 3)]
		[RefreshProperties(RefreshProperties.All)]
		[CustomCopy(true)]
		public PocValueType PocValue
		{
			get { return pocValue; }
			set { pocValue = value; }
		}

		[Display(GroupName = "(1) Settings", Name = "Variant", Order = 4)]
		[CustomCopy(true)]
		public ValueVariant Variant
		{
			get { return variant; }
			set { variant = value; }
		}

		[CustomCopy(true), Display(GroupName = "VA calculation", Name = "Calculation mode", Order = 1)]
		[ObjectProperty]
		[DynamicProperty]
		public VaCalculationMode VaMode
		{
			get { return Parameters.PocVaSettings.VaMode; }
			set { Parameters.PocVaSettings.VaMode = value; }
		}

		[Display(GroupName = "VA calculation", Name = "Algorithm", Order = 2)]
		[CustomCopy(true)]
		[ObjectProperty]
		[DynamicProperty]
		public VaAlgorithm VaAlgorithm
		{
			get { return Parameters.PocVaSettings.VaAlgorithm; }
			set { Parameters.PocVaSettings.VaAlgorithm = value; }
		}

		[Display(GroupName = "VA calculation", Name = "VA #1 size (%)", Order = 3)]
		[ObjectProperty]
		[DynamicProperty]
		[CustomCopy(true)]
		public int Va1Size
		{
			get { return Parameters.PocVaSettings.Va1Size; }
			set { Parameters.PocVaSettings.Va1Size = value; }
		}

		[CustomCopy(true)]
		[ObjectProperty]
		[DynamicProperty]
		[Display(GroupName = "VA calculation", Name = "VA #2 size (%)", Order = 4)]
		public int Va2Size
		{
			get { return Parameters.PocVaSettings.Va2Size; }
			set { Parameters.PocVaSettings.Va2Size = value; }
		}

		public static Product LicenseProductCode => Product.TraderCop;

		public static string LicenseProductName => LicenseProductCode.GetLabel();

		internal override IEngineParameters onCreateParameters()
		{
			// Only the volume profile is calculated; initial balance, gap and pivot calculations
			// are turned off because this column reads nothing from them.
			return new PriceActionParameters
			{
				HistoricalDataSource = HistoricalDataSource.IndicatorBars,
				CalculateIb = false,
				CalculateVolumeProfile = true,
				CalculateGap = false,
				CalculatePivot = false
			};
		}

		internal override IEngine onCreateEngine()
		{
			return new PriceActionEngine(Source, Parameters, new Product[] { Product.TraderCop });
		}

		protected override void onSetDefaultValues()
		{
			base.onSetDefaultValues();
			defaultCalculated = false;
			defaultValue = UNSET_VALUE;
			IsDataSeriesRequired = true;
			IsTickReplay = false;
			RangeType = (RangeType)1;
			DaysBack = 0;
			// Defaults give a signed distance in single price levels to the running session's POC,
			// with the value area built from volume.
			MultiPricePerLevelForDistance = 1;
			ValueType = ColumnValueType.Distance;
			AbsoluteValue = false;
			Variant = ValueVariant.Current;
			PocValue = PocValueType.Poc;
			VaMode = VaCalculationMode.Volume;
		}

		protected override void onClear()
		{
			base.onClear();
			maxCurrentPrice = UNSET_VALUE;
		}

		protected override void onRegisterEngine()
		{
			base.onRegisterEngine();
			// POC is always calculated, while mean, VA mean and each value area are turned on only
			// when PocValue needs them; for example, Va2High turns on CalculateVa2 alone. These
			// flags are set only here, from the PocValue held at registration.
			Parameters.PocVaSettings.CalculationMode = PocVaStatisticsMode.None;
			Parameters.PocVaSettings.CalculatePoc = true;
			Parameters.PocVaSettings.CalculateMean = (PocValue == PocValueType.Mean);
			Parameters.PocVaSettings.CalculateVaMean = (PocValue == PocValueType.VaMean);
			Parameters.PocVaSettings.CalculateVa1 = PocValue.IsIn(PocValueType.Va1Low, PocValueType.Va1High);
			Parameters.PocVaSettings.CalculateVa2 = PocValue.IsIn(PocValueType.Va2Low, PocValueType.Va2High);
			// Each handler subscribed here is removed again in onUnregisterEngine, so the
			// subscriptions stay paired.
			Engine.NewSession += OnNewSessionHandler;
			Engine.VolumeProfileRecalculated += OnVolumeProfileRecalculatedHandler;
			Engine.CloseSession += OnCloseSessionHandler;
		}

		protected override void onUnregisterEngine()
		{
			Engine.VolumeProfileRecalculated -= OnVolumeProfileRecalculatedHandler;
			Engine.NewSession -= OnNewSessionHandler;
			Engine.CloseSession -= OnCloseSessionHandler;
			base.onUnregisterEngine();
		}

		protected override void onAfterDataProcessing()
		{
			base.onAfterDataProcessing();
			// The cell value is rebuilt after every data batch, so it follows both a new level and
			// a moved current price.
			UpdateResult();
		}

		protected override void onSetCurrentValue()
		{
			// Last reports the level the previous session ended with, and Current reports the
			// level of the running session.
			bool useLast = Variant == ValueVariant.Last;
			double price = useLast ? maxLastPrice : maxCurrentPrice;
			// A price still equal to UNSET_VALUE, for example before the first profile arrives,
			// clears the cell instead of showing the marker value.
			calculated = price != UNSET_VALUE;
			if (!calculated)
			{
				ClearCurrentValue();
				return;
			}
			ColumnValueType columnValueType = ValueType;
			switch (columnValueType)
			{
			case ColumnValueType.Price:
				SetCurrentValue(price);
				break;
			case ColumnValueType.Distance:
				// The distance runs from the chosen level to the engine's current price, counted
				// in price levels scaled by MultiPricePerLevelForDistance; with AbsoluteValue on,
				// a result of -3 is shown as 3.
				int distance = Engine.InstrumentPrice.Distance(price, Engine.CurrentPrice, MultiPricePerLevelForDistance);
				SetCurrentValue(AbsoluteValue ? Math.Abs(distance) : distance);
				break;
			}
		}

		private void OnNewSessionHandler()
		{
			// Runs at session start, before any new profile overwrites maxCurrentPrice, so the
			// last level of the ended session becomes the Last value.
			maxLastPrice = maxCurrentPrice;
		}

		private void OnCloseSessionHandler()
		{
			// At close, the statistics are taken from the engine's own volume profile so the
			// session's final level is captured.
			ProcessVolumeProfileStats(Engine.Volumes);
		}

		private void OnVolumeProfileRecalculatedHandler(VolumeProfile profile)
		{
			ProcessVolumeProfileStats(profile);
		}

		private void ProcessVolumeProfileStats(VolumeProfile profile)
		{
			// A missing profile clears the whole column, while invalid statistics or an empty
			// result return early and keep the previous level.
			if (profile == null)
			{
				Clear();
				return;
			}
			// The statistics come from the PocMeanVa entry of the profile; anything that is not a
			// PocVaStatistics is treated like invalid statistics.
			PocVaStatistics pocVaStatistics = profile.GetStatistics(VolumeProfileStatisticsType.PocMeanVa) as PocVaStatistics;
			if (pocVaStatistics == null || !pocVaStatistics.IsValid)
			{
				return;
			}
			if (pocVaStatistics.Result == null)
			{
				return;
			}
			PocValueType pocValue = PocValue;
			switch (pocValue)
			{
			case PocValueType.VaMean:
				maxCurrentPrice = pocVaStatistics.Result.VaMean;
				break;
			case PocValueType.Poc:
				maxCurrentPrice = pocVaStatistics.Result.Poc;
				break;
			case PocValueType.Va1Low:
				// When a value area was not built, maxCurrentPrice keeps its earlier value instead
				// of being reset.
				if (pocVaStatistics.Result.Va1 != null)
				{
					maxCurrentPrice = pocVaStatistics.Result.Va1.Low;
				}
				break;
			case PocValueType.Va1High:
				if (pocVaStatistics.Result.Va1 != null)
				{
					maxCurrentPrice = pocVaStatistics.Result.Va1.High;
				}
				break;
			case PocValueType.Va2Low:
				if (pocVaStatistics.Result.Va2 != null)
				{
					maxCurrentPrice = pocVaStatistics.Result.Va2.Low;
				}
				break;
			case PocValueType.Va2High:
				if (pocVaStatistics.Result.Va2 != null)
				{
					maxCurrentPrice = pocVaStatistics.Result.Va2.High;
				}
				break;
			case PocValueType.Mean:
				maxCurrentPrice = pocVaStatistics.Result.Mean;
				break;
			}
		}

		protected override string onColumnGetValueText()
		{
			// Price values use price formatting and distances use plain value formatting; any
			// other value type gives empty text.
			ColumnValueType columnValueType = ValueType;
			if (columnValueType == ColumnValueType.Price)
			{
				return FormatValue(FormatType.Price);
			}
			if (columnValueType == ColumnValueType.Distance)
			{
				return FormatValue(FormatType.Value);
			}
			return "";
		}
	}
}
