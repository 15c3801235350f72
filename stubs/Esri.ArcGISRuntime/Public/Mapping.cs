// Plain stand-in for the ArcGIS Runtime API (Esri.ArcGISRuntime.Mapping): maps, layers and viewpoints keep their values; loading completes at once and reads no data.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.ArcGISServices;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Ogc;
using Esri.ArcGISRuntime.Rasters;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;

namespace Esri.ArcGISRuntime.Mapping
{
    public enum ViewpointType { CenterAndScale, BoundingGeometry }

    public partial class Camera
    {
        public Camera(MapPoint location, double heading, double pitch, double roll) { Location = location; Heading = heading; Pitch = pitch; Roll = roll; }
        /// <summary>
        /// The distance argument is ignored here and the look-at point becomes the camera's
        /// Location, whereas the real constructor places the camera that distance away from the
        /// point, looking at it.
        /// </summary>
        public Camera(MapPoint lookAtPoint, double distance, double heading, double pitch, double roll) : this(lookAtPoint, heading, pitch, roll) { }
        public MapPoint Location { get; }
        public double Heading { get; }
        public double Pitch { get; }
        public double Roll { get; }
        /// <summary>
        /// This returns the same camera unchanged; the real method returns a new camera moved
        /// toward the target point by the factor.
        /// </summary>
        public Camera ZoomToward(MapPoint targetPoint, double factor) => this;
    }

    public partial class Viewpoint
    {
        public Viewpoint(Geometry.Geometry targetExtent) { TargetGeometry = targetExtent; TargetScale = double.NaN; }
        public Viewpoint(Geometry.Geometry targetExtent, Camera camera) : this(targetExtent) { Camera = camera; }
        public Viewpoint(MapPoint center, double scale) { TargetGeometry = center; TargetScale = scale; }
        public Viewpoint(double latitude, double longitude, double scale) : this(new MapPoint(longitude, latitude, SpatialReferences.Wgs84), scale) { }
        public Geometry.Geometry TargetGeometry { get; }
        public double TargetScale { get; }
        public Camera Camera { get; }
    }

    public enum SurfacePlacement { DrapedFlat, Absolute }

    public partial class LayerSceneProperties
    {
        public SurfacePlacement SurfacePlacement { get; set; } = SurfacePlacement.DrapedFlat;
    }

    public abstract partial class Layer
    {
        // As the engine does, a layer that isn't given an id gets a unique one.
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; }
        public bool IsVisible { get; set; } = true;
        public double Opacity { get; set; } = 1;
        public double MinScale { get; set; }
        public double MaxScale { get; set; }
        /// <summary>
        /// FullExtent stays null after LoadAsync in this stub, whereas a real layer fills it from
        /// its source when it loads.
        /// </summary>
        public Envelope FullExtent { get; protected set; }
        public LoadStatus LoadStatus { get; private set; } = LoadStatus.NotLoaded;
        public Task LoadAsync() { LoadStatus = LoadStatus.Loaded; return Task.CompletedTask; }
        public void CancelLoad() { }
        public Layer Clone() => (Layer)MemberwiseClone();
    }

    public partial class LayerCollection : ObservableCollection<Layer>
    {
        public LayerCollection() { }
        public LayerCollection(IEnumerable<Layer> layers) : base(layers) { }
    }

    public partial class GroupLayer : Layer
    {
        public LayerCollection Layers { get; } = new LayerCollection();
    }

    public partial class FeatureLayer : Layer
    {
        public FeatureLayer(FeatureTable featureTable) { FeatureTable = featureTable; featureTable.Layer = this; }
        public FeatureTable FeatureTable { get; }
        public Renderer Renderer { get; set; }
        /// <summary>
        /// This and the two selection methods below change nothing here, whereas the real ones
        /// change how features are drawn or selected in the view.
        /// </summary>
        public void SetFeatureVisible(Feature feature, bool visible) { }
        public void SelectFeature(Feature feature) { }
        public void ClearSelection() { }
    }

    public abstract partial class ImageAdjustmentLayer : Layer
    {
        public double Brightness { get; set; }
        public double Contrast { get; set; }
        public double Gamma { get; set; }
    }

    public partial class ArcGISTiledLayer : ImageAdjustmentLayer
    {
        public ArcGISTiledLayer() { }
        public ArcGISTiledLayer(Uri uri) { Source = uri; }
        public Uri Source { get; set; }
        /// <summary>
        /// ServiceInfo and TileInfo are always null here, even after loading, whereas a real tiled
        /// layer reads them from its service.
        /// </summary>
        public ArcGISMapServiceInfo ServiceInfo { get; }
        public TileInfo TileInfo { get; }
    }

    public partial class RasterLayer : ImageAdjustmentLayer
    {
        /// <summary>
        /// The raster and the path are ignored by both constructors, so the layer keeps no
        /// reference to its data.
        /// </summary>
        public RasterLayer(Raster raster) { }
        public RasterLayer(string path) { }
    }

    public partial class KmlLayer : Layer
    {
        public KmlLayer(KmlDataset dataset) { }
    }

    public enum BasemapStyle { ArcGISImagery, ArcGISImageryStandard, ArcGISNova, ArcGISStreets, ArcGISTerrain, ArcGISTopographic, OSMStreetsRelief }

    public partial class Basemap
    {
        public Basemap() { }
        /// <summary>
        /// The style is ignored, so BaseLayers and ReferenceLayers stay empty, whereas a real style
        /// basemap gets its layers from the basemap styles service.
        /// </summary>
        public Basemap(BasemapStyle style) { }
        public LayerCollection BaseLayers { get; } = new LayerCollection();
        public LayerCollection ReferenceLayers { get; } = new LayerCollection();
        public LoadStatus LoadStatus { get; private set; } = LoadStatus.NotLoaded;
        public event EventHandler<LoadStatusEventArgs> LoadStatusChanged;
        public Task LoadAsync()
        {
            if (LoadStatus != LoadStatus.Loaded) { LoadStatus = LoadStatus.Loaded; LoadStatusChanged?.Invoke(this, new LoadStatusEventArgs(LoadStatus)); }
            return Task.CompletedTask;
        }
        public void CancelLoad() { }
    }

    public abstract partial class GeoModel
    {
        public Basemap Basemap { get; set; }
        public LayerCollection OperationalLayers { get; } = new LayerCollection();
        public Viewpoint InitialViewpoint { get; set; }
        public LoadStatus LoadStatus { get; private set; } = LoadStatus.NotLoaded;
        public Task LoadAsync() { LoadStatus = LoadStatus.Loaded; return Task.CompletedTask; }
        public void CancelLoad() { }
    }

    public partial class Map : GeoModel
    {
        public Map() { }
        public Map(SpatialReference spatialReference) { SpatialReference = spatialReference; }
        public Map(Basemap basemap) { Basemap = basemap; }
        public SpatialReference SpatialReference { get; }
        public double MinScale { get; set; }
        public double MaxScale { get; set; }
        public Envelope MaxExtent { get; set; }
        public IReadOnlyList<Layer> AllLayers => (Basemap?.BaseLayers ?? Enumerable.Empty<Layer>()).Concat(OperationalLayers).Concat(Basemap?.ReferenceLayers ?? Enumerable.Empty<Layer>()).ToList();
    }

    public partial class Scene : GeoModel
    {
        public Surface BaseSurface { get; set; } = new Surface();
    }

    public abstract partial class ElevationSource
    {
        public LoadStatus LoadStatus { get; private set; } = LoadStatus.NotLoaded;
        public Task LoadAsync() { LoadStatus = LoadStatus.Loaded; return Task.CompletedTask; }
    }

    public partial class ElevationSourceCollection : ObservableCollection<ElevationSource> { }

    public partial class ArcGISTiledElevationSource : ElevationSource { }

    public partial class RasterElevationSource : ElevationSource
    {
        public RasterElevationSource(IEnumerable<string> fileNames) { FileNames = fileNames.ToList(); }
        public IReadOnlyList<string> FileNames { get; }
    }

    public partial class Surface
    {
        public string Name { get; set; }
        public bool IsEnabled { get; set; } = true;
        public ElevationSourceCollection ElevationSources { get; } = new ElevationSourceCollection();
        public Task LoadAsync() => Task.CompletedTask;
    }

    public partial class MobileMapPackage
    {
        public IReadOnlyList<Map> Maps { get; } = new List<Map>();
        /// <summary>
        /// The path is ignored and Maps is always empty, whereas the real method opens the package
        /// file and fails if it cannot be read.
        /// </summary>
        public static Task<MobileMapPackage> OpenAsync(string path) => Task.FromResult(new MobileMapPackage());
        public Task LoadAsync() => Task.CompletedTask;
    }

    public partial class IdentifyGraphicsOverlayResult
    {
        internal IdentifyGraphicsOverlayResult(GraphicsOverlay graphicsOverlay, IEnumerable<Graphic> graphics) { GraphicsOverlay = graphicsOverlay; Graphics = graphics.ToList(); }
        public GraphicsOverlay GraphicsOverlay { get; }
        public IReadOnlyList<Graphic> Graphics { get; }
    }

    public partial class IdentifyLayerResult { }
    public partial class LayerViewState { }
    public partial class LayerViewStateChangedEventArgs : EventArgs { }
    public partial class TimeExtent { }
    public partial class Bookmark { }
}
