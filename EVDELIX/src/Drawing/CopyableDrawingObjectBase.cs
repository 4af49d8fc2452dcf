/*
 * Gives drawing objects the same copy and clone steps without excluded properties or member
 * copying. CopyFrom checks for null, identity and type, then leaves all the copying to onCopyFrom.
 */
using System;
using EVDELIX.Common;
using EVDELIX.Drawing;

namespace EVDELIX.Drawing
{
	public abstract class CopyableDrawingObjectBase : DrawingObjectBase, ICopyable
	{
		protected virtual object onClone() { return null; }
		protected virtual bool onCopyFrom(object other) { return true; }

		protected CopyableDrawingObjectBase() : base() { }
		/// <summary>
		/// The result of CopyFrom is not kept, so a null or incompatible source leaves the new
		/// object in its default state.
		/// </summary>
		protected CopyableDrawingObjectBase(object other) : this() { CopyFrom(other); }

		public bool CopyFrom(object other)
		{
			if (other == null) return false;
			if (other == this) return true;
			if (GetType().IsAssignableFrom(other.GetType())) return onCopyFrom(other);
			return false;
		}

		public object Clone()
		{
			object object_0 = onClone();
			if (object_0 == null)
			{
				// A non-null onClone result skips this step; otherwise only a public parameterless
				// constructor is found.
				if (GetType().GetConstructor(new Type[0]) == null) return null;
				object_0 = Activator.CreateInstance(GetType());
			}
			if (object_0 == null) return null;
			if (object_0.GetType() != GetType()) return null;
			if (typeof(ICopyable).IsAssignableFrom(object_0.GetType()) && ((ICopyable)object_0).CopyFrom(this)) return object_0;
			if (typeof(IDisposable).IsAssignableFrom(object_0.GetType())) ((IDisposable)object_0).Dispose();
			return null;
		}
	}
}
