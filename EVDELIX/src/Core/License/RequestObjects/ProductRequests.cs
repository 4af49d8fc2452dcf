/*
 * Collects product requests and turns them into the string array that the API layer reads through
 * IAPIDataProvider, with one entry per request in insertion order.
 */
using System.Collections.Generic;

namespace EVDELIX.Core.License.RequestObjects
{
    class ProductRequests : IAPIDataProvider
    {
        public ProductRequests()
        {
            requests = new List<ProductRequest>();
        }

        public void Add(ProductRequest request)
        {
            if (requests == null)
                return;

            requests.Add(request);
        }

        public string[] GetAPIData()
        {
            List<string> products = null;

            if (requests != null)
            {
                products = new List<string>();

                foreach (var request in requests)
                {
                    // A request with code "ABC" gives "ABC|" followed by the license type's
                    // ToString text. A null code adds nothing before the bar.
                    products.Add(request.ProductCode + "|"+ request.LicenseType.ToString());
                }
            }

            return products.ToArray();
        }

        private List<ProductRequest> requests;
    }
}
