/*
 * Declares an empty public static class with no members to use.
 */
namespace EVDELIX.Gui
{
    public static class EvdelixMessageWindowDesigner
    {
    }
}
