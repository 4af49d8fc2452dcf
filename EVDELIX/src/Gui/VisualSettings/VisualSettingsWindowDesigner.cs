/*
 * Declares a static class in this namespace with no members.
 */
using System.Windows;
using System.Windows.Controls;
using EVDELIX.Util;

namespace EVDELIX.Gui.VisualSettings
{
    static class VisualSettingsWindowDesigner
    {
    }
}
