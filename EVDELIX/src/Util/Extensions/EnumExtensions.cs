/*
 * Extension helpers that read facts about enum types and values by reflection: the count of
 * declared values, a DataAttribute on a single member, a display label taken from that attribute,
 * and a membership test over a list of candidates. GetLabel builds on GetDataAttribute, and the
 * value overload of EnumValuesCount defers to the Type overload.
 */
using System;
using System.Linq;

namespace EVDELIX.Util.Extensions
{
	internal static class EnumExtensions
	{
		/// <summary>
		///   Gets number of Enum values.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static int EnumValuesCount(this Type type)
		{
			// A null or non-enum type gives 0 rather than throwing.
			if (type == null || !type.IsEnum) return 0;
			var values = (Array)Enum.GetValues(type);
			return values.Length;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static int EnumValuesCount(this Enum enumValue)
		{
			return enumValue.GetType().EnumValuesCount();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static Common.ComponentModel.DataAttribute GetDataAttribute(this Enum enumValue)
		{
			// A combined flags value or an undefined number does not turn into a member name, so
			// the field lookup gives null and the method returns null.
			var fi = enumValue.GetType().GetField(enumValue.ToString());
			if (fi == null) return null;
			var da = (Common.ComponentModel.DataAttribute[])fi.GetCustomAttributes(typeof(Common.ComponentModel.DataAttribute), false);

			return da.Length > 0 ? da[0] : null;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static string GetLabel(this Enum enumValue)
		{
			var attribute = enumValue.GetDataAttribute();
			// Falls back to the member name when there is no attribute or its Label is empty.
			return !string.IsNullOrEmpty(attribute?.Label) ? attribute.Label : enumValue.ToString();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static bool IsIn<T>(this T enumValue, params T[] values)
		{
			// A non-enum T always gives false, whatever values holds.
			if (!typeof(T).IsEnum)
				return false;

			return values.Contains(enumValue);
		}
	}
}
