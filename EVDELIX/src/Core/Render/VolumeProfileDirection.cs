/*
 * The direction a volume profile is drawn in: left to right or right to left. LeftToRight (0) is
 * the default.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Core.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum VolumeProfileDirection
    {
        [Data("Left to right")]
        LeftToRight,

        [Data("Right to left")]
        RightToLeft,
    }
}
