/*
 * Pairs a product code with a license type; outside code can read both values but only the
 * constructor sets them.
 */
namespace EVDELIX.Core.License.RequestObjects
{
	class ProductRequest
	{
		public string ProductCode
		{
			get;
			private set;
		}

		public LicenseType LicenseType
		{
			get;
			private set;
		}

		public ProductRequest(string productCode, LicenseType licenseType)
		{
            this.ProductCode = productCode;
            this.LicenseType = licenseType;
        }
	}
}
