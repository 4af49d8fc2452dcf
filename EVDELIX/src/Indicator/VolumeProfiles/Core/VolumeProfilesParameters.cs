/*
 * Holds the settings for the volume profiles engine: which profile kinds (periodical, cumulative,
 * manual) are calculated, the periodicity and bar count of periodical profiles, the cumulative
 * calculation mode, and the statistics settings for each profile kind. Simple-valued properties
 * raise a change notice only when their value actually changes, while the statistics settings
 * objects are swapped in silently. onDefaultValues applies base defaults first and then fills in
 * this product's historical data defaults and new statistics settings objects. The constructor
 * hides two property names on the POC/VA settings objects, and Free releases all four statistics
 * objects before base cleanup runs.
 */
namespace EVDELIX.Indicator.VolumeProfiles.Core
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using EVDELIX.Common;
    using EVDELIX.Common.Profile.Statistics;
    using EVDELIX.Common.Profile.Statistics.PocVa;
    using EVDELIX.Common.Profile.Statistics.VolumeNodes;
    using EVDELIX.Core;
    using EVDELIX.Indicator.VolumeProfiles.Classes;
    using NinjaTrader.Cbi;
    using NinjaTrader.Data;
    using NinjaTrader.Gui.Chart;
    using PocVaStatisticsSettings = EVDELIX.Common.Profile.Statistics.PocVa.PocVaStatisticsSettings;
    using VolumeNodesStatisticsSettings = EVDELIX.Common.Profile.Statistics.VolumeNodes.VolumeNodesStatisticsSettings;

    internal class VolumeProfilesParameters : EngineParametersBase<VolumeProfilesEngine>
    {
        #region Fields

        /// <summary>
        /// Property names given as ExcludedProperties to the three POC/VA settings objects; the
        /// same array instance is assigned to all three.
        /// </summary>
        private readonly string[] pocVaExcluded = new[] { "IsStatisticsEnabled", "CalculatedFigures" };

        /// <summary>
        /// Backing fields for the notifying properties below; in this class each is written only by
        /// its own property setter.
        /// </summary>
        private bool calculatePeriodicalProfiles;

        private bool calculateCumulativeProfile;

        private bool canCreateManualProfiles;

        private bool saveManualProfiles;

        private PeriodicityType periodicalProfilesPeriodicity;

        private int periodicalProfilesBarsCount;

        private CumulativeProfileCalculationMode cumulativeMode;

        /// <summary>
        /// Statistics settings objects: one POC/VA object per profile kind, plus volume-node
        /// settings for the cumulative profile only. They are created in onDefaultValues and
        /// released and nulled in Free.
        /// </summary>
        private PocVaStatisticsSettings pocVaManual;

        private PocVaStatisticsSettings pocVaPeriodical;

        private PocVaStatisticsSettings pocVaCumulative;

        private VolumeNodesStatisticsSettings vnCumulative;

        private bool smoothEvoValues;

        #endregion

        #region Constructors and destructors

        /// <summary>
        /// Hides the names in pocVaExcluded ("IsStatisticsEnabled" and "CalculatedFigures") from
        /// the three POC/VA settings, so those two properties are left out of their configuration.
        /// </summary>
        public VolumeProfilesParameters()
            : base(Product.VolumeProfiles)
        {
            // The three properties are wrapped in a base-typed array so one assignment runs for
            // each. The loop needs all three to be non-null when it runs, and they are filled in
            // by onDefaultValues.
            foreach (var settings in new ConfigurableObjectBase[] { ManualProfilePocVaSettings, PeriodicalProfilePocVaSettings, CumulativeProfilePocVaSettings })
                settings.ExcludedProperties = pocVaExcluded;
        }

        #endregion

        #region Public properties

        public bool CalculatePeriodicalProfiles
        {
            get
            {
                return this.calculatePeriodicalProfiles;
            }

            set
            {
                // An equal value returns early, so OnPropertyChanged fires only on a real change.
                // Every value-typed property in this class uses this same guard.
                if (value == this.calculatePeriodicalProfiles)
                {
                    return;
                }

                this.calculatePeriodicalProfiles = value;
                // The notice passes the property's own name as a string literal, so renaming the
                // property needs this literal renamed with it.
                this.OnPropertyChanged("CalculatePeriodicalProfiles");
            }
        }

        public bool CalculateCumulativeProfile
        {
            get
            {
                return this.calculateCumulativeProfile;
            }

            set
            {
                if (value == this.calculateCumulativeProfile)
                {
                    return;
                }

                this.calculateCumulativeProfile = value;
                this.OnPropertyChanged("CalculateCumulativeProfile");
            }
        }

        public bool CanCreateManualProfiles
        {
            get
            {
                return this.canCreateManualProfiles;
            }

            set
            {
                if (value == this.canCreateManualProfiles)
                {
                    return;
                }

                this.canCreateManualProfiles = value;
                this.OnPropertyChanged("CanCreateManualProfiles");
            }
        }

        /// <summary>
        /// Backed by the field saveManualProfiles, but the notice carries the property name
        /// SaveManualProfile, not the field name.
        /// </summary>
        public bool SaveManualProfile
        {
            get
            {
                return this.saveManualProfiles;
            }

            set
            {
                if (value == this.saveManualProfiles)
                {
                    return;
                }

                this.saveManualProfiles = value;
                this.OnPropertyChanged("SaveManualProfile");
            }
        }

        public PeriodicityType PeriodicalProfilePeriodicity
        {
            get
            {
                return this.periodicalProfilesPeriodicity;
            }

            set
            {
                if (value == this.periodicalProfilesPeriodicity)
                {
                    return;
                }

                this.periodicalProfilesPeriodicity = value;
                this.OnPropertyChanged("PeriodicalProfilePeriodicity");
            }
        }

        /// <summary>
        /// Range is only validation metadata. The setter itself stores zero or negative values, and
        /// the 1 to int.MaxValue limit applies only where DataAnnotations validation is run against
        /// this object.
        /// </summary>
        [Range(1, int.MaxValue)]
        public int PeriodicalProfileBarsCount
        {
            get
            {
                return this.periodicalProfilesBarsCount;
            }

            set
            {
                if (value == this.periodicalProfilesBarsCount)
                {
                    return;
                }

                this.periodicalProfilesBarsCount = value;
                this.OnPropertyChanged("PeriodicalProfileBarsCount");
            }
        }

        public CumulativeProfileCalculationMode CumulativeProfileCalculationMode
        {
            get
            {
                return this.cumulativeMode;
            }

            set
            {
                if (value == this.cumulativeMode)
                {
                    return;
                }

                this.cumulativeMode = value;
                this.OnPropertyChanged("CumulativeProfileCalculationMode");
            }
        }

        /// <summary>
        /// The four statistics properties have private setters, so only this class can replace
        /// them, and the setters raise no
        /// change notice.
        /// </summary>
        public PocVaStatisticsSettings ManualProfilePocVaSettings
        {
            get
            {
                return this.pocVaManual;
            }

            set
            {
                this.pocVaManual = value;
            }
        }

        public PocVaStatisticsSettings PeriodicalProfilePocVaSettings
        {
            get
            {
                return this.pocVaPeriodical;
            }

            set
            {
                this.pocVaPeriodical = value;
            }
        }

        public PocVaStatisticsSettings CumulativeProfilePocVaSettings
        {
            get
            {
                return this.pocVaCumulative;
            }

            set
            {
                this.pocVaCumulative = value;
            }
        }

        /// <summary>
        /// Only the cumulative profile has volume-node settings. onDefaultValues creates them with
        /// the type's own defaults and sets no values on them.
        /// </summary>
        public VolumeNodesStatisticsSettings CumulativeProfileVolumeNodesSettings
        {
            get
            {
                return this.vnCumulative;
            }

            set
            {
                this.vnCumulative = value;
            }
        }

        public bool SmoothEvoValues
        {
            get
            {
                return this.smoothEvoValues;
            }

            set
            {
                if (value == this.smoothEvoValues)
                {
                    return;
                }

                this.smoothEvoValues = value;
                this.OnPropertyChanged("SmoothEvoValues");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each of the four statistics objects is handed to Disposer first, and then its field is
        /// nulled so this instance keeps no reference to it. base.Free is called last, so base
        /// cleanup runs only after this class has released its own objects.
        /// </summary>
        internal override void Free()
        {
            Disposer.FreeObject(this.pocVaManual);
            Disposer.FreeObject(this.pocVaPeriodical);
            Disposer.FreeObject(this.pocVaCumulative);
            Disposer.FreeObject(this.vnCumulative);
            this.pocVaManual = null;
            this.pocVaPeriodical = null;
            this.pocVaCumulative = null;
            this.vnCumulative = null;
            base.Free();
        }

        protected override void onDefaultValues()
        {
            // Base defaults are applied first, so the assignments below override any value the
            // base sets for the same properties.
            base.onDefaultValues();

            // These two base-class settings get this product's defaults: historical bars are
            // processed, with one-minute data as the source.
            this.ProcessHistoricalData = true;
            this.HistoricalDataSource = HistoricalDataSource.OneMinuteData;

            // CalculationMode is a combination of flags. Periodical profiles compute Poc, VaMean
            // and Va1 together, while the cumulative and manual profiles leave out VaMean and
            // compute only Poc and Va1.
            this.PeriodicalProfilePocVaSettings = new PocVaStatisticsSettings()
                                             {
                                                 CalculationMode = PocVaStatisticsMode.Poc | PocVaStatisticsMode.VaMean |
                                                                        PocVaStatisticsMode.Va1,
                                                 RecalculationSource = VolumeProfileStatisticsRecalculationSource.Timer,
                                                 RecalculationInterval = 30
                                             };

            this.CumulativeProfilePocVaSettings = new PocVaStatisticsSettings()
                                             {
                                                 CalculationMode = PocVaStatisticsMode.Poc |
                                                                    PocVaStatisticsMode.Va1,
                                                 RecalculationSource = VolumeProfileStatisticsRecalculationSource.Timer,
                                                 RecalculationInterval = 30
                                             };

            // All three POC/VA objects use the Timer recalculation source. Manual profiles get
            // RecalculationInterval 5, against 30 for the periodical and cumulative ones, so
            // manual profiles are recalculated on a shorter interval.
            this.ManualProfilePocVaSettings = new PocVaStatisticsSettings()
                                             {
                                                 CalculationMode = PocVaStatisticsMode.Poc |
                                                                    PocVaStatisticsMode.Va1,
                                                 RecalculationSource = VolumeProfileStatisticsRecalculationSource.Timer,
                                                 RecalculationInterval = 5
                                             };

            // Replacing these properties raises no change notice, so listeners are not told of
            // these new default objects.
            this.CumulativeProfileVolumeNodesSettings = new VolumeNodesStatisticsSettings();
        }

        #endregion
    }
}
