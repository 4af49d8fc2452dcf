/*
 * Abstract base for a configurable condition that holds both a numeric and a text condition, with
 * ConditionType choosing which one is active. CurrentCondition resolves that choice, and the
 * display texts, Description and default Name all come from it through virtual hooks that
 * subclasses may override. Subclasses call CheckCondition to test a value against the active
 * condition. They call ApplyConditionChanges to detect, by comparing UniqueConditionId results,
 * that the condition changed since the last call, and to run onConditionChanged when it did.
 * Brushes are persisted through string properties, and onIsPropertyVisible shows only the active
 * condition's editor.
 */
#region Using declarations
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using EVDELIX.Util.Serializer;
using EVDELIX.Util;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.SuperDom;
using System.Windows.Media;
using NinjaTrader.NinjaScript.DrawingTools;
using EVDELIX.Common.Condition;
#endregion

using NinjaTrader.NinjaScript;

namespace EVDELIX.Common.Condition
{
	[CategoryDefaultExpanded(true)]
	public abstract class ConditionDetailBase : ConfigurableCopyableObjectBase, IConditionDetail
	{
		protected const string Group_Condition = "(#) Condition";
		
		#region  Private fields 

		private string previousUniqueId;
		private ConditionType conditionType;
		private NumericCondition numericCondition;
		private TextCondition textCondition;
		private System.Windows.Media.Brush backgroundColor = System.Windows.Media.Brushes.LightGray; 
		private System.Windows.Media.Brush foregroundColor = System.Windows.Media.Brushes.Black;
		#endregion

		/// <summary>
		/// Returns null for any ConditionType other than Numeric or Text; the description and text
		/// hooks below dereference it, so they require one of those two types.
		/// </summary>
		internal ICondition CurrentCondition
		{
			get
			{
				switch(ConditionType)
				{
					case ConditionType.Numeric:
						return NumericCondition;
					case ConditionType.Text:
						return TextCondition;
					default:
						return null;
				}
			}
		}

		internal string Description
		{
			get
			{
				return onGetDescription();
			}
		}
		
		internal string ConditionText
		{
			get
			{
				return onGetConditionText();
			}
		}
	
		internal string ConditionFullText
		{
			get
			{
				return onGetConditionFullText();
			}
		}
		
		#region  Properties

		[XmlIgnore]
		[Browsable(false)]
		public string Name
		{
			// A non-null result from the onCreateName override takes precedence; otherwise the
			// name is the active condition's full text.
			get
			{
				string result = onCreateName();
				if(result != null)
					return result;
				return string.Format("{0}", ConditionFullText);
			}
		}

		[RefreshProperties(RefreshProperties.All)]
		[XmlElement("ConditionType")]
		[Display(GroupName = Group_Condition, Name = "Condition type", Order = 1)]
		public ConditionType ConditionType
		{
			get { return conditionType; }
			set 
			{
				// ConditionText and ConditionFullText are computed from the active condition, so
				// they are announced as changed together with the type.
				if (value != conditionType)  
				{
					conditionType = value;
					OnPropertyChanged("ConditionType");	
					OnPropertyChanged("ConditionFullText");
					OnPropertyChanged("ConditionText");
				}
				
			}
		}
		
		[RefreshProperties(RefreshProperties.Repaint)]
		[XmlElement("NumericCondition")]
		[Display(GroupName = Group_Condition, Name = "Condition", Order = 2)]
		public NumericCondition NumericCondition
		{
			get { return numericCondition; }
			set 
			{
				// Null is ignored, so a condition object is always kept. The old child is
				// unregistered before the new one is parented and registered under the same name.
				if (value != null && value != numericCondition)  
				{
					UnregisterChildObject(numericCondition);
					
					numericCondition = value;
					numericCondition.Parent = this;
					RegisterChildObject(numericCondition, "NumericCondition");
					OnPropertyChanged("NumericCondition");	
				}
				
			}
		}

		[RefreshProperties(RefreshProperties.Repaint)]
		[XmlElement("TextCondition")]
		[Display(GroupName = Group_Condition, Name = "Condition", Order = 2)]
		public TextCondition TextCondition
		{
			get { return textCondition; }
			set 
			{
				// Same replacement sequence as NumericCondition: null is ignored, and the old
				// child is unregistered before the new one is attached.
				if (value != null && value != textCondition)  
				{
					UnregisterChildObject(textCondition);
					
					textCondition = value;
					textCondition.Parent = this;
					RegisterChildObject(textCondition, "TextCondition");
					OnPropertyChanged("TextCondition");	
				}
				
			}
		}

		[XmlIgnore]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Display(GroupName = "(2) Display", Name = "Background color", Order = 1)]
		public System.Windows.Media.Brush BackgroundColor
		{
			get { return backgroundColor; }
			// Null is ignored; the stored brush is the result of GetFrozenBrush, not the value
			// passed in.
			set { if (value != null && value != backgroundColor) { backgroundColor = value.GetFrozenBrush(); OnPropertyChanged("BackgroundColor"); } }
		}
		
		/// <summary>
		/// Brush itself is excluded from XML, so it round-trips as a string through
		/// BrushSerializer; assigning this goes through the BackgroundColor setter and its checks.
		/// </summary>
		[XmlElement("BackgroundColor")]
		[Browsable(false)]
		public string BackgroundColorXml
		{
			get { return BrushSerializer.ToString(BackgroundColor); }
			set { BackgroundColor = (System.Windows.Media.Brush)BrushSerializer.FromString(value); }
		}
		
		[XmlIgnore]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Display(GroupName = "(2) Display", Name = "Foreground color", Order = 2)]
		public System.Windows.Media.Brush ForegroundColor
		{
			get { return foregroundColor; }
			set { if (value != foregroundColor){ foregroundColor = value.GetFrozenBrush(); OnPropertyChanged("ForegroundColor"); } }
		}
		
		[XmlElement("ForegroundColor")]
		[Browsable(false)]
		public string ForegroundColorXml
		{
			get { return BrushSerializer.ToString(ForegroundColor); }
			set { ForegroundColor = (System.Windows.Media.Brush)BrushSerializer.FromString(value); }
		}

		#endregion
		
		#region  Methods

		/// <summary>
		/// Both conditions are created up front, so switching ConditionType always finds a
		/// registered child with this object as its parent.
		/// </summary>
		public ConditionDetailBase()
		{
			NumericCondition = new NumericCondition();
			TextCondition = new TextCondition();
		}

		public ConditionDetailBase(ConditionDetailBase other) : base(other)
		{
		
		}
		
		/// <summary>
		/// Copies the conditions through their copy constructors, so this object owns fresh
		/// children. previousUniqueId is set to the source's id, so a later ApplyConditionChanges
		/// compares against the copied condition.
		/// </summary>
		protected override bool onCopyFrom(object other)
		{
			if(base.onCopyFrom(other))
			{
				var o = other as ConditionDetailBase;
				previousUniqueId = null;
				previousUniqueId = o.UniqueConditionId();
				this.ConditionType = o.ConditionType;
				this.NumericCondition = new NumericCondition(o.NumericCondition);
				this.TextCondition = new TextCondition(o.TextCondition);
				this.BackgroundColor = o.BackgroundColor;
				this.ForegroundColor = o.ForegroundColor;
				return true;
			}
			return false;
		}
		#endregion

		#region NonPublic methods

		protected virtual string onCreateName() { return null; }

		protected virtual string onGetDescription() { return CurrentCondition.ToString(); }

		protected virtual string onGetConditionText() { return CurrentCondition.GetConditionText(); }

		protected virtual string onGetConditionFullText() { return CurrentCondition.GetConditionFullText("Custom value:"); }
		
		protected virtual DataSeriesType[] onGetSupportedDataSeriesTypes() { return null; }

		protected virtual void onConditionChanged() {}
		
		protected virtual string UniqueConditionId()
		{
			return this.Description;
		}

		#endregion

		#region Internal methods
	
		/// <summary>
		/// When text is not given, it is taken from value, e.g. value 5 becomes "5". Numeric mode
		/// with no value returns false, and any type other than Numeric or Text also returns false.
		/// </summary>
		protected bool CheckCondition(double? value = null, string text = null)
		{
			text = text ?? (value.HasValue ? value.ToString() : null);
			bool result = false;
			switch(ConditionType)
			{
				case ConditionType.Numeric:
				if(value.HasValue)
					result = NumericCondition.Check(value.Value);
				break;
				case ConditionType.Text:
				result = TextCondition.Check(text);
				break;
			}
			return result;
		}
		
		#endregion

		#region Other methods

		public override string ToString()
		{
			return CurrentCondition.ToString();
		}

		/// <summary>
		/// The first call only records the id, because previousUniqueId starts null. After that,
		/// onConditionChanged runs only when the id differs, e.g. a description going from "&gt;
		/// 10" to "&gt; 20".
		/// </summary>
		protected void ApplyConditionChanges()
		{
			var uid = this.UniqueConditionId();
			if(previousUniqueId != null && uid != previousUniqueId)
			{
				onConditionChanged();
			}
			previousUniqueId = uid;
		}

		/// <summary>
		/// Both condition editors share the display slot "Condition", order 2, so only the one
		/// matching ConditionType is shown.
		/// </summary>
		protected override bool onIsPropertyVisible(string property)
		{
			if(property == "NumericCondition")
				return ConditionType == ConditionType.Numeric;
			else if(property == "TextCondition")
				return ConditionType == ConditionType.Text;
			return base.onIsPropertyVisible(property);
		}
		#endregion

	}
		
}
