using System;
using System.Linq;
using EVDELIX.Drawing;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.OrderFlowChart.Patterns
{
    /// <summary>
    /// Model object that holds all parameters for a particular pattern.
    /// </summary>
    [TypeConverter("EVDELIX.Util.Converter.ConfigurableObjectConverter")]
    public abstract class OrderFlowPatternParametersBase : ConfigurableCopyableDrawingObjectBase, IOrderFlowPatternParameters
    {
        protected OrderFlowPatternParametersBase() { }

        protected OrderFlowPatternParametersBase(object other) : base(other) { }

        #region IsActive

        /// <summary>
        /// New patterns start inactive but visible, so enabling one shows it without a second
        /// switch.
        /// </summary>
        private bool isActive = false;

        [RefreshProperties(RefreshProperties.Repaint), NotifyParentProperty(true)]
        [VisualSettings(false)]
        [Display(Name = "Active", Order = 0)]
        public bool IsActive
        {
            get { return isActive; }
            set 
            {
                if (value != isActive)
                {
                    isActive = value; 
                    OnPropertyChanged("IsActive");
                }
            }
        }

        #endregion
        #region IsVisible

        private bool isVisible = true;

        [RefreshProperties(RefreshProperties.Repaint), NotifyParentProperty(true)]
        [VisualSettings()]
        [Display(Name = "Visible", Order = 0)]
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (value != isVisible)
                {
                    isVisible = value;
                    OnPropertyChanged("IsVisible");
                }
            }
        }

        #endregion


        /// <summary>
        /// Copies all values from the other drawing object
        /// </summary>
        /// <param name="other">A other</param>
        /// <returns>true when copied otherwise false</returns>
        protected override bool onCopyFrom(object other)
        {
            var o = other as OrderFlowPatternParametersBase;
            // The base copy must succeed before these values are read from the other object. When
            // it returns false, this object's active and visible switches keep their current
            // values.
            if (!base.onCopyFrom(other))
                return false;
            // Assigning through the properties raises change notifications only for values that
            // differ.
            IsActive = o.IsActive;
            IsVisible = o.IsVisible;
            return true;
        }

        /// <summary>
        /// Gets the label for this drawing object, which is show in the UI
        /// </summary>
        /// <returns>The label to show in the UI</returns>
        protected override string onGetLabel()
        {
            // The label combines the active state with the subclass text, e.g. "OrderFlowPattern
            // Inactive X" when the subclass returns "X".
            return string.Format("OrderFlowPattern {0} {1}", 
                IsActive ? "Active" : "Inactive",
                onGetPatternParametersLabel());
        }

        /// <summary>
        /// Each concrete pattern supplies the text appended to the label.
        /// </summary>
        protected abstract string onGetPatternParametersLabel();
    }
}
