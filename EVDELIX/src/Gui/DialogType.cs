/*
 * Picks the kind of message dialog: warning, error or information.
 */
namespace EVDELIX.Gui
{
    internal enum DialogType
    {
        Warning,
        Error,
        Information
    }
}
