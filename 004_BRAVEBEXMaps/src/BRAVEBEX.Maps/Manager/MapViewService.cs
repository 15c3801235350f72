/*
 * Gives access to the main map view for turning screen points into WGS84 positions and for
 * building gesture handlers bound to that view.
 */
using Esri.ArcGISRuntime.Geometry;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.ESRI;
using System.Windows;
using GeoMousse = BRAVEBEX.Definitions.Input;
namespace BRAVEBEX.Maps.Manager;

class MapViewService : IMapViewService
{
    private readonly Esri.ArcGISRuntime.UI.Controls.MapView _mapView;

    public MapViewService(EsriViews mainMapContext)
    {
        _mapView = mainMapContext.MapView;
    }

    public GeoPosition2D ScreenToLocation(Point point)
    {
        // After projecting to WGS84, X is longitude and Y is latitude; they are passed Y first, so
        // latitude comes before longitude.
        var mapPoint = (MapPoint)GeometryEngine.Project(_mapView.ScreenToLocation(point), Esri.ArcGISRuntime.Geometry.SpatialReferences.Wgs84);
        return new(mapPoint.Y, mapPoint.X);
    }

    /// <summary>
    /// Each call creates a new handler attached to the same map view.
    /// </summary>
    public GeoMousse.MouseAndTouchHandler CreateMouseAndTouchHandler(int maxShortClickTimeMS, int minLongClickTimeMS, bool useTouch = true) =>
        new(_mapView, maxShortClickTimeMS, minLongClickTimeMS, useTouch);
}
