/*
 * Converts colors between WPF's System.Windows.Media types and SharpDX, builds Direct2D solid
 * brushes bound to a caller-supplied render target, and derives new colors by inverting, scaling
 * tone or shifting brightness. Brush parameters are typed as object and cast inside, so a WPF
 * brush must be a SolidColorBrush and a Direct2D brush a SharpDX.Direct2D1.SolidColorBrush, or the
 * cast throws. The Direct2D path goes from WPF brush to WPF Color via ToColor, then ToDxBrush
 * scales the channels to 0..1 floats and folds a 0..100 transparency into alpha. The Direct2D
 * Inverse overload reads the color back with GetDxColor, inverts it as a WPF brush, and builds a
 * new Direct2D brush on the given render target.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace EVDELIX.Util.Extensions
{
    /// <summary>
    /// Extension helpers for converting between WPF media colors and brushes and SharpDX colors and brushes
    /// </summary>
    internal static class DrawingExtensions
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Color Clone(this Color color)
        {
            // Copies all four channels into a new default Color, and the result carries only those
            // channel values.
            Color color2 = default(Color);
            color2.A = color.A;
            color2.R = color.R;
            color2.G = color.G;
            color2.B = color.B;
            return color2;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Color ToColor(this object brush)
        {
            // A null argument fails on reading Color, and any brush type other than a WPF
            // SolidColorBrush throws InvalidCastException.
            return ((SolidColorBrush)brush).Color.Clone();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Brush ToBrush(this Color color)
        {
            return new SolidColorBrush(color);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Brush ToBrush(this SharpDX.Color dxColor)
        {
            // FromArgb takes alpha first, while SharpDX.Color exposes it as a separate field, so
            // each channel is passed by name.
            return new SolidColorBrush(Color.FromArgb(dxColor.A, dxColor.R, dxColor.G, dxColor.B));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static SharpDX.Color ToDxColor(this System.Windows.Media.Color color)
        {
            // SharpDX.Color takes alpha last, which is the reverse of FromArgb's order.
            return new SharpDX.Color(color.R, color.G, color.B, color.A);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static SharpDX.Color ToDxColor(this object brush)
        {
            return brush.ToColor().ToDxColor();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static SharpDX.Color GetDxColor(this object dxBrush)
        {
            // Reads the Direct2D brush color as floats and converts it through Color4 to a
            // byte-per-channel SharpDX.Color.
            var color = (SharpDX.Color)(SharpDX.Color4)((SharpDX.Direct2D1.SolidColorBrush)dxBrush).Color;
            return new SharpDX.Color(color.R, color.G, color.B, color.A);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static SharpDX.Direct2D1.Brush Inverse(this object brush, object renderTarget)
        {
            // Goes Direct2D brush to SharpDX.Color, then to a WPF brush, inverts it and creates a
            // new Direct2D brush with no extra transparency, so the result is always fully opaque.
            return ((Brush)brush.GetDxColor().ToBrush().Inverse()).ToDxBrush(renderTarget, 0);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static SharpDX.Direct2D1.Brush ToDxBrush(
            this System.Windows.Media.Color color,
            object renderTarget,
            [Range(0, 100)] int transparency = 0)
        {
            // Transparency is a percentage, so it is turned into a multiplier on the existing
            // alpha. For example, A = 200 with transparency 25 gives factor 0.75 and alpha 150.
            var factor = (100 - transparency) / 100.0f;
            // Convert.ToByte rounds to the nearest value, and it throws OverflowException if a
            // transparency below 0 pushes the product above 255.
            var transparency2 = Convert.ToByte(color.A / 255.0f * factor * 255.0f);
            return new SharpDX.Direct2D1.SolidColorBrush((SharpDX.Direct2D1.RenderTarget)renderTarget, new SharpDX.Color4(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, transparency2 / 255.0f));
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static SharpDX.Direct2D1.Brush ToDxBrush(
            this object brush,
            object renderTarget,
            [Range(0, 100)] int transparency = 0)
        {
            return brush.ToColor().ToDxBrush(renderTarget, transparency);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static SharpDX.Direct2D1.Brush ToDxBrush(
            this SharpDX.Color dxColor,
            object renderTarget,
            [Range(0, 100)] float transparency = 0.0f)
        {
            // Unlike the WPF Color overload, alpha stays a float with no byte rounding. For
            // example, A = 255 with transparency 40 gives alpha 0.6.
            var factor = (100.0f - transparency) / 100.0f;
            return new SharpDX.Direct2D1.SolidColorBrush(
                (SharpDX.Direct2D1.RenderTarget)renderTarget,
                new SharpDX.Color4(
                    dxColor.R / 255.0f,
                    dxColor.G / 255.0f,
                    dxColor.B / 255.0f,
                    (dxColor.A / 255.0f) * factor));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static System.Windows.Media.Brush Inverse(this object brush)
        {
            var color = brush.ToColor();
            // Each channel becomes its complement. For example, R = 100 becomes 155.
            byte red = (byte)(255 - color.R);
            byte green = (byte)(255 - color.G);
            byte blue = (byte)(255 - color.B);

            // When the original red is 127 or 128, its complement sits at mid-range and would
            // barely differ, so the whole color is forced to white. Only red is tested: (128, 10,
            // 10) gives red 127 and therefore white.
            if (red == 127 || red == 128)
            {
                red = 255;
                green = 255;
                blue = 255;
            }

            // The original alpha is dropped, and the result is always opaque.
            return new SolidColorBrush(Color.FromArgb(255, red, green, blue));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static SharpDX.Direct2D1.Brush art(this object brush, object renderTarget)
        {
            var mediaBrush = brush as System.Windows.Media.Brush;
            // Returns null when the argument is not a WPF Brush, instead of throwing.
            return ((System.Windows.Media.Brush)mediaBrush?.Inverse())?.ToDxBrush(renderTarget, 0);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static System.Windows.Media.Color ToneChangeColor(this Color color, float percentToneChange)
        {
            byte r;
            byte g;
            byte b;
            // A negative percentage returns the color unchanged.
            if (percentToneChange < 0) return color;

            // Treats the value as a percentage of each channel and clamps the result at 255. For
            // example, R = 200 gives 100 at 50 and 255 at 150. Convert.ToByte rounds halves to
            // even, so 50.5 becomes 50.
            r = Convert.ToByte(Math.Min(255, color.R * percentToneChange * 0.01));
            g = Convert.ToByte(Math.Min(255, color.G * percentToneChange * 0.01));
            b = Convert.ToByte(Math.Min(255, color.B * percentToneChange * 0.01));
            return Color.FromArgb(color.A, r, g, b);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static System.Windows.Media.Brush ToneChangeBrush(this object brush, float percentToneChange)
        {
            // Null returns null before the cast, and a negative percentage returns the same brush
            // instance rather than a copy.
            if (brush == null) return null;

            byte r, g, b;
            byte a;

            if (percentToneChange < 0) return (System.Windows.Media.Brush)brush;

            var solidColorBrush = (SolidColorBrush)brush;
            r = Convert.ToByte(Math.Min(255, solidColorBrush.Color.R * percentToneChange * 0.01));
            g = Convert.ToByte(Math.Min(255, solidColorBrush.Color.G * percentToneChange * 0.01));
            b = Convert.ToByte(Math.Min(255, solidColorBrush.Color.B * percentToneChange * 0.01));
            // Alpha is kept as is, and only R, G and B are scaled.
            a = solidColorBrush.Color.A;
            return new SolidColorBrush(Color.FromArgb(a, r, g, b));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Brush ToneChangeColorToBrush(this Color color, float percentToneChange)
        {
            byte r;
            byte g;
            byte b;
            // Even on a negative percentage a new brush is returned, unlike ToneChangeBrush.
            if (percentToneChange < 0) return new SolidColorBrush(color);

            r = Convert.ToByte(Math.Min(255, color.R * percentToneChange * 0.01));
            g = Convert.ToByte(Math.Min(255, color.G * percentToneChange * 0.01));
            b = Convert.ToByte(Math.Min(255, color.B * percentToneChange * 0.01));
            return new SolidColorBrush(Color.FromArgb(color.A, r, g, b));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static System.Windows.Media.Color ChangeColorBrightness(this Color color, float correctionFactor)
        {
            float red = color.R;
            float green = color.G;
            float blue = color.B;

            // A negative factor darkens by scaling toward 0. For example, -0.25 multiplies each
            // channel by 0.75, so R = 200 becomes 150.
            if (correctionFactor < 0)
            {
                correctionFactor = 1 + correctionFactor;
                red *= correctionFactor;
                green *= correctionFactor;
                blue *= correctionFactor;
            }
            else
            {
                // A positive factor lightens by moving each channel that fraction of the way
                // toward 255. For example, 0.5 with R = 100 gives 177.5.
                red = (255 - red) * correctionFactor + red;
                green = (255 - green) * correctionFactor + green;
                blue = (255 - blue) * correctionFactor + blue;
            }

            // The byte casts truncate, so 177.5 becomes 177, and alpha is left unchanged.
            return Color.FromArgb(color.A, (byte)red, (byte)green, (byte)blue);
        }
    }
}
