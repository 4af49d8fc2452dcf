/*
 * Declares an element that can be told to refresh itself through Refresh.
 */
namespace EVDELIX.Drawing
{
    internal interface IRenderElement
    {
        void Refresh();
    }
}
