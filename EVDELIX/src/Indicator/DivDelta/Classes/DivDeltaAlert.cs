/*
 * Defines a DivDelta alert condition that watches one data series chosen by the user, with Delta
 * as the default. The base alert class calls its overridden hooks: the value hook reads the chosen
 * series from the engine, while the text and placeholder hooks embed the series label. Copy and
 * auto-removal keep the series and the engine's alert list in step.
 */
using EVDELIX.Common;
using EVDELIX.Common.Condition;
using EVDELIX.Core;
using EVDELIX.Indicator.DivDelta.Core;
using EVDELIX.Util.Extensions;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace EVDELIX.Indicator.DivDelta.Classes
{
    [XmlType("DivDeltaAlert")]
    public class DivDeltaAlert : AlertConditionBase
    {
        #region Member Variables
        private DataSeriesType dataSeries;
        #endregion

        #region Properties
        /// <summary>
        /// Typed view of the base engine; the getter's cast throws InvalidCastException if the base
        /// holds an engine of another type.
        /// </summary>
        internal new DivDeltaEngine Engine
        {
            get => (DivDeltaEngine)base.Engine;
            set => base.Engine = value;
        }
        /// <summary>
        /// Falls back to an empty array, so callers get a non-null result even when the hook
        /// returns null.
        /// </summary>
        internal DataSeriesType[] SupportedDataSeriesTypes => onGetSupportedDataSeriesTypes() ?? new DataSeriesType[] { };
        #region Condition

        [TypeConverter("EVDELIX.Indicator.DivDelta.Classes.DivDeltaAlertDataSeriesTypeConverter")]
        [Display(GroupName = "(#) Condition", Name = "Data type", Order = 4)]
        [XmlElement(nameof(DataSeries))]
        public DataSeriesType DataSeries
        {
            get => dataSeries;
            set
            {
                // Equal values return early, so no change notifications fire for a no-op
                // assignment.
                if (value == dataSeries)
                    return;

                dataSeries = value;

                #region OnPropertyChanged
                OnPropertyChanged(nameof(DataSeries));
                OnPropertyChanged("CandleSize");
                #endregion
            }
        }
        #endregion
        #endregion

        #region Lifecycle
        public DivDeltaAlert() : base() { }

        public DivDeltaAlert(DivDeltaAlert other) : base(other) { }

        protected override void onSetDefaultValues()
        {
            base.onSetDefaultValues();

            // Runs after the base defaults so a fresh alert watches Delta.
            DataSeries = DataSeriesType.Delta;
        }
        #endregion

        #region Methods
        #region Strategy.Cloneable
        protected override bool onCopyFrom(object other)
        {
            // The series is copied only after the base copy succeeds; a false from the base is
            // passed on unchanged.
            if (!base.onCopyFrom(other))
                return false;

            var alert = other as DivDeltaAlert;
            DataSeries = alert.DataSeries;

            return true;
        }
        #endregion

        #region ICondition
        protected override DataSeriesType[] onGetSupportedDataSeriesTypes() => DivDeltaEngine.DivDeltaSupportedDataSeriesTypes;
        #endregion

        #region AlertConditionBase
        protected override string onGetConditionText() => string.Format("DivDelta: {0} {1}", DataSeries.GetLabel(), CurrentCondition.GetConditionText());

        protected override void onAutoRemoveAlert()
        {
            // Detaches the alert from the list owned by its engine's parameters.
            Engine.Parameters.Alerts.Remove(this);
        }

        internal override double onGetValue(IEngine engine, double? value = null)
        {
            // An explicit value wins; otherwise the chosen series is read, with the current price
            // used for None. Example: value 12.5 returns 12.5; null with Delta returns
            // engine.GetDsValue(Delta).
            var realValue = value ?? (DataSeries != DataSeriesType.None ? engine.GetDsValue(DataSeries) : engine.CurrentPrice);

            return realValue;
        }
        #endregion
        #endregion

        internal override System.Collections.Generic.List<Placeholder> onGetPlaceholders(IEngine engine, double? value = null, string text = null)
        {
            var placeholders = base.onGetPlaceholders(engine, value, text);
            // Adds the series label to the base placeholders so alert texts can name the series.
            placeholders.AddValues(EVDELIX.Common.Placeholders.DataSeries.Create(DataSeries.GetLabel()));

            return placeholders;
        }

        protected override string onGetConditionFullText()
        {
            return CurrentCondition.GetConditionFullText(DataSeries.GetLabel());
        }

        protected override bool onIsPropertyVisible(string property)
        {
            if (property == nameof(DataSeries))
            {
                // Hides the series choice when the engine supports no series types.
                return SupportedDataSeriesTypes != null && SupportedDataSeriesTypes.Length > 0;
            }

            return base.onIsPropertyVisible(property);
        }
    }
}
