/*
 * Builds WPF and SharpDX Direct2D brushes from loosely typed values. The WPF helpers all funnel
 * into GetFrozenBrush. It can replace the alpha with a value derived from a transparency
 * percentage, and it freezes the result so the brush is read-only and usable across threads. The
 * Direct2D helpers blend two brush colors channel by channel and score how bright a brush looks.
 */
using System.Windows;
using System.Windows.Media;
using EVDELIX.Util.Extensions;
using EVDELIX.Util.Serializer;
using System;
using System.Runtime.CompilerServices;

namespace EVDELIX.Util
{
    internal static class DrawingUtil
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Brush GetFrozenBrush(this object color, int? transparency = null)
        {
            if (color == null) return null;
            var c = DrawingExtensions.ToColor(color);
            // Transparency is a percentage where 0 means opaque. For example, 25 gives 255 * 0.75
            // = 191.25, which the cast turns into alpha 191. A null transparency keeps the color's
            // own alpha.
            if (transparency != null) c.A = (byte)(255 * ((100 - transparency) / 100f));
            var brush = c.ToBrush();
            if (brush != null)
            {
                // Opacity stays at full, since the color's alpha already carries the transparency.
                brush.Opacity = 1d;
                // A brush that is already frozen, or that cannot be frozen, is returned as it is.
                if (brush.CanFreeze && !brush.IsFrozen) brush.Freeze();
            }
            return brush;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Brush FromString(object str, int? transparency = null)
        {
            var brush = BrushSerializer.FromString((string)str);
            if (brush == null) return null;
            // The parsed brush goes through the same color conversion, transparency and freezing
            // as any other input.
            return GetFrozenBrush(brush, transparency);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Brush GetFrozenBrushFromArgb(byte a, byte r, byte g, byte b)
        {
            var color = Color.FromArgb(a, r, g, b);
            return GetFrozenBrush(color.ToBrush());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SharpDX.Direct2D1.Brush LinearInterpolatedBrush(object renderTarget, object startBrush, object endBrush, double amount)
        {
            // An out-of-range amount returns the input brush instance itself rather than a new
            // one. A caller that disposes the result would therefore dispose that input.
            if (amount <= 0) return (SharpDX.Direct2D1.Brush)startBrush;
            if (amount >= 1) return (SharpDX.Direct2D1.Brush)endBrush;
            var dxStartColor = ((SharpDX.Direct2D1.Brush)startBrush).GetDxColor();
            var dxEndColor = ((SharpDX.Direct2D1.Brush)endBrush).GetDxColor();
            var dxColor = dxStartColor;
            // Each channel is interpolated on its own and then truncated. For example, R going
            // from 0 to 200 at amount 0.25 gives 50.
            dxColor.R = (byte)SharpDX.MathUtil.Lerp(dxStartColor.R, dxEndColor.R, amount);
            dxColor.G = (byte)SharpDX.MathUtil.Lerp(dxStartColor.G, dxEndColor.G, amount);
            dxColor.B = (byte)SharpDX.MathUtil.Lerp(dxStartColor.B, dxEndColor.B, amount);
            dxColor.A = (byte)SharpDX.MathUtil.Lerp(dxStartColor.A, dxEndColor.A, amount);
            return dxColor.ToDxBrush((SharpDX.Direct2D1.RenderTarget)renderTarget);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float PerceivedBrightness(object brush)
        {
            var dxColor = ((SharpDX.Direct2D1.Brush)brush).GetDxColor();
            // This is a weighted root of the squared channels. The weights sum to 1, so white
            // yields 255 and black yields 0.
            return (float)Math.Sqrt(dxColor.R * dxColor.R * .299f + dxColor.G * dxColor.G * .587f + dxColor.B * dxColor.B * .114f);
        }
    }
}
