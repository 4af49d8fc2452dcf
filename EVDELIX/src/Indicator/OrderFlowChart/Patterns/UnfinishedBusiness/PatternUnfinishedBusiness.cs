/*
 * Flags a bar as having unfinished business when its highest or lowest price row traded on both
 * bid and ask, and marks those rows with dots. Calculate stores per-side flags in instance fields,
 * and RenderPattern later draws from them, so it shows the result of the latest Calculate call.
 * The engine source's parameters supply the active state and the show-high/show-low switches. The
 * renderer's parameters supply mark size, brushes and visibility.
 */
using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Drawing;
using EVDELIX.Indicator.OrderFlowChart.Classes;
using EVDELIX.Indicator.OrderFlowChart.Render;
using NinjaTrader.NinjaScript.Indicators.Altezo;
using SharpDX.Direct2D1;

namespace EVDELIX.Indicator.OrderFlowChart.Patterns.UnfinishedBusiness
{
    class PatternUnfinishedBusiness : ObjectBase, IOrderFlowPattern
    {
        EVDELIX.Indicator.OrderFlowChart.Core.OrderFlowChartEngine engine;
        PatternUnfinishedBusinessParameters parameters;
        public static string PatternName { get { return "UnfinishedBusiness"; } }
        public bool IsActive => parameters.IsActive;
        public bool IsVisible => parameters.IsVisible;

        public PatternUnfinishedBusiness(object engine)
        {
            this.engine = (EVDELIX.Indicator.OrderFlowChart.Core.OrderFlowChartEngine)engine;
            parameters = ((EVDELIX_OrderFlowChart)((EVDELIX.Indicator.OrderFlowChart.Core.OrderFlowChartEngine)engine).Source.SourceObject).PatternUnfinishedBusinessParameters;
        }
        internal override void Free()
        {
            engine = null;
            parameters = null;

            base.Free();
        }

        /// <summary>
        /// These hold the result of the last Calculate. High/Low refer to the bar's highest and
        /// lowest rows, and Bid/Ask to a side whose volume is at least the other's.
        /// </summary>
        bool hasLowBid;
        bool hasLowAsk;
        bool hasHighBid;
        bool hasHighAsk;
        bool hasUnfinishedBusiness;

        public void Calculate(OrderFlowBar processedBar, OrderFlowRow processedRow)
        {
            // A null bar returns before the reset, so the flags from the previous call stay in
            // place.
            if (processedBar == null) { return; }

            // The reset comes before the IsActive check, so an inactive pattern leaves nothing to
            // draw.
            hasHighAsk = hasHighBid = hasLowAsk = hasLowBid = false;
            hasUnfinishedBusiness = false;

            if (IsActive == false)
            {
                return;
            }

            OrderFlowRow cRow;

            cRow = processedBar.Rows.HighestValue;

            if (cRow != null)
            {
                // A row with no volume on either side is left unflagged. When both sides traded,
                // the larger side is flagged and a tie flags both: bid 5 and ask 5 set hasHighBid
                // and hasHighAsk, while bid 7 and ask 3 set only hasHighBid.
                if ((cRow.BidVolume > 0) && (cRow.AskVolume > 0))
                {
                    hasHighBid = cRow.BidVolume >= cRow.AskVolume;
                    hasHighAsk = cRow.AskVolume >= cRow.BidVolume;
                }
            }

            cRow = processedBar.Rows.LowestValue;

            if (cRow != null)
            {
                if ((cRow.BidVolume > 0) && (cRow.AskVolume > 0))
                {
                    hasLowBid = cRow.BidVolume >= cRow.AskVolume;
                    hasLowAsk = cRow.AskVolume >= cRow.BidVolume;
                }
            }

            if ((hasLowAsk) || (hasLowBid) || (hasHighAsk) || (hasHighBid))
            {
                hasUnfinishedBusiness = true;
            }
        }

        public void RenderPattern(OrderFlowChartRenderer renderer, OrderFlowBar bar, Rectangle area)
        {
            if (renderer == null) { return; }
            if (bar == null) { return; }
            if (area == null) { return; }
            if (!area.IsValid) { return; }

            // This local shadows the field: size, brushes and visibility come from the renderer,
            // while ShowBusinessLow/High below read the field.
            var parameters = renderer.Parameters.PatternUnfinishedBusinessParameters;
            if (parameters == null) { return; }
            if (!IsActive) { return; }
            if (!parameters.IsVisible) { return; }
            if (!hasUnfinishedBusiness) { return; }

            float rh, defOffset, offset;
            // Each dot has radius MarkSize/2 and is centred half a mark in from the bar's side and
            // a full mark outside its edge. MarkSize 8 gives radius 4, centred 4 units in and 8
            // beyond the edge, so the dot spans 4 to 12 units away. Ask dots go on the right and
            // bid dots on the left.
            rh = parameters.MarkSize * 0.5f;
            offset = rh;
            defOffset = parameters.MarkSize;
            Ellipse cEllipse;

            if (this.parameters.ShowBusinessLow == true)
            {
                if (hasLowAsk)
                {
                    cEllipse = new Ellipse(new SharpDX.Vector2((area.RightF - offset), area.BottomF + defOffset), rh, rh);
                    renderer.Helper.FillEllipse(cEllipse, parameters.DxAskBusiness);
                }
                if (hasLowBid)
                {
                    cEllipse = new Ellipse(new SharpDX.Vector2((area.LeftF + offset), area.BottomF + defOffset), rh, rh);
                    renderer.Helper.FillEllipse(cEllipse, parameters.DxBidBusiness);
                }
            }

            if (this.parameters.ShowBusinessHigh == true)
            {
                if (hasHighAsk)
                {
                    cEllipse = new Ellipse(new SharpDX.Vector2((area.RightF - offset), area.TopF - defOffset), rh, rh);
                    renderer.Helper.FillEllipse(cEllipse, parameters.DxAskBusiness);
                }
                if (hasHighBid)
                {
                    cEllipse = new Ellipse(new SharpDX.Vector2((area.LeftF + offset), area.TopF - defOffset), rh, rh);
                    renderer.Helper.FillEllipse(cEllipse, parameters.DxBidBusiness);
                }
            }
        }
    }
}
