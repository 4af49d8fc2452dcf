/*
 * Reads or writes a public property by name through reflection. It returns null, or does nothing,
 * when the object is null, the name is null or empty, or the property doesn't exist.
 */
#region Using declarations

using System.Reflection;
using System.Runtime.CompilerServices;

#endregion

namespace EVDELIX.Util {
  // Gets and sets any property with reflection
  internal static class PropertyUtil {

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static object GetPropertyValue(object obj, object propertyName) {
      if (obj == null)
        return null;

      // The name is cast to string, so passing a non-string name throws InvalidCastException
      // instead of returning null.
      if (string.IsNullOrEmpty((string)propertyName))
        return null;

      var type = obj.GetType();
      var propInfo = type != null ? type.GetProperty((string)propertyName) : null;
      if (propInfo == null)
        return null;

      return propInfo.GetValue(obj, null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SetPropertyValue(object parentObject, object propertyName, object value) {
      if (parentObject == null) return;

      if (string.IsNullOrEmpty((string)propertyName)) return;

      var type = parentObject.GetType();
      PropertyInfo propInfo = type != null ? type.GetProperty((string)propertyName) : null;
      if (propInfo == null) return;

      propInfo.SetValue(parentObject, value);
    }

  }
}
