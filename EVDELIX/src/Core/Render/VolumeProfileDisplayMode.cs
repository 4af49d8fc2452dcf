/*
 * Lists the ways a volume profile can be drawn, each with a Data label; None, as value 0, is the
 * default of an unset field.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Core.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum VolumeProfileDisplayMode
    {
        [Data("None")]
        None,
        [Data("Histogram")]
        Histogram,
        [Data("Hologram")]
        Hologram,
        [Data("Filled hologram")]
        FilledHologram,
        [Data("Bars")]
        Bars,
        [Data("Bars with edge")]
        BarsWithEdge
    }
}
