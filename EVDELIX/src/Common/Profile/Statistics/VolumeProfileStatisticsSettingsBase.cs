/*
 * Holds the shared settings for profile statistics: what triggers recalculation, the timer
 * interval, whether timer work runs in a thread, and which data type is used. Each setter stores a
 * value and raises a property change only when the value differs from the current one. Every such
 * change invokes the Changed delegate before the base handling runs. Copying from another settings
 * object goes through the same setters, so copied values that differ also signal Changed. The
 * visibility rules hide the timer options unless the timer source is selected.
 */
#region Using Directives
using EVDELIX.Common.ComponentModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations; 
using System.Runtime.CompilerServices;
#endregion

namespace EVDELIX.Common.Profile.Statistics
{
    internal delegate void ProfileStatisticsSettingsChanged();

    public abstract class VolumeProfileStatisticsSettingsBase : ConfigurableCopyableObjectBase, IProfileStatisticsSettings
    {
        #region Variables
        private VolumeProfileStatisticsDataType dataType;
        private bool callTimerRecalculationInThread;
        private VolumeProfileStatisticsRecalculationSource recalculationSource;
        private int recalculationInterval;

        /// <summary>
        /// Invoked on each property change of these settings; it takes no arguments, so listeners
        /// read the current values themselves.
        /// </summary>
        internal ProfileStatisticsSettingsChanged Changed;
        #endregion

        #region Properties

        [VisualSettings(false)]
        [RefreshProperties(System.ComponentModel.RefreshProperties.All)]
        [Display(Name = "Recalculation source", Order = 1)]
        public VolumeProfileStatisticsRecalculationSource RecalculationSource
        {
            get { return recalculationSource; }
            set
            {
                if (value == recalculationSource)
                    return;
                recalculationSource = value;
                OnPropertyChanged("RecalculationSource");
            }
        }

        [VisualSettings(false)]
        [RefreshProperties(System.ComponentModel.RefreshProperties.All)]
        [Range(1, 60)]
        [Display(Name = "Recalculation interval", Order = 2)]
        public int RecalculationInterval
        {
            get { return recalculationInterval; }
            set
            {
                if (value == recalculationInterval)
                    return;
                recalculationInterval = value;
                OnPropertyChanged("RecalculationInterval");
            }
        }

        [VisualSettings(false)]
        [Display(Name = "Call timer recalculation in thread", Order = 3)]
        public bool CallTimerRecalculationInThread
        {
            get { return callTimerRecalculationInThread; }
            set
            {
                if (value == callTimerRecalculationInThread)
                    return;
                callTimerRecalculationInThread = value;
                OnPropertyChanged("CallTimerRecalculationInThread");
            }
        }

        [Display(Name = "Data type", Order = 4)]
        public VolumeProfileStatisticsDataType DataType
        {
            get { return dataType; }
            set
            {
                if (value == dataType)
                    return;
                dataType = value;
                OnPropertyChanged("DataType");
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Defaults are applied during construction, before any Changed listener can be attached.
        /// </summary>
        protected VolumeProfileStatisticsSettingsBase() { SetDefaultValues(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool onCopyFrom(object other)
        {
            if (!base.onCopyFrom(other))
                return false;

            var src = other as VolumeProfileStatisticsSettingsBase;

            // These values are assigned through the setters, so only values that differ from the
            // current ones raise notifications and Changed.
            RecalculationSource = src.RecalculationSource;
            RecalculationInterval = src.RecalculationInterval;
            CallTimerRecalculationInThread = src.CallTimerRecalculationInThread;
            DataType = src.DataType;

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool onPropertyChangedAction(string propertyName, ISet<string> notifyAlso)
        {
            // Changed fires before the base class handles the change, whatever the property name.
            callChanged();
            return base.onPropertyChangedAction(propertyName, notifyAlso);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void callChanged()
        {
            // The delegate is read once into a local, so it cannot become null between the check
            // and the call if a listener is removed in between.
            var c = Changed;
            if (c != null)
                c();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool onIsPropertyVisible(string property)
        {
            if (property == "RecalculationInterval")
                return RecalculationSource == VolumeProfileStatisticsRecalculationSource.Timer;

            if (property == "CallTimerRecalculationInThread")
            {
                // The thread option shows only for a timer source with an interval of at least 30:
                // an interval of 45 shows it, 20 hides it, and any non-timer source hides it
                // whatever the interval.
                if (RecalculationSource == VolumeProfileStatisticsRecalculationSource.Timer)
                    return RecalculationInterval >= 30;
                return false;
            }

            return base.onIsPropertyVisible(property);
        } 
        #endregion
    }
}
