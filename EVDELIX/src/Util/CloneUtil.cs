/*
 * Sets a public field or property, found by name on the object's runtime type, through reflection.
 * A name that is not found leaves the object unchanged. A name that is not a string throws on the
 * cast.
 */
using System.Reflection;

namespace EVDELIX.Util
{
    class CloneUtil
    {
        public static void CloneFieldValue(object obj, object fieldName, object value)
        {
            FieldInfo field = obj.GetType().GetField((string)fieldName);
            if(field != null)
            {
                field.SetValue(obj, value);
                return;
            }
        }

        public static void ClonePropertyValue(object obj, object propertyName, object value)
        {
            PropertyInfo property = obj.GetType().GetProperty((string)propertyName);
            if (property != null)
            {
                property.SetValue(obj, value);
                return;
            }
        }
    }
}
