// Hidden strings of the LargeBar renderer under scrambled names: left empty on purpose, not decoded.
namespace EVDELIX
{
    internal static class BuildInfoFile
    {
        internal static class Common
        {
            public const string Lzdcs_Residents_Sonance_Arse__Saudi = "";
            public const string Sharpness_Mix___Mental_Swick_Speechless_Swimming = "";
            public const string Sepsis_Bluish = "";
            public const string SHAD_JODIE_M___Mental__BoQuancy_Sylvan_Maser___Manianite = "";
            public const string Sepsis__Tootle__Phrygia_Drop_Blooped__Manianite_Smpamvz = "";
            public const string Panellist__Propaganize__Toínha_Swick___Wildflower = "";
            public const string Saucy_Toínha__Blazon_Sulk__Channing_COED = "";
        }
    }
}
