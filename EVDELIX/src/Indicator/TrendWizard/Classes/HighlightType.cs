/*
 * Chooses the highlight shape: a filled level or a line; FilledLevel is the default.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.TrendWizard.Classes
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum HighlightType
    {
        [Data("Filled level")]
        FilledLevel,
        [Data("Line")]
        Line
    }
}
