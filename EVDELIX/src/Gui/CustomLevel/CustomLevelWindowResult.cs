/*
 * Reports how a custom level window closed; Unknown, value 0, is the default.
 */
namespace EVDELIX.Gui.CustomLevel
{
    internal enum CustomLevelWindowResult
    {
        Unknown,
        Ok,
        Abort,
        Remove,
        ConvertSyroVexToChart
    }
}
