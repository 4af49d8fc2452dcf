using System.Collections.Generic;

namespace EVDELIX.Core
{
    /// <summary>
    /// An engine that keeps one profile per bar, indexed by bar index.
    /// </summary>
    internal interface IEngineWithBarProfiles<TProfile> : IEngine
    {
        List<TProfile> BarProfiles { get; }
    }
}
