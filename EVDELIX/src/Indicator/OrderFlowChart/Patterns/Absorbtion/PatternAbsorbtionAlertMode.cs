/*
 * Chooses when the absorbtion pattern alert fires: when a bar closes or in real time; OnBarClose
 * is the default.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;
namespace EVDELIX.Indicator.OrderFlowChart.Patterns.Absorbtion
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum PatternAbsorbtionAlertMode
    {
        [Data("On bar close")]
        OnBarClose,
        [Data("Real time")]
        Realtime
    }
}
