/*
 * Converts between ArcGIS Runtime geometries and the program's own geodetic position and extent
 * types. Incoming geometries are projected to WGS84, with Y read as latitude and X as longitude.
 * Outgoing points are built directly in WGS84. The envelope conversion is delegated to
 * QSGeometryEngine.
 */
using Esri.ArcGISRuntime.Geometry;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.Definitions;
using System.Collections.Generic;
using GeometryEngine = Esri.ArcGISRuntime.Geometry.GeometryEngine;

namespace BRAVEBEX.Maps.Extensions
{
    public static class GeometryExtensions
    {
        public static List<GeoPosition> ToGeoPoints(this Multipart multipart)
        {
            var geoPoints = new List<GeoPosition>();
            if (multipart != null)
            {
                if (multipart.Parts?.Count > 0)
                {
                    // Only the first part's points are converted and any other parts are ignored;
                    // a null multipart, or one without parts, yields an empty list.
                    foreach (var point in multipart.Parts[0].Points)
                    {
                        GeoPosition ptAlt = point.ToGeoPoint();
                        geoPoints.Add(ptAlt);
                    }
                }
            }
            return geoPoints;
        }

        public static GeoExtent ToGeoExtent(this Geometry geometry)
        {
            var env = geometry?.Extent;
            if (env == null || geometry.IsEmpty)
            {
                return GeoExtent.Empty();
            }
            // The extent is projected to WGS84 before its bounds are read, so they come out in
            // degrees whatever spatial reference the geometry uses.
            var envWgs = GeometryEngine.Project(env, QSSpatialReferences.Wgs84);
            var left = envWgs.Extent.XMin;
            var right = envWgs.Extent.XMax;
            var top = envWgs.Extent.YMax;

            return new GeoExtent(envWgs.Extent.YMin, left, top, right);
        }

        public static string ToMGRS(this GeoPosition geoPoint)
        {
            string outPut = "";
            // Returns an empty string when the coordinates or the altitude are invalid, even
            // though altitude plays no part in the MGRS text.
            if (GeoMaths.AreCoordinatesValid(geoPoint.Latitude, geoPoint.Longitude) && ElevationConstants.IsElevationValid(geoPoint.AltitudeMSL))
            {
                // Precision 5 gives one-metre grid digits, and the last argument asks for spaces
                // between the zone, square and digit groups.
                outPut = CoordinateFormatter.ToMgrs(new MapPoint(geoPoint.Longitude, geoPoint.Latitude, SpatialReferences.Wgs84), MgrsConversionMode.Automatic, 5, true);
            }
            return outPut;
        }

        public static GeoPosition ToGeoPoint(this MapPoint mapPoint)
        {
            // Works for any input spatial reference; the projected Z passes through as the
            // altitude.
            MapPoint p = (MapPoint)GeometryEngine.Project(mapPoint, QSSpatialReferences.Wgs84);
            return new GeoPosition(p.Y, p.X, p.Z);
        }

        public static GeoPosition2D ToGeoPosition2D(this MapPoint mapPoint)
        {
            MapPoint p = (MapPoint)GeometryEngine.Project(mapPoint, QSSpatialReferences.Wgs84);
            return new GeoPosition2D(p.Y, p.X);
        }

        public static MapPoint ToMapPoint(this GeoPosition geoPoint)
        {
            return new MapPoint(geoPoint.Longitude, geoPoint.Latitude, geoPoint.AltitudeMSL, SpatialReferences.Wgs84);
        }

        public static MapPoint ToMapPoint(this GeoPosition2D geoPosition2D)
        {
            return new MapPoint(geoPosition2D.Longitude, geoPosition2D.Latitude, SpatialReferences.Wgs84);
        }

        public static Envelope ToEsriEnvelope(this Geo.Envelope geoEnvelope) => Geometries.QSGeometryEngine.ToEsriEnvelope(geoEnvelope);
    }
}
