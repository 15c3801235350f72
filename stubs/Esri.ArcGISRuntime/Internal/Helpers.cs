// Plain stand-in for the ArcGIS Runtime engine internals (the SDK's internal helpers used by the WPF controls):
// small WPF/.NET helpers doing their plain work; nothing here loads or calls the native runtime.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using RuntimeCoreNet.GeneratedWrappers;

namespace Esri.ArcGISRuntime.Internal
{
    internal static class DesignTime
    {
        internal static bool IsDesignMode { get; } = DesignerProperties.GetIsInDesignMode(new DependencyObject());
    }

    internal static class Switches
    {
        internal static bool ThrowOnDrawError => IsOn(nameof(ThrowOnDrawError));
        internal static bool ForceSoftwareRendering => IsOn(nameof(ForceSoftwareRendering));
        internal static bool DisableSecondaryUIThread => IsOn(nameof(DisableSecondaryUIThread));

        // AppContext switch "Esri.ArcGISRuntime.<name>", off unless set.
        private static bool IsOn(string name) => AppContext.TryGetSwitch("Esri.ArcGISRuntime." + name, out bool isOn) && isOn;
    }

    internal static class DispatcherExtensions
    {
        internal static void RunAsyncAction(this Dispatcher dispatcher, Action action, bool waitForCompletion)
        {
            if (waitForCompletion)
                dispatcher.Invoke(action);
            else
                dispatcher.BeginInvoke(action);
        }
    }

    internal static class DpiHelper
    {
        internal static double GetScaleFactor(Visual visual) => VisualTreeHelper.GetDpi(visual).DpiScaleX;

        // The stand-in declares no per-monitor DPI awareness of its own.
        internal static bool IsProcessPerMonitorDpiAware => false;
    }

    internal static class GCHelper
    {
        internal static void Collect() => GC.Collect();
    }

    internal static class GraphicUtils
    {
        internal static CoreColor FromColorToCore(System.Drawing.Color color) => new CoreColor(color.A, color.R, color.G, color.B);
    }

    internal static class WriteableBitmapExtensions
    {
        // Copies rows of 32-bit pixels into the bitmap.
        internal static void LoadFromBytes(this WriteableBitmap bitmap, byte[] pixels)
        {
            int stride = bitmap.PixelWidth * 4;
            if (pixels != null && pixels.Length >= stride * bitmap.PixelHeight)
                bitmap.WritePixels(new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight), pixels, stride, 0);
        }
    }

    internal static class RuntimeLazy
    {
        internal static void Clear<T>(out T value, out bool initialized, object lockObject)
        {
            lock (lockObject)
            {
                value = default;
                initialized = false;
            }
        }

        internal static T Get<T, TCore>(ref T value, ref bool initialized, object lockObject, TCore core, Func<TCore, T> create)
        {
            lock (lockObject)
            {
                if (!initialized)
                {
                    value = create(core);
                    initialized = true;
                }
                return value;
            }
        }
    }

    // Forwards an event to an instance it holds only weakly, so the event source does not keep the instance alive.
    internal sealed class WeakEventListener<TInstance, TSource, TEventSender, TEventArgs> where TInstance : class
    {
        private readonly WeakReference<TInstance> _instance;
        private TSource _source;

        internal WeakEventListener(TInstance instance, TSource source)
        {
            _instance = new WeakReference<TInstance>(instance ?? throw new ArgumentNullException(nameof(instance)));
            _source = source;
        }

        internal Action<TInstance, TEventSender, TEventArgs> OnEventAction { get; set; }
        internal Action<TInstance, TSource, WeakEventListener<TInstance, TSource, TEventSender, TEventArgs>> OnDetachAction { get; set; }

        internal void OnEvent(TEventSender sender, TEventArgs eventArgs)
        {
            if (_instance.TryGetTarget(out TInstance instance))
                OnEventAction?.Invoke(instance, sender, eventArgs);
            else
                Detach();
        }

        internal void Detach()
        {
            TSource source = _source;
            _source = default;
            if (source != null && OnDetachAction != null && _instance.TryGetTarget(out TInstance instance))
                OnDetachAction(instance, source, this);
        }
    }
}

namespace Esri.ArcGISRuntime.Internal.Tracing
{
    [EventSource(Name = "Esri-ArcGISRuntime-RenderingMetrics")]
    internal sealed class RenderingMetrics : EventSource
    {
        internal static RenderingMetrics Log { get; } = new RenderingMetrics();

        [Event(1)]
        public void FrameMetrics(double pulseBegin, double pulseEnd, double renderBegin, double renderEnd, IntPtr view) =>
            WriteEvent(1, pulseBegin, pulseEnd, renderBegin, renderEnd, view);
    }
}

namespace Esri.ArcGISRuntime.Properties
{
    internal static class ResourceKeys
    {
        internal const string IntObservableCollectionConverter_DestTypeNull = nameof(IntObservableCollectionConverter_DestTypeNull);
        internal const string StringToInt32ArrayConverter_ItemNeeded = nameof(StringToInt32ArrayConverter_ItemNeeded);
        internal const string StringToInt32ArrayConverter_SourceTypeNotSupported = nameof(StringToInt32ArrayConverter_SourceTypeNotSupported);
    }

    internal static class Resources
    {
        private static readonly Dictionary<string, string> s_strings = new Dictionary<string, string>
        {
            [ResourceKeys.IntObservableCollectionConverter_DestTypeNull] = "The destination type must not be null.",
            [ResourceKeys.StringToInt32ArrayConverter_ItemNeeded] = "Only an Int32 array can be converted to a string, and a string to an Int32 array.",
            [ResourceKeys.StringToInt32ArrayConverter_SourceTypeNotSupported] = "Only a string or {0} can be converted.",
        };

        internal static string GetString(string key) => s_strings.TryGetValue(key, out string text) ? text : key;
    }
}

namespace Esri.ArcGISRuntime.Ogc
{
    // Plays the sound of a KML tour; the WPF player registers itself as the factory.
    internal abstract class BaseAudioPlayer : IDisposable
    {
        private static Func<string, BaseAudioPlayer> s_factory;

        protected BaseAudioPlayer(string source) => Source = source;

        internal string Source { get; }

        protected static void RegisterPlayerFactory(Func<string, BaseAudioPlayer> factory) => s_factory = factory;

        protected abstract Task InitializeAsync();
        internal abstract void Play();
        internal abstract void Pause();
        internal abstract double CurrentPosition { get; }
        internal abstract double TotalDuration { get; }

        protected abstract void Dispose(bool disposing);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

namespace Esri.ArcGISRuntime.Mapping
{
    // Converts nothing: a Map is set in code, not from XAML text.
    internal sealed class MapConverter : TypeConverter { }

    internal sealed class IdentifyGraphicsOverlayResultList : List<IdentifyGraphicsOverlayResult>
    {
        internal IdentifyGraphicsOverlayResultList(CoreArray results) :
            base(results?.Items.OfType<CoreIdentifyGraphicsOverlayResult>().Select(IdentifyGraphicsOverlayResult.CreateFromCore) ?? Enumerable.Empty<IdentifyGraphicsOverlayResult>()) { }
    }

    internal sealed class IdentifyLayerResultList : List<IdentifyLayerResult>
    {
        internal IdentifyLayerResultList(CoreArray results) :
            base(results?.Items.OfType<CoreIdentifyLayerResult>().Select(IdentifyLayerResult.CreateFromCore) ?? Enumerable.Empty<IdentifyLayerResult>()) { }
    }
}
