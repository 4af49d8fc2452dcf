/*
 * Keeps the linked licenses from a license response as ProductLicense objects and shows them as a
 * table. The constructor defines four columns and then parses the response. ParseResponseData
 * fills only Licenses. GetDataTable rebuilds the rows from Licenses on every call, so the table
 * matches the list at the moment it is requested.
 */
namespace EVDELIX.Core.License.ResponseObjects
{
    #region Using declarations
    using System;
    using System.Collections.Generic;
    using System.Data;
    using EVDELIX.Gui;
    #endregion

    internal class LinkedLicenses : IResponseObject, IDataTableProvider
    {
        #region Fields
        private DataTable datatable;
        #endregion

        #region Properties
        public List<ProductLicense> Licenses
        {
            get;
            private set;
        }
        #endregion

        #region Methods
        public LinkedLicenses(List<String> responseData = null) : base()
        {
            this.Licenses = new List<ProductLicense>();
            this.datatable = new DataTable();
            // The column order must match the value order in the Rows.Add call in GetDataTable:
            // ID, product, code, customizable flag.
            this.datatable.Columns.Add(global::Resources.LicenseResponseLinkedLicensesIDColumn, typeof(Int32));
            this.datatable.Columns.Add(global::Resources.LicenseResponseLinkedLicensesProductColumn, typeof(String));
            this.datatable.Columns.Add(global::Resources.LicenseResponseLinkedLicensesCodeColumn, typeof(String));
            this.datatable.Columns.Add(global::Resources.LicenseResponseLinkedLicensesCustomizableColumn, typeof(Int32));
            this.ParseResponseData(responseData);
        }

        public void ParseResponseData(List<String> responseData)
        {
            // Data arrives as: [[1|Name of licensed product 1|code]][[n|Name of licensed product n|code]]
            if (responseData == null) return;
            if (responseData.Count == 0) return;

            try
            {
                this.Licenses.Clear();
                this.datatable.Clear();
                foreach (String linkedLicense in responseData)
                {
                    String[] licenseSplit = linkedLicense.Split('|');
                    // Field 0 must parse as an integer, and fields 1 and 2 must exist. Otherwise
                    // the catch shows a dialog, and the remaining entries are skipped.
                    ProductLicense newLicense = new ProductLicense(Convert.ToInt32(licenseSplit[0]), 0, licenseSplit[1], licenseSplit[2], "");
                    if (licenseSplit.Length >= 4)
                    {
                        // An optional fourth field equal to "1" marks the license as offering
                        // custom levels services. Any other value in that field sets the property
                        // to false.
                        newLicense.CustomLevelsServices = (licenseSplit[3] == "1" ? true : false);
                    }
                    // Add to the collection
                    this.Licenses.Add(newLicense);
                }
            }
            catch (Exception e)
            {
                Dialogs.ShowErrorDialog(e.Message, "", true, false);
            }
        }

        public void Clear()
        {
            if (Licenses == null) return;
            Licenses.Clear();
        }

        public DataTable GetDataTable()
        {
            if(datatable != null) datatable.Clear();
            foreach (ProductLicense item in Licenses) {
                // A license with custom levels services gets an asterisk after its name and a 1 in
                // the last column. For example, "5|Alpha|AB12|1" becomes the row 5, "Alpha*",
                // "AB12", 1.
                datatable.Rows.Add(item.ID, ((item.CustomLevelsServices == true) ? item.ProductName + "*" : item.ProductName), item.ProductCode, ((item.CustomLevelsServices == true) ? 1 : 0));
            }
            return datatable;
        }
        #endregion
    }
}
