namespace EVDELIX.Common.ComponentModel
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using EVDELIX.Core.License;

    internal static class Converter
    {
        /// <summary>
        /// Inverse boolean converter
        /// </summary>
        public class InverseBoolConverter : IValueConverter
        {
            /// <summary>
            /// Convert
            /// </summary>
            /// <param name="value">Boolean value</param>
            /// <param name="targetType">Target type (not used)</param>
            /// <param name="parameter">Converter parameter (not used)</param>
            /// <param name="culture">Culture (not used)</param>
            /// <returns>Returns inverse bool</returns>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Any non-bool input, including null, yields false rather than true, so an unset
                // binding reads as "off" instead of being inverted.
                return value is bool ? !((bool)value) : false;
            }

            /// <summary>
            /// Convert back
            /// </summary>
            /// <param name="value">Boolean value</param>
            /// <param name="targetType">Target type (not used)</param>
            /// <param name="parameter">Converter parameter (not used)</param>
            /// <param name="culture">Culture (not used)</param>
            /// <returns>Throws NotSupportedException</returns>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // This converter is one-way; a two-way binding that writes back through it will
                // throw.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Inverse boolean to visibility converter
        /// </summary>
        public class InverseBoolToVisibilityConverter : IValueConverter
        {
            /// <summary>
            /// Convert
            /// </summary>
            /// <param name="value">Boolean value</param>
            /// <param name="targetType">Target type (not used)</param>
            /// <param name="parameter">Converter parameter (not used)</param>
            /// <param name="culture">Culture (not used)</param>
            /// <returns>Returns visibility (hide/show) depending on bool value</returns>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Hidden keeps the element's layout space, so the surrounding layout does not
                // shift when it toggles; only an actual true hides it, and null or non-bool shows
                // it.
                return value is bool && (bool)value ? Visibility.Hidden : Visibility.Visible;
            }

            /// <summary>
            /// Convert back
            /// </summary>
            /// <param name="value">Boolean value</param>
            /// <param name="targetType">Target type (not used)</param>
            /// <param name="parameter">Converter parameter (not used)</param>
            /// <param name="culture">Culture (not used)</param>
            /// <returns>Returns boolean depending on visibility from visual</returns>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Both Hidden and Collapsed map back to true; a non-Visibility value also gives
                // true, matching the hidden state.
                return value is Visibility ? ((Visibility)value) != Visibility.Visible : true;
            }
        }

        /// <summary>
        /// Bool to visibility converter
        /// </summary>
        public class BoolToVisibilityConverter : IValueConverter
        {
            /// <summary>
            /// Convert
            /// </summary>
            /// <param name="value">Boolean value</param>
            /// <param name="targetType">Target type (not used)</param>
            /// <param name="parameter">Converter parameter (not used)</param>
            /// <param name="culture">Culture (not used)</param>
            /// <returns>Returns visibility (hide/show) depending on bool value</returns>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Anything other than an actual true, including null, hides the element while
                // still reserving its space.
                return value is bool && (bool)value ? Visibility.Visible : Visibility.Hidden;
            }

            /// <summary>
            /// Convert back
            /// </summary>
            /// <param name="value">Boolean value</param>
            /// <param name="targetType">Target type (not used)</param>
            /// <param name="parameter">Converter parameter (not used)</param>
            /// <param name="culture">Culture (not used)</param>
            /// <returns>Returns boolean depending on visibility from visual</returns>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Collapsed and Hidden both map back to false, and so does any non-Visibility
                // value.
                return value is Visibility ? ((Visibility)value) == Visibility.Visible : false;
            }
        }
        /// <summary>
        /// Builds the license choices for a product; the list always starts with Unknown, so it is
        /// never empty even when the lookup fails.
        /// </summary>
        public class ProductTypeToComboBoxLicenseTypeItemsConverter : IValueConverter
        {
            private bool registerRequest;
            /// <summary>
            /// When true, a 14-day trial is offered among the default choices; other callers get
            /// only paid options.
            /// </summary>
            public ProductTypeToComboBoxLicenseTypeItemsConverter(bool registerRequest)
            {
                this.registerRequest = registerRequest;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var items = new List<LicenseTypeComboboxItem>();
                items.Add(new LicenseTypeComboboxItem(LicenseType.Unknown));

                try
                {
                    LicenseTypesAttribute licenseType = null;
                    // A null or non-Product value throws here and is swallowed below, leaving just
                    // the Unknown entry.
                    var productValue = (Product)value;
                    licenseType = productValue.GetLicenseTypes();
                    // A product with no license attribute, or one marked Default, gets the
                    // standard set: trial (if registering), month, three months, year, lifetime.
                    if (licenseType == null || licenseType.Default)
                    {
                        if (registerRequest)
                            items.Add(new LicenseTypeComboboxItem(LicenseType.Trial14));

                        items.Add(new LicenseTypeComboboxItem(LicenseType.Month1));
                        items.Add(new LicenseTypeComboboxItem(LicenseType.Months3));
                        items.Add(new LicenseTypeComboboxItem(LicenseType.Year1));
                        items.Add(new LicenseTypeComboboxItem(LicenseType.LifeTime));
                    }

                    // Subscription is added after the default set and only when an attribute
                    // exists, so a null attribute never offers it.
                    if (licenseType != null && licenseType.Subscription)
                        items.Add(new LicenseTypeComboboxItem(LicenseType.Subscr));
                }
                catch (Exception)
                {
                }

                // A new list is built on every call, so each binding refresh replaces the combo
                // box items.
                return items;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // One-way only; a selection is never written back to the product.
                return null;
            }
        }
    }
}
