/*
 * Gives statistics code a view of a volume profile's rows and bounds, either live or as a
 * snapshot. Without a deep copy, Profile is the parent itself, and every bound and the lock object
 * are read from the parent on each access, so the values move as the parent changes. With a deep
 * copy, the constructor takes the parent's lock, builds its own row list and stores the bounds
 * once. After that, the getters return the stored values, and Sync is a private lock object. Free
 * and Clear release only a list this object built, run the onClear hook and drop both references.
 */
#region Using Directives
using EVDELIX.Core;
using System.Runtime.CompilerServices;
#endregion

namespace EVDELIX.Common.Profile.Statistics
{
    internal class VolumeProfileStatisticsDataSourceBase : LoggableObjectBase, IVolumeProfileStatisticsDataSource
    {
        #region Variables 
        
        private SortedPricesList<VolumeProfileRow> profile;
        private object sync;
        private double lowestPrice;
        private double highestPrice;
        private int lowestKey;
        private int highestKey;
        private int startBarIndex;
        private int endBarIndex;
        private int currentEndBarIndex; 
        private VolumeProfile parent;
        /// <summary>
        /// Fixed at construction, this flag decides in every getter below whether the stored fields
        /// or the parent's live values are returned.
        /// </summary>
        private bool isDeepCopy;
        #endregion

        #region Properties

        internal bool IsDeepCopy
        {
            get { return isDeepCopy; }
            private set { isDeepCopy = value; }
        }

        public IEngine Engine
        {
            get { return Profile.Engine; }
        }

        public VolumeProfile Parent
        {
            get { return parent; }
            private set { parent = value; }
        }


        public object Sync
        {
            get { return IsDeepCopy ? sync : Parent.Sync; }
        }

        public SortedPricesList<VolumeProfileRow> Profile
        {
            get { return profile; }
            private set { profile = value; }
        }

        public double LowestPrice
        {
            get { return IsDeepCopy ? lowestPrice : Parent.LowestPrice; }
        }

        public double HighestPrice
        {
            get { return IsDeepCopy ? highestPrice : Parent.HighestPrice; }
        }

        public int LowestKey
        {
            get { return IsDeepCopy ? lowestKey : Parent.LowestKey; }
        }

        public int HighestKey
        {
            get { return IsDeepCopy ? highestKey : Parent.HighestKey; }
        }

        public int StartBarIndex
        {
            get { return IsDeepCopy ? startBarIndex : Parent.StartBarIndex; }
        }

        public int EndBarIndex
        {
            get { return IsDeepCopy ? endBarIndex : Parent.EndBarIndex; }
        }

        public int CurrentEndBarIndex
        {
            get { return IsDeepCopy ? currentEndBarIndex : Parent.CurrentEndBarIndex; }
        } 
        #endregion

        #region Methods 
        public VolumeProfileStatisticsDataSourceBase(VolumeProfile parent, bool deepCopy)
        {
            Parent = parent;
            IsDeepCopy = deepCopy;
            if (!deepCopy) { Profile = parent; return; }

            // Holding the parent's lock keeps the parent from changing while its rows and bounds
            // are read, so the list and the stored bounds describe the same moment.
            lock (parent.Sync)
            {
                sync = new object();
                Profile = new SortedPricesList<VolumeProfileRow>(parent);
                // With an empty parent, the price and key bounds are not read and stay at 0, while
                // the bar indexes are taken either way.
                if (parent.Count > 0)
                {
                    lowestPrice = parent.LowestPrice; highestPrice = parent.HighestPrice;
                    lowestKey = parent.LowestKey; highestKey = parent.HighestKey;
                }
                startBarIndex = parent.StartBarIndex; endBarIndex = parent.EndBarIndex; currentEndBarIndex = parent.CurrentEndBarIndex;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void Free()
        {
            // Only a list this object built is freed here; without a deep copy, Profile is the
            // parent, which is left alone.
            if (IsDeepCopy)
            {
                Disposer.FreeObject(Profile, null);
            }

            // onClear runs while Parent and Profile are still set, so overrides can still reach
            // them before they are nulled.
            onClear();

            Parent = null;

            Profile = null;

            base.Free();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void onClear()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            if (IsDeepCopy)
            {
                Disposer.FreeObject(Profile, null);
            }

            onClear();

            Parent = null;

            Profile = null;
        }
        #endregion 
    }
}
