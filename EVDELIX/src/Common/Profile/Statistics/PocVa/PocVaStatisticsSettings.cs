/*
 * Holds the settings for a volume-profile statistic that can produce POC, mean, VA mean and two VA
 * levels. The five on/off choices live as bit flags in one PocVaStatisticsMode field, which both
 * CalculationMode and the bool Calculate* properties read and write. Every effective change raises
 * a property-changed notification, and the toggles carry RefreshProperties.All so a property grid
 * re-queries onIsPropertyVisible, which hides VA inputs whose flags are off. The two VA sizes
 * clamp against each other, so defaults and copies assign them in an order that keeps Va1Size
 * below Va2Size. onGetLabel turns the enabled flags and sizes into a short display text.
 */
namespace EVDELIX.Common.Profile.Statistics.PocVa
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;

    using EVDELIX.Common.ComponentModel;
    using EVDELIX.Util.Extensions;

    public class PocVaStatisticsSettings : VolumeProfileStatisticsSettingsBase
    {
        /// <summary>
        /// Shared flag set behind CalculationMode and all five Calculate* properties; changing one
        /// flag through a bool property leaves the other flags as they were.
        /// </summary>
        private PocVaStatisticsMode calculationMode;

        private VaCalculationMode vaMode;
        private VaAlgorithm vaAlgorithm;

        /// <summary>
        /// Percent sizes whose setters keep 1 &lt;= va1Size &lt; va2Size &lt;= 100 once both have
        /// been assigned through the properties; a new instance starts with both at 0.
        /// </summary>
        private int va1Size;
        private int va2Size;

        /// <summary>
        /// Replaces the whole flag set at once and raises a notification for CalculationMode only,
        /// not for the individual Calculate* names.
        /// </summary>
        internal PocVaStatisticsMode CalculationMode
        {
            get
            {
                return this.calculationMode;
            }
            set
            {
                if (value != this.calculationMode)
                {
                    this.calculationMode = value;
                    this.OnPropertyChanged(nameof(this.CalculationMode));
                }
            }
        }

        [Display(Name = "Calculate POC", Order = 5)]
        [RefreshProperties(RefreshProperties.All)]
        public bool CalculatePoc
        {
            get
            {
                // True when the Poc bits are present in the flag set, whatever other flags are
                // also set.
                return this.calculationMode.HasFlag(PocVaStatisticsMode.Poc);
            }
            set
            {
                // Compares against the getter, so re-setting a flag that is already in the
                // requested state changes nothing and raises no notification.
                if (value != this.CalculatePoc)
                {
                    if (value)
                    {
                        this.calculationMode =
                            this.calculationMode.Include(PocVaStatisticsMode.Poc);
                    }
                    else
                    {
                        this.calculationMode = this.calculationMode.Remove(PocVaStatisticsMode.Poc);
                    }

                    // Only this property's name is raised even though the shared flag field
                    // changed; the RefreshProperties attribute is what prompts a grid to reread
                    // the rest.
                    this.OnPropertyChanged(nameof(this.CalculatePoc));
                }
            }
        }

        [Display(Name = "Calculate mean", Order = 6)]
        [RefreshProperties(RefreshProperties.All)]
        public bool CalculateMean
        {
            get
            {
                return this.calculationMode.HasFlag(PocVaStatisticsMode.Mean);
            }
            set
            {
                if (value != this.CalculateMean)
                {
                    if (value)
                    {
                        this.calculationMode =
                            this.calculationMode.Include(PocVaStatisticsMode.Mean);
                    }
                    else
                    {
                        this.calculationMode = this.calculationMode.Remove(PocVaStatisticsMode.Mean);
                    }

                    this.OnPropertyChanged(nameof(this.CalculateMean));
                }
            }
        }

        [Display(Name = "Calculate VA mean", Order = 7)]
        [RefreshProperties(RefreshProperties.All)]
        public bool CalculateVaMean
        {
            get
            {
                return this.calculationMode.HasFlag(PocVaStatisticsMode.VaMean);
            }
            set
            {
                if (value != this.CalculateVaMean)
                {
                    if (value)
                    {
                        this.calculationMode =
                            this.calculationMode.Include(PocVaStatisticsMode.VaMean);
                    }
                    else
                    {
                        this.calculationMode =
                            this.calculationMode.Remove(PocVaStatisticsMode.VaMean);
                    }

                    this.OnPropertyChanged(nameof(this.CalculateVaMean));
                }
            }
        }

        [Display(Name = "Calculate VA #1", Order = 8)]
        [RefreshProperties(RefreshProperties.All)]
        public bool CalculateVa1
        {
            get
            {
                return this.calculationMode.HasFlag(PocVaStatisticsMode.Va1);
            }
            set
            {
                if (value != this.CalculateVa1)
                {
                    if (value)
                    {
                        this.calculationMode =
                            this.calculationMode.Include(PocVaStatisticsMode.Va1);
                    }
                    else
                    {
                        this.calculationMode = this.calculationMode.Remove(PocVaStatisticsMode.Va1);
                    }

                    this.OnPropertyChanged(nameof(this.CalculateVa1));
                }
            }
        }

        [Display(Name = "Calculate VA #2", Order = 9)]
        [RefreshProperties(RefreshProperties.All)]
        public bool CalculateVa2
        {
            get
            {
                return this.calculationMode.HasFlag(PocVaStatisticsMode.Va2);
            }
            set
            {
                if (value != this.CalculateVa2)
                {
                    if (value)
                    {
                        this.calculationMode =
                            this.calculationMode.Include(PocVaStatisticsMode.Va2);
                    }
                    else
                    {
                        this.calculationMode =
                            this.calculationMode.Remove(PocVaStatisticsMode.Va2);
                    }

                    this.OnPropertyChanged(nameof(this.CalculateVa2));
                }
            }
        }

        /// <summary>
        /// Shown only while at least one VA level is enabled, as decided in onIsPropertyVisible.
        /// </summary>
        [Display(Name = "VA mode", Order = 10)]
        public VaCalculationMode VaMode
        {
            get
            {
                return this.vaMode;
            }
            set
            {
                if (value != this.vaMode)
                {
                    this.vaMode = value;
                    this.OnPropertyChanged(nameof(this.VaMode));
                }
            }
        }

        [Display(Name = "VA algorithm", Order = 11)]
        public VaAlgorithm VaAlgorithm
        {
            get
            {
                return this.vaAlgorithm;
            }
            set
            {
                if (value != this.vaAlgorithm)
                {
                    this.vaAlgorithm = value;
                    this.OnPropertyChanged(nameof(this.VaAlgorithm));
                }
            }
        }

        [Display(Name = "VA #1 size (%)", Order = 12)]
        [Range(1, 100)]
        [VisualSettings(Slider = true)]
        public int Va1Size
        {
            get
            {
                return this.va1Size;
            }
            set
            {
                // Keeps Va1Size strictly below Va2Size; the Range(1, 100) attribute alone does not
                // enforce this. With Va2Size at 40, setting 60 stores 39. The lower bound of 1 is
                // applied last, so the stored value never drops below 1.
                value = Math.Min(this.Va2Size - 1, value);
                value = Math.Max(1, value);

                if (value != this.va1Size)
                {
                    this.va1Size = value;
                    this.OnPropertyChanged(nameof(this.Va1Size));
                }
            }
        }

        [Display(Name = "VA #2 size (%)", Order = 13)]
        [Range(1, 100)]
        [VisualSettings(Slider = true)]
        public int Va2Size
        {
            get
            {
                return this.va2Size;
            }
            set
            {
                value = Math.Min(100, value);
                // The lower bound is applied after the cap of 100, so it wins: with Va1Size at 70,
                // setting 50 stores 71.
                value = Math.Max(this.Va1Size + 1, value);

                if (value != this.va2Size)
                {
                    this.va2Size = value;
                    this.OnPropertyChanged(nameof(this.Va2Size));
                }
            }
        }

        /// <summary>
        /// Va2Size is set before Va1Size because Va1Size is capped at Va2Size - 1. With both still
        /// 0, setting Va1Size first would compute Min(-1, 70) = -1 and then store 1.
        /// </summary>
        protected override void onSetDefaultValues()
        {
            base.onSetDefaultValues();
            this.Va2Size = 95;
            this.Va1Size = 70;
        }

        protected override bool onCopyFrom(object other)
        {
            // The result of the as-cast is read only inside the branch taken after base.onCopyFrom
            // reports success.
            var profileSettings = other as PocVaStatisticsSettings;

            if (base.onCopyFrom(other))
            {
                // Copies the whole flag set through the internal property, so all five toggles
                // change together with a single notification.
                this.CalculationMode = profileSettings.CalculationMode;

                this.VaMode = profileSettings.VaMode;
                this.VaAlgorithm = profileSettings.VaAlgorithm;

                // Va1Size is clamped against the current Va2Size, so this order matters. A source
                // with 20/30 copied over a target holding 70/80 gives 20, then 30. A source with
                // 70/80 copied over a target holding 20/30 sets Va2Size first, giving 80, then 70.
                if (profileSettings.Va1Size >= this.Va2Size)
                {
                    this.Va2Size = profileSettings.Va2Size;
                }

                this.Va1Size = profileSettings.Va1Size;
                // Assigned again because the earlier branch runs only when the source's Va1Size
                // would collide with the current Va2Size. Since the source keeps its Va1Size below
                // its Va2Size, Max(Va1Size + 1, value) leaves the source value unchanged here.
                this.Va2Size = profileSettings.Va2Size;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the label by appending one space-terminated token per enabled flag in a fixed
        /// order. For example, with RecalculationSource nonzero and POC plus VA1 at 70 enabled, it
        /// returns "POC VA1 (70) ".
        /// </summary>
        protected override string onGetLabel()
        {
            // The label starts as "POC" when RecalculationSource is 0 and empty otherwise, so the
            // check below must treat both starting values as nothing added.
            var label = this.RecalculationSource == 0 ? "POC" : "";

            if (this.CalculatePoc)
            {
                label += "POC ";
            }

            if (this.CalculateMean)
            {
                label += "MEAN ";
            }

            if (this.CalculateVaMean)
            {
                label += "VAM ";
            }

            if (this.CalculateVa1)
            {
                label += $"VA1 ({this.Va1Size}) ";
            }

            if (this.CalculateVa2)
            {
                label += $"VA2 ({this.Va2Size}) ";
            }

            // Checks the label against its two possible starting values; a match means no flag
            // token was appended, and "NONE" is returned instead of a bare prefix or an empty
            // string.
            if (label.IsIn("", "POC"))
            {
                return "NONE";
            }

            return label;
        }

        /// <summary>
        /// Ties the visibility of the VA inputs to the flags, so a grid refreshed by the toggles
        /// shows only the sizes and options that take effect.
        /// </summary>
        protected override bool onIsPropertyVisible(string property)
        {
            if (property == nameof(this.VaMode))
            {
                // VA mode and algorithm apply to both VA levels, so they stay visible while either
                // one is enabled.
                return this.CalculateVa1 || this.CalculateVa2;
            }

            if (property == nameof(this.VaAlgorithm))
            {
                return this.CalculateVa1 || this.CalculateVa2;
            }

            // Each size is shown only with its own flag; for example, with only VA #2 enabled,
            // Va1Size is hidden but still limits Va2Size from below.
            if (property == nameof(this.Va1Size))
            {
                return this.CalculateVa1;
            }

            if (property == nameof(this.Va2Size))
            {
                return this.CalculateVa2;
            }

            // Any property not handled above falls through to the base class rules.
            return base.onIsPropertyVisible(property);
        }
    }
}
