/*
 * Type converter that builds the property list for an indicator-like object and, when that object
 * reports per-property visibility and enablement, hides or locks properties accordingly.
 * Properties that are both visible and enabled pass through unchanged, and the others are wrapped
 * with extra attributes.
 */
using EVDELIX.Core;
using NinjaTrader.Gui;
using NinjaTrader.NinjaScript;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace EVDELIX.Util.Converter
{
    class IndicatorConverter : IndicatorBaseConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // Uses the base converter's properties when it supports them, and otherwise falls back
            // to plain reflection over the value.
            PropertyDescriptorCollection propertyDescriptorCollection = base.GetPropertiesSupported(context) ? base.GetProperties(context, value, attributes) : TypeDescriptor.GetProperties(value, attributes);
            IDynamicProperties indicatorProperties = value as IDynamicProperties;
            // Objects without dynamic property rules get the unfiltered list.
            if (indicatorProperties == null)
            {
                return propertyDescriptorCollection;
            }
            PropertyDescriptorCollection propertyDescriptorCollection2 = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor propertyDescriptor in propertyDescriptorCollection)
            {
                bool isVisible = indicatorProperties.IsPropertyVisible(propertyDescriptor);
                bool isEnabled = indicatorProperties.IsPropertyEnabled(propertyDescriptor);
                if (isVisible && isEnabled)
                {
                    propertyDescriptorCollection2.Add(propertyDescriptor);
                    continue;
                }
                List<Attribute> list = new List<Attribute>();
                if(!isVisible)
                {
                    list.Add(new BrowsableAttribute(false));
                }
                if(!isEnabled)
                {
                    list.Add(new ReadOnlyAttribute(true));
                }
                // Hidden properties stay in the collection with Browsable(false) rather than being
                // dropped. For example, a visible but disabled property gets only ReadOnly(true),
                // and the wrapper resolves to the same value.
                propertyDescriptorCollection2.Add(new PropertyDescriptorExtended(propertyDescriptor, o => value, null, list.ToArray()));
            }
            return propertyDescriptorCollection2;
        }
    }
}
