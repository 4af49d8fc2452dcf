/*
 * ColoringScheme holds a named, ordered list of ColoringCondition objects and picks a brush and
 * font for a cell by running every condition against the ask and bid values. It can be deep-copied
 * from another scheme, freed, and saved to or loaded from an XML file named after the scheme.
 * ConditionRow is one comparison: it builds a threshold, either as a multiple of the second value
 * or as a fixed number depending on its type, then tests the first value against it with its
 * operator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Data;
using EVDELIX.Drawing;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
namespace EVDELIX.Indicator.OrderFlowChart.Render
{
    #region ColoringScheme.cs

    [XmlType("ColoringScheme")]
    public class ColoringScheme : CopyableDrawingObjectBase
    {
        private string name = null;
        [Resource]
        private List<ColoringCondition> coloringConditions = new List<ColoringCondition>();

        [XmlElement("Name")]
        public string Name
        {
            get { return name; }
            set
            {
                // Null and unchanged names are ignored, so no change event is raised for them.
                if (value != null && value != name)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        [XmlArray("ColoringConditions", IsNullable = false)]
        public List<ColoringCondition> ColoringConditions
        {
            get { return coloringConditions; }
            set
            {
                // List equality here is by reference, so assigning the same list instance does
                // nothing; any other list's items are copied into the existing list, which keeps
                // its identity.
                if (value != null && !value.Equals(coloringConditions))
                {
                    coloringConditions.SetValues(value);
                    OnPropertyChanged("ColoringConditions");
                }
            }
        }

        /// <summary>
        /// After this runs the conditions list is null, so the ColoringConditions getter returns
        /// null.
        /// </summary>
        internal override void Free()
        {
            EVDELIX.Common.Disposer.FreeCollection(coloringConditions);
            coloringConditions = null;
            base.Free();
        }

        protected override bool onCopyFrom(object other)
        {
            if (!base.onCopyFrom(other)) return false;

            var ds = other as ColoringScheme;
            Name = ds.Name;
            // Clearing first and adding fresh copies means the two schemes share no condition
            // objects afterwards.
            ColoringConditions.Clear();
            foreach (var cond in ds.ColoringConditions)
                ColoringConditions.Add(new ColoringCondition(cond));
            return true;
        }

        public ConditionStyle GetStyle(BidAsk checkType, long askValue, long bidValue)
        {
            // If no condition matches, this default style is what the caller gets.
            ConditionStyle one = new ConditionStyle();

            // There is no break, so every condition is checked and a later match overwrites an
            // earlier one: if conditions 1 and 3 both match, condition 3's color and font win.
            foreach (var cond in coloringConditions)
            {
                if (checkType == BidAsk.Ask)
                {
                    if (cond.Evaluate(askValue, bidValue))
                    {
                        one.Brush = cond.DxAskColor; one.Font = cond.DxFont;
                    }
                }
                // The enum's default value is the other side; the arguments are swapped so the
                // condition compares the bid value against the ask value.
                if (checkType == default(BidAsk))
                {
                    if (cond.Evaluate(bidValue, askValue))
                    {
                        one.Brush = cond.DxBidColor; one.Font = cond.DxFont;
                    }
                }
            }

            return one;
        }

        public static ColoringScheme LoadFromXml(string xmlFile)
        {
            // An empty or missing path returns null; a failed read also returns null, after
            // logging.
            if (string.IsNullOrEmpty(xmlFile) || !File.Exists(xmlFile)) return null;

            ColoringScheme returnValue = null;

            try
            {
                TextReader textReader = new StreamReader(xmlFile);
                try
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(ColoringScheme));
                    returnValue = (ColoringScheme)xmlSerializer.Deserialize(textReader);
                    textReader.Close();
                }
                finally
                {
                    if (textReader != null) ((IDisposable)textReader).Dispose();
                }
            }
            catch (Exception e)
            {
                Logger.Instance.LogAndError(typeof(ColoringScheme).Name, string.Format("Failed to load ColoringScheme from '{0}'", xmlFile), e);
            }

            return returnValue;
        }

        public static void SaveToXml(ColoringScheme scheme)
        {
            // Schemes without a name are skipped silently, since the name is the file name.
            if (scheme == null || string.IsNullOrEmpty(scheme.Name)) return;

            // The file is the scheme name plus ".xml" in the coloring-scheme template folder, so
            // saving a scheme with an existing name replaces that file.
            string xmlFile = VariousUtil.GetPath(Constants.Path_Templates_OrderFlowChart_ColoringScheme, scheme.Name + ".xml");

            try
            {
                TextWriter textWriter = new StreamWriter(xmlFile);
                try
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(ColoringScheme));
                    xmlSerializer.Serialize(textWriter, scheme);
                    textWriter.Close();
                }
                finally
                {
                    if (textWriter != null) ((IDisposable)textWriter).Dispose();
                }
            }
            catch (Exception e)
            {
                Logger.Instance.LogAndError(typeof(ColoringScheme).Name, string.Format("Failed to save ColoringScheme to '{0}'", xmlFile), e);
            }
        }
    }

    #endregion


    #region ConditionRow.cs

    [XmlType("ConditionRow")]
    public class ConditionRow : CopyableObjectBase
    {
        [XmlAttribute("Type")]
        public ConditionRowType Type { get; set; }

        [XmlAttribute("Operator")]
        public ConditionOperatorType Operator { get; set; }

        [XmlAttribute("Value")]
        public double Value { get; set; }

        public ConditionRow() { }

        public ConditionRow(ConditionRow other) : base(other) { }

        protected override bool onCopyFrom(object other)
        {
            if (!base.onCopyFrom(other)) return false;

            var ds = other as ConditionRow;
            Type = ds.Type;
            Operator = ds.Operator;
            Value = ds.Value;
            return true;
        }

        public bool Evaluate(long value1, long value2)
        {
            // For any row type other than the two handled below, the threshold stays 0.
            double value = 0;
            var type = Type;
            var op = Operator;

            // The threshold is a ratio of the second value: with Value 1.5 and value2 200 the
            // threshold is 300, so value1 400 with IsGreaterThan gives true. A negative value2
            // gives false for every operator.
            if(type == default(ConditionRowType))
            {
                if(value2 < 0) return false;
                value = Value * value2;
            }
            else if(type == ConditionRowType.Trades)
            {
                // The threshold is the fixed Value, independent of value2.
                value = Value;
            }

            switch(op)
            {
                // A long is compared exactly to a double, so a fractional threshold such as 4.5
                // never equals any value1.
                case ConditionOperatorType.Equals: return value1 == value;
                case ConditionOperatorType.IsGreaterThan: return value1 > value;
                case ConditionOperatorType.IsGreaterThanOrEqualsTo: return value1 >= value;
                case ConditionOperatorType.IsLessThan: return value1 < value;
                case ConditionOperatorType.IsLessThanOrEqualsTo: return value1 <= value;
                case ConditionOperatorType.NotEquals: return value1 != value;
            }

            // Any operator not listed above evaluates to false.
            return false;
        }
    }

    #endregion

}
