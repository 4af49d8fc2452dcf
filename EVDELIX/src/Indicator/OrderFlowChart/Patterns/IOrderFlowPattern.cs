/*
 * Declares an order flow pattern with active and visible flags, whose Calculate takes a processed
 * bar and row and whose RenderPattern draws for a bar inside a rectangle through the chart
 * renderer.
 */
using EVDELIX.Drawing;
using EVDELIX.Indicator.OrderFlowChart.Classes;
using EVDELIX.Indicator.OrderFlowChart.Patterns.Absorbtion;
using EVDELIX.Indicator.OrderFlowChart.Render;

namespace EVDELIX.Indicator.OrderFlowChart.Patterns
{
    internal interface IOrderFlowPattern
    {
        bool IsActive { get; }
        bool IsVisible { get; }

        void Calculate(OrderFlowBar processedBar, OrderFlowRow processedRow);
        void RenderPattern(OrderFlowChartRenderer renderer, OrderFlowBar bar, Rectangle area);
    }

    /// <summary>
    /// Settable form of the same two flags, for a pattern's parameters.
    /// </summary>
    public interface IOrderFlowPatternParameters
    {
        bool IsActive { get; set; }
        bool IsVisible { get; set; }
    }
}
