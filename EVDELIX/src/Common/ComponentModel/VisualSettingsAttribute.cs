/*
 * Attribute holding display settings for a member: whether it is shown, which tab it goes on,
 * slider use, extra space above it and an extended type. Every constructor funnels through the
 * bool constructor, which sets the defaults that the others then override.
 */
namespace EVDELIX.Common.ComponentModel
{
    using System;
    using EVDELIX.Gui.VisualSettings;

    class VisualSettingsAttribute : Attribute
    {
        private bool displayProperty;
        private string tabName;
        private bool slider;
        private bool topSpace;
        private VisualSettingsExtendedType extendedType;

        public bool DisplayProperty
        {
            get { return this.displayProperty; }
            set { this.displayProperty = value; }
        }

        public string TabName
        {
            get { return this.tabName; }
            set { this.tabName = value; }
        }

        public bool Slider
        {
            get { return this.slider; }
            set { this.slider = value; }
        }

        public bool TopSpace
        {
            get { return this.topSpace; }
            set { this.topSpace = value; }
        }

        public VisualSettingsExtendedType ExtendedType
        {
            get { return this.extendedType; }
            set { this.extendedType = value; }
        }

        /// <summary>
        /// The argument is stored unchanged in DisplayProperty, and the other settings get
        /// defaults: the general tab, no slider, no top space and no extension.
        /// </summary>
        public VisualSettingsAttribute(bool hideInChart)
        {
            this.displayProperty = hideInChart;
            this.tabName = Constants.GeneralTabName;
            this.Slider = false;
            this.TopSpace = false;
            this.ExtendedType = VisualSettingsExtendedType.NoExtension;
        }

        public VisualSettingsAttribute() : this(true)
        {
        }

        /// <summary>
        /// Runs the default setup first, so the ExtendedType set here replaces NoExtension.
        /// </summary>
        public VisualSettingsAttribute(VisualSettingsExtendedType extendedType) : this(true)
        {
            this.ExtendedType = extendedType;
        }
    }
}
