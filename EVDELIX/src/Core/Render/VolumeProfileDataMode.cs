/*
 * Which figure a volume profile shows: nothing; total, bid or ask volume or count; or bid & ask
 * volume or count. Nothing is 0, and volume and count members alternate from TotalVolume (1) to
 * BidAskCount (8).
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Data;
using EVDELIX.Common.Profile;
using EVDELIX.Util;
using EVDELIX.Util.Converter;

namespace EVDELIX.Core.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum VolumeProfileDataMode
    {
        [Data("Nothing")]
        Nothing,

        [Data("Total volume")]
        TotalVolume,

        [Data("Total count")]
        TotalCount,

        [Data("Bid volume")]
        BidVolume,

        [Data("Bid count")]
        BidCount,

        [Data("Ask volume")]
        AskVolume,

        [Data("Ask count")]
        AskCount,

        [Data("Bid & ask volume")]
        BidAskVolume,

        [Data("Bid & ask count")]
        BidAskCount
    }
}
