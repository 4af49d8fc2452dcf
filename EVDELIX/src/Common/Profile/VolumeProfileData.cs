/*
 * Which volume components a profile holds, and the special status a profile row can carry.
 */
using System;
using EVDELIX.Common.Data;
using EVDELIX.Core;
using EVDELIX.Core.Render;

namespace EVDELIX.Common.Profile
{
    [Flags]
    internal enum VolumeProfileDataType
    {
        None = 0,
        Total = 1,
        Ask = 1 << 4,
        Bid = 1 << 8,

        /// <summary>
        /// All combines the three flags: 1 | 16 | 256 = 273.
        /// </summary>
        All = Total | Ask | Bid,
    }

    internal enum VolumeProfileRowSpecialStatus
    {
        None,

        InsideVa2,
        InsideVa1,

        Mean,

        Va2High,
        Va2Low,

        Va1High,
        Va1Low,

        VaMean,

        Poc
    }
}
