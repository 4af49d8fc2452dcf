/*
 * Converts dash styles between the program's LineDashStyle enum, WPF DashStyles and SharpDX
 * Direct2D DashStyle values. Each method is a standalone mapping with no shared state, and any
 * input it does not match falls back to a solid style.
 */
using System.Runtime.CompilerServices;
using System.Windows.Media;
using EVDELIX.Drawing;

namespace EVDELIX.Util.Extensions
{
    internal static class LineDashStyleExtensions
    {
        public static DashStyle ToDashStyle(this LineDashStyle style)
        {
            switch (style)
            {
                case LineDashStyle.Solid:
                    return DashStyles.Solid;
                case LineDashStyle.Dash:
                    return DashStyles.Dash;
                case LineDashStyle.Dot:
                    return DashStyles.Dot;
                case LineDashStyle.DotDash:
                    return DashStyles.DashDot;
                default:
                    return DashStyles.Solid;
            }
        }

        public static SharpDX.Direct2D1.DashStyle ToDxDashStyle(this LineDashStyle style)
        {
            switch (style)
            {
                case LineDashStyle.Dash:
                    return SharpDX.Direct2D1.DashStyle.Dash;
                case LineDashStyle.Dot:
                    // Dot becomes DashDotDot here, while the object overload below maps WPF Dot to
                    // Direct2D Dot, so the two paths give different Direct2D styles for a dotted
                    // line.
                    return SharpDX.Direct2D1.DashStyle.DashDotDot;
                case LineDashStyle.DotDash:
                    return SharpDX.Direct2D1.DashStyle.DashDot;
                default:
                    return SharpDX.Direct2D1.DashStyle.Solid;
            }
        }

        public static LineDashStyle ToLineDashStyle(this object style)
        {
            // The operand is typed object, so == compares references. Only the very instance that
            // a DashStyles property returns matches; any other DashStyle, even one with equal
            // dashes, or null yields Solid.
            if (style == DashStyles.Dash)
                return LineDashStyle.Dash;
            else if (style == DashStyles.Dot)
                return LineDashStyle.Dot;
            else if (style == DashStyles.DashDot)
                return LineDashStyle.DotDash;
            else
                return LineDashStyle.Solid;
        }

        public static SharpDX.Direct2D1.DashStyle ToDxDashStyle(this object style)
        {
            // Uses the same reference test as ToLineDashStyle; the explicit Solid branch gives the
            // same result as the fallback.
            if (style == DashStyles.Solid)
                return SharpDX.Direct2D1.DashStyle.Solid;
            else if (style == DashStyles.Dash)
                return SharpDX.Direct2D1.DashStyle.Dash;
            else if (style == DashStyles.Dot)
                return SharpDX.Direct2D1.DashStyle.Dot;
            else if (style == DashStyles.DashDot)
                return SharpDX.Direct2D1.DashStyle.DashDot;
            else
                return SharpDX.Direct2D1.DashStyle.Solid;
        }
    }
}
