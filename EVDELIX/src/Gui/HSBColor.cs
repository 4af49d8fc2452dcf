/*
 * Converts WPF colours to hue, saturation and brightness on a 0..255 scale and back, using the
 * hexcone model. FromRgb takes the largest channel as brightness and the spread between the
 * largest and smallest channels for saturation and hue; ToRgb rebuilds the channels from the hue
 * sector. Alpha is dropped both ways, so Color always returns an opaque colour.
 */
using System;
using System.Windows.Media;

namespace EVDELIX.Gui
{
    /// <summary>
    /// Hue, saturation and brightness, each on the picker's 0..255 scale (hue 0 and 255 are both red).
    /// </summary>
    internal struct HSBColor
    {
        public float H { get; set; }
        public float S { get; set; }
        public float B { get; set; }

        public HSBColor(float h, float s, float b) { H = h; S = s; B = b; }

        public HSBColor(Color color) : this() { this = FromRgb(color.R, color.G, color.B); }

        public static HSBColor FromColor(Color color) { return new HSBColor(color); }

        public Color Color { get { var c = ToRgb(); return Color.FromRgb(c.R, c.G, c.B); } }

        internal static HSBColor FromRgb(byte r, byte g, byte b)
        {
            int max = Math.Max(r, Math.Max(g, b)), d = max - Math.Min(r, Math.Min(g, b));
            // Pure blue (0,0,255): d is 255, and max matches b, so h is 4, which scales to 4*255/6
            // = 170.
            float h = d == 0 ? 0 : max == r ? (g - b) / (float)d : max == g ? 2 + (b - r) / (float)d : 4 + (r - g) / (float)d;
            if (h < 0) h += 6;
            return new HSBColor(h * 255 / 6, max == 0 ? 0 : d * 255f / max, max);
        }

        internal (byte R, byte G, byte B) ToRgb()
        {
            // H*6/255 % 6 maps a hue of 255 back to sector 0, so both ends of the scale give red.
            float v = B, s = S / 255, h = H * 6 / 255 % 6, f = h - (int)h;
            float p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
            byte X(float x) => (byte)Math.Round(Math.Max(0, Math.Min(255, x)));
            switch ((int)h)
            {
                case 0: return (X(v), X(t), X(p));
                case 1: return (X(q), X(v), X(p));
                case 2: return (X(p), X(v), X(t));
                case 3: return (X(p), X(q), X(v));
                case 4: return (X(t), X(p), X(v));
                default: return (X(v), X(p), X(q));
            }
        }
    }
}
