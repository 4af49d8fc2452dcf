/*
 * Contract for a chart renderer. It is started and stopped, told when the SharpDX render target
 * changes, and called for both chart rendering and WPF canvas rendering. It can adjust the price
 * range through OnCalculateMinMax and is handed mouse, keyboard and focus events.
 */
using System.Windows.Input;
using System.Windows.Media;
using EVDELIX.Drawing;
using SharpDX.Direct2D1;

namespace EVDELIX.Core.Render
{
    internal interface IRenderer : IDrawingObject, IValid
    {
        RendererHelper Helper { get; }

        CanvasRenderElement CanvasRenderElement { get; set; }

        bool IsRunning { get; }

        bool Start();
        void Stop();

        void RenderTargetChanged(RenderTarget target);

        void OnChartRender();
        void OnCanvasRender(DrawingContext drawingContext);

        void CallRefresh();
        void CallForcedRefresh();

        /// <summary>
        /// Min and max are passed by ref, so any change the renderer makes reaches the caller.
        /// </summary>
        bool OnCalculateMinMax(ref double min, ref double max);

        void OnMouseLeftButtonDown(MouseButtonEventArgs args);
        void OnMouseRightButtonDown(MouseButtonEventArgs args);
        void OnMouseDoubleClick(MouseButtonEventArgs args);
        void OnMouseMove(MouseEventArgs args);
        void OnMouseDown(MouseEventArgs args);
        void OnMouseUp(MouseEventArgs args);
        void OnMouseWheel(MouseWheelEventArgs args);
        void OnKeyDown(KeyEventArgs args);
        void OnKeyUp(KeyEventArgs args);
        void OnChartGotFocus();
    }
}
