/*
 * Holds the DivDelta engine's settings: a trade placement mode, a trade filter and a list of
 * alerts. The filter and each alert are registered as child objects, and Free releases them before
 * the base parameters; defaults switch historical data to tick replay.
 */
using EVDELIX.Common;
using EVDELIX.Core;
using EVDELIX.Indicator.DivDelta.Classes;
using EVDELIX.Util.Extensions;

using System.Collections.Generic;
using System.Xml.Serialization;

namespace EVDELIX.Indicator.DivDelta.Core
{
    internal class DivDeltaParameters : EngineParametersBase<DivDeltaEngine>
    {
        private TradePlacementMode tradePlacementMode;
        private ValueFilter tradeFilter;
        private List<DivDeltaAlert> alerts = new List<DivDeltaAlert>();

        #region Properties
        #region 1.4 Trade Frequency
        public TradePlacementMode TradePlacementMode
        {
            get => tradePlacementMode;
            set
            {
                if (value == tradePlacementMode)
                    return;

                tradePlacementMode = value;

                #region OnPropertyChanged
                OnPropertyChanged(nameof(TradePlacementMode));
                #endregion
            }
        }
        #endregion

        #region 1.5 Filter
        public ValueFilter TradeFilter
        {
            get => tradeFilter;
            set
            {
                // Null is ignored, so the filter created in the constructor is never replaced by
                // nothing.
                if (value == null || value == tradeFilter)
                    return;

                ChangeChildValue(ref tradeFilter, value);
                OnPropertyChanged(nameof(TradeFilter));
            }
        }
        #endregion

        #region 1.4 Trade Filters
        public List<DivDeltaAlert> Alerts
        {
            get => alerts;
            set
            {
                if (value == alerts)
                    return;

                // Old alerts are unregistered and freed before the list is cleared, so replaced
                // alerts are released rather than left attached.
                alerts.ForEach(alert =>
                {
                    UnregisterChildObject(alert);
                    alert.Free();
                });
                alerts.Clear();

                // Items are copied into the existing list instead of keeping the caller's list, so
                // later changes to that list do not reach these parameters; null leaves the list
                // empty.
                if (value != null)
                    value.ForEach(alert =>
                    {
                        alerts.Add(alert);
                        RegisterChildObject(alert, nameof(Alerts));
                    });

                #region OnPropertyChanged
                OnPropertyChanged(nameof(Alerts));
                #endregion
            }
        }
        #endregion
        #endregion

        #region Lifecycle
        public DivDeltaParameters() : base(Common.Product.DivDelta) { TradeFilter = new ValueFilter(); }

        internal override void Free()
        {
            // Children are freed first, then the fields are cleared, and the base cleanup runs
            // last.
            tradeFilter.FreeObject();
            alerts.FreeCollection();
            tradeFilter = null;
            alerts = null;

            base.Free();
        }
        #endregion

        #region Methods
        #region EngineParametersBase
        protected override void onDefaultValues()
        {
            base.onDefaultValues();

            // Set after the base defaults so tick replay overrides whatever the base chose.
            HistoricalDataSource = HistoricalDataSource.TickReplay;
        }
        #endregion
        #endregion
    }
}
