/*
 * Marks the special editor kind a visual setting needs; NoExtension, value 0, is the default.
 */
namespace EVDELIX.Gui.VisualSettings
{
    internal enum VisualSettingsExtendedType
    {
        NoExtension,
        Filename,
        Email,
        HotKey,
        ColorScheme,
        Font,
        Time
    }
}
