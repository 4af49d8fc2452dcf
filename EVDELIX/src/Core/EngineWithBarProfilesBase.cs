/*
 * Keeps one bar profile per chart bar in a list whose position equals the bar index, and feeds
 * each incoming tick into the profile of its bar. New bars and ticks append profiles. Before
 * appending, any gap between the list length and the target bar is filled, either with profiles
 * seeded from stored bar data or with nulls when CreateMissingBarProfiles is false. A state
 * transition fills gaps up to the current bar, and subclasses build each profile through
 * onCreateNewBarProfile.
 */
using NinjaTrader.NinjaScript;
using System.Collections.Generic;
using EVDELIX.Common;
using EVDELIX.Common.Data;
using static EVDELIX.Common.Features;

namespace EVDELIX.Core
{
    internal abstract class EngineWithBarProfilesBase<TParameters, TProfile> : EngineBase<TParameters>, IEngineWithBarProfiles<TProfile>
        where TParameters : class, IEngineParameters
        where TProfile : BasicObjectBase, IBarProfile
    {
        /// <summary>
        /// Indexed by bar number; entries may be null placeholders for skipped bars, so readers go
        /// through HasBarProfile.
        /// </summary>
        private List<TProfile> barProfiles;
        public List<TProfile> BarProfiles { get { return barProfiles; } }

        /// <summary>
        /// When overridden to false, gap filling appends null placeholders instead of building
        /// profiles, which keeps list positions aligned with bar indices.
        /// </summary>
        public virtual bool CreateMissingBarProfiles { get { return true; } }

        public EngineWithBarProfilesBase(NinjaScriptBaseSource source, TParameters parameters, Product[] licenseCheckProducts = null) 
            : base(source, parameters, licenseCheckProducts)
        {
            barProfiles = new List<TProfile>();
        }

        /// <summary>
        /// Nulling the list after freeing it makes onIsValid report false from then on, unlike
        /// onStop, which keeps the list object.
        /// </summary>
        internal override void Free()
        {
            Disposer.FreeCollection(barProfiles);
            barProfiles = null;
            base.Free();
        }

        /// <summary>
        /// True only for an in-range index whose entry is not a null placeholder; negative indices
        /// return false.
        /// </summary>
        public bool HasBarProfile(int barIndex)
        {
            return barIndex >= 0 && barIndex < barProfiles.Count && barProfiles[barIndex] != null;
        }

        #region Protected

        protected override bool onIsValid()
        {
            return base.onIsValid() && barProfiles != null;
        }

        protected override void onStop()
        {
            Disposer.FreeCollection(barProfiles);
            base.onStop();
        }

        protected override void onStateTransition()
        {
            base.onStateTransition();
            CreateAllMissingBarProfiles(CurrentBarIndex);
        }

        protected override void onNewBar(Tick tick)
        {
            base.onNewBar(tick);
            AddNewBarProfile(tick.BarIndex);
        }

        protected override void onCloseBar()
        {
            base.onCloseBar();
        }

        /// <summary>
        /// A tick can arrive before onNewBar has added its profile. The second check is needed
        /// because AddNewBarProfile adds nothing for a negative index or one beyond
        /// CurrentBarIndex.
        /// </summary>
        protected override void onProcessTick(Tick tick)
        {
            base.onProcessTick(tick);
            if (!HasBarProfile(tick.BarIndex)) 
                AddNewBarProfile(tick.BarIndex);

            if (HasBarProfile(tick.BarIndex))
                BarProfiles[tick.BarIndex].Distribute(tick);
        }
        #endregion

        #region Private

        /// <summary>
        /// Fills gaps first, so the appended profile lands at position barIndex when the list held
        /// no more than barIndex entries. Example: with 3 profiles and barIndex 5, bars 3 and 4 are
        /// filled, then bar 5 is appended at index 5.
        /// </summary>
        private void AddNewBarProfile(int barIndex)
        {
            if (barIndex < 0) return;
            if (barIndex <= CurrentBarIndex)
            {
                CreateAllMissingBarProfiles(barIndex);

                BarProfiles.Add(onCreateNewBarProfile(barIndex));

                return;
            }
        }

        protected void CreateAllMissingBarProfiles(int barIndex)
        {
            if (barIndex < 0 || barIndex > CurrentBarIndex) 
                return;

            // Filling starts at the list length and stops before barIndex, leaving that slot for
            // the caller. Nothing is added when the list is already long enough.
            int barToCheckOrAdd = BarProfiles.Count;

            while (barToCheckOrAdd < barIndex)
            {
                _WriteDebugAndPrint("Adding missing profile for bar: " + barToCheckOrAdd, FeatureDetail.Bar, PrintTo.OutputTab1);

                TProfile profile = CreateMissingBarProfiles ? onCreateNewBarProfile(barToCheckOrAdd) : null;

                if (profile != null)
                {
                    // Gap bars had no ticks delivered, so their profiles are seeded from the
                    // stored bar instead.
                    var bar = Bars.GetBar(barToCheckOrAdd);
                    bar.Volume = 0; //simulate margin only

                    profile.Distribute(bar);
                }

                BarProfiles.Add(profile);
                barToCheckOrAdd++;
            }
        }

        protected abstract TProfile onCreateNewBarProfile(int barIndex);
        #endregion
    }
}
