/*
 * Holds a level caption's text and position as XML attributes, raises a property-changed
 * notification only when a value actually changes, and copies both values from another caption.
 */
using NinjaTrader.NinjaScript;
using System.Xml.Serialization;

namespace EVDELIX.Common.CustomLevel {
    [XmlType("Caption")]
    public class CustomLevelCaption : CopyableObjectBase {
        public CustomLevelCaption() { }
        public CustomLevelCaption(CustomLevelCaption other) : base(other) { }
        public CustomLevelCaption(string text, CustomLevelCaptionPosition position) { Text = text; Position = position; }

        private string text;
        [XmlAttribute("Text")]
        public string Text {
            get { return text; }
            set {
                // A null assignment is ignored, so Text keeps its previous value, and an equal
                // string raises no notification.
                if(value==null || value == text) {
                    return;
                }
                text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        private CustomLevelCaptionPosition position;
        [XmlAttribute("Position")]
        public CustomLevelCaptionPosition Position {
            get { return position; }
            set { 
                if(value==position) {
                    return;
                }
                position = value; 
                OnPropertyChanged(nameof(Position));
            }
        }

        /// <summary>
        /// Copying continues only if the base copy succeeds. Values go through the property
        /// setters, so only values that differ raise notifications, and a null source Text leaves
        /// this caption's Text unchanged.
        /// </summary>
        protected override bool onCopyFrom(object other) {
            if(!base.onCopyFrom(other)) {
                return false;
            }
            CustomLevelCaption o = other as CustomLevelCaption;
            Text = o.Text;
            Position = o.Position;
            return true;
        }
    }
}
