/*
 * License enumerations: online or offline mode, the state of a license check, license type groups,
 * and license durations.
 */
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util;

namespace EVDELIX.Core.License
{
    internal enum LicenseMode
    {
        OnLine,
        OffLine,
    }

    internal enum LicenseState
    {
        OK,
        Expired,
        ExpireSoon,
        Invalid,
        Unknown,
        NotFound,
    }

    /// <summary>
    /// Default is 0 and Subscription is 1 &lt;&lt; 0, which is 1.
    /// </summary>
    internal enum LicenseTypes
    {
        Default = 0,
        Subscription = 1 << 0,
    }

    internal enum LicenseType
    {
        /// <summary>
        /// Explicit values 0 to 6 keep each duration's number fixed even if members are reordered.
        /// </summary>
        [Data("- none -")]
        Unknown = 0,

        [Data("14 days trial")]
        Trial14 = 1,

        [Data("1 month")]
        Month1 = 2,

        [Data("3 months")]
        Months3 = 3,

        [Data("1 year")]
        Year1 = 4,

        [Data("Lifetime")]
        LifeTime = 5,

        [Data("Subscription")]
        Subscr = 6,
    }
}
