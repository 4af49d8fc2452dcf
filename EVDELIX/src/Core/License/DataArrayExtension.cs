/*
 * Joins a string array with a separator; both arrive as object and are cast, so other types throw
 * InvalidCastException.
 */
using System.Runtime.CompilerServices;

namespace EVDELIX.Core.License
{
	internal static class DataArrayExtension
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string DataArrayToString(this object data, object separator)
		{
			return string.Join((string)separator, (string[])data);
		}
	}
}
