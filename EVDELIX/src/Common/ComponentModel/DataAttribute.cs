/*
 * Attribute that attaches a text label and an optional numeric value to the member it decorates;
 * both stay settable after construction.
 */
namespace EVDELIX.Common.ComponentModel
{
    using System;

    class DataAttribute : Attribute
    {
        private string label;
        private double? value;

        public string Label
        {
            get { return this.label; }
            set { this.label = value; }
        }

        public double? Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        /// <summary>
        /// Chains to the two-argument constructor with a null value, so Value reports no number.
        /// </summary>
        public DataAttribute(string label) : this(label, null)
        {
        }

        public DataAttribute(string label, double? value)
        {
            this.label = label;
            this.value = value;
        }
    }
}
