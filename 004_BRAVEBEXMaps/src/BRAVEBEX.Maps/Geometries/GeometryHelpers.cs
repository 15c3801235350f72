using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI.Controls;
using Esri.ArcGISRuntime.UI;
using log4net;
using BRAVEBEX.Maps.Definitions;
using BRAVEBEX.Maps.Abstractions.Graphics;
using BRAVEBEX.Maps.Graphics;
using BRAVEBEX.Definitions.Geodesy;

namespace BRAVEBEX.Maps.Geometries
{
	/// <summary>
	/// Helpers for map coordinates and click hit-testing, converting Web Mercator values to WGS84
	/// before comparing or returning them.
	/// </summary>
	internal static class GeometryHelpers
	{		
		public static readonly ILog log = LogManager.GetLogger(typeof(GeometryHelpers));

		// -------------------------       Location in Provided env bounce
		public static bool ValidateLastLocation(MapPoint centerCoord, Layer basemapLayer)
		{
			bool valid = false;
			// A missing layer or extent counts as invalid rather than throwing.
			if (basemapLayer == null || basemapLayer.FullExtent == null)		
				return valid;
			
			var minX = basemapLayer.FullExtent.XMin;
			var minY = basemapLayer.FullExtent.YMin;
			var maxX = basemapLayer.FullExtent.XMax;
			var maxY = basemapLayer.FullExtent.YMax;

			// The extent is treated as Web Mercator and projected, so its corners can be compared
			// with a WGS84 center.
			var topLeft = (MapPoint)GeometryEngine.Project(new MapPoint(minX, maxY, QSSpatialReferences.Mercator), QSSpatialReferences.Wgs84);
			var bottomRight = (MapPoint)GeometryEngine.Project(new MapPoint(maxX, minY, QSSpatialReferences.Mercator), QSSpatialReferences.Wgs84);

			// Comparisons are strict, so a point exactly on the extent edge is rejected, unlike
			// ContainsPoint.
			if (centerCoord.X < bottomRight.X && centerCoord.X > topLeft.X
				&& centerCoord.Y > bottomRight.Y && centerCoord.Y < topLeft.Y)
				valid = true;

			return valid;
		}
		/// <summary>
		/// Calculates the central point from the viewpoint
		/// </summary>
		/// <param name="viewpoint">The view point from which to extract the center</param>
		/// <returns>The central point</returns>
		/// <exception cref="ArgumentNullException">Thrown when the viewpoint has an empty envelope</exception>
		public static MapPoint CenterFromViewpoint(Viewpoint viewpoint)
		{
			if(viewpoint.TargetGeometry.Extent == null)
				throw new ArgumentNullException(nameof(viewpoint));
			var minX = viewpoint.TargetGeometry.Extent.XMin;
			var minY = viewpoint.TargetGeometry.Extent.YMin;
			var maxX = viewpoint.TargetGeometry.Extent.XMax;
			var maxY = viewpoint.TargetGeometry.Extent.YMax;

			// Midpoint of the extent, e.g. XMin 0 and XMax 10 give 5.
			var x = minX + (maxX - minX) / 2;
			var y = minY + (maxY - minY) / 2;

			MapPoint centerCoord = (MapPoint) GeometryEngine.Project(new MapPoint(x, y, QSSpatialReferences.Mercator), QSSpatialReferences.Wgs84);

			return centerCoord;
		}
		
		public static Envelope CalculateLayerEnvelope(Layer basemapLayer)
		{
			// Needs a non-null layer with a FullExtent; there is no null guard here.
			var minX = basemapLayer.FullExtent.XMin;
			var minY = basemapLayer.FullExtent.YMin;
			var maxX = basemapLayer.FullExtent.XMax;
			var maxY = basemapLayer.FullExtent.YMax;

			var env = new Envelope(minX, minY, maxX, maxY, QSSpatialReferences.Mercator);

			return (Envelope)GeometryEngine.Project(env, QSSpatialReferences.Wgs84);
		}	
		public static bool ContainsPoint(MapPoint point, Envelope envelope)
		{
			// Edges count as inside.
			return point.X >= envelope.XMin &&
					point.X <= envelope.XMax &&
					point.Y >= envelope.YMin &&
					point.Y <= envelope.YMax;
		}
		/// <summary>
		/// Gets the closest object to that location located in that map view based on the proximity of this click.
		/// </summary>

		public static async Task<object> GetClosestObject(Point position, MapView mapView, double tolerance = 50)
		{
			object selectedElement = null;
			// Overlays are visited in Id order and only visible ones from this fixed set are
			// tested.
			var overlayChoosed = mapView.GraphicsOverlays?.Where(x => x.IsVisible && (x.Id == "BaseGeometry" || x.Id == "Waypoint" ||
			x.Id == "FlightZones" ||
			x.Id == "POIs" || x.Id == "geoJson")).OrderBy(x => x.Id);

			if (overlayChoosed != null)
				foreach (var overlay in overlayChoosed)
				{
					if (overlay.Graphics.Count <= 0)
						continue;
					// Caps the graphics identified per overlay, which bounds the loop below.
					var maxResultsPerOverlay = 100; // this is a trick to improve the speed of ordering the detected graphics.
					IdentifyGraphicsOverlayResult res = await mapView.IdentifyGraphicsOverlayAsync(overlay, position, tolerance, false, maxResultsPerOverlay);


					// Reset for every overlay, so a qualifying hit in a later overlay replaces an
					// earlier one even if it is farther away.
					var proximityPosition = tolerance; // this is the max tolerance distance we want, from that point on, we truncate the selection. 

					var clickedLocation = mapView.ScreenToLocation(position);
					foreach (QSGraphic graphic in res.Graphics)
					{
						if (graphic.Geometry == null)
							continue;

						// If the click maps to no location, nothing in this overlay can match.
						if (clickedLocation == null)
							continue;
						ProximityResult interaction = GeometryEngine.NearestCoordinate(graphic.Geometry, clickedLocation);

						if (interaction == null)
							continue;

						//distance in screen
						Point interactionLocationOnScreen = mapView.LocationToScreen(interaction.Coordinate);
						double distanceInView = Math.Sqrt(Math.Pow(position.X - interactionLocationOnScreen.X, 2) + Math.Pow(position.Y - interactionLocationOnScreen.Y, 2));

						// check if the clicked location its over a polygon				
						bool isOverlappingThisGeometry = GeometryEngine.Within(clickedLocation, graphic.Geometry);
						// A click point seldom lies exactly on a line, so lines are judged by
						// screen distance alone.
						if (graphic.Geometry.GeometryType == GeometryType.Polyline || graphic.Geometry.GeometryType == GeometryType.MultiPath)
							isOverlappingThisGeometry = true;

						// Strictly closer than the current best; a hit at exactly the tolerance is
						// skipped.
						if (distanceInView < proximityPosition && isOverlappingThisGeometry)
						{
							var feature = graphic.Attributes["Feature"];
							selectedElement = feature;
							var owner = graphic.Attributes["Owner"];
							var model = (QSGraphicModel)graphic.Attributes["Model"];
							proximityPosition = distanceInView;
						}
					}
				}
			return selectedElement;
		}
		public static double Distance(Point p1, Point p2)
		{
			var vx = p2.X - p1.X;
			var vy = p2.Y - p1.Y;
			// Pixel distance, e.g. (0,0) to (3,4) gives 5.
			return Math.Sqrt(vx * vx + vy * vy);
		}
		/// <summary>
		/// Gets the closest to that location located in that map view. Similar to get closest object but I need to check if it belongs to the base geometry or the waypoint.
		/// </summary>
		public static async Task<QSGraphicModel> GetClosestGraphicObject(Point position, MapView mapView, object mapFeature, double tolerance = 50)
		{
			QSGraphicModel model = null;

			var overlayChoosed = mapView.GraphicsOverlays.Where(x => x.IsVisible && (x.Id == "BaseGeometry" || x.Id == "Waypoint" ||
			x.Id == "FlightZones" ||
			x.Id == "POIs" || x.Id == "geoJson")).OrderBy(x => x.Id);

			foreach (var overlay in overlayChoosed)
			{
				if (overlay.Graphics.Count <= 0)
					continue;

				var maxResultsPerOverlay = 100;
				IdentifyGraphicsOverlayResult res = await mapView.IdentifyGraphicsOverlayAsync(overlay, position, tolerance, false, maxResultsPerOverlay);


				var proximityPosition = tolerance; // this is the max tolerance distance we want, from that point on, we truncate the selection. 

				var clickedLocation = mapView.ScreenToLocation(position);
				foreach (QSGraphic graphic in res.Graphics)
				{
					if (graphic.Geometry == null)
						continue;

					if(clickedLocation == null)
						continue;
					ProximityResult interaction = GeometryEngine.NearestCoordinate(graphic.Geometry, clickedLocation);

					if (interaction == null)
						continue;

					//distance in screen
					Point interactionLocationOnScreen = mapView.LocationToScreen(interaction.Coordinate);
					double distanceInView = Distance(position, interactionLocationOnScreen);

					// check if the clicked location its over a polygon				
					bool isOverlappingThisGeometry = GeometryEngine.Within(clickedLocation, graphic.Geometry);
					if (graphic.Geometry.GeometryType == GeometryType.Polyline)
						isOverlappingThisGeometry = true;

					// Only graphics whose Feature is this exact object qualify.
					if (distanceInView < proximityPosition && BelongsToFeature(graphic, mapFeature) && isOverlappingThisGeometry)
					{
						model = (QSGraphicModel)graphic.Attributes["Model"];
						proximityPosition = distanceInView;
					}
				}
			}
			return model;
		}
		private static bool BelongsToFeature(QSGraphic graphic, object owner)
		{
			try {
				if (graphic.Attributes.TryGetValue("Feature", out var graphicOwner))
					return owner == graphicOwner;
				else return false;
			}
			catch { return false; }
		}
		
		public static List<GeoPosition> ConvertToGeoPoint(List<MapPoint> mapPoints)
		{
			List<GeoPosition> geoPosition = new List<GeoPosition>();
			foreach (var mapPoint in mapPoints)
			{
				// Each input is treated as Web Mercator whatever its own spatial reference.
				var transformedPoint = (MapPoint)GeometryEngine.Project(new MapPoint(mapPoint.X, mapPoint.Y, mapPoint.Z, QSSpatialReferences.Mercator), QSSpatialReferences.Wgs84);
				// In WGS84, Y is latitude and X is longitude, passed in that order.
				geoPosition.Add(new GeoPosition(transformedPoint.Y, transformedPoint.X, transformedPoint.Z));
			}

			return geoPosition;
		}
	}
}
