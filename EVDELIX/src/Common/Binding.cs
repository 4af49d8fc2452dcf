/*
 * Reads and writes fields and properties, looks up nested types and events, and invokes methods by
 * name through reflection, mostly returning null or doing nothing when the target object, type or
 * member is missing. Every name lookup uses the shared Flags set, so public and non-public, static
 * and instance members are found regardless of case. The three Change methods edit attribute
 * instances that TypeDescriptor returns for a property, which changes how that property is
 * described for every object of its type, not just the one passed in.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Extensions;

using static System.Runtime.CompilerServices.MethodImplOptions;
#endregion

namespace EVDELIX.Common
{
	internal static class Binding
	{
		#region Public properties

		/// <summary>
		/// With IgnoreCase, a name such as "count" finds a member named "Count". If two members
		/// match the name, the framework lookups throw AmbiguousMatchException.
		/// </summary>
		public static BindingFlags Flags
		{
			[MethodImpl(NoInlining)]
			get
			{
				return BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod | BindingFlags.CreateInstance;
			}
		}

		#endregion

		#region Public methods

		[MethodImpl(NoInlining)]
		public static object GetField(Type type, object name)
		{
			if (type == null)
			{
				return null;
			}

			// The name is cast, so a non-string name throws InvalidCastException instead of
			// returning null.
			FieldInfo info = type.GetField((string)name, Flags);
			if (info == null)
			{
				return null;
			}

			// A null target only works for static fields; an instance field found here makes
			// GetValue throw.
			return info.GetValue(null);
		}

		[MethodImpl(NoInlining)]
		public static object GetField(object obj, object name)
		{
			if (obj == null)
			{
				return null;
			}

			FieldInfo info = obj.GetType().GetField((string)name, Flags);
			if (info == null)
			{
				return null;
			}

			return info.GetValue(obj);
		}

		/// <summary>
		/// The field is looked up on the given type rather than on obj's runtime type, so a caller
		/// can name the type that declares a private field. There is no null check: a missing field
		/// throws.
		/// </summary>
		[MethodImpl(NoInlining)]
		public static object GetField(object obj, object name, Type type)
		{
			return type.GetField((string)name, Flags).GetValue(obj);
		}

		[MethodImpl(NoInlining)]
		public static ICollection<FieldInfo> GetAllFields(object obj, bool recursive = false)
		{
			if (obj == null)
			{
				return new FieldInfo[0];
			}

			return GetAllFields(obj.GetType(), recursive);
		}

		/// <summary>
		/// Example: with recursive set, a type B deriving from A yields B's declared instance
		/// fields, then A's, then Object's, and the loop stops when BaseType becomes null. Without
		/// it, only B's own declared fields are returned.
		/// </summary>
		[MethodImpl(NoInlining)]
		public static ICollection<FieldInfo> GetAllFields(this Type type, bool recursive = false)
		{
			if (type == null)
			{
				return new FieldInfo[0];
			}

			// Object declares no instance fields, so the walk is skipped.
			if (type == typeof(object))
			{
				return new FieldInfo[0];
			}

			var result = new List<FieldInfo>();

			while (type != null)
			{
				// DeclaredOnly keeps each pass to one level of the hierarchy; the loop supplies
				// the base types.
				result.AddUnique(type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.FlattenHierarchy));
				if (!recursive)
				{
					break;
				}
				type = type.BaseType;
			}

			// The caller gets a new array, so changing it leaves the list inside this method
			// untouched.
			return result.ToArray();
		}

		[MethodImpl(NoInlining)]
		public static ICollection<PropertyInfo> GetAllProperties(object obj, bool recursive = false)
		{
			if (obj == null)
			{
				return new PropertyInfo[0];
			}

			return GetAllProperties(obj.GetType(), recursive);
		}

		/// <summary>
		/// Same walk as GetAllFields, over declared instance properties.
		/// </summary>
		[MethodImpl(NoInlining)]
		public static ICollection<PropertyInfo> GetAllProperties(this Type type, bool recursive = false)
		{
			if (type == null)
			{
				return new PropertyInfo[0];
			}

			if (type == typeof(object))
			{
				return new PropertyInfo[0];
			}

			var result = new List<PropertyInfo>();

			while (type != null)
			{
				result.AddUnique(type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.FlattenHierarchy));
				if (!recursive)
				{
					break;
				}
				type = type.BaseType;
			}

			return result.ToArray();
		}

		[MethodImpl(NoInlining)]
		public static Type GetNestedType(object obj, object name)
		{
			if (obj == null)
			{
				return null;
			}
			return GetNestedType(name, obj.GetType());
		}

		[MethodImpl(NoInlining)]
		public static Type GetNestedType(object name, Type type)
		{
			if (type == null)
			{
				return null;
			}
			return type.GetNestedType((string)name, Flags);
		}

		[MethodImpl(NoInlining)]
		public static object GetProperty(Type type, object name)
		{
			if (type == null)
			{
				return null;
			}

			PropertyInfo info = type.GetProperty((string)name, Flags);
			if (info == null)
			{
				return null;
			}

			// Passing null as the target only works for static properties.
			return info.GetValue(null, null);
		}

		[MethodImpl(NoInlining)]
		public static object GetProperty(object obj, object name)
		{
			if (obj == null)
			{
				return null;
			}

			PropertyInfo info = obj.GetType().GetProperty((string)name, Flags);
			if (info == null)
			{
				return null;
			}

			return info.GetValue(obj, null);
		}

		/// <summary>
		/// The index is wrapped as the single argument of an indexed property, so GetValue(obj, new
		/// object[] { 2 }) reads element 2.
		/// </summary>
		[MethodImpl(NoInlining)]
		public static object GetProperty(object obj, object name, int index)
		{
			if (obj == null)
			{
				return null;
			}

			PropertyInfo info = obj.GetType().GetProperty((string)name, Flags);
			if (info == null)
			{
				return null;
			}

			return info.GetValue(obj, new object[] { index });
		}

		/// <summary>
		/// Returns the EventInfo describing the event, not its delegate or handlers.
		/// </summary>
		[MethodImpl(NoInlining)]
		public static object GetEvent(object obj, object name)
		{
			if (obj == null)
			{
				return null;
			}
			return obj.GetType().GetEvent((string)name, Flags);
		}

		[MethodImpl(NoInlining)]
		public static void SetField(object obj, object name, object value)
		{
			if (obj == null)
			{
				return;
			}

			FieldInfo info = obj.GetType().GetField((string)name, Flags);
			if (info != null)
			{
				info.SetValue(obj, value);
			}
		}

		/// <summary>
		/// Like the typed GetField overload, this lets a field declared on a base type be written
		/// by naming that type, but here a missing type or field is ignored.
		/// </summary>
		[MethodImpl(NoInlining)]
		public static void SetField(object obj, object name, object value, Type type)
		{
			if (obj == null)
			{
				return;
			}

			if (type == null)
			{
				return;
			}

			FieldInfo info = type.GetField((string)name, Flags);
			if (info != null)
			{
				info.SetValue(obj, value);
			}
		}

		[MethodImpl(NoInlining)]
		public static void SetProperty(object obj, object name, object value)
		{
			if (obj == null)
			{
				return;
			}

			PropertyInfo info = obj.GetType().GetProperty((string)name, Flags);
			if (info != null)
			{
				// A property that cannot be found is skipped; one that is found but has no setter
				// makes SetValue throw.
				info.SetValue(obj, value, null);
			}
		}

		/// <summary>
		/// parameters must be an object[] or null; null means no arguments. An overloaded method
		/// name makes GetMethod throw, so use the overload that takes parameter types.
		/// </summary>
		[MethodImpl(NoInlining)]
		public static object InvokeMethod(Type type, object name, object parameters)
		{
			if (type == null)
			{
				return null;
			}

			MethodInfo info = type.GetMethod((string)name, Flags);
			if (info == null)
			{
				return null;
			}

			return info.Invoke(null, (object[])parameters);
		}

		[MethodImpl(NoInlining)]
		public static object InvokeMethod(object obj, object name, object parameters)
		{
			if (obj == null)
			{
				return null;
			}

			MethodInfo info = obj.GetType().GetMethod((string)name, Flags);
			if (info == null)
			{
				return null;
			}

			return info.Invoke(obj, (object[])parameters);
		}

		[MethodImpl(NoInlining)]
		public static object InvokeMethod(object obj, object name, object types, object parameters)
		{
			if (obj == null)
			{
				return null;
			}

			// Matching on the Type[] picks one overload exactly, which avoids the ambiguity of the
			// name-only lookups.
			MethodInfo info = obj.GetType().GetMethod((string)name, Flags, null, CallingConventions.Any, (Type[])types, null);
			if (info == null)
			{
				return null;
			}

			return info.Invoke(obj, (object[])parameters);
		}

		/// <summary>
		/// obj must not be null, since its type is read first. The attribute's private backing
		/// field is set directly because ReadOnlyAttribute exposes no setter; if that field is not
		/// found, nothing changes.
		/// </summary>
		[MethodImpl(NoInlining)]
		public static void ChangePropertyReadOnly(this object obj, object name, bool readOnly)
		{
			PropertyDescriptor descriptor = TypeDescriptor.GetProperties(obj.GetType())[(string)name];
			if (descriptor == null)
			{
				return;
			}

			// When the property has no ReadOnlyAttribute, the AttributeCollection indexer returns
			// the attribute's shared default instance instead of null. That instance is left as it
			// is, since a write to it would reach every property without the attribute.
			ReadOnlyAttribute attribute = (ReadOnlyAttribute)descriptor.Attributes[typeof(ReadOnlyAttribute)];
			if (attribute == null || attribute == ReadOnlyAttribute.Default)
			{
				return;
			}

			FieldInfo info = attribute.GetType().GetField("isReadOnly", BindingFlags.Instance | BindingFlags.NonPublic);
			if (info != null)
			{
				info.SetValue(attribute, readOnly);
			}
		}

		[MethodImpl(NoInlining)]
		public static void ChangePropertyBrowsable(this object obj, object name, bool browsable)
		{
			PropertyDescriptor descriptor = TypeDescriptor.GetProperties(obj.GetType())[(string)name];
			if (descriptor == null)
			{
				return;
			}

			// A property without BrowsableAttribute gets the shared default instance here, not
			// null; it is left unchanged for the same reason.
			BrowsableAttribute attribute = (BrowsableAttribute)descriptor.Attributes[typeof(BrowsableAttribute)];
			if (attribute == null || attribute == BrowsableAttribute.Default)
			{
				return;
			}

			// Same approach for BrowsableAttribute's private flag.
			FieldInfo info = attribute.GetType().GetField("browsable", BindingFlags.Instance | BindingFlags.NonPublic);
			if (info != null)
			{
				info.SetValue(attribute, browsable);
			}
		}

		/// <summary>
		/// Changes the values stored on the property's AllowedEnumValuesAttribute. There is no
		/// shared default to guard against here, so only a missing attribute stops the write.
		/// </summary>
		[MethodImpl(NoInlining)]
		public static void ChangePropertyAllowedEnumValues(this object obj, object name, Type enumType, object values)
		{
			PropertyDescriptor descriptor = TypeDescriptor.GetProperties(obj.GetType())[(string)name];
			if (descriptor == null)
			{
				return;
			}

			AllowedEnumValuesAttribute attribute = (AllowedEnumValuesAttribute)descriptor.Attributes[typeof(AllowedEnumValuesAttribute)];
			if (attribute == null)
			{
				return;
			}

			// The write happens only when the caller's enum type matches the attribute's, so
			// values meant for one enum cannot be stored on an attribute declared for another.
			if (attribute.EnumType != enumType)
			{
				return;
			}

			FieldInfo info = attribute.GetType().GetField("values", BindingFlags.Instance | BindingFlags.NonPublic);
			if (info != null)
			{
				// The values object is stored as given, so its runtime type must match the private
				// field's type or SetValue throws.
				info.SetValue(attribute, values);
			}
		}
		#endregion
	}
}
