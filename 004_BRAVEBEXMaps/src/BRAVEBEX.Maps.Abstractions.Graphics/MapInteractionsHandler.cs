/*
 * Listens on a map view while enabled, finds graphics under the pointer and raises one event
 * carrying the hit model, the WGS84 position and the kind of interaction. A hit is a visible
 * QSGraphic whose Feature attribute equals the feature given at construction, so several handlers
 * on one view each react only to their own feature. Presses report only hits, and taps report only
 * misses, with a null model. EnableInteractions(true) attaches the listeners; before that nothing
 * is raised.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.UI.Controls;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Maps.Graphics;

namespace BRAVEBEX.Maps.Abstractions.Graphics
{
    /// <summary>
    /// Reports presses on the graphics of one feature (graphics whose "Feature" attribute is the given
    /// object) as MouseLeftButtonDown, and taps beside them as Click.
    /// </summary>
    public class MapInteractionsHandler
    {
        private readonly MapView _mapView;
        /// <summary>
        /// Matched with Equals, so a null feature matches graphics whose Feature attribute is null.
        /// </summary>
        private readonly object? _feature;
        private bool _enabled;
        private bool _draggingDisabled;
        /// <summary>
        /// Identify tolerance around the pointer, 10 until SetTolerance replaces it for later
        /// lookups.
        /// </summary>
        private double _tolerance = 10;

        /// <summary>(model hit or null for Click, map position, interaction, screen point)</summary>
        public event Action<QSGraphicModel, GeoPosition, GraphicsInteractions, Point>? NewInteractionTriggered;

        public MapInteractionsHandler(MapView mapView, object? feature)
        {
            _mapView = mapView;
            _feature = feature;
        }

        public void EnableInteractions(bool enable)
        {
            // Returning early on an unchanged value keeps the listeners from being attached twice
            // or detached when they were never attached.
            if (enable == _enabled)
            {
                return;
            }
            _enabled = enable;
            if (enable)
            {
                _mapView.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
                _mapView.PreviewMouseMove += OnMouseMove;
                _mapView.GeoViewTapped += OnGeoViewTapped;
            }
            else
            {
                _mapView.PreviewMouseLeftButtonDown -= OnMouseLeftButtonDown;
                _mapView.PreviewMouseMove -= OnMouseMove;
                _mapView.GeoViewTapped -= OnGeoViewTapped;
            }
        }

        /// <summary>Stops panning the map by dragging with the left button.</summary>
        public void DisableDragging() => _draggingDisabled = true;

        public void SetTolerance(int tolerance) => _tolerance = tolerance;

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Marking left-button moves handled keeps them from the map view, which stops panning;
            // the flag is never cleared.
            if (_draggingDisabled && e.LeftButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The press is not marked handled, so the map view still receives it while the identify
        /// runs.
        /// </summary>
        private async void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(_mapView);
            QSGraphicModel? model = await FindModel(point);
            if (model != null)
            {
                NewInteractionTriggered?.Invoke(model, ToGeoPosition(point), GraphicsInteractions.MouseLeftButtonDown, point);
            }
        }

        private async void OnGeoViewTapped(object? sender, GeoViewInputEventArgs e)
        {
            // A tap on a model raises nothing here; the press before it has already reported
            // MouseLeftButtonDown.
            if (await FindModel(e.Position) == null)
            {
                // null! passes a null model despite the parameter type, so subscribers must check
                // for it on Click.
                NewInteractionTriggered?.Invoke(null!, ToGeoPosition(e.Position), GraphicsInteractions.Click, e.Position);
            }
        }

        private async Task<QSGraphicModel?> FindModel(Point point)
        {
            // false asks for graphics rather than popups only.
            var results = await _mapView.IdentifyGraphicsOverlaysAsync(point, _tolerance, false);
            // The first matching model in identify result order wins, and graphics of other
            // features under the point are skipped rather than hiding a match below them.
            return results
                .SelectMany(result => result.Graphics)
                .OfType<QSGraphic>()
                .Where(graphic => graphic.IsVisible && Equals(graphic.Attributes["Feature"], _feature))
                .Select(graphic => graphic.Attributes["Model"])
                .OfType<QSGraphicModel>()
                .FirstOrDefault();
        }

        private GeoPosition ToGeoPosition(Point point)
        {
            MapPoint? location = _mapView.ScreenToLocation(point);
            if (location == null)
            {
                // A default position still lets the event be raised when the point has no map
                // location.
                return new GeoPosition();
            }
            var wgs84 = (MapPoint)GeometryEngine.Project(location, SpatialReferences.Wgs84);
            return new GeoPosition(wgs84.Y, wgs84.X, 0);
        }
    }
}
