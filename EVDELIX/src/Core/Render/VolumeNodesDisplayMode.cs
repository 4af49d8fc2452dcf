/*
 * Which volume nodes are shown: none, Lvn, Hvn, or both. None (0) is the default.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Core.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum VolumeNodesDisplayMode
    {
        [Data("None")]
        None,

        [Data("LVN")]
        Lvn,

        [Data("HVN")]
        Hvn,

        [Data("HVN & LVN")]
        HvnAndLvn
    }
}
