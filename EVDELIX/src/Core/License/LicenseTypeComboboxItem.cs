/*
 * Wraps a LicenseType for display in a combo box, where ToString supplies the shown text from the
 * enum's label.
 */
using System;
using System.ComponentModel;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Core.License
{
	internal class LicenseTypeComboboxItem
	{
		private LicenseType licenseType;

		public string LicenseName
		{
			get
			{
				// The label is read on each access, so setting LicenseType also changes the name
				// shown.
				return ((Enum)this.LicenseType).GetLabel();
			}
		}

		public LicenseType LicenseType
		{
			get
			{
				return this.licenseType;
			}
			set
			{
				this.licenseType = value;
			}
		}

		public LicenseTypeComboboxItem(LicenseType LicenseType)
		{
			this.LicenseType = LicenseType;
		}

		/// <summary>
		/// ToString override gets the LicenseName Property
		/// </summary>
		public override string ToString()
		{
			return this.LicenseName;
		}
	}
}
