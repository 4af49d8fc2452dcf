/*
 * Supplies an array of strings through GetAPIData.
 */
namespace EVDELIX.Core.License
{
    internal interface IAPIDataProvider
    {
        string[] GetAPIData();
    }
}
