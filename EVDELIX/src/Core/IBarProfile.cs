/*
 * A per-bar profile that takes ticks and can be cleared, plus a provider that exposes a list of
 * such profiles.
 */
using System.Collections.Generic;
using EVDELIX.Common.Profile;

namespace EVDELIX.Core
{
    internal interface IBarProfile : IDistributable
    {
        void Clear();
    }

    internal interface IBarProfilesProvider<TProfile> where TProfile : class, IBarProfile
    {
        List<TProfile> BarProfiles { get; }
    }
}
