using System;
using System.Collections.Generic;

namespace EVDELIX.Util
{
    /// <summary>
    /// Converts between enum members and their display labels, where a label comes from a
    /// DataAttribute on the member.
    /// </summary>
    internal static class EnumUtil
    {
        /// <summary>
        /// Get the labels defined on the enumeration type. If a label is not defined it uses the member name
        /// instead.
        /// </summary>
        public static List<string> GetEnumValuesOrLabels(Type enumType)
        {
            List<string> retVal = new List<string>();

            var names = Enum.GetNames(enumType);

            bool hadLabel = false;
            // The result keeps declaration order, one entry per member name, so an index here
            // matches the index in Enum.GetNames.
            foreach (var item in names)
            {
                var fieldInfo = enumType.GetField(item);
                var dataAttributes = fieldInfo.GetCustomAttributes(typeof(Common.ComponentModel.DataAttribute), true);
                hadLabel = false;
                // Only the first DataAttribute counts; the break ignores any further ones on the
                // same member.
                foreach (Common.ComponentModel.DataAttribute attr in dataAttributes)
                {
                    retVal.Add(attr.Label);
                    hadLabel = true;
                    break;
                }
                if (!hadLabel)
                {
                    retVal.Add(item);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Get the enum value either by the label defined on the member or, when no label is defined,
        /// by the name of the enum member.
        /// If neither is match null is returned.
        /// </summary>
        public static object GetEnumValueFromNameOrLabel(object value, Type type)
        {
            // Non-enum types are rejected before any field lookup.
            if (!type.IsEnum)
            {
                throw new InvalidOperationException();
            }
            // Look for our string value associated with fields in this enum
            foreach (var fieldInfo in type.GetFields())
            {
                // Check for our custom attribute; fall back to the member name when there is none
                var attrib = (Common.ComponentModel.DataAttribute)Attribute.
                               GetCustomAttribute(fieldInfo, typeof(Common.ComponentModel.DataAttribute));

                // A member with a label is matched by its label only, never by its name.
                if (attrib != null)
                {
                    // The comparison is ordinal and case sensitive; a value that is not a string
                    // throws on the cast.
                    if (attrib.Label == (string)value)
                        return fieldInfo.GetValue(null);
                }
                else if (fieldInfo.Name == (string)value)
                    return fieldInfo.GetValue(null);
            }
            return null;
        }
    }
}
