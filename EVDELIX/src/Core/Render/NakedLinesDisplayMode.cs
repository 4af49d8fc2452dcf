/*
 * How naked lines are shown: not at all, up to the profile end, until traded, or endlessly. None
 * (0) is the default.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Data;
using EVDELIX.Util.Converter;

namespace EVDELIX.Core.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum NakedLinesDisplayMode
    {
        [Data("None")]
        None,

        [Data("Profile end")]
        ProfileEnd,

        [Data("Until traded")]
        UntilTraded,

        [Data("Endless")]
        Endless,
    }
}
