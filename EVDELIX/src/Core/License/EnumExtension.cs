/*
 * Turns a Product value into its name followed by a hyphen, so a member named X gives "X-".
 */
using EVDELIX.Common;
using System.Runtime.CompilerServices;

namespace EVDELIX.Core.License
{
	internal static class EnumExtension
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetLicenseProductName(this Product product)
		{
			return string.Concat(product, "-");
		}
	}
}
