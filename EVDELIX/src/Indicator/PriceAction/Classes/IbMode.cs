/*
 * Chooses the Ib mode: Custom, the default, or one of two other modes, each shown by its Data
 * label rather than its member name.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;
namespace EVDELIX.Indicator.PriceAction.Classes
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum IbMode
    {
        [Data("Custom")]
        Custom,
        [Data("Alex Miller")]
        LudvikTurek,
        [Data("Chris Baker")]
        RomanDvorak
    }
}
