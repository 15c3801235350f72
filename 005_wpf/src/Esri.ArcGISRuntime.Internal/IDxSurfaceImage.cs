using System;
using System.Windows;

namespace Esri.ArcGISRuntime.Internal
{
    /// <summary>
    /// Provides methods for initializing a renderer to draw into a <see cref="DxSurfaceImage"/>.
    /// </summary>
    internal interface IDxSurfaceImage
    {
        FrameworkElement SurfaceContainer { get; }
        bool IsSurfaceInitialized { get; }
        bool IsSurfaceLocked { get; }
        void StartRendering();
        void StopRendering();
        /// <summary>
        /// Unlike the core callback of the same name, the lock request also reports whether the DPI
        /// changed. Unlock carries only the resize flag.
        /// </summary>
        void LockSurfaceRequested(bool wasResized, bool dpiChanged);
        void UnlockSurfaceRequested(bool wasResized);
        void Pause();
        void Resume();
        event EventHandler DpiChanged;
    }
}
