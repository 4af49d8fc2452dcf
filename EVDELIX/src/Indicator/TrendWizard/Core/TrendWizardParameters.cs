/*
 * Holds the TrendWizard engine's user settings: trade placement mode, a strength level, and
 * whether alerts fire and which sound file they use. Each setter stores the value and raises a
 * change notification only when the value differs, so listeners react once per real change.
 * Defaults come from the base class, then historical data is switched to tick replay.
 */
#region using

using EVDELIX.Common;
using EVDELIX.Core;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using NinjaTrader.Core;

#endregion using

namespace EVDELIX.Indicator.TrendWizard.Core
{
    internal partial class TrendWizardParameters : EngineParametersBase<TrendWizardEngine>
    {
        /// <summary>
        /// Backing fields; writing them directly skips the change notification.
        /// </summary>
        private TradePlacementMode tradePlacementMode;
        private int                strength;
        private bool               alertsEnabled;
        private string             alertsSoundFile;


        #region properties

        public TradePlacementMode TradePlacementMode
        { [MethodImpl(MethodImplOptions.NoInlining)] get => tradePlacementMode; [MethodImpl(MethodImplOptions.NoInlining)] set { if (tradePlacementMode != value) { tradePlacementMode = value; OnPropertyChanged(nameof(TradePlacementMode)); } } }

        /// <summary>
        /// Declares 0 to 100 as the accepted range for validators that read data annotations.
        /// </summary>
        [Range(0, 100)]
        public int Strength
        { [MethodImpl(MethodImplOptions.NoInlining)] get => strength; [MethodImpl(MethodImplOptions.NoInlining)] set { if (strength != value) { strength = value; OnPropertyChanged(nameof(Strength)); } } }

        public bool AlertsEnabled
        { [MethodImpl(MethodImplOptions.NoInlining)] get => alertsEnabled; [MethodImpl(MethodImplOptions.NoInlining)] set { if (alertsEnabled != value) { alertsEnabled = value; OnPropertyChanged(nameof(AlertsEnabled)); } } }

        public string AlertsSoundFile
        { [MethodImpl(MethodImplOptions.NoInlining)] get => alertsSoundFile; [MethodImpl(MethodImplOptions.NoInlining)] set { if (alertsSoundFile != value) { alertsSoundFile = value; OnPropertyChanged(nameof(AlertsSoundFile)); } } }
        #endregion properties


        /// <summary>
        /// Ties these parameters to the TrendWizard product through the base constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TrendWizardParameters() : base(Product.TrendWizard)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onDefaultValues()
        {
            // Runs first so the assignment below overrides any value the base sets for the same
            // property.
            base.onDefaultValues();

            HistoricalDataSource                 = HistoricalDataSource.TickReplay;
        }

    }
}
