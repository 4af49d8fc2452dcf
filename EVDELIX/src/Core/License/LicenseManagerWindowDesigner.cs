/*
 * Declares an empty internal static class with no members.
 */
namespace EVDELIX.Core.License
{
    internal static class LicenseManagerWindowDesigner
    {
    }
}
