/*
 * Shows one chosen field of the latest SyroVex detector result as a market analyzer column. The
 * column creates SyroVexParameters and a SyroVexEngine, attaches to the engine's Changed event on
 * registration and detaches before the base unregisters. It stores each reported result in
 * bbValue, which is also read from Engine.Value when realtime begins. onSetCurrentValue turns that
 * stored result into a number according to ValueType, onColumnGetValueText picks the matching
 * display format, and onGetAlertPlaceholders adds SyroVex fields to alert messages. onClear drops
 * the stored result, so the column shows nothing until a new one arrives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

// This namespace holds all market analyser columns and is required. Do not change it.
namespace NinjaTrader.NinjaScript.MarketAnalyzerColumns.Altezo
{
    using EVDELIX.Common.ComponentModel;
    using EVDELIX.Core;
    using EVDELIX.Core.MarketAnalyzer;
    using EVDELIX.Indicator.SyroVex.Core;
    using EVDELIX.Indicator.SyroVex.Classes;
    using EVDELIX.Indicator.SyroVex.Events;
    using EVDELIX.MarketAnalyzer;
    using EVDELIX.Util.Converter;
    using EVDELIX.Util.Extensions;
    using EVDELIX.Common;

    /// <summary>
    /// Displays a value of the SyroVex indicator. 
    /// </summary>
    public class TC_SyroVex : MarketProfitPackMarketAnalyzerColumnBase
    {
        #region Types

        /// <summary>
        /// Defines the column value type.
        /// </summary>
        [TypeConverter(typeof(EnumDataConverter))]
        public enum ColumnValueType
        {
            [Data("Price")]
            Price,
            [Data("Value")]
            Value,
            [Data("Distance")]
            Distance,
            [Data("Type")]
            Type,
            [Data("Start time")]
            StartTime,
            [Data("End time")]
            EndTime,
            [Data("Duration")]
            Duration,
            /// <summary>
            /// IsClosed is the only choice emitted as a boolean, taken from the result's IsDone
            /// flag.
            /// </summary>
            [Data("Closed")]
            IsClosed
        }
        #endregion

        #region Fields

        /// <summary>
        /// Holds the latest detector result. It is set when the engine reaches realtime and on each
        /// Changed event, and reset to null by onClear; while null the column shows nothing and
        /// alerts get no SyroVex placeholders.
        /// </summary>
        private SyroVexValue bbValue = null;

        /// <summary>
        /// Multiplier passed to InstrumentPrice.Distance when ValueType is Distance; limited to
        /// 1..100000 and defaulted to 1.
        /// </summary>
        private int multiPricePerLevelForDistance;
        /// <summary>
        /// Chooses both the field onSetCurrentValue emits and the format onColumnGetValueText
        /// applies; defaults to Value.
        /// </summary>
        private ColumnValueType valueType;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        internal new SyroVexParameters Parameters { get { return (SyroVexParameters)base.Parameters; } }
        /// <summary>
        /// Gets the engine.
        /// </summary>
        internal new SyroVexEngine Engine { get { return (SyroVexEngine)base.Engine; } }

        /// <summary>
        /// Gets or sets multiPricePerLevelForDistance
        /// </summary>
        [Display(Name = "Multi price per level", Order = 0, GroupName = "(1) Settings")]
        [CustomCopy(true)]
        [Range(1, 100000)]
        public int MultiPricePerLevelForDistance
        {
            get { return multiPricePerLevelForDistance; }
            set { multiPricePerLevelForDistance = value; }
        }

        /// <summary>
        /// Gets or sets value type
        /// </summary>
        [Display(Name = "Value type", Order = 1, GroupName = "(1) Settings")]
        [CustomCopy(true)]
        public ColumnValueType ValueType
        {
            get { return valueType; }
            set { valueType = value; }
        }
        #endregion

        #region Methods

        /// <see cref="DefaultBase.LicenseProductCode"/>
        public static new Product LicenseProductCode { get { return Product.TraderCop; } }

        /// <see cref="NinjaScriptBase.LicenseProductName"/>
        public static new string LicenseProductName { get { return Product.TraderCop.GetLabel(); } }

        /// <see cref="EngineBase.onCreateParameters"/>
        internal override IEngineParameters onCreateParameters()
        {
            // The Parameters property casts base.Parameters to SyroVexParameters, so this must
            // return that type or every access throws InvalidCastException.
            return new SyroVexParameters();
        }

        /// <see cref="EngineBase.onCreateEngine"/>
        internal override IEngine onCreateEngine()
        {
            // Built from Source and the parameters created above; the Engine property relies on
            // this being a SyroVexEngine for its cast.
            return new SyroVexEngine(Source, Parameters, new[] { Product.TraderCop });
        }

        /// <see cref="MarketAnalyzerColumnBase.onSetDefaultValues"/>
        protected override void onSetDefaultValues()
        {
            base.onSetDefaultValues();

            // The column starts unset and not calculated, and stays that way until a detector
            // result is available.
            defaultValue = UNSET_VALUE;
            MultiPricePerLevelForDistance = 1;
            valueType = ColumnValueType.Value;

            defaultCalculated = false;
            IsDataSeriesRequired = true;
            IsTickReplay = false;
        }

        /// <see cref="IDalBase.onClear"/>
        protected override void onClear()
        {
            base.onClear();
            // After clearing, onSetCurrentValue sees null and clears the column until realtime
            // begins or a Changed event brings a new result.
            bbValue = null;
        }

        /// <see cref="EngineBase.onStateRealtime"/>
        protected override void onStateRealtime()
        {
            base.onStateRealtime();
            // Reads the engine's current result directly, so the column has a value on entering
            // realtime even if no Changed event follows.
            bbValue = (SyroVexValue)Engine.Value;
        }

        /// <see cref="EngineBase.onRegisterEngine"/>
        protected override void onRegisterEngine()
        {
            base.onRegisterEngine();
            Engine.Changed += OnSyroVexChangedHandler;
        }

        /// <see cref="EngineBase.onUnregisterEngine"/>
        protected override void onUnregisterEngine()
        {
            // Detaching mirrors the subscription in onRegisterEngine; without it the engine would
            // keep calling this handler and keep the column referenced.
            Engine.Changed -= OnSyroVexChangedHandler;
            base.onUnregisterEngine();
        }

        /// <see cref="EngineBase.onSetCurrentValue"/>
        protected override void onSetCurrentValue()
        {
            #region C# code

            // calculated tracks whether a result exists; when it is false the else branch clears
            // the column instead of setting a value.
            calculated = bbValue != null;

            if (calculated)
            {
                if (ValueType == ColumnValueType.Price)
                {
                    SetCurrentValue(bbValue.Price);
                    return;
                }
                if (ValueType == ColumnValueType.Value)
                {
                    // The int cast drops any fractional part, so if Value is fractional, 12.7 is
                    // shown as 12.
                    SetCurrentValue((int)bbValue.Value);
                    return;
                }
                if (ValueType == ColumnValueType.Distance)
                {
                    // Recomputed on every call from the engine's current price, so the distance
                    // follows the market even while bbValue stays the same.
                    SetCurrentValue(Engine.InstrumentPrice.Distance(bbValue.Price, Engine.CurrentPrice, MultiPricePerLevelForDistance));
                    return;
                }
                if (ValueType == ColumnValueType.Type)
                {
                    // The enum's numeric value is stored; onColumnGetValueText displays it with
                    // the BidAsk format.
                    SetCurrentValue((int)bbValue.Type);
                    return;
                }
                if (ValueType == ColumnValueType.StartTime)
                {
                    // Only the time of day is used and the date is dropped, so a start at 14:30
                    // gives the same number on any day.
                    SetCurrentValue(bbValue.StartTime.TimeOfDay.ToNumber());
                    return;
                }
                if (ValueType == ColumnValueType.EndTime)
                {
                    SetCurrentValue(bbValue.EndTime.TimeOfDay.ToNumber());
                    return;
                }
                if (ValueType == ColumnValueType.Duration)
                {
                    SetCurrentValue(bbValue.Duration.ToNumber());
                    return;
                }
                if (ValueType == ColumnValueType.IsClosed)
                {
                    // Emitted as a boolean and displayed with the YesNo format.
                    SetCurrentValue(bbValue.IsDone, false);
                    return;
                }
            }
            else
                Clear();
            #endregion
        }

        /// <summary>
        /// Invokes when value of SyroVex was changed.
        /// </summary>
        /// <param name="args">The data.</param>
        void OnSyroVexChangedHandler(SyroVexEventArgs args)
        {
            // The stored result is replaced before UpdateResult is called, so the column refreshes
            // from the new value.
            bbValue = (SyroVexValue)args.Value;
            UpdateResult();
        }

        /// <see cref="MarketAnalyzerColumnBase.onGetAlertPlaceholders"/>
        internal override List<Placeholder> onGetAlertPlaceholders(TraderCopAlertCondition alert)
        {
            var placeholders = base.onGetAlertPlaceholders(alert);
            // Without a detector result only the base placeholders are returned, so SyroVex
            // placeholders are missing from the message rather than filled with empty values.
            if (bbValue == null)
                return placeholders;

            // The date placeholder uses StartTime's date in the current culture's short date
            // format, while type and value are passed unformatted.
            placeholders.AddValues(Placeholders.SyroVexDate.Create(bbValue.StartTime.Date.ToShortDateString()),
                                   Placeholders.SyroVexType.Create(bbValue.Type),
                                   Placeholders.SyroVexValue.Create(bbValue.Value));
            return placeholders;
        }

        /// <see cref="MarketAnalyzerColumnBase.Text"/>
        protected override string onColumnGetValueText()
        {
            // Distance shares Value's formatting, and start, end and duration all share the Time
            // format; any value outside the enum shows "n/a".
            switch (ValueType)
            {
                case ColumnValueType.Price:
                    return FormatValue(FormatType.Price);
                case ColumnValueType.Value:
                case ColumnValueType.Distance:
                    return FormatValue(FormatType.Value);
                case ColumnValueType.Type:
                    return FormatValue(FormatType.BidAsk);
                case ColumnValueType.StartTime:
                case ColumnValueType.EndTime:
                case ColumnValueType.Duration:
                    return FormatValue(FormatType.Time);
                case ColumnValueType.IsClosed:
                    return FormatValue(FormatType.YesNo);
                default:
                    return "n/a";
            }
        }
        #endregion
    }
}
