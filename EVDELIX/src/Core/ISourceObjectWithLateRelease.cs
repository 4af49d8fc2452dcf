/*
 * Performs a late release of resources, given a string that names the release source.
 */
namespace EVDELIX.Core
{
    internal interface ISourceObjectWithLateRelease
    {
        void PerformResourcesLateRelease(string releaseSource);
    }
}
