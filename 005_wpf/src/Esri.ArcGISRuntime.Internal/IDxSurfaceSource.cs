using System;
using System.Threading.Tasks;
using System.Windows;

namespace Esri.ArcGISRuntime.Internal
{
    internal enum RenderingMode
    {
        /// <summary>
        /// Zero is the default value of the enum, so an unassigned mode reads as Unknown rather
        /// than Software or Hardware.
        /// </summary>
        Unknown = 0,
        Software = 1,
        Hardware = 2
    }

    /// <summary>
    /// Provides methods used by the native rendering core to push pixels into a <see cref="DxSurfaceImage"/>.
    /// </summary>
    internal interface IDxSurfaceSource
    {
        RenderingMode DxRenderingMode { get; }

        float SurfaceDpi { get; }

        Size SurfaceSize { get; }

        bool IsRemoteDesktop { get; }

        void SetSoftwarePixelBuffer(IntPtr buffer);

        IntPtr GetD3DBackBuffer();

        void Pulse();

        void Pause();

        Task ResetDeviceAsync();

        void OnDrawException(string errorContext, Exception ex);
    }
}
