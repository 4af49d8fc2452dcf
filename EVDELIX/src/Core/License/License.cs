/*
 * Holds one product license and derives its state from the license type and the days left,
 * recomputing that state whenever either of them changes. Licenses are read from and written as
 * pipe-separated text of product name, type and days. FromString splits the text and resolves the
 * product by its license name through FindProductByString. It then assigns the type and days
 * through their setters so the state follows them. Parsing stops early, with the Error flag set,
 * when the product name is unknown.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using EVDELIX.Common;

namespace EVDELIX.Core.License
{
    internal class License
    {
        private int daysToExpire = 0;
        /// <summary>
        /// Only Update writes this field, so callers change it by setting DaysToExpire or
        /// LicenseType.
        /// </summary>
        private LicenseState licenseState = LicenseState.Unknown;
        private LicenseType licenseType = LicenseType.Unknown;

        public string ProductCode { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public Product Product { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public bool Error { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public LicenseState LicenseState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return licenseState; }
        }

        public int DaysToExpire
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return daysToExpire; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Update runs only when the value actually changes, so assigning the same number
                // of days again leaves the state as it was.
                if (value != daysToExpire)
                {
                    daysToExpire = value;
                    Update();
                }
            }
        }

        public LicenseType LicenseType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return licenseType; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value != licenseType)
                {
                    licenseType = value;
                    Update();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public License()
        {
            daysToExpire = 0;
            licenseType = LicenseType.Unknown;
            licenseState = LicenseState.Unknown;
            ProductCode = "";
            Product = Product.None;
            Error = false;
            // With zero days and an Unknown type, Update lands in the ExpireSoon branch, because 0
            // is not below 0 but is at most 5, so a fresh license reports ExpireSoon rather than
            // Unknown.
            Update();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Update()
        {
            // Branches are checked in order: a LifeTime license is OK only at exactly 999 days and
            // otherwise falls through to Unknown; for any other type, -1 days gives Expired, 3
            // gives ExpireSoon, and 30 gives OK unless the type is Unknown.
            if (DaysToExpire == 999 && LicenseType == LicenseType.LifeTime)
            {
                licenseState = LicenseState.OK;
            }
            else if (DaysToExpire < 0 && LicenseType != LicenseType.LifeTime)
            {
                licenseState = LicenseState.Expired;
            }
            else if (DaysToExpire <= 5 && LicenseType != LicenseType.LifeTime)
            {
                licenseState = LicenseState.ExpireSoon;
            }
            else if (LicenseType != LicenseType.LifeTime && LicenseType != LicenseType.Unknown)
            {
                licenseState = LicenseState.OK;
            }
            else
            {
                licenseState = LicenseState.Unknown;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Produces the same name|type|days layout that FromString parses, with the type
            // written by its enum name.
            return Product.GetLicenseProductName() + "|" + LicenseType + "|" + DaysToExpire;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Product FindProductByString(object productName)
        {
            // Returns the first enum value whose license name equals the text, or None when
            // nothing matches; a non-string argument throws on the cast.
            foreach (Product product in Enum.GetValues(typeof(Product)))
            {
                if ((string)productName == product.GetLicenseProductName())
                {
                    return product;
                }
            }
            return Product.None;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static License FromString(object Data)
        {
            string[] fields = ((string)Data).Split(new char[] { '|' });

            // Any count other than three fields, such as an empty string or an extra separator,
            // yields null rather than a license.
            if (fields.Length != 3)
            {
                return null;
            }
            License license = new License();
            license.Product = FindProductByString(fields[0]);

            // An unknown product returns early with Error set, leaving type and days at their
            // defaults.
            if (license.Product == Product.None)
            {
                license.Error = true;
                if (Features.Instance.License.IsEnabled)
                {
                    Logger.Instance.DebugAndPrint("MarketProfit", string.Format("License Load ==> {0} is not a valid license type.", fields[0]), Features.FeatureDetail.License);
                }
                return license;
            }

            LicenseType licenseType;
            // An unparsable type is ignored and stays Unknown, so with more than 5 days the state
            // ends as Unknown.
            if (Enum.TryParse<LicenseType>(fields[1], out licenseType))
            {
                license.LicenseType = licenseType;
            }
            // Update reruns here with the parsed type already in place; a non-numeric field throws
            // FormatException instead of returning null.
            license.DaysToExpire = Convert.ToInt32(fields[2]);

            return license;
        }
    }
}
