/*
 * Chooses the kind of profile drawn: a plain volume profile, a graduated one, or a graduated bar
 * profile, each with a Data label.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Converter;

namespace EVDELIX.Indicator.OrderFlowChart.Render
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum ProfileType
    {
        [Data("Volume profile")]
        VolumeProfile,
        [Data("Graduated profile")]
        GraduatedProfile,
        [Data("Graduated bar profile")]
        GraduatedBarProfile
    }
}
