/*
 * Supplies property descriptors for property grids showing market analyzer column objects. For
 * objects implementing IDynamicProperties, it gets NinjaTrader's own descriptor set through
 * reflection and otherwise falls back to the base converter. It then wraps descriptors to hide a
 * fixed list of names, or to apply the object's current visibility and enabled state. Other
 * objects get the base descriptors unchanged.
 */
using EVDELIX.Common.ComponentModel;
using EVDELIX.Core;
using EVDELIX.Util.Extensions;
using NinjaTrader.Gui;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
namespace EVDELIX.Util.Converter
{
	internal class MarketAnalyzerColumnConverter : TypeConverter
	{
		/// <summary>
		/// Property names that are forced non-browsable; they are set in the constructor and only
		/// read afterwards.
		/// </summary>
		private readonly ICollection<string> hiddenProperties;

		private readonly ICollection<string> xmlIgnoredProperties;

		[MethodImpl]
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		[MethodImpl]
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			IDynamicProperties dynamicProperties = value as IDynamicProperties;
			if (dynamicProperties == null)
			{
				return base.GetProperties(context, value, attributes);
			}
			PropertyDescriptorCollection propertyDescriptorCollection = null;
			// NinjaTrader's TypeDescriptor class is reached by name in the assembly holding
			// NTMessageBox; if any step (assembly, instance or method) yields null, the collection
			// stays null and the fallback below applies.
			Assembly assembly = Assembly.GetAssembly(typeof(NTMessageBox));
			if (assembly != null)
			{
				object obj = assembly.CreateInstance("NinjaTrader.Gui.TypeDescriptor");
				if (obj != null)
				{
					Type type = obj.GetType();
					MethodInfo method = type.GetMethod("GetSpecialPropertyDescriptors", EVDELIX.Common.Binding.Flags, null, new Type[3]
					{
						typeof(ITypeDescriptorContext),
						typeof(object),
						typeof(Attribute[])
					}, null);
					if (method != null)
					{
						propertyDescriptorCollection = method.Invoke(obj, new object[3]
						{
							context,
							value,
							attributes
						}) as PropertyDescriptorCollection;
					}
				}
			}
			if (propertyDescriptorCollection == null)
			{
				// GetPropertiesSupported returns true here, so this takes the base converter
				// branch.
				propertyDescriptorCollection = (GetPropertiesSupported(context) ? base.GetProperties(context, value, attributes) : TypeDescriptor.GetProperties(value, attributes));
			}
			PropertyDescriptorCollection properties = new PropertyDescriptorCollection(null);
			foreach (PropertyDescriptor item in propertyDescriptorCollection)
			{
				List<Attribute> list = new List<Attribute>();
				// Listed names take precedence: they are wrapped with only these attributes, and
				// their DynamicPropertyAttribute is not evaluated.
				if (item.Name.IsIn(hiddenProperties))
				{
					list.Add(new BrowsableAttribute(false));
				}
				if (item.Name.IsIn(xmlIgnoredProperties))
				{
					list.Add(new XmlIgnoreAttribute());
				}
				if (list.Count > 0)
				{
					properties.Add(new PropertyDescriptorExtended(item, ValueGetter, null, list.ToArray()));
				}
				else if (item.Attributes.OfType<DynamicPropertyAttribute>().Count() > 0)
				{
					bool isVisible = dynamicProperties.IsPropertyVisible(item);
					// A hidden property keeps its current read-only state instead of asking the
					// object whether it is enabled.
					bool isEnabled = isVisible ? dynamicProperties.IsPropertyEnabled(item) : !item.IsReadOnly;
					// Only descriptors whose visibility or read-only state must change get
					// wrapped; matching ones pass through unchanged.
					if (isVisible == item.IsBrowsable && isEnabled == !item.IsReadOnly)
					{
						properties.Add(item);
						continue;
					}
					list.Add(new BrowsableAttribute(isVisible));
					list.Add(new ReadOnlyAttribute(!isEnabled));
					properties.Add(new PropertyDescriptorExtended(item, ValueGetter, null, list.ToArray()));
				}
				else
				{
					properties.Add(item);
				}
			}
			return properties;
			// Ignores its argument and returns the component passed to GetProperties, captured by
			// the closure.
			object ValueGetter(object o)
			{
				return value;
			}
		}

		[MethodImpl]
		public MarketAnalyzerColumnConverter()
		{
			hiddenProperties = new string[5]
			{
				"ClusterWidth",
				"DotStyle",
				"ParameterSetName",
				"Type",
				"Volume"
			};
			xmlIgnoredProperties = new string[0];
		}
	}
}
