/*
 * Anything that accepts ticks one at a time through Distribute.
 */
using EVDELIX.Common.Data;

namespace EVDELIX.Common.Profile
{
    internal interface IDistributable
    {
        void Distribute(Tick tick);
    }
}
