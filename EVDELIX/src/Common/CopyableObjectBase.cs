/*
 * Supplies copy and clone behaviour for objects. Clone creates an instance through onClone or,
 * failing that, a public parameterless constructor, then calls CopyFrom on it with the original as
 * source. CopyFrom returns false for null or unrelated types and true for itself without doing any
 * work. Otherwise it returns the result of onCopyFrom.
 */
#region Using declarations

#region Using declarations
#endregion
#endregion
namespace EVDELIX.Common
{
    public abstract class CopyableObjectBase : ObjectBase, ICopyable
    {
        /// <summary>
        /// Returning null, the default, makes Clone fall back to reflection, which needs a public
        /// parameterless constructor on the concrete type.
        /// </summary>
        protected virtual object onClone()
        {
            return null;
        }

        /// <summary>
        /// Called only with a non-null source, other than this object, whose type is this type or a
        /// subclass; the default copies nothing and reports success.
        /// </summary>
        protected virtual bool onCopyFrom(object other)
        {
            return true;
        }

        protected CopyableObjectBase()
            : base()
        {
        }

        protected CopyableObjectBase(object other) : this() { CopyFrom(other); }


        public bool CopyFrom(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (other == this)
            {
                return true;
            }
            else if (this.GetType().IsAssignableFrom(other.GetType()))
            {
                return this.onCopyFrom(other);
            }
            else
            {
                return false;
            }
        }

        public object Clone()
        {
            object clone = null;

            clone = this.onClone();

            if (clone == null)
            {
                if (this.GetType().GetConstructor(new System.Type[0]) != null)
                {
                    clone = System.Activator.CreateInstance(this.GetType());
                }
            }

            if (clone == null)
            {
                return null;
            }

            if (this.GetType() != clone.GetType())
            {
                return null;
            }

            if (typeof(ICopyable).IsAssignableFrom(clone.GetType()))
            {
                if (((ICopyable)clone).CopyFrom(this))
                {
                    return clone;
                }
            }

            if (typeof(System.IDisposable).IsAssignableFrom(clone.GetType()))
            {
                ((System.IDisposable)clone).Dispose();
            }
                
            return null;
        }
    }
}
