/*
 * Chooses the unit of a volume profile's size: pixels, a count of bars, or a percent, each member
 * carrying a Data label.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Core.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum VolumeProfileSizeMode
    {
        [Data("Pixels")]
        Pixels,
        [Data("Bars #")]
        BarsCount,
        [Data("Percent")]
        Percent
    }
}
