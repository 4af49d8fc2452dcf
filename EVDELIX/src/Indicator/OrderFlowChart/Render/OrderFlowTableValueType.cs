/*
 * Lists the values an order flow table row can show: asks, bids, delta and its extremes, momentum,
 * cumulative figures and volume, each with a Data label.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.OrderFlowChart.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum OrderFlowTableValueType
    {
        [Data("Asks")]
        Asks,
        [Data("Bids")]
        Bids,
        [Data("Delta")]
        Delta,
        [Data("Max delta")]
        MaxDelta,
        [Data("Min delta")]
        MinDelta,
        [Data("Ask momentum")]
        AskMomentum,
        [Data("Bid momentum")]
        BidMomentum,
        [Data("Cumulative delta")]
        CumulativeDelta,
        /// <summary>
        /// Cumulative delta divided by session volume, as its label reads.
        /// </summary>
        [Data("Cum. delta/Sess. volume")]
        CumulativeDeltaSessionVolumeRatio,
        [Data("Volume")]
        Volume,
        [Data("Session volume")]
        SessionVolume
    }
}
