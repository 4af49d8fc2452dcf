using System;

using EVDELIX.Common;

namespace EVDELIX.Core.License.ResponseObjects
{
    /// <summary>
    /// Product returned in license 
    /// </summary>
    internal class EvdelixProduct
    {
        /// <summary>
        /// Stores product information in a structure
        /// </summary>
        /// <param name="code">Product code</param>
        /// <param name="name">Product name</param>
        /// <param name="version">Product version</param>
        /// <param name="requestedLicenseType">Requested license type</param>
        /// <param name="requestedDate">Requested expiration date</param>
        public EvdelixProduct(Product code = Product.None, string name = "", string version = "", LicenseType requestedLicenseType = LicenseType.Unknown, string requestedDate = "")
        {
            // Every argument is optional, so a bare new EvdelixProduct() yields Product.None,
            // LicenseType.Unknown and empty strings rather than nulls; callers can test those
            // defaults to spot an unfilled product.
            Code = code;

            Name = name;            
            Version = version;
            // Unlike Code, Name and Version, the requested license type and date keep public
            // setters, so they can still be changed after construction.
            RequestedLicenseType = requestedLicenseType;
            // The date is kept as the raw string and is not parsed or checked here.
            RequestedDate = requestedDate;
        }

        /// <summary>
        /// Product code
        /// </summary>
        public Product Code { get; private set; }

        /// <summary>
        /// Product name 
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Product version
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Type of the license requested by customer log-in
        /// </summary>
        public LicenseType RequestedLicenseType { get; set; }

        /// <summary>
        /// Expiration date of the license requested by customer log-in
        /// </summary>
        public string RequestedDate { get; set; }
    }
}
