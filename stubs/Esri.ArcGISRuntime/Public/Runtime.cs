// Plain stand-in for the ArcGIS Runtime API (root, ArcGISServices, Data, RealTime, Rasters, Ogc): data holders keep their values; loading and queries do no engine work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Markup;
using Esri.ArcGISRuntime.ArcGISServices;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Rasters;

[assembly: XmlnsDefinition("http://schemas.esri.com/arcgis/runtime/2013", "Esri.ArcGISRuntime.UI.Controls")]

namespace Esri.ArcGISRuntime
{
    public static partial class ArcGISRuntimeEnvironment { }

    public partial class ArcGISRuntimeException : Exception
    {
        public ArcGISRuntimeException(string message) : base(message) { }
    }

    public enum LoadStatus { Loaded, Loading, FailedToLoad, NotLoaded }

    public partial class LoadStatusEventArgs : EventArgs
    {
        public LoadStatusEventArgs(LoadStatus status) { Status = status; }
        public LoadStatus Status { get; }
    }
}

namespace Esri.ArcGISRuntime.ArcGISServices
{
    public partial class LevelOfDetail
    {
        public int Level { get; }
        public double Scale { get; }
    }

    public partial class TileInfo
    {
        public IReadOnlyList<LevelOfDetail> LevelsOfDetail { get; } = new List<LevelOfDetail>();
    }

    public partial class ArcGISMapServiceInfo
    {
        public TileInfo TileInfo { get; } = new TileInfo();
    }

    public partial class TileCache
    {
        public TileCache(string path) { Path = path; }
        public string Path { get; }
    }
}

namespace Esri.ArcGISRuntime.Data
{
    public partial interface GeoElement
    {
        Geometry.Geometry Geometry { get; }
        IDictionary<string, object> Attributes { get; }
    }

    public partial class Field
    {
        public Field(string name) { Name = name; }
        public string Name { get; }
    }

    public partial class Feature : GeoElement
    {
        public Feature(FeatureTable featureTable) { FeatureTable = featureTable; }
        public FeatureTable FeatureTable { get; }
        public Geometry.Geometry Geometry { get; set; }
        public IDictionary<string, object> Attributes { get; } = new Dictionary<string, object>();
        public object GetAttributeValue(Field field) => Attributes.TryGetValue(field.Name, out var value) ? value : null;
    }

    public partial class FeatureQueryResult : IEnumerable<Feature>
    {
        private readonly IReadOnlyList<Feature> _features;
        public FeatureQueryResult(IEnumerable<Feature> features) { _features = features.ToList(); }
        public IEnumerator<Feature> GetEnumerator() => _features.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class QueryParameters
    {
        public Geometry.Geometry Geometry { get; set; }
        public bool ReturnGeometry { get; set; } = true;
    }

    public partial class FeatureTable
    {
        public IReadOnlyList<Field> Fields { get; } = new List<Field>();
        public Layer Layer { get; internal set; }
        /// <summary>
        /// The parameters are ignored and the result is always empty, whereas a real table returns
        /// the features that match the query.
        /// </summary>
        public Task<FeatureQueryResult> QueryFeaturesAsync(QueryParameters parameters) => Task.FromResult(new FeatureQueryResult(Enumerable.Empty<Feature>()));
    }

    public partial class ShapefileFeatureTable : FeatureTable
    {
        /// <summary>
        /// The path is ignored, so the table has no fields and no features, whereas the real method
        /// reads the shapefile and fails on a bad path.
        /// </summary>
        public static Task<ShapefileFeatureTable> OpenAsync(string path) => Task.FromResult(new ShapefileFeatureTable());
    }
}

namespace Esri.ArcGISRuntime.RealTime
{
    public partial class DynamicEntityChangedEventArgs : EventArgs { }

    public partial class DynamicEntity : GeoElement
    {
        public Geometry.Geometry Geometry { get; set; }
        public IDictionary<string, object> Attributes { get; } = new Dictionary<string, object>();
        /// <summary>
        /// Nothing in this stub raises this event; a real dynamic entity raises it when the stream
        /// updates it.
        /// </summary>
        public event EventHandler<DynamicEntityChangedEventArgs> DynamicEntityChanged;
    }
}

namespace Esri.ArcGISRuntime.Rasters
{
    public partial class RasterFunctionArguments
    {
        private readonly List<string> _names;
        internal RasterFunctionArguments(IEnumerable<string> rasterNames) { _names = rasterNames.ToList(); }
        public IReadOnlyList<string> GetRasterNames() => _names;
        /// <summary>
        /// The raster is discarded here, whereas the real method binds it to the named argument of
        /// the function.
        /// </summary>
        public void SetRaster(string name, Raster raster) { }
    }

    public partial class RasterFunction
    {
        private RasterFunction(RasterFunctionArguments arguments) { Arguments = arguments; }
        public RasterFunctionArguments Arguments { get; }

        // The raster arguments are the entries of "raster_function_arguments" flagged "is_raster".
        public static RasterFunction FromJson(string json)
        {
            using var doc = JsonDocument.Parse(json);
            var names = new List<string>();
            if (doc.RootElement.TryGetProperty("raster_function_arguments", out var args) && args.ValueKind == JsonValueKind.Object)
                foreach (var arg in args.EnumerateObject())
                    if (arg.Value.ValueKind == JsonValueKind.Object && arg.Value.TryGetProperty("is_raster", out var isRaster) && isRaster.ValueKind == JsonValueKind.True)
                        names.Add(arg.Value.TryGetProperty("name", out var name) ? name.GetString() : arg.Name);
            return new RasterFunction(new RasterFunctionArguments(names));
        }
    }

    public partial class Raster
    {
        /// <summary>
        /// Both constructors ignore their argument, so LoadAsync succeeds whatever the path or
        /// function.
        /// </summary>
        public Raster(string path) { }
        public Raster(RasterFunction rasterFunction) { }
        public LoadStatus LoadStatus { get; private set; } = LoadStatus.NotLoaded;
        public Task LoadAsync() { LoadStatus = LoadStatus.Loaded; return Task.CompletedTask; }
    }
}

namespace Esri.ArcGISRuntime.Ogc
{
    public enum KmlViewpointType { LookAt, Camera }

    public partial class KmlViewpoint
    {
        public KmlViewpointType Type { get; set; }
        public Geometry.MapPoint Location { get; set; }
        public double Heading { get; set; }
        public double Pitch { get; set; }
        public double Roll { get; set; }
        public double Range { get; set; }
    }

    public partial class KmlGeometry
    {
        public KmlGeometry(Geometry.Geometry geometry) { Geometry = geometry; }
        public Geometry.Geometry Geometry { get; }
    }

    public abstract partial class KmlNode
    {
        public string Name { get; set; }
        public Geometry.Envelope Extent { get; set; }
        public KmlViewpoint Viewpoint { get; set; }
        public bool IsVisible { get; set; } = true;
    }

    public partial class KmlContainer : KmlNode
    {
        public IList<KmlNode> ChildNodes { get; } = new List<KmlNode>();
    }

    public partial class KmlNetworkLink : KmlNode
    {
        public IList<KmlNode> ChildNodes { get; } = new List<KmlNode>();
    }

    public partial class KmlPlacemark : KmlNode
    {
        public IList<KmlGeometry> Geometries { get; } = new List<KmlGeometry>();
    }

    public partial class KmlDataset
    {
        /// <summary>
        /// The URI is ignored and RootNodes stays empty after LoadAsync, whereas a real dataset
        /// reads its KML nodes on load.
        /// </summary>
        public KmlDataset(Uri uri) { }
        public IList<KmlNode> RootNodes { get; } = new List<KmlNode>();
        public LoadStatus LoadStatus { get; private set; } = LoadStatus.NotLoaded;
        public Task LoadAsync() { LoadStatus = LoadStatus.Loaded; return Task.CompletedTask; }
    }
}
