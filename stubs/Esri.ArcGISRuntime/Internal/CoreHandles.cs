// Plain stand-in for the ArcGIS Runtime engine internals (the links between the public API objects and their engine
// wrappers): each object has one wrapper that gives the object back; nothing is computed by an engine.
using System;
using System.Threading;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.UI.Controls;
using RuntimeCoreNet.GeneratedWrappers;

namespace Esri.ArcGISRuntime
{
    public static partial class ArcGISRuntimeEnvironment
    {
        internal static bool IsDesignMode { get; set; }

        // The folder holding the runtime's resources (resources/shaders): the application's folder.
        internal static string CurrentInstallPath => AppContext.BaseDirectory;

        internal static void OnBeforeFirstUseOfGeneratedWrapper() { }
    }
}

namespace Esri.ArcGISRuntime.Geometry
{
    public abstract partial class Geometry
    {
        private CoreGeometry _coreGeometry;
        internal CoreGeometry CoreGeometry => _coreGeometry ??= NewCoreGeometry();
        private protected virtual CoreGeometry NewCoreGeometry() => new CoreGeometry { Wrapper = this };
    }

    public partial class MapPoint
    {
        internal CorePoint CorePoint => (CorePoint)CoreGeometry;
        private protected override CoreGeometry NewCoreGeometry() => new CorePoint { Wrapper = this };
        /// <summary>
        /// The addRef and owner arguments are ignored and no point is built: only a point that
        /// already owns this wrapper comes back, else null, whereas the runtime makes a MapPoint
        /// for an engine point.
        /// </summary>
        internal static MapPoint CreateFromCore(CorePoint corePoint, bool addRef, object owner) => corePoint?.Wrapper as MapPoint;
    }

    public partial class Polygon
    {
        private protected override CoreGeometry NewCoreGeometry() => new CorePolygon { Wrapper = this };
        internal static Polygon CreateFromCore(CorePolygon corePolygon, bool addRef, object owner) => corePolygon?.Wrapper as Polygon;
    }

    public partial class SpatialReference
    {
        private CoreSpatialReference _coreSpatialReference;
        internal CoreSpatialReference CoreSpatialReference => CoreWrapperBase.Of(ref _coreSpatialReference, this);
        internal static SpatialReference CreateFromCore(CoreSpatialReference core) => core?.Wrapper as SpatialReference;
    }
}

namespace Esri.ArcGISRuntime.Mapping
{
    public partial class Viewpoint
    {
        private CoreViewpoint _coreViewpoint;
        internal CoreViewpoint CoreViewpoint => CoreWrapperBase.Of(ref _coreViewpoint, this);
        internal static Viewpoint CreateFromCore(CoreViewpoint core) => core?.Wrapper as Viewpoint;
    }

    public partial class Map
    {
        private CoreMap _coreMap;
        internal CoreMap CoreMap => CoreWrapperBase.Of(ref _coreMap, this);
    }

    public abstract partial class Layer
    {
        private CoreLayer _coreLayer;
        internal CoreLayer CoreLayer => CoreWrapperBase.Of(ref _coreLayer, this);
        internal static Layer CreateFromCore(CoreLayer core, object owner) => core?.Wrapper as Layer;
    }

    public partial class Bookmark
    {
        private CoreBookmark _coreBookmark;
        internal CoreBookmark CoreBookmark => CoreWrapperBase.Of(ref _coreBookmark, this);
    }

    public partial class TimeExtent
    {
        private CoreTimeExtent _coreTimeExtent;
        internal CoreTimeExtent CoreTimeExtent => CoreWrapperBase.Of(ref _coreTimeExtent, this);
        internal static TimeExtent CreateFromCore(CoreTimeExtent core) => CoreWrapperBase.PublicOf(core, () => new TimeExtent { _coreTimeExtent = core });
    }

    public partial class LayerViewState
    {
        internal static LayerViewState CreateFromCore(CoreLayerViewState core) => CoreWrapperBase.PublicOf(core, () => new LayerViewState());
    }

    public partial class LayerViewStateChangedEventArgs
    {
        internal LayerViewStateChangedEventArgs(Layer layer, LayerViewState layerViewState)
        {
            Layer = layer;
            LayerViewState = layerViewState;
        }

        internal Layer Layer { get; }
        internal LayerViewState LayerViewState { get; }
    }

    public partial class IdentifyLayerResult
    {
        /// <summary>
        /// The core's Layer is not used, so the result names no layer content and holds no
        /// elements, unlike the runtime, whose result gives the identified layer and its
        /// geo-elements.
        /// </summary>
        internal static IdentifyLayerResult CreateFromCore(CoreIdentifyLayerResult core) => CoreWrapperBase.PublicOf(core, () => new IdentifyLayerResult());
    }

    public partial class IdentifyGraphicsOverlayResult
    {
        /// <summary>
        /// The result always lists no graphics, whereas the runtime's identify result holds the
        /// graphics found in the overlay.
        /// </summary>
        internal static IdentifyGraphicsOverlayResult CreateFromCore(CoreIdentifyGraphicsOverlayResult core) =>
            CoreWrapperBase.PublicOf(core, () => new IdentifyGraphicsOverlayResult(UI.GraphicsOverlay.CreateFromCore(core.GraphicsOverlay), Array.Empty<UI.Graphic>()));
    }
}

namespace Esri.ArcGISRuntime.UI
{
    public partial class DrawStatusChangedEventArgs
    {
        internal DrawStatusChangedEventArgs(DrawStatus status) => Status = status;
    }

    public partial class GraphicsOverlay
    {
        private CoreGraphicsOverlay _coreGraphicsOverlay;
        internal CoreGraphicsOverlay CoreGraphicsOverlay => CoreWrapperBase.Of(ref _coreGraphicsOverlay, this);
        internal static GraphicsOverlay CreateFromCore(CoreGraphicsOverlay core) => CoreWrapperBase.PublicOf(core, () => new GraphicsOverlay { _coreGraphicsOverlay = core });
    }

    public partial class GraphicsOverlayCollection
    {
        private CoreGraphicsOverlayCollection _coreReference;
        internal CoreGraphicsOverlayCollection CoreReference => CoreWrapperBase.Of(ref _coreReference, this);
        internal static GraphicsOverlayCollection CreateFromCore(CoreGraphicsOverlayCollection core, SynchronizationContext context) =>
            CoreWrapperBase.PublicOf(core, () => new GraphicsOverlayCollection { _coreReference = core });
    }

    public partial class SelectionProperties
    {
        private CoreSelectionProperties _coreSelectionProperties;
        internal CoreSelectionProperties CoreSelectionProperties => CoreWrapperBase.Of(ref _coreSelectionProperties, this);
        internal static SelectionProperties CreateFromCore(CoreSelectionProperties core) =>
            CoreWrapperBase.PublicOf(core, () => new SelectionProperties { _coreSelectionProperties = core });
    }

    public partial class ViewLabelProperties
    {
        private CoreViewLabelProperties _coreViewLabelProperties;
        internal CoreViewLabelProperties CoreViewLabelProperties => CoreWrapperBase.Of(ref _coreViewLabelProperties, this);
        internal static ViewLabelProperties CreateFromCore(CoreViewLabelProperties core) =>
            CoreWrapperBase.PublicOf(core, () => new ViewLabelProperties { _coreViewLabelProperties = core });
    }

    public partial class LocationDisplay
    {
        private CoreLocationDisplay _coreLocationDisplay;
        internal CoreLocationDisplay CoreLocationDisplay => CoreWrapperBase.Of(ref _coreLocationDisplay, this);
        internal static LocationDisplay CreateFromCore(CoreLocationDisplay core) => CoreWrapperBase.PublicOf(core, () => new LocationDisplay { _coreLocationDisplay = core });
    }

    public partial class BackgroundGrid
    {
        /// <summary>
        /// Each read makes a new wrapper with default colours and zero line width and grid size, so
        /// nothing set on the BackgroundGrid reaches it, unlike the runtime, whose grid carries the
        /// values set on it.
        /// </summary>
        internal CoreBackgroundGrid CoreBackgroundGrid => new CoreBackgroundGrid(default, default, 0, 0) { Wrapper = this };
    }

    public partial class Grid
    {
        private CoreGrid _coreGrid;
        internal CoreGrid CoreGrid => CoreWrapperBase.Of(ref _coreGrid, this);
    }

    public partial class RuntimeImage
    {
        private CoreImage _coreImage;

        internal float Dpi { get; private set; } = 96;

        // A loadable image (a URI) is not fetched: its pixels are one empty pixel.
        internal CoreImage CoreImage => _coreImage ??= new CoreImage(Math.Max(Width, 1), Math.Max(Height, 1));

        internal static RuntimeImage CreateFromCore(CoreImage core, float? dpi) => core == null ? null :
            new RuntimeImage { _coreImage = core, Dpi = dpi ?? 96, Width = core.Width, Height = core.Height, Buffer = core.GetBuffer() };

        /// <summary>
        /// A loadable image keeps neither its URI nor a size, unlike the runtime, whose image made
        /// from a URI keeps that source and loads its pixels.
        /// </summary>
        internal static RuntimeImage CreateFromCore(CoreLoadableImage core, float? dpi) => core == null ? null : new RuntimeImage { Dpi = dpi ?? 96 };
    }

    public partial class SketchEditor
    {
        internal MapView MapView { get; set; }
    }

    public partial class CalloutDefinition
    {
        // Text expressions are not evaluated: their text is empty.
        internal Task<string> UpdateTextFromExpression(GeoElement element) => Task.FromResult(string.Empty);
        internal Task<string> UpdateDetailTextFromExpression(GeoElement element) => Task.FromResult(string.Empty);
    }

    public partial class MapViewInteractionOptions
    {
        internal bool CanZoom => IsEnabled && IsZoomEnabled;
        internal bool CanPan => IsEnabled;
        internal bool CanRotate => IsEnabled && IsRotateEnabled;
        internal bool CanMouseWheelZoom => CanZoom;
        internal bool ResetRotation => SnapToNorthThreshold > 0;
    }
}

namespace Esri.ArcGISRuntime.UI.Editing
{
    public partial class GeometryEditor
    {
        private CoreGeometryEditor _coreGeometryEditor;
        internal CoreGeometryEditor CoreGeometryEditor => CoreWrapperBase.Of(ref _coreGeometryEditor, this);
        internal static GeometryEditor CreateFromCore(CoreGeometryEditor core) => CoreWrapperBase.PublicOf(core, () => new GeometryEditor { _coreGeometryEditor = core });
    }
}
