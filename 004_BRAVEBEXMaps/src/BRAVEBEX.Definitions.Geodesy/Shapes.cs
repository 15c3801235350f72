namespace BRAVEBEX.Definitions.Geodesy
{
    public class BoundingBox
    {
        public GeoPosition Center { get; set; }
        public GeoPosition LowerLeft { get; set; }
        public GeoPosition UpperRight { get; set; }
    }

    /// <summary>A straight leg between two positions.</summary>
    public class QSGeometryPart
    {
        public GeoPosition StartPoint { get; set; }
        public GeoPosition EndPoint { get; set; }
    }

    /// <summary>A named geometry (point, line or polygon vertices) taken from a vector dataset.</summary>
    public class GeoNode
    {
        public string Name { get; set; } = "";
        public BRAVEBEX.Missions.Elements.QSGeoType GeoType { get; set; }
        public GeoPosition[] Geometry { get; set; } = [];
    }

    public static class ElevationConstants
    {
        /// <summary>Lowest land surface (Dead Sea shore is about -430 m).</summary>
        public const double MinValidElevation = -450.0;
        /// <summary>Above the highest summit (8849 m).</summary>
        public const double MaxValidElevation = 9000.0;

        public static bool IsElevationValid(double elevation) =>
            !double.IsNaN(elevation) && elevation >= MinValidElevation && elevation <= MaxValidElevation;
    }
}
