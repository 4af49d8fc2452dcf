/*
 * Reads attributes attached to individual Product enum members through reflection, finding each
 * member's FieldInfo by the name ToString returns, so licensing and linking data live on the enum
 * itself.
 */
using EVDELIX.Common.ComponentModel;
using System.Reflection;

namespace EVDELIX.Common
{
    internal static class ProductExtensions
    {
        public static bool IsLicensed(this Product productValue)
        {
            // ToString gives a member name only for a single defined value; other values have no
            // matching field, and GetField then returns null.
            return productValue.GetType().GetField(productValue.ToString()).IsDefined(typeof(LicensedAttribute));
        }
        public static LicenseTypesAttribute GetLicenseTypes(this Product productValue)
        {
            var enumInfo = productValue.GetType().GetField(productValue.ToString());
            var licenseTypesAtt = (LicenseTypesAttribute[])enumInfo.GetCustomAttributes(typeof(LicenseTypesAttribute), false);
            // Only the first attribute is used; null when the member carries none.
            if (licenseTypesAtt.Length > 0)
                return licenseTypesAtt[0];
            return null;
        }
        public static Product LinkedToProduct(this Product productValue)
        {
            var enumInfo = productValue.GetType().GetField(productValue.ToString());
            var linkedTo = (LinkedToAttribute[])enumInfo.GetCustomAttributes(typeof(LinkedToAttribute), false);
            if (linkedTo.Length > 0)
                return linkedTo[0].Product;
            else
                return Product.None;
        }
        public static string LinkedToProducts(this Product productValue)
        {
            var enumInfo = productValue.GetType().GetField(productValue.ToString());
            var linkedTo = (LinkedToAttribute[])enumInfo.GetCustomAttributes(typeof(LinkedToAttribute), false);
            // Gives the attribute's Products text, or an empty string when it is absent.
            if (linkedTo.Length > 0)
                return linkedTo[0].Products;
            else
                return string.Empty;
        }
    }
}
