/*
 * Exposes a single Refresh method.
 */
namespace EVDELIX.Core.Render
{
    internal interface IRenderable
    {
        void Refresh();
    }
}
