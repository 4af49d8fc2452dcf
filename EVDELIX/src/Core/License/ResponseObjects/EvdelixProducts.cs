/*
 * Keeps a sorted set of licensable products, keyed by license product name, and fills in each
 * one's requested license type and date from pipe-separated response lines. It can also turn the
 * set into a DataTable for display. GetEvdelixIndicators builds the set from the licensed Product
 * enum values. ParseResponseData only updates products that are already present, so products must
 * be added first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using EVDELIX.Common;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Core.License.ResponseObjects
{
    internal class EvdelixProducts : IResponseObject, IDataTableProvider
    {
        /// <summary>
        /// One table instance is reused: each GetDataTable call clears it, so an earlier returned
        /// table loses its rows.
        /// </summary>
        private readonly DataTable datatable;

        public SortedDictionary<string, EvdelixProduct> Products { get; private set; }
        public int Count { get { return Products.Count; } }

        public EvdelixProducts()
        {
            this.Products = new SortedDictionary<string, EvdelixProduct>();
            this.datatable = new DataTable();
            this.datatable.Columns.Add("ValueObject", typeof (bool));
            this.datatable.Columns.Add("Code", typeof (EVDELIX.Common.Product));
            this.datatable.Columns.Add("Name", typeof (string));
            this.datatable.Columns.Add("Version", typeof (string));
            this.datatable.Columns.Add("License", typeof (LicenseType));
            this.datatable.Columns.Add("RequestLicense", typeof (bool));
            this.datatable.Columns.Add("LicenseString", typeof (string));
            this.datatable.Columns.Add("RequestedDate", typeof (bool));
        }

        public void Add(Product productCode, string productName, string productVersion = "", LicenseType requestedLicenseType = LicenseType.Unknown, string requestedDate = "")
        {
            var item = new EvdelixProduct(productCode, productName, productVersion, requestedLicenseType, requestedDate);
            // The key comes from GetLicenseProductName, so adding a second code that maps to an
            // existing name makes SortedDictionary.Add throw ArgumentException.
            this.Products.Add(productCode.GetLicenseProductName(), item);
        }

        public void Add(EvdelixProduct product)
        {
            if (product == null) 
                return;

            // Stores a new EvdelixProduct built from the given one's fields, not the passed
            // instance itself.
            Add(product.Code, product.Name, product.Version, product.RequestedLicenseType, product.RequestedDate);
        }

        public void Clear()
        {
            this.Products.Clear();
        }

        public void ParseResponseData(List<string> responseData)
        {
            if(responseData == null)
                return;

            foreach (var dataString in responseData)
            {
                var data = dataString.Split('|');
                // Each line must have exactly three fields, key|type|date; "a|b" or "a|b|c|d" are
                // skipped.
                if (data.Length != 3)
                    continue;

                EvdelixProduct product;
                // Keys not already added are ignored; parsing never creates products.
                if (!this.Products.TryGetValue(data[0], out product))
                    continue;

                var license = LicenseType.Unknown;
                // A type that fails to parse resets the product to Unknown, overwriting any
                // earlier value, while the date is still taken.
                product.RequestedLicenseType = Enum.TryParse(data[1], out license) ? license : LicenseType.Unknown;
                product.RequestedDate = data[2];
            }
        }

        public DataTable GetDataTable()
        {
            this.datatable.Clear();

            foreach (var server in this.Products)
            {
                var licenseSelected = server.Value.RequestedLicenseType != LicenseType.Unknown;
                var licenseString = "";
                // With label L and date D the string is "L (D)"; an Unknown license gives an empty
                // string.
                licenseString = licenseSelected ? server.Value.RequestedLicenseType.GetLabel() + " (" + server.Value.RequestedDate + ")" : "";

                // Values follow the constructor's column order. The Version column receives the
                // dictionary key, and License is always Unknown. A code starting with "A_" adds
                // "*" to the name and puts true in the RequestedDate column.
                this.datatable.Rows.Add(false, server.Value.Code, 
                    (server.Value.Code.ToString().StartsWith("A_")) ? server.Value.Name + "*" : server.Value.Name,
                    server.Key, LicenseType.Unknown, licenseSelected, licenseString, server.Value.Code.ToString().StartsWith("A_"));
            }

            return this.datatable;
        }

        /// <summary>
        /// Returns an empty array for a null assembly or an empty namespace; the ordinal match
        /// excludes nested namespaces.
        /// </summary>
        private static Type[] GetTypesInNamespace(Assembly assembly, string nameSpace)
        {
            if (assembly == null)
                return new Type[0];

            if (String.IsNullOrEmpty(nameSpace))
                return new Type[0];

            return
                assembly.GetTypes()
                    .Where(t => String.Equals(t.Namespace, nameSpace, StringComparison.Ordinal))
                    .ToArray();
        }

        public static EvdelixProducts GetEvdelixIndicators()
        {
            var evdelixIndicators = new EvdelixProducts();
            foreach (EVDELIX.Common.Product enumValue in Enum.GetValues(typeof(EVDELIX.Common.Product)))
            {
                // Each licensed value is added with an empty version, Unknown license and empty
                // date.
                if (!enumValue.IsLicensed())
                    continue;

                evdelixIndicators.Add(enumValue, enumValue.GetLabel());
            }

            return evdelixIndicators;
        }
    }
}
