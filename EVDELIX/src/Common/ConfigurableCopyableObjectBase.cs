/*
 * Gives configurable objects copy and clone support. Clone gets a fresh instance from the onClone
 * hook or a public parameterless constructor, then has that instance pull state from the original
 * through CopyFrom. CopyFrom accepts only sources whose type is this object's type or derived from
 * it. It copies ExcludedProperties, then defers to onCopyFrom, which derived classes override to
 * copy their own state.
 */
#region Using declarations

#region Using declarations
#endregion
#endregion
namespace EVDELIX.Common
{
	/// <summary>
	/// Base class that implements configuration and copying functionality
	/// </summary>
    public abstract class ConfigurableCopyableObjectBase : ConfigurableObjectBase, ICopyable
    {
        protected ConfigurableCopyableObjectBase()
            : base()
        {
        }

        /// <summary>
        /// CopyFrom runs inside the base constructor, so onCopyFrom executes before any derived
        /// constructor body, and its boolean result is not kept.
        /// </summary>
        protected ConfigurableCopyableObjectBase(object other) : this() { CopyFrom(other); }
		
        protected virtual object onClone()
        {
            return null;
        }

        protected virtual bool onCopyFrom(object other)
        {
            return true;
        }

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
                ExcludedProperties = ((IConfigurable)other).ExcludedProperties;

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

            // An onClone result of any other type, even a subclass, is rejected here.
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
			
            // A clone whose CopyFrom failed is disposed, if it is disposable, before null is
            // returned.
            if (typeof(System.IDisposable).IsAssignableFrom(clone.GetType()))
            {
                ((System.IDisposable)clone).Dispose();
            }

            return null;
        }

    }
}
