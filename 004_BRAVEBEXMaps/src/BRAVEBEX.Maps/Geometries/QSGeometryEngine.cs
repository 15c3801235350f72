/*
 * Runs geometry operations on GeoPosition collections through the ArcGIS GeometryEngine.
 * Intersection, convex hull, area and length turn each WGS84 position into a Mercator map point
 * and compute on the projected shapes. Any resulting points are then projected back to latitude
 * and longitude. Bounding boxes and clipping stay in WGS84 degrees. The metre-sized envelope goes
 * through a flat metric conversion around its centre. No state is kept between calls.
 */
using Esri.ArcGISRuntime.Geometry;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Maps.Definitions;
using BRAVEBEX.Maps.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using GeometryEngine = Esri.ArcGISRuntime.Geometry.GeometryEngine;
namespace BRAVEBEX.Maps.Geometries
{
    internal class QSGeometryEngine : IGeometryEngine
    {
        /// <summary>
        /// Draws a polyline through the leg points and intersects it with the polygon built from
        /// the base geometry. It returns one start/end pair per intersecting piece, so a leg that
        /// crosses the polygon twice gives two parts.
        /// </summary>
        public IReadOnlyList<QSGeometryPart> IntersectAreaLegsWithBaseGeometry(IReadOnlyCollection<GeoPosition> legGeoPoints, IReadOnlyCollection<GeoPosition> baseGeometryScaled)
        {
            var geometries = new List<QSGeometryPart>();

            var linePart = CreateLine(legGeoPoints);

            // Both shapes are already in Mercator, so the intersection is computed in projected
            // metres; the cast expects a polygon–line intersection to come back as a polyline.
            var intersections = (Polyline)GeometryEngine.Intersection(CreatePolygon(baseGeometryScaled), linePart);

            foreach (var inter in intersections.Parts)
            {
                // Part endpoints are rebuilt as Mercator points because their coordinates are
                // Mercator metres, then projected and read with Y as latitude and X as longitude.
                MapPoint start = (MapPoint)GeometryEngine.Project(new MapPoint(inter.StartPoint.X, inter.StartPoint.Y, inter.StartPoint.Z, QSSpatialReferences.Mercator), QSSpatialReferences.Wgs84);
                GeoPosition startPos = new GeoPosition(start.Y, start.X, start.Z);

                MapPoint end = (MapPoint)GeometryEngine.Project(new MapPoint(inter.EndPoint.X, inter.EndPoint.Y, inter.EndPoint.Z, QSSpatialReferences.Mercator), QSSpatialReferences.Wgs84);
                GeoPosition endPos = new GeoPosition(end.Y, end.X, end.Z);

                var autoAltitud = legGeoPoints.ToList();
                // For a single-segment leg, every part takes the leg's end altitudes instead of
                // the intersection Z. With leg altitudes 100 and 300, a piece cut from the middle
                // still gets 100 and 300. Longer legs keep the projected Z.
                if (autoAltitud.Count == 2)
                {
                    startPos.AltitudeMSL = autoAltitud[0].AltitudeMSL;
                    endPos.AltitudeMSL = autoAltitud[1].AltitudeMSL;
                }
                geometries.Add(new QSGeometryPart() { StartPoint = startPos, EndPoint = endPos });
            }

            return geometries;
        }

        /// <summary>
        /// Returns the hull's outer ring as WGS84 positions with altitude 0, by way of
        /// GeometryToArea.
        /// </summary>
        public IReadOnlyList<GeoPosition> ConvexHull(IReadOnlyCollection<GeoPosition> baseGeometry)
        {
            var geometryMap = CreatePolygon(baseGeometry);

            var geometryConvex = GeometryEngine.ConvexHull(geometryMap);

            // The cast needs the hull to be a polygon, which requires at least three non-collinear
            // points; fewer or collinear points give a point or line, and the cast throws.
            var geometryConvexClass = (Polygon)geometryConvex;

            var result = GeometryToArea(geometryConvexClass);

            return result;
        }

        /// <summary>
        /// Returns 0 for fewer than three positions, since nothing can be enclosed; altitude is
        /// dropped by projecting each point with Z set to 0.
        /// </summary>
        public double AreaGeodetic(IReadOnlyCollection<GeoPosition> nodes)
        {
            var geoPointsArray = nodes.ToList();

            if (geoPointsArray.Count() > 2)
            {
                List<MapPoint> mapPoints = new List<MapPoint>();
                foreach (var point in geoPointsArray)
                {
                    MapPoint projectedSP = (MapPoint)GeometryEngine.Project(new MapPoint(point.Longitude, point.Latitude, 0, QSSpatialReferences.Wgs84), QSSpatialReferences.Mercator);
                    mapPoints.Add(projectedSP);
                }
                var polygon = new PolygonBuilder(mapPoints).ToGeometry();
                // Simplify makes ring orientation and self-intersections topologically valid
                // before measuring, so an awkward point order does not distort the area.
                var simplifiedPolygon = GeometryEngine.Simplify(polygon);
                // ShapePreserving measures the segments as drawn in the Mercator projection rather
                // than as geodesics; a null unit leaves the result in the engine's default area
                // unit.
                double value = GeometryEngine.AreaGeodetic(simplifiedPolygon, null, GeodeticCurveType.ShapePreserving);
                return value;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Uses the same projection and simplification as AreaGeodetic on an open polyline; fewer
        /// than two positions give 0.
        /// </summary>
        public double LengthGeodetic(IReadOnlyCollection<GeoPosition> nodes)
        {
            var geoPointsArray = nodes.ToList();

            if (geoPointsArray.Count() > 1)
            {
                List<MapPoint> mapPoints = new List<MapPoint>();
                foreach (var point in geoPointsArray)
                {
                    MapPoint projectedSP = (MapPoint)GeometryEngine.Project(new MapPoint(point.Longitude, point.Latitude, 0, QSSpatialReferences.Wgs84), QSSpatialReferences.Mercator);
                    mapPoints.Add(projectedSP);
                }
                var polyline = new PolylineBuilder(mapPoints).ToGeometry();
                var simplifiedPolyline = GeometryEngine.Simplify(polyline);
                double value = GeometryEngine.LengthGeodetic(simplifiedPolyline, null, GeodeticCurveType.ShapePreserving);
                return value;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads only the first ring, so holes and further parts are dropped; altitude is set to 0,
        /// and a null or partless polygon gives an empty list.
        /// </summary>
        private List<GeoPosition> GeometryToArea(Polygon polygon)
        {
            var result = new List<GeoPosition>();
            if (polygon != null && polygon.Parts.Count > 0)
            {
                foreach (var point in polygon.Parts[0].Points)
                {
                    MapPoint geoPoint = (MapPoint)GeometryEngine.Project(point, QSSpatialReferences.Wgs84);
                    GeoPosition geo = new GeoPosition(geoPoint.Y, geoPoint.X, 0);
                    result.Add(geo);
                }
            }
            return result;
        }

        /// <summary>
        /// Points are projected to Mercator, and any null entries are dropped before the shape is
        /// built; the shape then takes its spatial reference from those points.
        /// </summary>
        private Geometry CreatePolygon(IReadOnlyCollection<GeoPosition> geoPointList)
        {
            return new Polygon(geoPointList.Select(CreateMapPointFromGeoPoint).Where(x => x != null));
        }

        private Geometry CreateLine(IReadOnlyCollection<GeoPosition> geoPointList)
        {
            return new Polyline(geoPointList.Select(CreateMapPointFromGeoPoint).Where(x => x != null));
        }

        private MapPoint MPWGS84FromGeoPoint(GeoPosition geoPoint)
        {
            return new MapPoint(geoPoint.Longitude, geoPoint.Latitude, geoPoint.AltitudeMSL, QSSpatialReferences.Wgs84);
        }

        private MapPoint MPMercatorFromWGS84(MapPoint mpWGS84)
        {
            return (MapPoint)GeometryEngine.Project(mpWGS84, QSSpatialReferences.Mercator);
        }

        private MapPoint CreateMapPointFromGeoPoint(GeoPosition geoPoint)
        {
            MapPoint wgs = this.MPWGS84FromGeoPoint(geoPoint);
            MapPoint projectedSP = this.MPMercatorFromWGS84(wgs);
            return projectedSP;
        }

        private static MapPoint MakeMapPoint(GeoPosition pos)
        {
            return new MapPoint(pos.Longitude, pos.Latitude, pos.AltitudeMSL, SpatialReferences.Wgs84);
        }

        private static GeoPosition MakeGeoPosition(MapPoint mp)
        {
            return new GeoPosition(mp.Y, mp.X, mp.Z);
        }

        /// <summary>
        /// Grows a WGS84 envelope point by point and reports its centre and corners, with the Z
        /// bounds used as altitudes. Longitudes are compared as plain numbers, so points at 179 and
        /// -179 give XMin -179 and XMax 179.
        /// </summary>
        public BoundingBox ComputeBoundingBox(IReadOnlyCollection<GeoPosition> positions)
        {
            var builder = new EnvelopeBuilder(SpatialReferences.Wgs84);

            foreach (var pos in positions)
            {
                builder.UnionOf(MakeMapPoint(pos));
            }

            var envelope = builder.ToGeometry();

            return new BoundingBox()
            {
                Center = MakeGeoPosition(envelope.GetCenter()),
                LowerLeft = new GeoPosition(envelope.YMin, envelope.XMin, envelope.ZMin),
                UpperRight = new GeoPosition(envelope.YMax, envelope.XMax, envelope.ZMax)
            };
        }

        /// <summary>
        /// Converts only the shell, so interior rings are not carried over, and the result is in
        /// WGS84 degrees; a ring A,B,C,A becomes A,B,C.
        /// </summary>
        private static Polygon ToEsriPolygon(Geo.Geometries.Polygon geoPolygon)
        {
            var mapPointsOut = new List<MapPoint>();
            var coordinates = geoPolygon.Shell.Coordinates.ToList();
            if (coordinates.Count() > 1 && coordinates.First() == coordinates.Last())
            {
                // This is the closure point which Esri Geometry Polygon does not like
                coordinates.RemoveAt(coordinates.Count() - 1);
            }
            foreach (var coordinate in coordinates)
            {
                var point = new GeoPosition2D(coordinate.Latitude, coordinate.Longitude).ToMapPoint();
                mapPointsOut.Add(point);
            }
            var polygon = new Polygon(mapPointsOut);
            return polygon;
        }

        public static Esri.ArcGISRuntime.Geometry.Envelope ToEsriEnvelope(Geo.Envelope geoEnvelope)
        {
            return new Esri.ArcGISRuntime.Geometry.Envelope(
                new MapPoint(geoEnvelope.MinLon, geoEnvelope.MinLat, SpatialReferences.Wgs84),
                new MapPoint(geoEnvelope.MaxLon, geoEnvelope.MaxLat, SpatialReferences.Wgs84));
        }

        /// <summary>
        /// Clips the polygon's shell to the extent in WGS84 and returns each part of the result as
        /// its own position array; a clip that is empty or not a polygon gives an empty list.
        /// </summary>
        public List<BRAVEBEX.Definitions.Geodesy.GeoPosition2D[]> Clip(Geo.Geometries.Polygon polygon, Geo.Envelope maxExtent)
        {
            var output = new List<BRAVEBEX.Definitions.Geodesy.GeoPosition2D[]>();
            var geometryClip = GeometryEngine.Clip(ToEsriPolygon(polygon), ToEsriEnvelope(maxExtent));

            var geometryClipPolygon = geometryClip as Esri.ArcGISRuntime.Geometry.Polygon;
            if (geometryClipPolygon != null && geometryClipPolygon.Parts.Count > 0)
            {
                foreach (var part in geometryClipPolygon.Parts)
                {
                    output.Add(part.Points.Select(x => x.ToGeoPosition2D()).ToArray());
                }
            }
            return output;
        }

        /// <summary>
        /// This explicit interface member forwards to the static CreateEnvelope, so instance and
        /// static callers share one implementation.
        /// </summary>
        Geo.Envelope IGeometryEngine.ToEnvelope(GeoPosition centerPoint, double widthMeters, double heightMeters)
        {
            return CreateEnvelope(centerPoint, widthMeters, heightMeters);
        }

        /// <summary>
        /// Creates an envelope of the given width and height around given coordinate.
        /// </summary>
        public static Geo.Envelope CreateEnvelope(GeoPosition centerPoint, double widthMeters, double heightMeters)
        {
            // Converts the centre to flat x/y coordinates anchored at itself and its altitude,
            // offsets half the width and height each way, and converts both corners back. For 1000
            // m by 500 m, the corners lie 500 m left and right and 250 m down and up of the
            // centre.
            FlatConversion ccFlat = new FlatConversion(centerPoint, centerPoint.AltitudeMSL);
            FlatPoint centerPointFlat = FlatPoint.FromGeoPosition(centerPoint, ccFlat);
            FlatPoint lowerLeftFlat = new FlatPoint(ccFlat, centerPointFlat.x - (widthMeters / 2), centerPointFlat.y - (heightMeters / 2), 0);
            FlatPoint upperRightFlat = new FlatPoint(ccFlat, centerPointFlat.x + (widthMeters / 2), centerPointFlat.y + (heightMeters / 2), 0);
            GeoPosition lowerLeftWgs = lowerLeftFlat.ToGeoPosition(ccFlat);
            GeoPosition upperRightWgs = upperRightFlat.ToGeoPosition(ccFlat);
            return new Geo.Envelope(lowerLeftWgs.Latitude, lowerLeftWgs.Longitude, upperRightWgs.Latitude, upperRightWgs.Longitude);
        }
    }
}
