using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

using EVDELIX.Common;
using EVDELIX.Util.Converter;

namespace EVDELIX.Drawing
{
	/// <summary>
	/// Provides an easily accessible abstract configurable drawing object
	/// </summary>
	[TypeConverter("EVDELIX.Util.Converter.ConfigurableObjectConverter")]
	public abstract class ConfigurableDrawingObjectBase : DrawingObjectBase, IConfigurable
	{
		private string[] excludedProperties;

		/// <see cref="EVDELIX.Common.IConfigurable.ExcludedProperties"/>
		[XmlIgnore()]
		[Browsable(false)]
		public string[] ExcludedProperties
		{
			// A null field reads as an empty array, so the Contains checks below never receive
			// null and nothing is excluded.
			get { return excludedProperties ?? new string[] { }; }
			// This compares references, so assigning an equal but separate array still replaces
			// the field.
			set { if (value != excludedProperties) excludedProperties = value; }
		}

		protected ConfigurableDrawingObjectBase() : base() { }

		/// <seealso cref="onGetLabel()"/>
		public string GetLabel()
		{ return onGetLabel(); }
		/// <summary>
		/// To be overridden in derived classes
		/// </summary>
		/// <returns>A prompted label for this object</returns>
		/// <seealso cref="GetLabel()"/>
		protected virtual string onGetLabel() { return ""; }

		/// <see cref="EVDELIX.Common.IConfigurable.IsPropertyVisible(string)"/>
		/// <seealso cref="onIsPropertyVisible(string)"/>
		public bool IsPropertyVisible(string property)
		{
			// An excluded name is always hidden, whatever onIsPropertyVisible would return.
			if (ExcludedProperties.Contains(property)) return false;
			return onIsPropertyVisible(property);
		}

		/// <see cref="EVDELIX.Common.IConfigurable.IsPropertyEnabled(string)"/>
		/// <seealso cref="onIsPropertyEnabled(string)"/>
		public bool IsPropertyEnabled(string property)
		{ if (ExcludedProperties.Contains(property)) return false; return onIsPropertyEnabled(property); }

		/// <summary>
		/// To be overridden in derived classes
		/// </summary>
		/// <param name="property">The property's name to test</param>
		/// <returns>The default result is 'true'</returns>
		/// <seealso cref="IsPropertyVisible(string)"/>
		protected virtual bool onIsPropertyVisible(string property) { return true; }

		/// <summary>
		/// To be overridden in derived classes
		/// </summary>
		/// <param name="property">The property's name to test</param>
		/// <returns>The default result is 'true'</returns>
		/// <seealso cref="IsPropertyEnabled(string)"/>
		protected virtual bool onIsPropertyEnabled(string property) { return true; }
	}
}
