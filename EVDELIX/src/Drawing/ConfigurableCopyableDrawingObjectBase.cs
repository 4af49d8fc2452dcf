/*
 * Copies state between drawing objects of compatible types and builds clones. CopyFrom shares the
 * excluded-property list, copies each member in dxResourcesMembers after calling
 * ReleaseDxResources, then hands over to onCopyFrom. Clone fills a new instance through CopyFrom.
 */
using System;
using System.Reflection;
using EVDELIX.Common;
using EVDELIX.Drawing;

namespace EVDELIX.Drawing
{
	public abstract class ConfigurableCopyableDrawingObjectBase : ConfigurableDrawingObjectBase, ICopyable
	{
		protected ConfigurableCopyableDrawingObjectBase() : base() { }
		protected ConfigurableCopyableDrawingObjectBase(object other) : this() { CopyFrom(other); }

		protected virtual object onClone() { return null; }
		protected virtual bool onCopyFrom(object other) { return true; }

		public bool CopyFrom(object other)
		{
			if (other == null) return false;

			if (other == this) return true;

			// The source must be this exact type or derived from it, so the IConfigurable cast
			// below cannot yield null.
			if (!GetType().IsAssignableFrom(other.GetType())) return false;

			// The source's array is shared, not copied, and a null list there arrives as an empty
			// array.
			ExcludedProperties = (other as IConfigurable).ExcludedProperties;

			if (dxResourcesMembers != null)
			{
				ReleaseDxResources();

				MemberInfo[] members = dxResourcesMembers;
				foreach (var member in members) SetMemberValue(this, member, GetMemberValue(other, member));
			}

			return onCopyFrom(other);
		}

		public object Clone()
		{
			object clone = onClone();
			if (clone == null)
			{
				Type type = GetType();
				if (type.GetConstructor(new Type[0]) == null) return null;
				clone = Activator.CreateInstance(type);
			}

			// The clone's type must match exactly; if CopyFrom then fails, the clone is disposed
			// and null is returned.
			if (clone == null || clone.GetType() != GetType()) return null;

			if (typeof(ICopyable).IsAssignableFrom(clone.GetType()) && (clone as ICopyable).CopyFrom(this))
			{
				return clone;
			}
			else if (typeof(IDisposable).IsAssignableFrom(clone.GetType()))
			{
				((IDisposable)clone).Dispose();
			}
			return null;
		}
	}
}
