/*
 * Bar classification, the bar values that can be read, and a choice of bid or ask side.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Core;
using EVDELIX.Core.Render;
using EVDELIX.Util.Converter;

namespace EVDELIX.Common.Data
{
    internal enum BarType
    {
        Unknown = 0,
        Long,
        Short,
        Doji
    }

    internal enum BarValueType
    {
        Open,
        Close,
        Low,
        High,
        Volume,
        Bid,
        Ask,
    }

    [TypeConverter(typeof(EnumDataConverter))]
    public enum BidAsk
    {
        /// <summary>
        /// None is -1, so a zero-initialized BidAsk reads as Bid rather than None.
        /// </summary>
        [Data("None")]
        None = -1,

        [Data("Bid")]
        Bid,

        [Data("Ask")]
        Ask,
    }
}
