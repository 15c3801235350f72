// Plain stand-in for the ArcGIS Runtime engine internals (RuntimeCoreNet wrappers): no native library is loaded or called;
// a wrapper keeps the values set on it and the public object it stands for (Wrapper), and gives them back.
global using CoreDrawStatus = Esri.ArcGISRuntime.UI.DrawStatus;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace RuntimeCoreNet.GeneratedWrappers
{
    internal abstract class CoreWrapperBase : IDisposable
    {
        private static long s_lastInstanceId;

        internal IntPtr Handle { get; private set; }
        internal long InstanceId { get; } = Interlocked.Increment(ref s_lastInstanceId);
        internal bool IsDisposed { get; private set; }

        // The public object this wrapper belongs to, given back by the CreateFromCore methods.
        internal object Wrapper { get; set; }

        // The wrapper of a public object: the one it has, or a new one when it has none (or a clone's).
        internal static T Of<T>(ref T core, object wrapper) where T : CoreWrapperBase, new() =>
            core != null && core.Wrapper == wrapper ? core : core = new T { Wrapper = wrapper };

        // The public object of a wrapper: the one it has, or the one create makes for it.
        internal static TPublic PublicOf<TPublic>(CoreWrapperBase core, Func<TPublic> create) where TPublic : class
        {
            if (core == null)
                return null;
            if (core.Wrapper is not TPublic wrapper)
                core.Wrapper = wrapper = create();
            return wrapper;
        }

        protected void SetHandle(IntPtr handle) => Handle = handle;

        /// <summary>
        /// Only clears the handle, whereas in the runtime this releases the native object behind
        /// it.
        /// </summary>
        protected virtual unsafe void PrivateDestroyHandle(IntPtr* errorInfoHandle) => Handle = IntPtr.Zero;

        protected virtual void DisposeCallbacks() { }

        public unsafe void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            DisposeCallbacks();
            IntPtr errorHandle = IntPtr.Zero;
            PrivateDestroyHandle(&errorHandle);
        }
    }

    internal class CoreDevice : CoreWrapperBase
    {
        internal CoreDevice(IntPtr handle) => SetHandle(handle);
    }

    // A finished engine operation: AsTask gives back the result it was made with.
    internal sealed class CoreTask : CoreWrapperBase
    {
        private readonly object _result;

        internal CoreTask(object result) => _result = result;

        /// <summary>
        /// Completes at once with the stored result, or the type's default when that result is not
        /// a T, whereas the runtime's task completes only when the engine's operation finishes.
        /// </summary>
        internal Task<T> AsTask<T>() => Task.FromResult(_result is T value ? value : default);

        internal Task<T> AsTask<T>(CancellationToken cancellationToken) =>
            cancellationToken.IsCancellationRequested ? Task.FromCanceled<T>(cancellationToken) : AsTask<T>();
    }

    internal sealed class CoreArray : CoreWrapperBase
    {
        internal CoreArray(IEnumerable<object> items = null) => Items = new List<object>(items ?? Array.Empty<object>());
        internal IReadOnlyList<object> Items { get; }
    }

    internal class CoreGeometry : CoreWrapperBase { }
    internal sealed class CorePoint : CoreGeometry { }
    internal sealed class CorePolygon : CoreGeometry { }
    internal sealed class CoreSpatialReference : CoreWrapperBase { }
    internal sealed class CoreViewpoint : CoreWrapperBase { }
    internal sealed class CoreBookmark : CoreWrapperBase { }
    internal sealed class CoreTimeExtent : CoreWrapperBase { }
    internal sealed class CoreLayer : CoreWrapperBase { }
    internal sealed class CoreMap : CoreWrapperBase { }
    internal sealed class CoreGraphicsOverlay : CoreWrapperBase { }
    internal sealed class CoreGraphicsOverlayCollection : CoreWrapperBase { }
    internal sealed class CoreSelectionProperties : CoreWrapperBase { }
    internal sealed class CoreViewLabelProperties : CoreWrapperBase { }
    internal sealed class CoreLocationDisplay : CoreWrapperBase { }
    internal sealed class CoreGrid : CoreWrapperBase { }
    internal sealed class CoreGeometryEditor : CoreWrapperBase { }

    internal sealed class CoreIdentifyGraphicsOverlayResult : CoreWrapperBase
    {
        internal CoreIdentifyGraphicsOverlayResult(CoreGraphicsOverlay graphicsOverlay) => GraphicsOverlay = graphicsOverlay;
        internal CoreGraphicsOverlay GraphicsOverlay { get; }
    }

    internal sealed class CoreIdentifyLayerResult : CoreWrapperBase
    {
        internal CoreIdentifyLayerResult(CoreLayer layer) => Layer = layer;
        internal CoreLayer Layer { get; }
    }

    internal sealed class CoreBackgroundGrid : CoreWrapperBase
    {
        internal CoreBackgroundGrid(CoreColor color, CoreColor lineColor, float lineWidth, float gridSize) { }

        internal bool IsVisible { get; set; } = true;
    }

    internal sealed class CoreError : CoreWrapperBase
    {
        internal CoreError(string message) => Message = message;
        internal string Message { get; }
    }

    [Flags]
    internal enum CoreLayerViewStatus { Active = 1, NotVisible = 2, OutOfScale = 4, Loading = 8, Error = 16 }

    internal sealed class CoreLayerViewState : CoreWrapperBase
    {
        internal CoreLayerViewStatus Status { get; set; } = CoreLayerViewStatus.Active;
        internal CoreError Error { get; set; }
    }

    // An image as rows of 32-bit BGRA pixels.
    internal sealed class CoreImage : CoreWrapperBase
    {
        private readonly byte[] _buffer;

        // Encoded image data (PNG, JPEG, BMP ...), decoded to pixels.
        internal CoreImage(byte[] data)
        {
            var frame = System.Windows.Media.Imaging.BitmapDecoder.Create(new System.IO.MemoryStream(data),
                System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad).Frames[0];
            var pixels = new System.Windows.Media.Imaging.FormatConvertedBitmap(frame, System.Windows.Media.PixelFormats.Bgra32, null, 0);
            Width = pixels.PixelWidth;
            Height = pixels.PixelHeight;
            _buffer = new byte[Width * Height * 4];
            pixels.CopyPixels(_buffer, Width * 4, 0);
        }

        internal CoreImage(int width, int height)
        {
            Width = width;
            Height = height;
            _buffer = new byte[width * height * 4];
        }

        internal int Width { get; }
        internal int Height { get; }
        internal byte[] GetBuffer() => _buffer;
    }

    internal sealed class CoreLoadableImage : CoreWrapperBase
    {
        internal CoreLoadableImage(string uri) { }
    }

    internal readonly struct CoreColor
    {
        internal CoreColor(byte a, byte r, byte g, byte b) { A = a; R = r; G = g; B = b; }
        internal byte A { get; }
        internal byte R { get; }
        internal byte G { get; }
        internal byte B { get; }
    }

    internal struct CoreCoordinate2D
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    internal struct CoreInsets
    {
        internal CoreInsets(double left, double right, double top, double bottom) { Left = left; Right = right; Top = top; Bottom = bottom; }
        internal double Left { get; set; }
        internal double Right { get; set; }
        internal double Top { get; set; }
        internal double Bottom { get; set; }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct CoreInteropString
    {
        internal IntPtr Utf8;
    }

    internal enum CoreGraphicAPIType { ANGLE }

    internal enum CoreGraphicsHardwareResources { None }

    internal enum CorePulseThread { MainUI, Internal }

    internal static class CoreArcGISRuntimeEnvironment
    {
        internal static void SetGraphicsAPI(CoreGraphicAPIType graphicsAPI) { }
    }

    internal static class Interop
    {
        internal static string ConvertString(CoreInteropString value) => value.Utf8 == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(value.Utf8);
    }

    // Tracing of native calls: hands out call ids and records nothing.
    internal sealed class InteropTrace
    {
        private long _lastCallId;

        internal static InteropTrace Log { get; } = new InteropTrace();
        internal long BeginNativeCall(string name, IntPtr handle) => Interlocked.Increment(ref _lastCallId);
        internal void EndNativeCall(long callId, IntPtr result, IntPtr errorHandle) { }
        internal void HandleReceived(long callId, string typeName, IntPtr handle) { }
        internal void HandleDestroyed(long callId, IntPtr handle) { }
        internal long BeginCallback(string name, IntPtr handle) => Interlocked.Increment(ref _lastCallId);
        internal void EndCallback(long callId) { }
    }

    internal interface ICoreCallback_MapView_RotationChanged { void RotationChanged(); }
    internal interface ICoreCallback_MapView_ScaleChanged { void ScaleChanged(); }
}

namespace RuntimeCoreNet
{
    using RuntimeCoreNet.GeneratedWrappers;

    internal interface ICoreCallback_GeoView_AttributionChanged { void AttributionChanged(); }
    internal interface ICoreCallback_GeoView_DrawStatusChanged { void DrawStatusChanged(CoreDrawStatus status); }
    internal interface ICoreCallback_GeoView_LayerViewStateChanged { void LayerViewStateChanged(CoreLayer coreLayer, CoreLayerViewState layerViewState); }
    internal interface ICoreCallback_GeoView_NavigationChanged { void NavigationChanged(bool isNavigating); }
    internal interface ICoreCallback_GeoView_SpatialReferenceChanged { void SpatialReferenceChanged(); }
    internal interface ICoreCallback_GeoView_TimeExtentChanged { void TimeExtentChanged(); }
    internal interface ICoreCallback_GeoView_ViewpointChanged { void ViewpointChanged(); }
}
