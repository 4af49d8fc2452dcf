/*
 * Shows warning dialogs for a product license that has expired, will expire soon or is invalid.
 * Each method formats the product label with the shared owner-name format, picks a caption, and
 * passes both to the same warning dialog call with the same flags.
 */
using EVDELIX.Common;
using EVDELIX.Gui;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Core.License
{
    internal static class LicenseDialogs
    {
        public static void ShowLicenseExpiredDialog(Product product)
        {
            string caption = Resources.Messages.licExpiredCaption;
            string message = string.Format(Constants.OwnerProductNameFormat, product.GetLabel());
            Dialogs.ShowWarningDialog(message, caption, true, false);
        }

        public static void ShowLicenseExpireSoonDialog(Product product, int daysToExpire)
        {
            // The days word is added only when more than one day remains; 3 includes it, 1 leaves
            // that slot empty.
            string caption = string.Format(Resources.Messages.licExpireSoon, daysToExpire, daysToExpire > 1 ? Resources.Messages.days : "");
            string message = string.Format(Constants.OwnerProductNameFormat, product.GetLabel());
            Dialogs.ShowWarningDialog(message, caption, true, false);
        }

        public static void ShowLicenseInvalidDialog(Product product)
        {
            string caption = Resources.Messages.licInvalidCaption;
            string message = string.Format(Constants.OwnerProductNameFormat, product.GetLabel());
            Dialogs.ShowWarningDialog(message, caption, true, false);
        }
    }
}
