/*
 * Holds one profile entry made of a bind index, a tick count and a value, all set at construction
 * through private setters. Negative ticks are rejected. A negative index is accepted but marks the
 * entry invalid. Free, which the finalizer also calls, clears the value before the base cleanup.
 */
using System;
using System.Runtime.CompilerServices;


using static EVDELIX.Common.Features;

namespace EVDELIX.Common.Profile
{
    /// <summary>
    /// 프로파일의 정보를 바인드 인덱스기반의 <see cref=" Tuple "/>로 제공합니다.
    /// </summary>
    internal class ProfileIterator<TValue> : BasicObjectBase
    {


        //
        // Properties
        //

        public bool IsValid { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }


        /// <summary>
        /// Bind index; any negative value makes IsValid false.
        /// </summary>
        public int Index { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public int Tick { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }


        public TValue Value { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }



        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProfileIterator(int index, int tick, TValue value) : base()
        {

            // Zero is allowed; a tick of -1 throws ArgumentException naming the tick parameter.
            if (tick < 0)
                throw new ArgumentException("Tick value must be greater than or equals 0.", "tick");



            //
            // Start ...
            {
                this.Index = index;
                this.Tick = tick;


                this.Value = value;



                // Validity depends only on the index, so index -1 with tick 5 is stored but
                // reported invalid.
                this.IsValid = this.Index >= 0;
            }
            //
            // ... End.
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        ~ProfileIterator()
        {
            this.Free();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void Free()
        {

            // Clearing Value drops the reference to the held value before the base class's own
            // cleanup runs.
            this.Value = default(TValue);

            base.Free();
        }



    }
}
