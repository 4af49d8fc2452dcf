/*
 * Describes one product's license as a plain data record. The product identity (ID, product ID,
 * name, code and version) can be set only through the constructor, while the license details stay
 * writable so they can be filled in afterwards.
 */
using System;


namespace EVDELIX.Core.License.ResponseObjects
{
    internal class ProductLicense
    {
        public int ID { get; private set; }
        public int ProductID { get; private set; }
        public string ProductName { get; private set; }
        public string ProductCode { get; private set; }
        public string ProductVersion { get; private set; }
        public string LicenseName { get; set; }
        public LicenseType LicenseType { get; set; }
        public DateTime LicenseDate { get; set; }
        public DateTime ExpireDate { get; set; }
        public int DaysToExpire { get; set; }
        public int AllowedCount { get; set; }
        public LicenseType RequestedLicenseType { get; set; }
        public int Assigned { get; set; }
        public string RequestedDate { get; set; }
        public bool CustomLevelsServices { get; set; }
        /// <summary>
        /// Fields not given default to placeholders: zero for numbers, empty strings rather than
        /// null, DateTime.MinValue for dates and LicenseType.Unknown for both type fields.
        /// </summary>
        public ProductLicense(int id = 0, int productId = 0, string productName = "", string productCode = "", string productVersion = "")
        {
            ID = id;
            ProductID = productId;
            ProductName = productName;
            ProductCode = productCode;
            ProductVersion = productVersion;
            LicenseType = LicenseType.Unknown;
            LicenseDate = DateTime.MinValue;
            LicenseName = "";
            ExpireDate = DateTime.MinValue;
            DaysToExpire = 0;
            AllowedCount = 0;
            RequestedLicenseType = LicenseType.Unknown;
            Assigned = 0;
            RequestedDate = "";
            CustomLevelsServices = false;
        }
    }
}
