/*
 * Declares the service contracts of the maps module: offline country lookup by coordinates,
 * GeoJSON overlay loading, map screenshots, screen-to-map conversion with mouse and touch
 * handling, toggling the operation layer, and managing vector datasets shown as trees. Apart from
 * the KML editor on/off flag class, everything here is an interface with no behaviour of its own.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Definitions.JSON;
using BRAVEBEX.Definitions.Tree;
using BRAVEBEX.Definitions.General;
using Esri.ArcGISRuntime.Ogc;
using GenericViews.Tree;
using GeoMousse = BRAVEBEX.Definitions.Input;

namespace BRAVEBEX.Maps.Abstractions
{
    public interface IGeocoder
    {
        Task<string> GetCountryIsoOffline(double latitude, double longitude);
    }

    public interface IGeoJsonOverlayManager
    {
        Task ActiveteTraversalsOverlay(string fileJsonContent);
        Task ApplyToMapAndScene();
        Task ShowData(GeoJSONData data);
    }

    public interface IMapQueryManager
    {
    }

    public interface IMapScreenshotService
    {
        /// <summary>Base64 PNG of the current map.</summary>
        Task<string> TakeScreenshot();
    }

    public interface IMapViewService
    {
        GeoPosition2D ScreenToLocation(Point point);
        GeoMousse.MouseAndTouchHandler CreateMouseAndTouchHandler(int maxShortClickTimeMS, int minLongClickTimeMS, bool useTouch = true);
    }

    public interface IOperationLayerNavigator
    {
        void ToggleOperationLayer();
    }

    /// <summary>Converts positions between the coordinate systems the user can choose.</summary>
    public interface IPositionConverter
    {
    }

    public interface IVectorDatasetManager
    {
        GeoPosition? GetViewpoint(ITreeItemVM treeItem);
        GeoExtent? GetExtent(ITreeItemVM treeItem);
        bool HasGeometry(ITreeItemVM treeItem);
        Task<Result<GeoNode[]>> GetGeometryNodes(ITreeVM dataset, ITreeItemVM itreeItem, Geo.Envelope maxExtent);
        /// <summary>
        /// Returns a nullable tree paired with a bool, so callers have to handle a null tree.
        /// </summary>
        Task<(ITreeVM?, bool)> AddDataset(string filePath);
        /// <summary>
        /// Takes one KML parent node for the map and one for the scene, alongside the tree parent
        /// item.
        /// </summary>
        void AddChildrenToParentRecursively(TreeItemVM parentItem, KmlNode parentNodeMap, KmlNode parentNodeScene);
        void RemoveDataset(ITreeVM kmlTree);
        /// <summary>
        /// Unlike GetName, this may return null, so callers need a fallback name.
        /// </summary>
        string? TryGetName(ITreeVM itreeVM, ITreeItemVM itreeItemVM);
        string GetName(ITreeVM dataset);
        void SelectItem(ITreeVM dataset, ITreeItemVM item);
    }

    /// <summary>Whether the KML editor feature is switched on (KML import then opens the dataset tab).</summary>
    public class KMLEditorFeatureStatus
    {
        public bool IsEnabled { get; set; }
    }
}
