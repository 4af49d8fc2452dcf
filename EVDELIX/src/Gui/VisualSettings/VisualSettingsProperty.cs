/*
 * Holds the settings-UI description of one reflected property of the NinjaScript object passed to
 * the constructor: its PropertyInfo, its display, group and tab labels, its slider range, its
 * child properties and a link to its parent. GetValue and SetValue read and write the live value
 * through PropertyUtil, on the object in ParentPropertyReference, by the property's name. Property
 * and ParentPropertyReference must be set before either call. Name gives a key that stays distinct
 * when nested properties share a name.
 */
using System;
using System.Collections.Generic;
using EVDELIX.Util;

namespace EVDELIX.Gui.VisualSettings
{
    // This class is just for storing, not really implement anything
    class VisualSettingsProperty
    {
        // ------------------------------------------------------
        // Fields
        // ------------------------------------------------------
        public NinjaTrader.NinjaScript.NinjaScriptBase Indicator { get; private set; }
        
        public bool TopSpace { get; set; }
        public bool Slider { get; set; }
		public int  RangeMin { get; set; }
		public int  RangeMax { get; set; }
        /// <summary>
        /// The constructor does not set this list, so it stays null until a caller assigns it.
        /// </summary>
        public List<VisualSettingsProperty> Properties { get; set; }

		/// <summary>
		/// The backing fields are typed object and cast back in the getters, so each getter returns
		/// exactly the string last set, null included.
		/// </summary>
		object displayName = "";
        public string DisplayName { get { return (string)displayName; } set { displayName = value; } }

        object groupName = "";
        public string GroupName { get { return (string)groupName; } set { groupName = value; } }
        object tabName = "";
        public string TabName { get { return (string)tabName; } set { tabName = value; } }
        
        object property = null;
        public System.Reflection.PropertyInfo Property
        {
            get { return (System.Reflection.PropertyInfo)property; }
            set { property = value; }
        }

        object parentProperty = null;
        public VisualSettingsProperty ParentProperty
        {
            get { return (VisualSettingsProperty)parentProperty; }
            set { parentProperty = value; }
        }

        object parentPropertyReference = null;
        public object ParentPropertyReference
        {
            get { return parentPropertyReference; }
            set { parentPropertyReference = value; }
        }

        object range = "";
        public string Range
        {
            get { return (string)range; }
            set { range = value; }
        }

        public string Name
        {
            get
            {
                if (Property == null)
                    return "";

                // Example: Width under Stroke under Line gives "Line_Stroke_Width", with each
                // ancestor prepended while walking up the parent chain; every ancestor needs a
                // non-null Property.
                string name = Property.Name;

                // Add parent name, there can be multiple property with same name but different parent
                for (var parent = ParentProperty; parent != null; parent = parent.ParentProperty)
                { 
                    name = parent.Property.Name + "_" + name;              
                }

                return name;
            }
        }

        VisualSettingsExtendedType extendedType;

        public VisualSettingsExtendedType ExtendedType
        {
            get { return extendedType; }
            set { extendedType = value; }
        }


        // ------------------------------------------------------
        // Constructor
        // ------------------------------------------------------

        public VisualSettingsProperty(NinjaTrader.NinjaScript.NinjaScriptBase indicator)
        {
            this.Indicator = indicator;
            this.displayName = "";
            this.groupName = "";
            this.tabName = "";
            this.range = "";
        }

        // ------------------------------------------------------
        // Public Methods
        // ------------------------------------------------------
        public object GetValue()
        {
            // Reads Property.Name first, so a null Property throws before PropertyUtil is reached.
            return PropertyUtil.GetPropertyValue(this.ParentPropertyReference, this.Property.Name);
        }

        public void SetValue(object value)
        {
            PropertyUtil.SetPropertyValue(this.ParentPropertyReference, this.Property.Name, value);
        }
    }
}
