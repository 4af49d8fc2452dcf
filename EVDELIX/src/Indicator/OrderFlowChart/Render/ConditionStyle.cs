/*
 * Pairs a Direct2D brush with a DirectWrite text format for drawing.
 */
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;

namespace EVDELIX.Indicator.OrderFlowChart.Render
{
    public struct ConditionStyle
    {
        public Brush Brush;
        public TextFormat Font;
    }
}
