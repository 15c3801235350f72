// Plain stand-in for the ArcGIS Runtime API (Esri.ArcGISRuntime.Geometry): geometries keep their values; GeometryEngine does no math.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Esri.ArcGISRuntime.Geometry
{
    public partial class SpatialReference
    {
        public SpatialReference(int wkid) { Wkid = wkid; }
        public int Wkid { get; }
        public static SpatialReference Create(int wkid) => new SpatialReference(wkid);
        public bool IsEqual(SpatialReference other) => other != null && other.Wkid == Wkid;
    }

    public static partial class SpatialReferences
    {
        public static SpatialReference Wgs84 { get; } = new SpatialReference(4326);
        public static SpatialReference WebMercator { get; } = new SpatialReference(3857);
    }

    public enum GeometryType { Point, Envelope, Polyline, Polygon, Multipoint, MultiPath }

    public abstract partial class Geometry
    {
        protected Geometry(SpatialReference spatialReference) { SpatialReference = spatialReference; }
        public SpatialReference SpatialReference { get; }
        public abstract GeometryType GeometryType { get; }
        public abstract bool IsEmpty { get; }
        public virtual Envelope Extent => Envelope.Around(Points, SpatialReference);
        internal abstract IEnumerable<MapPoint> Points { get; }
        /// <summary>
        /// Writes every geometry, a point included, as a "points" array of x,y pairs. ArcGIS
        /// instead uses x and y for a point, "paths" for a polyline and "rings" for a polygon. Z is
        /// never written here.
        /// </summary>
        public virtual string ToJson() => "{\"points\":[" + string.Join(",", Points.Select(p => "[" + Json(p.X) + "," + Json(p.Y) + "]")) + "]" + JsonReference + "}";
        internal string JsonReference => SpatialReference == null ? "" : ",\"spatialReference\":{\"wkid\":" + SpatialReference.Wkid + "}";
        internal static string Json(double value) => double.IsNaN(value) || double.IsInfinity(value) ? "null" : value.ToString("R", CultureInfo.InvariantCulture);
    }

    public partial class MapPoint : Geometry
    {
        public MapPoint(double x, double y) : this(x, y, null) { }
        public MapPoint(double x, double y, SpatialReference spatialReference) : base(spatialReference) { X = x; Y = y; Z = double.NaN; }
        public MapPoint(double x, double y, double z, SpatialReference spatialReference) : base(spatialReference) { X = x; Y = y; Z = z; HasZ = true; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public bool HasZ { get; }
        public override GeometryType GeometryType => GeometryType.Point;
        public override bool IsEmpty => double.IsNaN(X) || double.IsNaN(Y);
        internal override IEnumerable<MapPoint> Points { get { yield return this; } }
    }

    public partial class Envelope : Geometry
    {
        public Envelope(double xMin, double yMin, double xMax, double yMax, SpatialReference spatialReference) : this(xMin, yMin, xMax, yMax, double.NaN, double.NaN, spatialReference) { }
        public Envelope(double xMin, double yMin, double xMax, double yMax, double zMin, double zMax, SpatialReference spatialReference) : base(spatialReference)
        {
            XMin = Math.Min(xMin, xMax); XMax = Math.Max(xMin, xMax); YMin = Math.Min(yMin, yMax); YMax = Math.Max(yMin, yMax); ZMin = zMin; ZMax = zMax;
        }
        public Envelope(MapPoint corner1, MapPoint corner2) : this(corner1.X, corner1.Y, corner2.X, corner2.Y, corner1.Z, corner2.Z, corner1.SpatialReference) { }
        public double XMin { get; }
        public double YMin { get; }
        public double XMax { get; }
        public double YMax { get; }
        public double ZMin { get; }
        public double ZMax { get; }
        public double Width => XMax - XMin;
        public double Height => YMax - YMin;
        public MapPoint GetCenter() => new MapPoint((XMin + XMax) / 2, (YMin + YMax) / 2, SpatialReference);
        public override GeometryType GeometryType => GeometryType.Envelope;
        public override bool IsEmpty => double.IsNaN(XMin) || double.IsNaN(YMin);
        public override Envelope Extent => this;
        public override string ToJson() => "{\"xmin\":" + Json(XMin) + ",\"ymin\":" + Json(YMin) + ",\"xmax\":" + Json(XMax) + ",\"ymax\":" + Json(YMax) + JsonReference + "}";
        internal override IEnumerable<MapPoint> Points => new[] { new MapPoint(XMin, YMin, SpatialReference), new MapPoint(XMax, YMax, SpatialReference) };

        internal static Envelope Around(IEnumerable<MapPoint> points, SpatialReference spatialReference)
        {
            var list = points.ToList();
            if (list.Count == 0) return new Envelope(double.NaN, double.NaN, double.NaN, double.NaN, spatialReference);
            return new Envelope(list.Min(p => p.X), list.Min(p => p.Y), list.Max(p => p.X), list.Max(p => p.Y), list.Min(p => p.Z), list.Max(p => p.Z), spatialReference);
        }
    }

    public partial class EnvelopeBuilder
    {
        public EnvelopeBuilder(SpatialReference spatialReference) { SpatialReference = spatialReference; XMin = YMin = XMax = YMax = double.NaN; }
        public EnvelopeBuilder(Envelope envelope) : this(envelope.SpatialReference) { SetXY(envelope.XMin, envelope.YMin, envelope.XMax, envelope.YMax); }
        public SpatialReference SpatialReference { get; }
        public double XMin { get; set; }
        public double YMin { get; set; }
        public double XMax { get; set; }
        public double YMax { get; set; }
        public MapPoint Center => new MapPoint((XMin + XMax) / 2, (YMin + YMax) / 2, SpatialReference);
        public void SetXY(double xMin, double yMin, double xMax, double yMax) { XMin = xMin; YMin = yMin; XMax = xMax; YMax = yMax; }
        public void Expand(double factor)
        {
            double cx = (XMin + XMax) / 2, cy = (YMin + YMax) / 2, hw = (XMax - XMin) * factor / 2, hh = (YMax - YMin) * factor / 2;
            SetXY(cx - hw, cy - hh, cx + hw, cy + hh);
        }
        public void UnionOf(MapPoint point)
        {
            if (double.IsNaN(XMin)) { SetXY(point.X, point.Y, point.X, point.Y); return; }
            SetXY(Math.Min(XMin, point.X), Math.Min(YMin, point.Y), Math.Max(XMax, point.X), Math.Max(YMax, point.Y));
        }
        public Envelope ToGeometry() => new Envelope(XMin, YMin, XMax, YMax, SpatialReference);
    }

    public partial class Part
    {
        private readonly List<MapPoint> _points = new List<MapPoint>();
        public Part(SpatialReference spatialReference) { SpatialReference = spatialReference; }
        internal Part(IEnumerable<MapPoint> points, SpatialReference spatialReference) : this(spatialReference) { _points.AddRange(points); }
        public SpatialReference SpatialReference { get; }
        public IReadOnlyList<MapPoint> Points => _points;
        public MapPoint StartPoint => _points.FirstOrDefault();
        public MapPoint EndPoint => _points.LastOrDefault();
        public void AddPoint(MapPoint point) => _points.Add(point);
    }

    public partial class PointCollection : Collection<MapPoint>
    {
        public PointCollection(SpatialReference spatialReference) { SpatialReference = spatialReference; }
        public SpatialReference SpatialReference { get; }
    }

    public abstract partial class Multipart : Geometry
    {
        protected Multipart(IEnumerable<Part> parts, SpatialReference spatialReference) : base(spatialReference) { Parts = parts.ToList(); }
        public IReadOnlyList<Part> Parts { get; }
        public override bool IsEmpty => !Points.Any();
        internal override IEnumerable<MapPoint> Points => Parts.SelectMany(p => p.Points);
        internal static SpatialReference ReferenceOf(IEnumerable<MapPoint> points) => (points as PointCollection)?.SpatialReference ?? points.FirstOrDefault()?.SpatialReference;
    }

    public partial class Polygon : Multipart
    {
        public Polygon(IEnumerable<MapPoint> points) : this(new[] { new Part(points, ReferenceOf(points)) }, ReferenceOf(points)) { }
        internal Polygon(IEnumerable<Part> parts, SpatialReference spatialReference) : base(parts, spatialReference) { }
        public override GeometryType GeometryType => GeometryType.Polygon;
    }

    public partial class Polyline : Multipart
    {
        public Polyline(IEnumerable<MapPoint> points) : this(new[] { new Part(points, ReferenceOf(points)) }, ReferenceOf(points)) { }
        internal Polyline(IEnumerable<Part> parts, SpatialReference spatialReference) : base(parts, spatialReference) { }
        public override GeometryType GeometryType => GeometryType.Polyline;
    }

    public partial class Multipoint : Geometry
    {
        public Multipoint(IEnumerable<MapPoint> points, SpatialReference spatialReference) : base(spatialReference) { PointList = points.ToList(); }
        internal IReadOnlyList<MapPoint> PointList { get; }
        public override GeometryType GeometryType => GeometryType.Multipoint;
        public override bool IsEmpty => PointList.Count == 0;
        internal override IEnumerable<MapPoint> Points => PointList;
    }

    public abstract partial class MultipartBuilder
    {
        protected readonly List<Part> _parts = new List<Part>();
        protected MultipartBuilder(SpatialReference spatialReference) { SpatialReference = spatialReference; }
        protected MultipartBuilder(IEnumerable<MapPoint> points) : this(Multipart.ReferenceOf(points)) { AddPoints(points); }
        public SpatialReference SpatialReference { get; }
        public void AddPoint(double x, double y) => AddPoint(new MapPoint(x, y, SpatialReference));
        public void AddPoint(double x, double y, double z) => AddPoint(new MapPoint(x, y, z, SpatialReference));
        public void AddPoint(MapPoint point)
        {
            if (_parts.Count == 0) _parts.Add(new Part(SpatialReference));
            _parts[_parts.Count - 1].AddPoint(point);
        }
        public void AddPoints(IEnumerable<MapPoint> points) { foreach (var p in points) AddPoint(p); }
        public void AddParts(IEnumerable<Part> parts) => _parts.AddRange(parts);
    }

    public partial class PolygonBuilder : MultipartBuilder
    {
        public PolygonBuilder(SpatialReference spatialReference) : base(spatialReference) { }
        public PolygonBuilder(IEnumerable<MapPoint> points) : base(points) { }
        public Polygon ToGeometry() => new Polygon(_parts, SpatialReference);
    }

    public partial class PolylineBuilder : MultipartBuilder
    {
        public PolylineBuilder(SpatialReference spatialReference) : base(spatialReference) { }
        public PolylineBuilder(IEnumerable<MapPoint> points) : base(points) { }
        public Polyline ToGeometry() => new Polyline(_parts, SpatialReference);
    }

    public partial class MultipointBuilder
    {
        public MultipointBuilder(SpatialReference spatialReference) { SpatialReference = spatialReference; Points = new PointCollection(spatialReference); }
        public SpatialReference SpatialReference { get; }
        public PointCollection Points { get; }
        public Multipoint ToGeometry() => new Multipoint(Points, SpatialReference);
    }

    public partial class LinearUnit { }
    public partial class AngularUnit { }
    public partial class AreaUnit { }
    public static partial class LinearUnits { public static LinearUnit Meters { get; } = new LinearUnit(); }
    public static partial class AngularUnits { public static AngularUnit Degrees { get; } = new AngularUnit(); }

    public enum GeodeticCurveType { Geodesic, ShapePreserving }

    public partial class GeodeticDistanceResult
    {
        public double Distance { get; internal set; }
    }

    public partial class ProximityResult
    {
        public ProximityResult(MapPoint coordinate) { Coordinate = coordinate; }
        public MapPoint Coordinate { get; }
    }

    public static partial class GeometryEngine
    {
        /// <summary>
        /// Returns the geometry unchanged with its old spatial reference, unlike ArcGIS, which
        /// reprojects it to the output reference.
        /// </summary>
        public static Geometry Project(Geometry geometry, SpatialReference outputSpatialReference) => geometry;
        /// <summary>
        /// Always false here, where ArcGIS tests whether the first geometry lies inside the second.
        /// </summary>
        public static bool Within(Geometry geometry1, Geometry geometry2) => false;
        /// <summary>
        /// Both return the query point itself, not the nearest point or vertex of the geometry as
        /// ArcGIS does.
        /// </summary>
        public static ProximityResult NearestCoordinate(Geometry geometry, MapPoint point) => new ProximityResult(point);
        public static ProximityResult NearestVertex(Geometry geometry, MapPoint point) => new ProximityResult(point);
        /// <summary>
        /// Clip, ConvexHull, Intersection, Simplify and Union return their first input unchanged
        /// here, where ArcGIS computes a new geometry.
        /// </summary>
        public static Geometry Clip(Geometry geometry, Envelope envelope) => geometry;
        public static Geometry ConvexHull(Geometry geometry) => geometry;
        public static Geometry Intersection(Geometry geometry1, Geometry geometry2) => geometry1;
        public static Geometry Simplify(Geometry geometry) => geometry;
        public static Geometry Union(Geometry geometry1, Geometry geometry2) => geometry1;
        /// <summary>
        /// The distance stays 0, and area and length below return 0, where ArcGIS measures them
        /// geodetically.
        /// </summary>
        public static GeodeticDistanceResult DistanceGeodetic(MapPoint point1, MapPoint point2, LinearUnit distanceUnit, AngularUnit azimuthUnit, GeodeticCurveType curveType) => new GeodeticDistanceResult();
        public static double AreaGeodetic(Geometry geometry, AreaUnit unit, GeodeticCurveType curveType) => 0;
        public static double LengthGeodetic(Geometry geometry, LinearUnit lengthUnit, GeodeticCurveType curveType) => 0;
    }

    public enum MgrsConversionMode { Automatic }

    public static partial class CoordinateFormatter
    {
        /// <summary>
        /// Returns an empty string, unlike ArcGIS, which gives the MGRS text of the point.
        /// </summary>
        public static string ToMgrs(MapPoint point, MgrsConversionMode conversionMode, int decimalPlaces, bool addSpaces) => string.Empty;
    }
}
