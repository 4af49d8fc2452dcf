/*
 * Declares a disposable drawing object whose resources are created and released in two layers:
 * general ones, and Direct2D ones tied to a RenderTarget.
 */
using System;
using SharpDX.Direct2D1;

namespace EVDELIX.Drawing
{
    public interface IDrawingObject : IDisposable
    {
        bool CanBeDisposed { get; set; }
        bool CanBeReleased { get; set; }

        void CreateResources(bool force = false);
        void ReleaseResources();
        void CreateDxResources(RenderTarget target, bool force = false);
        void ReleaseDxResources();
    }
}
