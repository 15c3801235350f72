/*
 * Moves and zooms the main map, using the 2D MapView or the 3D SceneView as chosen by
 * IMapModeSelector.Is2DMode, and converts between screen points and WGS84 positions. Targets
 * arrive as WGS84 latitude and longitude and are projected to the Mercator reference where a view
 * needs it. Extents are padded or widened before the view is moved. Altitudes for extent polygons
 * come from IElevationManager lookups. Some methods start view changes without awaiting them,
 * while the async methods await the view calls. CenterMap and PanToExtent log exceptions and
 * swallow them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.UI.Controls;
using log4net;
using BRAVEBEX.Definitions.Elevation;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Maps.Abstractions.Viewing;
using BRAVEBEX.Maps.Definitions;
using BRAVEBEX.Maps.Elevation.Definitions;
using BRAVEBEX.Maps.ESRI;
using BRAVEBEX.Maps.Geometries;

namespace BRAVEBEX.Maps.MapManagement.Services
{
	internal class ViewpointService : IViewpointService
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(ViewpointService));
		private readonly IMapModeSelector _mapModeSelector;
		private readonly MapView _mapView;
		private readonly SceneView _sceneView;
		private readonly IElevationManager _elevationManager;

		/// <summary>
		/// Both views are taken once from the EsriViews context, so this service always acts on the
		/// main map's views.
		/// </summary>
		public ViewpointService(IMapModeSelector mapModeSelector, EsriViews mainMapContext, IElevationManager elevationManager)
		{
			_mapModeSelector = mapModeSelector;
			_elevationManager = elevationManager;

			_mapView = mainMapContext.MapView;
			_sceneView = mainMapContext.SceneView;
		}

		public void ZoomIn()
		{
			// The 2D map viewpoint is checked even in 3D mode, so a 3D zoom happens only when the
			// MapView has a current viewpoint.
			Esri.ArcGISRuntime.Mapping.Viewpoint currentViewpoint = _mapView?.GetCurrentViewpoint(Esri.ArcGISRuntime.Mapping.ViewpointType.CenterAndScale);

			if (currentViewpoint != null)
			{
				var zoomFactor = 0.7;
				if (_mapModeSelector.Is2DMode)
				{
					// Scaling the scale denominator by 0.7 zooms in. For example, 1:10000 becomes
					// 1:7000.
					_ = _mapView.SetViewpointScaleAsync(zoomFactor * currentViewpoint.TargetScale);
				}
				else
				{
					// The SceneView's centre and camera location are both projected to Mercator,
					// so ZoomToward works with the two in one spatial reference.
					var center = GeometryEngine.Project((MapPoint)_sceneView.GetCurrentViewpoint(Esri.ArcGISRuntime.Mapping.ViewpointType.CenterAndScale).TargetGeometry, QSSpatialReferences.Mercator) as MapPoint;
					var camera = _sceneView.Camera;
					var oldCamera = new Esri.ArcGISRuntime.Mapping.Camera(GeometryEngine.Project(camera.Location, QSSpatialReferences.Mercator) as MapPoint, camera.Heading, camera.Pitch, camera.Roll);
					double zoomF;
					// Steeper pitches get a smaller step, and at 85 degrees or more the factor is
					// 1, so the camera does not move. Example: at pitch 65 the factor is 1.1 -
					// 65*0.1/180 ≈ 1.064, and at pitch 75 it is 1.05 - 75*0.05/180 ≈ 1.029.
					if (oldCamera.Pitch < 60)
					{
						zoomF = 1.2;
					}
					else if (oldCamera.Pitch < 70)
					{
						zoomF = 1.1 - oldCamera.Pitch * 0.1 / 180.0;
					}
					else if (oldCamera.Pitch < 80)
					{
						zoomF = 1.05 - oldCamera.Pitch * 0.05 / 180.0;
					}
					else if (oldCamera.Pitch < 85)
					{
						zoomF = 1.015 - oldCamera.Pitch * 0.015 / 180.0;
					}
					else
					{
						zoomF = 1;
					}

					var newCam = oldCamera.ZoomToward(center, zoomF);
					_sceneView.SetViewpointCameraAsync(newCam);
				}
			}
		}

		public void ZoomOut()
		{
			Esri.ArcGISRuntime.Mapping.Viewpoint currentViewpoint = _mapView.GetCurrentViewpoint(Esri.ArcGISRuntime.Mapping.ViewpointType.CenterAndScale);
			if (currentViewpoint != null)
			{
				// A factor of 1.5 zooms out in 2D. For example, 1:10000 becomes 1:15000.
				var zoomFactor = 1.5;
				if (_mapModeSelector.Is2DMode)
				{
					_ = _mapView.SetViewpointScaleAsync(zoomFactor * currentViewpoint.TargetScale);
				}
				else
				{
					var center = GeometryEngine.Project((MapPoint)_sceneView.GetCurrentViewpoint(Esri.ArcGISRuntime.Mapping.ViewpointType.CenterAndScale).TargetGeometry, QSSpatialReferences.Mercator) as MapPoint;

					var camera = _sceneView.Camera;
					var oldCamera = new Esri.ArcGISRuntime.Mapping.Camera(GeometryEngine.Project(camera.Location, QSSpatialReferences.Mercator) as MapPoint, camera.Heading, camera.Pitch, camera.Roll);
					double zoomF;
					// This mirrors ZoomIn with factors below 1 that rise toward 1 as the pitch
					// steepens. Example: at pitch 65 the factor is 0.9 + 65*0.1/180 ≈ 0.936. At 85
					// degrees or more it is 1, so the camera stays put.
					if (oldCamera.Pitch < 60)
					{
						zoomF = 0.7;
					}
					else if (oldCamera.Pitch < 70)
					{
						zoomF = 0.9 + oldCamera.Pitch * 0.1 / 180.0;
					}
					else if (oldCamera.Pitch < 80)
					{
						zoomF = 0.95 + oldCamera.Pitch * 0.05 / 180.0;
					}
					else if (oldCamera.Pitch < 85)
					{
						zoomF = 0.985 + oldCamera.Pitch * 0.015 / 180.0;
					}
					else
					{
						zoomF = 1;
					}

					var newCam = oldCamera.ZoomToward(center, zoomF);
					_sceneView.SetViewpointCameraAsync(newCam);
				}
			}
		}

		public void PanToPoint(double latitude, double longitude)
		{
			// Invalid coordinates are ignored silently. Valid ones are framed by the square built
			// in CreateExtentFromPoint in whichever view is active.
			if (GeoMaths.AreCoordinatesValid(latitude, longitude))
			{
				var mp = new MapPoint(longitude, latitude, 0, QSSpatialReferences.Wgs84);
				var extent = CreateExtentFromPoint(mp);
				if (_mapModeSelector.Is2DMode)
				{
					_ = _mapView.SetViewpointGeometryAsync(extent);
				}
				else
				{
					_ = _sceneView.SetViewpointAsync(new Esri.ArcGISRuntime.Mapping.Viewpoint(extent));
				}
			}
		}

		/// <summary>
		/// Builds a polygon from four corners that lie 1000 Mercator units from the point along
		/// each axis. The result fixes how much area PanToPoint shows around the target.
		/// </summary>
		private Polygon CreateExtentFromPoint(MapPoint mp_wgs84)
		{
			var size = 1000;
			var MpMercator = GeometryEngine.Project(mp_wgs84, QSSpatialReferences.Mercator) as MapPoint;
			var mp_sw = new MapPoint(MpMercator.X - size, MpMercator.Y - size, QSSpatialReferences.Mercator);
			var mp_nw = new MapPoint(MpMercator.X - size, MpMercator.Y + size, QSSpatialReferences.Mercator);
			var mp_so = new MapPoint(MpMercator.X + size, MpMercator.Y - size, QSSpatialReferences.Mercator);
			var mp_no = new MapPoint(MpMercator.X + size, MpMercator.Y + size, QSSpatialReferences.Mercator);
			var allPoints = new List<MapPoint> { mp_sw, mp_nw, mp_so, mp_no };
			return new PolygonBuilder(allPoints).ToGeometry();
		}


		public async Task CenterMap(GeoPosition geoPoint)
		{
			// The altitude passed on is the position's AltitudeMSL.
			await CenterMap(geoPoint.Longitude, geoPoint.Latitude, geoPoint.AltitudeMSL);
		}

		public async Task CenterMap(double longitude, double latitude, double altitude)
		{
			try
			{
				if (GeoMaths.AreCoordinatesValid(latitude, longitude))
				{
					var mPoint = new MapPoint(longitude, latitude, altitude, QSSpatialReferences.Wgs84);
					// The 2D view is centred on the Mercator projection at the current scale, with
					// no zoom change.
					var proj = (MapPoint)GeometryEngine.Project(mPoint, QSSpatialReferences.Mercator);
					if (_mapModeSelector.Is2DMode)
					{
						await _mapView.SetViewpointCenterAsync(proj);
					}
					else
					{
						var camera = _sceneView.Camera;
						// The geodesic distance in metres between the target and the camera keeps
						// the 3D camera between 600 and 800 m. A distance above 800 moves the
						// camera to look at the point from 800 m. A distance below 600 moves it to
						// 600 m. From 600 to 800 the camera is left where it is. Heading and pitch
						// are kept, and roll is reset to 0.
						var distance = GeometryEngine.DistanceGeodetic(mPoint, camera.Location, LinearUnits.Meters, AngularUnits.Degrees, GeodeticCurveType.Geodesic).Distance;
						if (distance > 800)
						{
							var camZoom = new Esri.ArcGISRuntime.Mapping.Camera(mPoint, 800, camera.Heading, camera.Pitch, 0);
							await _sceneView.SetViewpointCameraAsync(camZoom);
						}
						else if (distance < 600)
						{
							var camZoom = new Esri.ArcGISRuntime.Mapping.Camera(mPoint, 600, camera.Heading, camera.Pitch, 0);
							await _sceneView.SetViewpointCameraAsync(camZoom);
						}
					}
				}
			}
			catch (Exception e)
			{
				log.Error("Error panning to center - " + e.Message);
			}
		}

		public async Task PanToGeopoints(IReadOnlyCollection<GeoPosition> geopoints)
		{
			
			var pb = new PolygonBuilder(SpatialReferences.Wgs84);

			// A null SceneView throws before the empty check, so an empty collection still throws
			// if the scene view is missing.
			if (_sceneView == null)
				throw new ArgumentException("Map scene view is not initialized");

			if (!geopoints.Any())
				return;

			// A single point is shown at scale 10000 in both views. The map is set synchronously
			// and the scene is awaited.
			if (geopoints.Count == 1)
			{
				var point = geopoints.ElementAt(0);
				var viewPoint = new Esri.ArcGISRuntime.Mapping.Viewpoint(point.Latitude, point.Longitude, 10000);
				_mapView.SetViewpoint(viewPoint);
				await _sceneView.SetViewpointAsync(viewPoint);
				return;
			}
			
			foreach (var geopoint in geopoints)
			{
				// Elevations are queried one point at a time, in collection order, and become each
				// vertex's z value.
				var (altitude, _) = await _elevationManager.QueryElevation(geopoint.Latitude, geopoint.Longitude);
				pb.AddPoint(geopoint.Longitude, geopoint.Latitude, altitude);
			}

			var geo = pb.ToGeometry();

			// When all points share a latitude or a longitude, the polygon has no area. A second
			// point offset by 0.001 degrees in both axes gives it one.
			if (geo.Extent.Width == 0 || geo.Extent.Height == 0)
			{
				var point = geopoints.ElementAt(0);
				pb.AddPoint(point.Longitude + 0.001, point.Latitude + 0.001, point.AltitudeMSL);
				geo = pb.ToGeometry();
			}

			// Both views are moved, the 2D map with 200 of padding, whatever the current mode is.
			await _mapView.SetViewpointGeometryAsync(geo, 200);
			await _sceneView.SetViewpointAsync(new Esri.ArcGISRuntime.Mapping.Viewpoint(geo));
		}

		public void PanToExtent(double minLon, double maxLon, double minLat, double maxLat, double altitude)
		{
			// The current value is a little big small with 20%
			var southWest = new GeoPosition(minLat, minLon, 0);
			var northWest = new GeoPosition(maxLat, minLon, 0);
			var southEast = new GeoPosition(minLat, maxLon, 0);
			// Each side is pushed outward by 20% of the box's height or width. Courses 180 and 0
			// move the south and north edges, and 270 and 90 move the west and east edges. A box
			// 10 units tall therefore gains 2 below and 2 above, 14 in all.
			var height = GeoMaths.GetDistance(southWest, northWest);
			var pointWest = GeoMaths.GetPointOnCourseInDistance(southWest, 180, height*0.2);
			minLat = pointWest.Latitude;
			var pointEast = GeoMaths.GetPointOnCourseInDistance(northWest, 0, height*0.2);
			maxLat = pointEast.Latitude;

			var width = GeoMaths.GetDistance(southWest, southEast);
			var pointSouth = GeoMaths.GetPointOnCourseInDistance(southWest, 270, width*0.2);
			minLon = pointSouth.Longitude;
			var pointNorth = GeoMaths.GetPointOnCourseInDistance(southEast, 90, width*0.2);
			maxLon = pointNorth.Longitude;

			// Validity is checked after the widening, so a box pushed past valid coordinates does
			// not move either view.
			if (GeoMaths.AreCoordinatesValid(minLat, minLon) && GeoMaths.AreCoordinatesValid(maxLat, maxLon))
			{
				var pb = new Esri.ArcGISRuntime.Geometry.PolygonBuilder(SpatialReferences.Wgs84);
				pb.AddPoint(minLon, minLat, altitude);
				pb.AddPoint(minLon, maxLat, altitude);
				pb.AddPoint(maxLon, minLat, altitude);
				pb.AddPoint(maxLon, maxLat, altitude);
				var geometry = pb.ToGeometry();
				try
				{
					// Only the active view moves. The 2D map is given 200 of padding, and the 3D
					// scene is set synchronously.
					if (_mapModeSelector.Is2DMode)
					{
						_ = _mapView.SetViewpointGeometryAsync(geometry, 200);
					}
					else
					{
						_sceneView.SetViewpoint(new Esri.ArcGISRuntime.Mapping.Viewpoint(geometry));
					}
				}
				catch (Exception e)
				{
					log.Error("Error panning to extent - " + e.Message);
				}
			}
		}

		public async Task PanToExtentAsync(GeoExtent geoExtent)
		{
			var centerPosition = geoExtent.CenterPosition2D;
			// The elevation at the extent's 2D centre becomes the altitude for all four corners in
			// PanToExtent.
			var (altitude, _) = await _elevationManager.QueryElevation(centerPosition.Latitude, centerPosition.Longitude);
			
			this.PanToExtent(geoExtent.LonMin, geoExtent.LonMax, geoExtent.LatMin, geoExtent.LatMax, altitude);
		}

		private MapPoint GetCurrentCenterViewPoint()
		{
			Esri.ArcGISRuntime.Mapping.Viewpoint currentViewpoint = _mapView.GetCurrentViewpoint(Esri.ArcGISRuntime.Mapping.ViewpointType.CenterAndScale);
			if (currentViewpoint != null)
			{
				return GeometryHelpers.CenterFromViewpoint(currentViewpoint);
			}

			// With no current viewpoint, this returns (0, 0) with no spatial reference.
			return new MapPoint(0, 0);
		}

		public string GetCurrentEncodedCenterViewPoint()
		{
			var lastPos = "";
			try
			{
				var mr = GetCurrentCenterViewPoint();
				// The invariant culture gives a fixed "X;Y;scale" text regardless of locale, for
				// example "1234.5;6789;25000".
				lastPos = string.Format(mr.X.ToString(CultureInfo.InvariantCulture) + ";" +
					mr.Y.ToString(CultureInfo.InvariantCulture) + ";" +
					_mapView.MapScale.ToString(CultureInfo.InvariantCulture));
			}
			catch (Exception e)
			{
				// On failure the error is logged, and the empty string the method started with is
				// returned.
				log.Error("invalid last map position: " + e.Message);
			}

			return lastPos;
		}

		public bool ConvertScreenToMapPosition(Point point, UIElement uiElement, out GeoPosition mapPosition)
		{
			mapPosition = new GeoPosition();
			// The point is first moved from the given element's coordinates into the MapView's,
			// since ScreenToLocation expects MapView coordinates.
			Point p = uiElement.TranslatePoint(point, _mapView);
			MapPoint mapPoint = _mapView.ScreenToLocation(p);
			// A null location, such as a point outside the map, returns false with a default
			// GeoPosition.
			if (mapPoint != null)
			{
				// convert to wgs84
				var wgsPoint = GeometryEngine.Project(mapPoint, QSSpatialReferences.Wgs84) as MapPoint;
				// WGS84 X is longitude and Y is latitude, so they are swapped into GeoPosition's
				// (latitude, longitude) order, with altitude 0.
				mapPosition = new GeoPosition(wgsPoint.Y, wgsPoint.X, 0);
				return true;
			}

			return false;
		}

		public bool ConvertMapToScreenPosition(GeoPosition mapPosition, out Point point)
		{
			point = new Point();
			MapPoint wgs = new MapPoint(mapPosition.Longitude, mapPosition.Latitude, QSSpatialReferences.Wgs84);
			// The WGS84 position is projected to Mercator before LocationToScreen. On success the
			// screen point is returned with true.
			MapPoint mp = GeometryEngine.Project(wgs, QSSpatialReferences.Mercator) as MapPoint;
			if (wgs != null)
			{
				point = _mapView.LocationToScreen(mp);
				return true;
			}

			return false;
		}
	}
}
