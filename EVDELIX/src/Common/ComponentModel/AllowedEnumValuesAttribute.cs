/*
 * Attribute that names an enum type and an optional list of its values. The constructor rejects a
 * null or non-enum type with an ArgumentException before storing anything.
 */
using System;

namespace EVDELIX.Common.ComponentModel
{
    internal class AllowedEnumValuesAttribute : System.Attribute
    {
        private System.Enum[] values;
        private System.Type enumType;

        public System.Type EnumType => enumType;

        public System.Enum[] Values => values;

        public AllowedEnumValuesAttribute(System.Type enumType) : this(enumType, null)
        {
        }

        public AllowedEnumValuesAttribute(System.Type enumType, System.Enum[] values)
        {
            if (enumType == null)
                throw new ArgumentException("The type must be an enum type.");
            if (!enumType.IsEnum)
                throw new ArgumentException("The type must be an enum type.");

            this.enumType = enumType;
            // Values is never null: a null argument, as the one-argument constructor passes,
            // becomes a zero-length array.
            this.values = values ?? new System.Enum[0];
        }
    }
}
