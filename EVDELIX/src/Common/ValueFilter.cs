/*
 * Tests a number against a threshold, optionally using its magnitude instead of its signed value.
 * Mode, Size and AbsoluteValue are stored as XML attributes and raise change notifications only
 * when their value differs. Pass applies the test, and the label and visibility overrides follow
 * the current Mode.
 */
using EVDELIX.Util.Extensions;
using NinjaTrader.Data;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace EVDELIX.Common
{
    [XmlType("ValueFilter")]
    public class ValueFilter : ConfigurableCopyableObjectBase
    {
        private ValueFilterMode mode;
        private double size;
        private bool absoluteValue;

        [XmlAttribute("Mode")]
        [Display(Name = "Mode", Order = 1)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public ValueFilterMode Mode
        {
            get { return mode; }
            // The early return on an equal value stops repeated assignments, including those made
            // by onCopyFrom, from raising change notifications.
            set {
                if (value == mode)
                    return;
                mode = value;
                OnPropertyChanged("Mode");
            }
        }

        [XmlAttribute("Size")]
        [Display(Name = "Size", Order = 2)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public double Size
        {
            get { return size; }
            set
            {
                if (value == size)
                    return;
                size = value;
                OnPropertyChanged("Size");
            }
        }

        [XmlAttribute("AbsoluteValue")]
        [Display(Name = "Absolute value", Order = 3)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public bool AbsoluteValue
        {
            get { return absoluteValue; }
            set
            {
                if (value == absoluteValue)
                    return;
                absoluteValue = value;
                OnPropertyChanged("AbsoluteValue");
            }
        }

        public ValueFilter() { }

        public ValueFilter(ValueFilter other) : base(other) { }

        /// <summary>
        /// Copies the three settings only if the base copy succeeds. They go through the property
        /// setters, so each value that differs raises its own notification.
        /// </summary>
        protected override bool onCopyFrom(object other)
        {
            if (!base.onCopyFrom(other))
                return false;

            var typedOther = other as ValueFilter;

            Mode = typedOther.Mode;
            Size = typedOther.Size;
            AbsoluteValue = typedOther.AbsoluteValue;

            return true;
        }

        /// <summary>
        /// Takes the magnitude first when AbsoluteValue is set. For example, with LargerThan and
        /// Size 2, the value -3 becomes 3 and passes, but without AbsoluteValue it fails.
        /// </summary>
        public bool Pass(double value)
        {
            if (AbsoluteValue)
                value = Math.Abs(value);

            switch (Mode) {
                case ValueFilterMode.None: return true;
                case ValueFilterMode.LargerThan: return value > Size;
                case ValueFilterMode.LargerThanOrEqual: return value >= Size;
                case ValueFilterMode.SmallerThan: return value < Size;
                case ValueFilterMode.SmallerThanOrEqual: return value <= Size;
                // Any mode not listed here rejects every value.
                default: return false;
            }
         }

        protected override string onGetLabel()
        {
            if (Mode == ValueFilterMode.None)
                return "None";

            return string.Format("{0}{1} {2}",
                AbsoluteValue ? Look.Abs.Text + " " : "",
                Mode.GetLabel(),
                Size);
        }

        /// <summary>
        /// Size and AbsoluteValue have no effect while Mode is None, so they are shown only for the
        /// comparison modes.
        /// </summary>
        protected override bool onIsPropertyVisible(string property)
        {
            if (property == "Size" || property == "AbsoluteValue")
                return Mode != ValueFilterMode.None;

            return base.onIsPropertyVisible(property);
        }
    }
}
