/*
 * Treats a null dispatcher as suspended; otherwise reads its _suspensionCount field through
 * Binding.GetField and reports true when the count is above zero.
 */
#region Using Declarations

using EVDELIX.Common;

#endregion

namespace EVDELIX.Util
{
    internal static class DispatcherUtil
    {
        public static bool IsSuspended(object dispatcher)
        {
			if (dispatcher == null) return true;
			return (int)Binding.GetField(dispatcher, "_suspensionCount") > 0;
        }
    }
}
