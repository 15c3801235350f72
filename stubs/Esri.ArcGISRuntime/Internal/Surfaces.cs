// Plain stand-in for the ArcGIS Runtime engine internals (the WPF surfaces the native renderer draws into): the surface is an
// empty image; it only keeps the lock state the GeoView asks for, and no frame is ever drawn.
using System;
using System.Windows;
using Esri.ArcGISRuntime.UI.Controls;

namespace Esri.ArcGISRuntime.Internal
{
    internal class LegacySurface : IDxSurfaceImage
    {
        internal LegacySurface(GeoView geoView) { }

        public FrameworkElement SurfaceContainer { get; } = new System.Windows.Controls.Image();
        public bool IsSurfaceInitialized { get; private set; }
        public bool IsSurfaceLocked { get; private set; }

        // Raised when the surface's DPI changes; the empty surface has no DPI of its own.
        public event EventHandler DpiChanged { add { } remove { } }

        public void StartRendering() { }
        public void StopRendering() { }
        public void Pause() { }
        public void Resume() { }

        public void LockSurfaceRequested(bool wasResized, bool dpiChanged)
        {
            IsSurfaceInitialized = true;
            IsSurfaceLocked = true;
        }

        public void UnlockSurfaceRequested(bool wasResized) => IsSurfaceLocked = false;
    }

    // The surface hosted on a secondary UI thread; as plain as the legacy one.
    internal sealed class HostedSurfaceElement : LegacySurface
    {
        internal HostedSurfaceElement(GeoView geoView) : base(geoView) { }
    }
}
