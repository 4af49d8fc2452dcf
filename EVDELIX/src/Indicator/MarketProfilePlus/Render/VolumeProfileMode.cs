/*
 * Places the volume profile next to or under the Tpo profile, or turns it off; Disabled is last,
 * so value 0 is NextToTpoProfile.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum VolumeProfileMode
    {
        [Data("Next to TPO profile")]
        NextToTpoProfile,
        [Data("Under TPO profile")]
        UnderTpoProfile,
        [Data("Disabled")]
        Disabled
    }
}
