/*
 * Parses pipe-delimited license records into ProductLicense objects and projects them into a
 * DataTable for display. The constructor builds the table schema, sets a floor for
 * MaximumAllowedComputers, then parses. ParseResponseData fills the Licenses list and can raise
 * MaximumAllowedComputers. GetDataTable rebuilds the rows from that list on every call. A parse
 * failure is shown in an error dialog rather than thrown, so licenses added before the failing
 * record stay in the list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVDELIX.Common;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Core.License.ResponseObjects
{
    internal class ProductLicenses : IResponseObject, IDataTableProvider
    {
        public List<ProductLicense> Licenses { get; private set; }
        public int MaximumAllowedComputers { get; private set; }

        /// <summary>
        /// Rows are added by position in GetDataTable, so adding or reordering columns here
        /// requires the same change to the argument order there.
        /// </summary>
        private DataTable datatable;

        public ProductLicenses(List<string> responseData)
        {
            Licenses = new List<ProductLicense>();
            datatable = new DataTable();
            datatable.Columns.Add("Selected", typeof(bool));
            datatable.Columns.Add("License ID", typeof(string));
            datatable.Columns.Add("Product", typeof(EVDELIX.Common.Product));
            datatable.Columns.Add("Product ID", typeof(string));
            datatable.Columns.Add("Product Name", typeof(string));
            datatable.Columns.Add("Product Code", typeof(string));
            datatable.Columns.Add("License Name", typeof(string));
            datatable.Columns.Add("License Date", typeof(string));
            datatable.Columns.Add("Expire Date", typeof(string));
            datatable.Columns.Add("Days To Expire", typeof(string));
            datatable.Columns.Add("Allowed Count", typeof(int));
            datatable.Columns.Add("Expired", typeof(bool));
            datatable.Columns.Add("License Type", typeof(LicenseType));
            datatable.Columns.Add("Expire Warning", typeof(bool));
            datatable.Columns.Add("License Requested", typeof(bool));
            datatable.Columns.Add("Computers Assigned", typeof(string));
            datatable.Columns.Add("License State", typeof(string));
            datatable.Columns.Add("Sort Order", typeof(int));
            // Parsing only raises this value through Math.Max and never lowers it, even across
            // later calls to ParseResponseData.
            MaximumAllowedComputers = 2;
            ParseResponseData(responseData);
        }
        /// <summary>
        /// Converts a date time formatted as yyyy-MM-dd to a DateTime.
        /// </summary>
        /// <param name="dateTimeString"></param>
        /// <returns>The DateTime object if the string is not empty, else DateTime.MinValue.</returns>
        private DateTime DateTimeFromDBString(String dateTimeString)
        {
            Int32 year, month, day;
            if (String.IsNullOrEmpty(dateTimeString))
                return DateTime.MinValue;
            // The fixed offsets expect yyyy-MM-dd: characters 0-3 are the year, 5-6 the month and
            // 8-9 the day, with the separators skipped. A shorter string throws, and the parser's
            // catch handles it.
            year= Convert.ToInt32(dateTimeString.Substring(0, 4));
            month= Convert.ToInt32(dateTimeString.Substring(5, 2));
            day=Convert.ToInt32(dateTimeString.Substring(8, 2));

            return new DateTime(year,month,day);
        }
        public void ParseResponseData(List<String> responseData)
        {
            // Null or empty input returns before the Clear calls, so any previously parsed
            // licenses are kept.
            if (responseData == null)
                return;
            if (responseData.Count == 0)
                return;
            try
            {
                Licenses.Clear();
                datatable.Clear();
                foreach (string responseString in responseData)
                {
                    // Fields 0 to 13 are required and field 14 is optional. A record with fewer
                    // fields throws IndexOutOfRangeException, which ends parsing of all remaining
                    // records.
                    var infos = responseString.Split('|');
                    ProductLicense license = new ProductLicense(
                        Convert.ToInt32(infos[0]),
                        Convert.ToInt32(infos[1]),
                        infos[2],
                        infos[3],
                        infos[4]);
                    license.LicenseName = infos[5];
                    license.LicenseDate = DateTimeFromDBString(infos[6]);
                    // When the expire date is empty, ExpireDate keeps whatever ProductLicense
                    // sets. GetDataTable shows "Never" only when it equals DateTime.MinValue.
                    if (infos[7].Length > 0)
                    {
                        license.ExpireDate = DateTimeFromDBString(infos[7]);
                    }
                    if (infos[8].Length > 0)
                    {
                        license.DaysToExpire = Convert.ToInt32(infos[8]);
                    }
                    license.AllowedCount = Convert.ToInt32(infos[9]);
                    LicenseType lt = LicenseType.Unknown;
                    // An unparsable value falls back to Unknown. The out variable is reused for
                    // the requested type on the next line.
                    license.LicenseType = Enum.TryParse<LicenseType>(infos[10], out lt) ? lt : LicenseType.Unknown;
                    license.RequestedLicenseType = Enum.TryParse<LicenseType>(infos[11], out lt) ? lt : LicenseType.Unknown;
                    license.Assigned = Convert.ToInt32(infos[12]);
                    license.RequestedDate = infos[13];
                    // Only lifetime or unexpired licenses can raise the limit. For example, with
                    // the floor of 2, an active license allowing 5 gives 5, while an expired
                    // license allowing 10 is ignored.
                    if (license.LicenseType == LicenseType.LifeTime || license.DaysToExpire >= 0)
                    {
                        MaximumAllowedComputers = Math.Max(this.MaximumAllowedComputers, license.AllowedCount);
                    }
                    if (infos.Length >= 15)
                    {
                        // Only the exact text "Yes" sets the flag. When the field is absent, the
                        // property is left untouched.
                        license.CustomLevelsServices = (infos[14] == "Yes");
                    }
                    Licenses.Add(license);
                }
            }
            catch (Exception ex)
            {
                EVDELIX.Gui.Dialogs.ShowErrorDialog(ex.Message, "", true, false);
            }
        }
        public DataTable GetDataTable()
        {
            // The same DataTable instance is cleared and refilled, so any earlier reference to it
            // sees the new rows.
            this.datatable.Clear();
            foreach (ProductLicense license in this.Licenses)
            {
                bool isExpired;
                String expireDate;
                String daysToExpire;
                LicenseType licenseType;
                bool isExpireWait;
                bool isRequested;
                String licenseState;
                String computersAssigned;
                int expireWaitSortBy;
                EVDELIX.Common.Product resultProduct;

                // A negative day count marks the license expired. "Expired" then replaces the days
                // text even when the expire date is shown as "Never".
                isExpired = license.DaysToExpire < 0;
                expireDate = license.ExpireDate == DateTime.MinValue ? "Never" : license.ExpireDate.ToShortDateString();
                daysToExpire = license.ExpireDate == DateTime.MinValue ? "" : license.DaysToExpire.ToString();
                if (isExpired)
                {
                    daysToExpire = "Expired";
                }
                licenseType = LicenseType.Unknown;
                // A lifetime license never warns and an expired one always does. Otherwise the
                // warning starts at 5 days or fewer, so 5 warns and 6 does not.
                if (license.LicenseType == LicenseType.LifeTime)
                    isExpireWait = false;
                else if (isExpired)
                    isExpireWait = true;
                else
                    isExpireWait = license.DaysToExpire <= 5;
                isRequested = license.RequestedLicenseType != LicenseType.Unknown;

                licenseState = "";
                if (isRequested)
                {
                    licenseState = String.Concat(license.RequestedLicenseType.GetLabel(), " (", license.RequestedDate, ")");
                }
                computersAssigned = String.Concat(license.Assigned, " / ", license.AllowedCount);

                // Sort Order ranks rows: a pending request is 0, no assigned computers is 1,
                // assigned without custom levels is 2, and assigned with custom levels is 3.
                if (isRequested)
                {
                    expireWaitSortBy = 0;
                }
                else
                {
                    if (license.Assigned == 0)
                    {
                        expireWaitSortBy = 1;
                    }
                    else
                    {
                        if (license.CustomLevelsServices)
                        {
                            expireWaitSortBy = 3;
                        }
                        else
                        {
                            expireWaitSortBy = 2;
                        }
                    }
                }

                resultProduct = EVDELIX.Util.VariousUtil.GetProductByName(license.ProductCode);
                // For a product that is not licensed itself, the expire warning is cleared and the
                // request state is replaced. A non-empty LinkedToProducts text overrides the
                // single linked product's label.
                if (!resultProduct.IsLicensed())
                {
                    isExpireWait = false;
                    if (resultProduct.LinkedToProduct() != EVDELIX.Common.Product.None)
                    {
                        licenseState = String.Concat("Linked to ", resultProduct.LinkedToProduct().GetLabel());
                    }
                    else
                    {
                        licenseState = String.Empty;
                    }
                    if (resultProduct.LinkedToProducts() != String.Empty)
                    {
                        licenseState = String.Concat("Linked to ", resultProduct.LinkedToProducts());
                    }
                }

                // The arguments follow the column order from the constructor. Selected always
                // starts false, and custom-level licenses get a suffix on the product name.
                this.datatable.Rows.Add(
                    false, license.ID, resultProduct, license.ProductID,
                    (license.CustomLevelsServices ? String.Concat(license.ProductName, " + Custom Levels") : license.ProductName),
                    license.ProductCode, license.LicenseName, license.LicenseDate.ToShortDateString(), expireDate,
                    daysToExpire, license.AllowedCount, isExpired, licenseType, isExpireWait, isRequested,
                    computersAssigned, licenseState, expireWaitSortBy);
            }
            // The returned table holds one row per entry in Licenses, in list order.
            return this.datatable;
        }
    }
}
