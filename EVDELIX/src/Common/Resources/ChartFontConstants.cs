// Font names of chart texts.
namespace EVDELIX
{
    internal static class ChartFontConstants
    {
        internal static class MarketProfile
        {
            public const string FontFamilyName = "Consolas";
        }
    }
}
