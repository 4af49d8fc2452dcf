/*
 * Feeds a TrendWizard engine into a market analyzer column and shows one of three outputs chosen
 * by ValueType: the Delta series value, whether a momentum signal is present, or that signal's
 * direction as text. The column builds its own parameters and engine through the two create
 * overrides. Strength and TradePlacementMode store nothing themselves and pass straight through to
 * those parameters. After each data pass, UpdateResult runs. onSetCurrentValue then reads the
 * engine's series, and onColumnGetValueText picks the display format that matches the value that
 * was set.
 */
#region Using Declarations

using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Core;
using EVDELIX.Core.MarketAnalyzer;
using EVDELIX.Common.Data;
using EVDELIX.Indicator.TrendWizard.Core;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.MarketAnalyzerColumns.Altezo;
using EVDELIX.Util.Extensions;

#endregion

namespace NinjaTrader.NinjaScript.MarketAnalyzerColumns.Altezo
{
	public class TC_TrendWizard : MarketProfitPackMarketAnalyzerColumnBase
	{
		[TypeConverter("EVDELIX.Util.Converter.EnumDataConverter")]
        public enum ColumnValueType
        {
            [EVDELIX.Common.ComponentModel.Data("Delta")]
			Delta,
            [EVDELIX.Common.ComponentModel.Data("Is signal")]
			IsSignal,
            [EVDELIX.Common.ComponentModel.Data("Signal type")]
			SignalType
        }

        /// <summary>
        /// Chooses which engine output the column shows; defaults to IsSignal.
        /// </summary>
        [CustomCopy(true)]
		[Display(GroupName = "(1) Settings", Name = "Value type", Order = 1)]
#region PropertySetter
		public ColumnValueType ValueType {get;set;}
#endregion


        /// <summary>
        /// Casts the base object to the concrete types created by the override methods below, so a
        /// differently typed base object would fail the cast.
        /// </summary>
        internal TrendWizardParameters Parameters { get { return (TrendWizardParameters)base.Parameters; } }
        internal TrendWizardEngine Engine { get { return (TrendWizardEngine)base.Engine; } }


        [ObjectProperty]
		[CustomCopy(true)]
		[Display(GroupName = "(1) Settings", Name = "Strength (%)", Order = 2)]
		public int Strength
        {
            get { return Parameters.Strength; }
            set { Parameters.Strength = value; }
        }

        [CustomCopy(true)]
		[ObjectProperty]
		[Display(GroupName = "(1) Settings", Name = "Trade placement mode", Order = 3)]
		public TradePlacementMode TradePlacementMode
        {
            get { return Parameters.TradePlacementMode; }
            set { Parameters.TradePlacementMode = value; }
        }

#region Product License

        public static Product LicenseProductCode => Product.TraderCop;
        public static string LicenseProductName => LicenseProductCode.GetLabel();

#endregion


#region Methods

		internal override IEngineParameters onCreateParameters()
		{
            return new TrendWizardParameters();
        }

		internal override IEngine onCreateEngine()
		{
            // Hands the engine the column's Source, the parameters built by onCreateParameters,
            // and a product list holding only TraderCop.
            return new TrendWizardEngine(Source, Parameters, new Product[] { LicenseProductCode });
        }

		protected override void onSetDefaultValues()
		{
			base.onSetDefaultValues();

			defaultCalculated = false;
			defaultValue = UNSET_VALUE;

			IsDataSeriesRequired = true;

			ValueType = ColumnValueType.IsSignal;

			IsTickReplay = true;
		}

		protected override void onAfterDataProcessing()
		{
			base.onAfterDataProcessing();
			UpdateResult();
		}

		/// <summary>
		/// Runs only through the base class. With no engine the column is cleared, so no old value
		/// is left on show.
		/// </summary>
		protected override void onSetCurrentValue()
		{
			calculated = Engine != null;

			if (!calculated)
			{
				Clear();
				return;
			}

			// A signal counts as present when the current MomentumSignal value passes
			// IsValidValue; the IsSignal and SignalType modes both use this.
			bool isCurrentSignal = Engine.DataSeries[DataSeriesType.MomentumSignal].IsValidValue();

			if (ValueType == ColumnValueType.Delta)
			{
                SetCurrentValue(Engine.GetDsValue(DataSeriesType.Delta));
            }
			else if (ValueType == ColumnValueType.IsSignal) SetCurrentValue(isCurrentSignal, false);
			else if (ValueType == ColumnValueType.SignalType)
            {
				// The sign of the MomentumSignal value gives the direction: a value of -1 shows
				// "Short", while 0 or any positive value shows "Long".
				if(isCurrentSignal) SetCurrentText(Engine.GetDsValue(DataSeriesType.MomentumSignal) < 0 ? "Short" : "Long");
				else SetCurrentText("@TrendWizard");
			}
		}

		/// <summary>
		/// Each format must match how onSetCurrentValue stored the value: numeric for Delta,
		/// boolean for IsSignal, text for SignalType.
		/// </summary>
		protected override string onColumnGetValueText()
		{
			if (ValueType == ColumnValueType.Delta) return FormatValue(FormatType.Value);
			else if (ValueType == ColumnValueType.IsSignal) return FormatValue(FormatType.YesNo);
			else if (ValueType == ColumnValueType.SignalType) return FormatValue(FormatType.Text);
			else return string.Empty;
		}
#endregion
	}
}
