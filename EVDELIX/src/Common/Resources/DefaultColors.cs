// Default volume-profile colours: frozen WPF brushes, and ARGB texts ("#AARRGGBB") for DrawingUtil.ToBrush.
using System.Windows.Media;

namespace EVDELIX
{
    /// <summary>
    /// Each brush is frozen once in its static initialiser, which makes it read-only and usable
    /// from any thread, so callers can share it without cloning. The ARGB texts start with alpha
    /// 0x80, that is 128 of 255, about half opacity.
    /// </summary>
    internal static class DefaultColors
    {
        public const string StandardBrushArgb = "#80808080";
        public const string Va1InsideBrushArgb = "#804682B4";
        public const string Va2InsideBrushArgb = "#80708090";
        public static readonly SolidColorBrush Va1LowBrush = Frozen(0x1E, 0x90, 0xFF);
        public static readonly SolidColorBrush Va2HighBrush = Frozen(0x93, 0x70, 0xDB);
        public static readonly SolidColorBrush Va2LowBrush = Frozen(0xBA, 0x55, 0xD3);
        public static readonly SolidColorBrush PrimaryBrushLight = Frozen(0xFF, 0xD7, 0x00);
        public static readonly SolidColorBrush ThirdBrush = Frozen(0xFF, 0xA5, 0x00);
        public static readonly SolidColorBrush FourthBrush = Frozen(0x32, 0xCD, 0x32);
        public static readonly SolidColorBrush BrushSoft = Frozen(0xC0, 0xC0, 0xC0);
        public static readonly SolidColorBrush Sd1 = Frozen(0xFF, 0x63, 0x47);
        public static readonly SolidColorBrush Sd2 = Frozen(0x3C, 0xB3, 0x71);

        /// <summary>
        /// Color.FromRgb sets alpha to 255, so every brush built here is fully opaque. Once frozen,
        /// the brush throws if anything later tries to change it.
        /// </summary>
        private static SolidColorBrush Frozen(byte r, byte g, byte b)
        {
            var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
            brush.Freeze();
            return brush;
        }
    }
}
