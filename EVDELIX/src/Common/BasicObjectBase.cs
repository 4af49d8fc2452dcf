using System.Runtime.CompilerServices;

namespace EVDELIX.Common
{
    /// <summary>
    /// BasicObjectBase can be used as base class for all disposable objects.
    /// </summary>
    public abstract class BasicObjectBase
    {
        #region Constructor / finalizer

        /// <summary>
        /// Constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected BasicObjectBase()
        {
            // Counted under the runtime type's full name, so each derived class gets its own
            // entry. Nothing is counted while memory tracing is off.
            ObjectManager.Instance.RegisterObject(this);
        }

        #endregion

        /// <summary>
        /// Free all resources (for example buffers and registered events)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal virtual void Free()
        {
        }
    }
}
