/*
 * Attribute that reduces a list of LicenseTypes to two flags, Default and Subscription.
 */
using EVDELIX.Core.License;
using System;
using System.Linq;

namespace EVDELIX.Common.ComponentModel
{
    internal class LicenseTypesAttribute : System.Attribute
    {
        public bool Default { get; private set; }
        public bool Subscription { get; private set; }

        public LicenseTypesAttribute(params LicenseTypes[] licenseTypes)
        {
            // Each flag is true when its value appears among the arguments; duplicates and other
            // values are ignored, and an empty list leaves both false.
            Default = licenseTypes.Contains(LicenseTypes.Default);
            Subscription = licenseTypes.Contains(LicenseTypes.Subscription);
        }
    }
}
