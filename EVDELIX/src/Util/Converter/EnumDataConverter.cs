using System;
using System.ComponentModel;
using System.Globalization;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Util.Converter
{
    /// <summary>
    /// Shows an enum member as the label of its Data attribute (its name where it has none) and
    /// parses such a label back to the member.
    /// </summary>
    public class EnumDataConverter : EnumConverter
    {
        public EnumDataConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Enum enumValue)
                return enumValue.GetLabel();
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
                return EnumUtil.GetEnumValueFromNameOrLabel(text, EnumType) ?? base.ConvertFrom(context, culture, value);
            return base.ConvertFrom(context, culture, value);
        }
    }
}
