/*
 * Holds a low/high pair of doubles that only the constructors set, and computes span and midpoint
 * on each read, so they always match the stored bounds. Equality compares both bounds exactly.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace EVDELIX.Common
{
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    internal partial class LowHighRange : BasicObjectBase, IEquatable<LowHighRange>
    {

        #region Private
        private string DebuggerDisplay
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return $"{this.GetType().Name}: L={Low}, H={High}, R={Range}"; }
        }
        #endregion

        #region Properties
        public double Low
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
        public double High
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
        /// <summary>
        /// Nothing orders the bounds, so Range is negative when Low exceeds High; Low 10, High 14
        /// gives 4.
        /// </summary>
        public double Range
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (High - Low); }
        }
        /// <summary>
        /// Same example gives (10 + 14) * 0.5 = 12.
        /// </summary>
        public double Mid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ((Low + High) * 0.5); }
        }
        #endregion

        public LowHighRange(double low, double high)
        {
            Low = low;
            High = high;
        }

        public LowHighRange(LowHighRange other) : this(other.Low, other.High) { }

        #region Public
        #region *** Comparision ***
        /// <summary>
        /// Uses exact double comparison, so a NaN bound never equals anything, including itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(LowHighRange other)
        {
            if (other == null)
                return false;
            if (other.Low != this.Low)
                return false;
            if (other.High != this.High)
                return false;

            return true;
        }
        #endregion

        #endregion

        #region Internal
        /// <summary>
        /// Returns null for null input and otherwise a new copy; any object that is not a
        /// LowHighRange fails the cast with InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static LowHighRange CreateFrom(object other)
        {
            if (other == null)
                return null;

            return new LowHighRange((LowHighRange)other);
        }
        #endregion
    }
}
