/*
 * Shows one initial balance level as a market analyzer column, either as that level's price or as
 * its distance from the current price. Most settings write straight through to the shared
 * PriceActionParameters that the engine reads. The value type, multiplier, absolute flag and
 * fallback flag stay in the column itself. On engine registration the fibo level becomes a key,
 * and after each data pass UpdateResult runs. onSetCurrentValue picks an IB, reads the level at
 * that key, then sets the value or clears the column.
 */
#region Using Required Libraries

using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using EVDELIX.Common;
using EVDELIX.Core;
using EVDELIX.Core.MarketAnalyzer;
using EVDELIX.Core.Session;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Indicator.PriceAction.Core;
using EVDELIX.Indicator.PriceAction.Classes;
using EVDELIX.Util.Extensions;
using EVDELIX.Util;

#endregion

namespace NinjaTrader.NinjaScript.MarketAnalyzerColumns.Altezo
{
    public class TC_InitialBalance : MarketProfitPackMarketAnalyzerColumnBase
    {
        #region Fields

        /// <summary>
        /// Starts at 0, so assigning 0 to FiboLevel on a new column leaves Parameters.IbLevels
        /// unwritten, because the setter only writes on a change.
        /// </summary>
        private double fiboLevel = 0;
        /// <summary>
        /// Derived from FiboLevel only in onRegisterEngine and used to index ib.Ib, so a later
        /// FiboLevel change is not seen until the engine is registered again.
        /// </summary>
        private int fiboKey;
        private int multiPricePerLevel;
        private ColumnValueType valueType;

        private bool absoluteValue;
        private bool oldIbUntilNewIsDone;
        #endregion

        #region Parameters

        /// <summary>
        /// The cast holds because onCreateParameters returns a PriceActionParameters; that override
        /// and this getter must change together.
        /// </summary>
        internal PriceActionParameters Parameters
        {
            get => (PriceActionParameters)base.Parameters;
        }

        internal PriceActionEngine Engine
        {
            // Valid only because onCreateEngine returns a PriceActionEngine.
            get => (PriceActionEngine)base.Engine;
        }

        [Display(GroupName = "(1) Settings", Name = "Multi price per level", Order = 0)]
        [CustomCopy(true)]
        [Range(1,100000)]
        public int MultiPricePerLevelForDistance
        {
            get => multiPricePerLevel;
            set => multiPricePerLevel = value;
        }

        [Display(GroupName = "(1) Settings", Name = "Value type", Order = 1)]
        [CustomCopy(true)]
        [RefreshProperties(RefreshProperties.All)]
        public ColumnValueType ValueType
        {
            get => valueType;
            set => valueType = value;
        }

        [Display(GroupName = "(1) Settings", Name = "Session", Order = 2)]
        [ObjectProperty]
        [CustomCopy(true)]
        public SessionSettings Session
        {
            get => Parameters.Session;
            set => Parameters.Session = value;
        }

        [Display(GroupName = "(1) Settings", Name = "Absolute value", Order = 3)]
        [CustomCopy(true)]
        [DynamicProperty]
        public bool AbsoluteValue
        {
            get => absoluteValue;
            set => absoluteValue = value;
        }

        [Display(GroupName = "(1) Settings", Name = "Fibo level (%)", Order = 4)]
        [CustomCopy(true)]
        public double FiboLevel
        {
            get => fiboLevel;
            set
            {
                if (fiboLevel != value)
                {
                    fiboLevel = value;
                    // The engine receives the level as text, so a level of 50 is stored as "50".
                    Parameters.IbLevels = fiboLevel.ToString();
                }
            }
        }

        [Display(GroupName = "(1) Settings", Name = "Custom start time", Order = 5)]
        [RefreshProperties(RefreshProperties.All)]
        [ObjectProperty]
        [CustomCopy(true)]
        public bool IbCustomStartTime
        {
            get => Parameters.IbCustomStartTime;
            set => Parameters.IbCustomStartTime = value;
        }

        [Display(GroupName = "(1) Settings", Name = "Start time", Order = 6)]
        [XmlIgnore()]
        [DynamicProperty]
        [ObjectProperty]
        [CustomCopy(true)]
        public TimeSpan IbStartTime
        {
            get => Parameters.IbStartTime;
            // Keeps only hours and minutes, so 09:30:45 is stored as 09:30:00.
            set => Parameters.IbStartTime = new TimeSpan(value.Hours, value.Minutes, 0);
        }

        /// <summary>
        /// TimeSpan is kept out of XML, so this string carries the start time instead; its setter
        /// parses the text as-is, without dropping seconds.
        /// </summary>
        [Browsable(false)]
        [XmlElement("IbStartTime")]
        public string IbStartTime_Xml
        {
            get => Parameters.IbStartTime.ToString();
            set => Parameters.IbStartTime = TimeSpan.Parse(value);
        }

        [Display(GroupName = "(1) Settings", Name = "End day", Order = 7)]
        [ObjectProperty]
        [CustomCopy(true)]
        public int IbEndDay
        {
            get => Parameters.IbEndDay;
            // Clamps to at least one day, so 0 or -3 becomes 1.
            set => Parameters.IbEndDay = Math.Max(1, value);
        }

        [Display(GroupName = "(1) Settings", Name = "End time", Order = 8)]
        [XmlIgnore()]
        [ObjectProperty]
        [CustomCopy(true)]
        public TimeSpan IbEndTime
        {
            get => Parameters.IbEndTime;
            // Same truncation as the start time: seconds and milliseconds are dropped.
            set => Parameters.IbEndTime = new TimeSpan(value.Hours, value.Minutes, 0);
        }

        [Browsable(false)]
        [XmlElement("IbEndTime")]
        public string IbEndTime_Xml
        {
            get => Parameters.IbEndTime.ToString();
            set => Parameters.IbEndTime = TimeSpan.Parse(value);
        }

        [Display(GroupName = "(1) Settings", Name = "Calculate from first bar", Order = 9)]
        [ObjectProperty]
        [CustomCopy(true)]
        public bool IbCalculateFromFirstBar
        {
            get => Parameters.IbCalculateFromFirstBar;
            set => Parameters.IbCalculateFromFirstBar = value;
        }

        [Display(GroupName = "(1) Settings", Name = "Old IB until new is done", Order = 10)]
        [CustomCopy(true)]
        public bool OldIbUntilNewIsDone {
            get
            {
                return oldIbUntilNewIsDone;
            }
            set
            {
                oldIbUntilNewIsDone = value;
            }
        }

        /// <summary>
        /// Hides the base static members, so this column reports its own license product and label.
        /// </summary>
        public static new Product LicenseProductCode => Product.TraderCop;
        public static new string LicenseProductName => LicenseProductCode.GetLabel();

        #endregion

        #region Engine

        internal override IEngineParameters onCreateParameters()
        {
            return new PriceActionParameters()
            {
                // Levels and day-session times are taken only in custom mode.
                IbMode = IbMode.Custom,
                HistoricalDataSource = HistoricalDataSource.IndicatorBars,
                CalculateVolumeProfile = false,
                CalculateGap = false,
                CalculatePivot = false,
                CalculateIb = true,
                IbStartTime = new TimeSpan(0, 0, 0),
                IbEndTime = new TimeSpan(08, 00, 0)
            };
        }

        internal override IEngine onCreateEngine()
        {
            // Gets the same Parameters object, so later property writes reach the engine.
            return new PriceActionEngine(Source, Parameters, new[] { Product.TraderCop });
        }

        protected override void onSetDefaultValues()
        {
            base.onSetDefaultValues();

            ValueType = ColumnValueType.Distance;
            AbsoluteValue = false;
            MultiPricePerLevelForDistance = 1;
            defaultValue = UNSET_VALUE;
            this.IsTickReplay = false;
            this.IsDataSeriesRequired = true;
            OldIbUntilNewIsDone = true;
            // Marks the value as not yet calculated; onSetCurrentValue sets calculated from the
            // chosen IB.
            defaultCalculated = false;
        }

        protected override void onRegisterEngine()
        {
            base.onRegisterEngine();

            // Turns the percentage into the key that onSetCurrentValue uses to read ib.Ib.
            fiboKey = FiboIbUtil.GetKey(FiboLevel);
        }

        protected override void onAfterDataProcessing()
        {
            base.onAfterDataProcessing();

            UpdateResult();
        }

        protected override void onSetCurrentValue()
        {
            InitialBalance ib = (InitialBalance)Engine.ActiveIb;

            double from;
            int distance;

            // Fallback: when enabled and at least two IBs exist, an active IB that is null or not
            // Done is replaced by the previous one. For example, with three IBs and an unfinished
            // active one, Ibs[1] is used.
            if (OldIbUntilNewIsDone && Engine.Ibs.Count > 1)
            {
                if (ib == null || ib.Done == false)
                {
                    ib = Engine.Ibs[Engine.Ibs.Count - 2];
                }
            }

            // If no IB is ready, the column is cleared so it shows no stale value.
            calculated = ib != null && ib.Calculated;

            if (calculated)
            {
                from = ib.Ib[fiboKey];
            }
            else
            {
                Clear();
                return;
            }

            switch (ValueType)
            {
                case ColumnValueType.Distance:
                    // The multiplier is passed to Distance so that several price steps count as
                    // one level.
                    distance = Engine.InstrumentPrice.Distance(from, Engine.CurrentPrice, MultiPricePerLevelForDistance);

                    // With AbsoluteValue on, only the sign is dropped, so a distance of -4 shows
                    // as 4.
                    SetCurrentValue(AbsoluteValue ? Math.Abs(distance) : distance);
                    break;
                case ColumnValueType.Price:
                    // Price mode shows the level itself, with no distance or multiplier applied.
                    SetCurrentValue(from);
                    break;
            }
        }

        protected override string onColumnGetValueText()
        {
            switch (ValueType)
            {
                case ColumnValueType.Price:
                    return FormatValue(FormatType.Price);
                case ColumnValueType.Distance:
                    // Distance is an integer count, so it is formatted as a plain value rather
                    // than a price.
                    return FormatValue(FormatType.Value);
            }

            // Reached only for a value type not handled above.
            return "-";
        }

        protected override bool onIsPropertyVisible(string property)
        {
            // The multiplier only matters for the distance value.
            if (property == nameof(MultiPricePerLevelForDistance))
            {
                // RefreshProperties on ValueType makes the grid ask again, so this field appears
                // only in distance mode.
                return ValueType == ColumnValueType.Distance;
            }

            // Start time is shown only when custom start time is on, which also refreshes the
            // grid.
            if (property == nameof(IbStartTime))
                return IbCustomStartTime;

            return base.onIsPropertyVisible(property);
        }
        #endregion

        #region Enums

        /// <summary>
        /// The Data labels give the text shown for each choice through the named converter.
        /// </summary>
        [TypeConverter("EVDELIX.Util.Converter.EnumDataConverter")]
        public enum ColumnValueType
        {
            [Data("Price")]
            Price,
            [Data("Distance")]
            Distance
        }
        #endregion
    }
}
