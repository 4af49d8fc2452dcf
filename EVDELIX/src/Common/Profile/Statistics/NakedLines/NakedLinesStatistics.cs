/*
 * Keeps one naked line per line type, built from the point-of-control, mean and value-area result
 * of the sibling PocMeanVa statistics on the same parent profile. Recalculation is allowed only
 * when that sibling exists and is valid. It then locks the data source and replaces each enabled
 * line with a new one anchored at the data source's start bar. After that it asks every stored
 * line to check for hits from the bar after the current end bar. The dictionary is handed to each
 * result made by onCreateResult, and Free nulls it, after which the statistics reports itself
 * invalid.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using EVDELIX.Common.Profile.Statistics.PocVa;

namespace EVDELIX.Common.Profile.Statistics.NakedLines {
    internal class NakedLinesStatistics : VolumeProfileStatisticsBase<NakedLinesStatisticsSettings, NakedLinesStatisticsResult> {
        /// <summary>
        /// Keyed by NakedLineType, so at most one line of each type is held, and a later
        /// recalculation overwrites the earlier line of that type instead of adding another.
        /// </summary>
        private Dictionary<NakedLineType, NakedLine> nakedLines = new Dictionary<NakedLineType, NakedLine>();

        public NakedLinesStatistics(VolumeProfile parent, NakedLinesStatisticsSettings settings, VolumeProfileDataType dataType = VolumeProfileDataType.Total)
            : base(parent, settings, dataType) { }

        public override VolumeProfileStatisticsType Type {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return VolumeProfileStatisticsType.NakedLines; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void Free() {
            // The dictionary's contents are freed before the field is nulled, and from then on
            // onIsValid returns false.
            Disposer.FreeDictionary<NakedLineType, NakedLine>(nakedLines, null, null);
            nakedLines = null;

            base.Free();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool onIsValid() {
            // Validity depends only on the dictionary still existing, so it turns false only after
            // Free.
            return nakedLines != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override NakedLinesStatisticsResult onCreateResult() {
            return new NakedLinesStatisticsResult(nakedLines);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override NakedLinesStatisticsSettings onCreateSettings(NakedLinesStatisticsSettings settings) {
            // Records whether the settings object was made here: false when the caller supplied
            // one, true when a default instance is created.
            createdNewSettings = false;

            if (settings != null)
                return settings;

            createdNewSettings = true;

            return new NakedLinesStatisticsSettings();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override IVolumeProfileStatisticsDataSource onCreateDataSource(bool deepCopy = false) {
            // The source is built with deepCopy false, so its PocVa properties look up the sibling
            // statistics on the parent at each access.
            return new NakedLinesStatisticsDataSource(Parent as VolumeProfile, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool onCanRecalculate(bool force) {
            // Naked lines derive from the PocMeanVa statistics of the same profile, so
            // recalculating is allowed only when that sibling is present and valid. The cast
            // assumes that entry is a PocVaStatistics.
            PocVaStatistics pocVaStatistics = (PocVaStatistics)Parent.GetStatistics(VolumeProfileStatisticsType.PocMeanVa);

            return pocVaStatistics != null && pocVaStatistics.IsValid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onRecalculate(IVolumeProfileStatisticsDataSource dataSource, bool force = false) {
            // A data source of any other type makes the method return without changing anything.
            NakedLinesStatisticsDataSource _dataSource = dataSource as NakedLinesStatisticsDataSource;

            if (_dataSource == null)
                return;

            Object lck = _dataSource.Sync;
            Boolean _lock = false;

            try {
                // Monitor.Enter sets _lock only once the lock is actually taken, so finally
                // releases it only if it was acquired, even when an exception is raised inside.
                Monitor.Enter(lck, ref _lock);

                // Without a PocVa result no line is added or replaced, and the hit check is
                // skipped too.
                if (!_dataSource.PocVaIsValid)
                    return;

                // Each enabled level yields a new NakedLine at the result's current price,
                // anchored at StartBarIndex. It takes the place of the earlier line object of that
                // type.
                if (_dataSource.PocVaSettings.CalculatePoc)
                    AddOrUpdate(new NakedLine(_dataSource.Engine, NakedLineType.Poc, _dataSource.PocVaResult.Poc, _dataSource.StartBarIndex));

                if (_dataSource.PocVaSettings.CalculateMean)
                    AddOrUpdate(new NakedLine(_dataSource.Engine, NakedLineType.Mean, _dataSource.PocVaResult.Mean, _dataSource.StartBarIndex));

                if (_dataSource.PocVaSettings.CalculateVaMean)
                    AddOrUpdate(new NakedLine(_dataSource.Engine, NakedLineType.VaMean, _dataSource.PocVaResult.VaMean, _dataSource.StartBarIndex));

                if (_dataSource.PocVaSettings.CalculateVa1) {
                    // Value-area lines are added as a low/high pair, and only when the value-area
                    // object is present. If it is null, a pair stored by an earlier run stays in
                    // the dictionary.
                    if (_dataSource.PocVaResult.Va1 != null) {
                        AddOrUpdate(new NakedLine(_dataSource.Engine, NakedLineType.Va1Low, _dataSource.PocVaResult.Va1.Low, _dataSource.StartBarIndex));
                        AddOrUpdate(new NakedLine(_dataSource.Engine, NakedLineType.Va1High, _dataSource.PocVaResult.Va1.High, _dataSource.StartBarIndex));
                    }
                }

                if (_dataSource.PocVaSettings.CalculateVa1) {
                    if (_dataSource.PocVaResult.Va2 != null) {
                        AddOrUpdate(new NakedLine(_dataSource.Engine, NakedLineType.Va2Low, _dataSource.PocVaResult.Va2.Low, _dataSource.StartBarIndex));
                        AddOrUpdate(new NakedLine(_dataSource.Engine, NakedLineType.Va2High, _dataSource.PocVaResult.Va2.High, _dataSource.StartBarIndex));
                    }
                }

                // Hits are checked from the bar after CurrentEndBarIndex, and barTo keeps its
                // default of -1.
                CheckHit(_dataSource.CurrentEndBarIndex + 1);
            }
            finally {
                if (_lock)
                    Monitor.Exit(lck);
            }
        }

        /// <summary>
        /// A null line is ignored. Any other line is stored under its type, replacing an existing
        /// entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddOrUpdate(NakedLine line) {
            if (line == null)
                return;

            if (!nakedLines.ContainsKey(line.Type))
                nakedLines.Add(line.Type, line);
            else
                nakedLines[line.Type] = line;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean Remove(NakedLineType type) {
            return nakedLines.Remove(type);
        }

        /// <summary>
        /// Removes the entry only when the stored line is this same instance, so an old line object
        /// cannot remove a newer one of the same type. It returns false for null, an absent type or
        /// a different instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean Remove(NakedLine line) {
            if (line == null)
                return false;

            if (nakedLines.ContainsKey(line.Type) && ReferenceEquals(nakedLines[line.Type], line))
                return Remove(line.Type);

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckHit(Int32 barFrom, Int32 barTo = -1) {
            foreach (NakedLine line in nakedLines.Values)
                line.CheckHit(barFrom, barTo);
        }
    }
}
