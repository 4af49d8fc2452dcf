/*
 * Holds the display switches and hot-key text that the custom-levels renderer reads, on top of the
 * shared renderer-parameter base. Each setter compares the new value with the stored one and
 * raises a property-changed notification only on a real change, so listeners are not woken by
 * repeated assignments. Defaults come from the base first, then two level switches follow the
 * result of license checks.
 */
using EVDELIX.Core.License;
using NinjaTrader.Cbi;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;
using EVDELIX.Common;
using EVDELIX.Core.Render;
using EVDELIX.Indicator.CustomLevels.Core;

namespace EVDELIX.Indicator.CustomLevels.Render
{
    class CustomLevelsRendererParameters : RendererParametersBase<CustomLevelsParameters, CustomLevelsEngine>
    {
        /// <summary>
        /// The backing fields start as false, and the hot key as null, until a setter or
        /// onDefaultValues assigns them.
        /// </summary>
        private bool showChartLevels;
        private bool showSyroVexLevels;
        private bool showAllLinkedLevels;
        private bool showLinkedLevelsForLevelUnderCursor;
        private bool showActiveAlertsForLevelUnderCursor;
        private bool autoShowNewFileLevels;
        private string addEditLevelHotKey;

        public CustomLevelsRendererParameters(CustomLevelsParameters parameters) : base(parameters)
        {
        }

        public override bool SupportsVisualSettings
        {
            get { return true; }
        }

        public bool AutoShowNewFileLevels
        {
            get { return autoShowNewFileLevels; }
            set
            {
                // The early return stops an unchanged assignment from raising a notification.
                if(value == autoShowNewFileLevels)
                    return;

                autoShowNewFileLevels = value;
                OnPropertyChanged("AutoShowNewFileLevels");
            }
        }

        public bool ShowChartLevels
        {
            get { return showChartLevels; }
            set
            {
                if (value == showChartLevels)
                    return;

                showChartLevels = value;
                OnPropertyChanged("ShowChartLevels");
            }
        }

        public bool ShowSyroVexLevels
        {
            get { return showSyroVexLevels; }
            set
            {
                if (value == showSyroVexLevels)
                    return;

                showSyroVexLevels = value;
                OnPropertyChanged("ShowSyroVexLevels");
            }
        }

        public bool ShowAllLinkedLevels
        {
            get { return showAllLinkedLevels; }
            set
            {
                if (value == showAllLinkedLevels)
                    return;

                showAllLinkedLevels = value;
                OnPropertyChanged("ShowAllLinkedLevels");
            }
        }

        public bool ShowLinkedLevelsForLevelUnderCursor
        {
            get { return showLinkedLevelsForLevelUnderCursor; }
            set
            {
                if (value == showLinkedLevelsForLevelUnderCursor)
                    return;

                showLinkedLevelsForLevelUnderCursor = value;
                OnPropertyChanged("ShowLinkedLevelsForLevelUnderCursor");
            }
        }

        public bool ShowActiveAlertsForLevelUnderCursor
        {
            get { return showActiveAlertsForLevelUnderCursor; }
            set
            {
                if (value == showActiveAlertsForLevelUnderCursor)
                    return;

                showActiveAlertsForLevelUnderCursor = value;
                OnPropertyChanged("ShowActiveAlertsForLevelUnderCursor");
            }
        }
        
        public string AddEditLevelHotKey
        {
            get { return addEditLevelHotKey; }
            set
            {
                // String equality compares by value, so assigning equal hot-key text raises
                // nothing, and null replacing null also counts as unchanged.
                if (value == addEditLevelHotKey)
                    return;

                addEditLevelHotKey = value;
                OnPropertyChanged("AddEditLevelHotKey");
            }
        }

        /// <summary>
        /// The base runs first so that the two license-based assignments come last and override
        /// anything the base step set.
        /// </summary>
        protected override void onDefaultValues()
        {
            base.onDefaultValues();

            // Going through the properties rather than the fields means a switch that turns from
            // false to true raises its notification, while a failed check leaves it false and
            // raises nothing.
            ShowSyroVexLevels = EvdelixLicenseManager.Instance.SimplyVerifyLicense(Product.SyroVex);
            // The other four switches and the hot key are not set here, so they keep false and
            // null.
            ShowChartLevels = EvdelixLicenseManager.Instance.SimplyVerifyLicense(Product.CustomLevels);
        }
    }
}
