/*
 * Tells a template dialog whether it loads or saves; LoadDialog is the default.
 */
namespace EVDELIX.Gui.CustomLevel
{
    internal enum TemplateDialogType
    {
        LoadDialog,
        SaveDialog
    }
}
