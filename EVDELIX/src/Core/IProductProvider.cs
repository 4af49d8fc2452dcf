/*
 * Exposes a Product code together with a product name and a version string.
 */
using EVDELIX.Common;

namespace EVDELIX.Core
{
    internal interface IProductProvider
    {
        Product ProductCode { get; }

        string ProductName { get; }
        string ProductVersion { get; }
    }
}
