/*
 * String repetition helpers, plus a test for whether a type is a built-in numeric type that looks
 * through Nullable<T> to its argument.
 */
using System;

namespace EVDELIX.Util.Extensions
{
	internal static class GlobalExtensions
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static string Repeat(this char ch, int count)
		{
			// A negative count makes the string constructor throw, and zero gives "".
			return new string(ch, count);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static string Repeat(this object str, int count)
		{
			var ret = "";
			// Each pass appends the object's string form; a count of zero or less gives "", and a
			// null object adds nothing.
			for (var i = 0; i < count; i++) ret += str;
			return ret;
		}

		/// <summary>
		/// Returns true if given type is numeric.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static bool IsNumeric(this Type type)
		{
			// Enum types report their underlying integer type code here, so they count as numeric;
			// char and bool do not.
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					return true;
				case TypeCode.Object:
					// For example, int? is unwrapped to int and checked again, giving true.
					if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
						return IsNumeric(Nullable.GetUnderlyingType(type));
					return false;
				default:
					return false;
			}
		}
	}
}
