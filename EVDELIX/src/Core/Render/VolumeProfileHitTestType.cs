/*
 * Names what a hit test over a volume profile found; None is 0.
 */
namespace EVDELIX.Core.Render
{
    internal enum VolumeProfileHitTestType
    {
        None,
        ProfileArea,
        Button
    }
}
