using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using EVDELIX.Util.Converter;

namespace EVDELIX.Common {
    /// <summary>
    /// The converter is named by string, so renaming or moving that class breaks this link without
    /// a compile error.
    /// </summary>
    [TypeConverter("EVDELIX.Util.Converter.ConfigurableObjectConverter")]
    public abstract class ConfigurableObjectBase : ObjectBase, IConfigurable {
        private string[] excludedProperties;

        /// <summary>
        /// Properties to be excluded.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public string[] ExcludedProperties {
            // A null array is read as empty, so the callers below never need a null check.
            get => excludedProperties ?? new string[0];
            set {
                if(value != excludedProperties)
                    excludedProperties = value;
            }
        }

        protected ConfigurableObjectBase() {
        }

        /// <summary>
        /// Specifies whether is a property must me visible.
        /// </summary>
        /// <param name="property">property in question</param>
        /// <returns>True if the property is visible, false otherwise.</returns>
        protected virtual bool onIsPropertyVisible(string property) {
            return true;
        }

        /// <summary>
        /// Specifies whether is a property is enabled.
        /// </summary>
        /// <param name="property">property in question</param>
        /// <returns>True if the property is enabled, false otherwise.</returns>
        protected virtual bool onIsPropertyEnabled(string property) {
            return true;
        }

        /// <summary>
        /// Gets label of an object
        /// </summary>
        protected virtual string onGetLabel() {
            // Defaults to an empty label, so any subclass that does not override this has no
            // label.
            return "";
        }

        /// <inheritdoc />
        public string GetLabel() {
            return onGetLabel();
        }

        /// <inheritdoc />
        public bool IsPropertyVisible(string property) {
            // A property listed in ExcludedProperties is hidden whatever the subclass override
            // returns, and an override can hide further properties but never show an excluded one.
            return !ExcludedProperties.Contains(property) && onIsPropertyVisible(property);
        }

        /// <inheritdoc />
        public bool IsPropertyEnabled(string property) {
            // Exclusion also disables the property, so the same list both hides and locks it.
            return !ExcludedProperties.Contains(property) && onIsPropertyEnabled(property);
        }
    }
}
