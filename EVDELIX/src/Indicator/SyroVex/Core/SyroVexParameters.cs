/*
 * Sets up the SyroVex engine to work only on live market-depth data. It reports that it does not
 * support historical data and skips the checks for period types and sessions. When defaults are
 * applied, it turns historical processing off.
 */
using EVDELIX.Common;
using EVDELIX.Core;

namespace EVDELIX.Indicator.SyroVex.Core {
    class SyroVexParameters : EngineParametersBase<SyroVexEngine> {
        public override bool SupportsHistoricalData
        {
            get
            {
                return false;
            }
        }

        public override bool SupportsMarketDepthData
        {
            get
            {
                return true;
            }
        }

        public SyroVexParameters()
            : base(Product.SyroVex)
        { }

        public override bool CheckForSupportedPeriodTypes
        {
            get
            {
                return false;
            }
        }

        public override bool CheckForSessions
        {
            get
            {
                return false;
            }
        }

        protected override void onDefaultValues()
        {
            while (true)
            {
                // The base defaults run first, so the two assignments after this call override
                // whatever the base sets for these properties.
                base.onDefaultValues();
                ProcessHistoricalData = false;
                HistoricalDataSource = HistoricalDataSource.IndicatorBars;
                break;
            }
        }
    }
}
