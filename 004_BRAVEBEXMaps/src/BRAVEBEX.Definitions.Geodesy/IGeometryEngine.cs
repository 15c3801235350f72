/*
 * Declares geometry operations over position lists: intersecting legs with a base geometry, convex
 * hull, geodetic area and length, bounding boxes, clipping a polygon to an extent, and building an
 * envelope around a point, so callers depend only on this contract.
 */
using System.Collections.Generic;

namespace BRAVEBEX.Definitions.Geodesy
{
    public interface IGeometryEngine
    {
        IReadOnlyList<QSGeometryPart> IntersectAreaLegsWithBaseGeometry(IReadOnlyCollection<GeoPosition> legGeoPoints, IReadOnlyCollection<GeoPosition> baseGeometryScaled);
        IReadOnlyList<GeoPosition> ConvexHull(IReadOnlyCollection<GeoPosition> baseGeometry);
        double AreaGeodetic(IReadOnlyCollection<GeoPosition> nodes);
        double LengthGeodetic(IReadOnlyCollection<GeoPosition> nodes);
        BoundingBox ComputeBoundingBox(IReadOnlyCollection<GeoPosition> positions);
        List<GeoPosition2D[]> Clip(Geo.Geometries.Polygon polygon, Geo.Envelope maxExtent);
        /// <summary>Envelope of the given size in metres centred on a position.</summary>
        Geo.Envelope ToEnvelope(GeoPosition centerPoint, double widthMeters, double heightMeters);
    }
}
