/*
 * Holds the outcome of a PocVa profile calculation: low and high price-tick pairs, a Poc value,
 * two mean values, three Tpo counts and two value-area ranges. Every value is a plain field behind
 * a get/set property, so callers fill the object in piece by piece. Free hands the four reference
 * members to Disposer and then runs the base cleanup. Clear only resets all fields so the object
 * can be filled again.
 */
namespace EVDELIX.Common.Profile.Statistics.PocVa
{
    #region Using Directives

    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using NinjaTrader.Cbi;

    #endregion


    /// <summary>
    /// nq drops the surrounding quotes, so the debugger shows the DebuggerDisplay text as is.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    internal class PocVaStatisticsResult 
        : BasicObjectBase, IProfileStatisticsResult
    {

        #region Fields

            /// <summary>
            /// These are reference members; Free passes these four to Disposer, while Clear only
            /// drops them.
            /// </summary>
            private PriceTickPair low;
            private PriceTickPair high;

            private double poc;

            private double vaMean;
            private double mean;

            /// <summary>
            /// Tpo counts named total, lower and higher; nothing in this class relates them to each
            /// other.
            /// </summary>
            private int tpoTotal;
            private int tpoLower;
            private int tpoHigher;

            private LowHighRange va1;
            private LowHighRange va2;             
      
        #endregion


        #region Properties
        
            private string DebuggerDisplay
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    // The text starts with the runtime type name, so a derived type shows its own
                    // name.
                    string result = GetType().Name;

                    result += 
                        string.Format(" - Poc {0}", Poc);
                    result +=
                        string.Format(" - VaMean {0}", VaMean);
                    result +=
                        string.Format("Mean {0}", Mean);
                    // Each value area is appended only when it is set; with Va1 Low 98 and High
                    // 101 the text gains " - VA1 98-101", and a null Va2 adds nothing.
                    if (Va1 != null)
                        result +=
                            string.Format(" - VA1 {0}-{1}", Va1.Low, Va1.High);
                    if (Va2 != null)
                        result += 
                            string.Format(" - VA2 {0}-{1}", Va2.Low, Va2.High);

                    return result;
                }
            }

            public PriceTickPair Low
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return low; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { low = value; }
            }

            public PriceTickPair High
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return high; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { high = value; }
            }

            public double Poc
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return poc; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { poc = value; }
            }

            public double VaMean
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return vaMean; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { vaMean = value; }
            }

            public double Mean
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return mean; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { mean = value; }
            }

            public int TpoTotal
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return tpoTotal; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { tpoTotal = value; }
            }
            public int TpoLower
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return tpoLower; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { tpoLower = value; }
            }
            public int TpoHigher
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return tpoHigher; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { tpoHigher = value; }
            }

            public LowHighRange Va1
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return va1; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { va1 = value; }
            }

            public LowHighRange Va2
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return va2; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { va2 = value; }
            }            
            
        #endregion


        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void Free()
        {
            // Each member is handed to Disposer first, and the fields are nulled below so that
            // later reads see null instead of the released object.
            Disposer.FreeObject(low, null);
            Disposer.FreeObject(high, null);
            Disposer.FreeObject(va1, null);
            Disposer.FreeObject(va2, null);
            
            low = null;
            high = null;
            va1 = null;
            va2 = null;

            // Base cleanup runs last, after this class's own members are gone.
            base.Free();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            // Unlike Free, Clear drops the references without passing them to Disposer and calls
            // no base method, leaving the object ready to be filled again.
            low = null;
            high = null;

            // Numeric fields go back to 0, the same value a new instance starts with.
            poc = 0;

            vaMean = 0;
            mean = 0;

            tpoTotal = 0;
            tpoLower = 0;
            tpoHigher = 0;

            // With both ranges null, DebuggerDisplay leaves out the VA1 and VA2 parts.
            va1 = null;
            va2 = null;            
        }

        #endregion
    }
}
