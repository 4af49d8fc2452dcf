namespace EVDELIX.Drawing
{
    using System;

    using EVDELIX.Common;
    using static EVDELIX.Common.Features;
    using EVDELIX.Core.Render;

    using NinjaTrader.NinjaScript;

    using SysThickness = System.Windows.Thickness;
    using WpfFrameworkElement = System.Windows.FrameworkElement;

    /// <summary>
    /// WPF element that hosts the indicator renderer.
    /// </summary>
    internal class CanvasRenderElement : WpfFrameworkElement, IRenderElement
    {
        /// <summary>
        /// The rendering model bound to the hosting WPF element.
        /// </summary>
        public IRenderer IndicatorRenderer { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CanvasRenderElement"/> class.
        /// </summary>
        /// <param name="indicatorRenderer">Indicator renderer instance for this canvas.</param>
        public CanvasRenderElement(IRenderer indicatorRenderer)
        {
            Logger.Instance.DebugAndPrint(
                $"{nameof(CanvasRenderElement)}.ctor: Initializing WPF element.",
                FeatureDetail.Render,
                PrintTo.OutputTab1,
                false);

            // The renderer is checked after the first log line, so a null argument still logs
            // initialization before throwing.
            if (indicatorRenderer == null)
            {
                throw new ArgumentNullException(nameof(indicatorRenderer));
            }

            IndicatorRenderer = indicatorRenderer;
            // A zero margin keeps the overlay aligned with the chart area so drawing coordinates
            // need no offset.
            Margin = new SysThickness(0, 0, 0, 0);

            // Hit testing is disabled so mouse input passes through this overlay to the chart
            // underneath.
            IsHitTestVisible = false;

            Logger.Instance.DebugAndPrint(
                $"{nameof(CanvasRenderElement)}.ctor: Light-weight WPF element initialized.",
                FeatureDetail.Render,
                PrintTo.OutputTab1,
                false);
        }

        /// <summary>
        /// Called by WPF when the retained visual tree requests rendering.
        /// </summary>
        /// <param name="drawingContext">Context supplied by the visual system.</param>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            Logger.Instance.DebugAndPrint(
                $"{nameof(CanvasRenderElement)}.OnRender: Enter",
                FeatureDetail.Render,
                PrintTo.OutputTab1,
                false);

            // The constructor rejects null and the setter is private, so this check only guards
            // against a renderer cleared elsewhere.
            if (IndicatorRenderer != null)
            {
                // Drawing is delegated entirely; this element adds no visuals of its own.
                IndicatorRenderer.OnCanvasRender(drawingContext);
            }

            Logger.Instance.DebugAndPrint(
                $"{nameof(CanvasRenderElement)}.OnRender: Exit",
                FeatureDetail.Render,
                PrintTo.OutputTab1,
                false);
        }

        /// <summary>
        /// Forces a retained-visual redraw while respecting the NinjaTrader WPF thread.
        /// </summary>
        public void Refresh()
        {
            Logger.Instance.DebugAndPrint(
                $"{nameof(CanvasRenderElement)}.Refresh: pre-check-passed",
                FeatureDetail.Render,
                PrintTo.OutputTab1,
                false);

            if (IndicatorRenderer != null)
            {
                // InvalidateVisual must run on the thread that owns this element; the chart
                // control's dispatcher is used because the element is hosted on the chart's UI
                // thread.
                var dispatcher = IndicatorRenderer.Helper.ChartControl.Dispatcher;
                // Dispatcher.Invoke is synchronous: the caller blocks until the UI thread has
                // queued the invalidation, so Refresh must not be called from a thread that the UI
                // thread is itself waiting on.
                dispatcher.Invoke(new Action(() => InvalidateVisual()));
            }

            Logger.Instance.DebugAndPrint(
                $"{nameof(CanvasRenderElement)}.Refresh: done",
                FeatureDetail.Render,
                PrintTo.OutputTab1,
                false);
        }
    }
}
