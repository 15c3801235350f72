/*
 * Holds a latitude/longitude rectangle in degrees; a NaN in any bound marks it as empty, which is
 * how Empty() builds one.
 */
namespace BRAVEBEX.Definitions.Geodesy
{
    /// <summary>Latitude/longitude rectangle in WGS84 degrees.</summary>
    public class GeoExtent
    {
        public GeoExtent(double latMin, double lonMin, double latMax, double lonMax)
        {
            LatMin = latMin;
            LonMin = lonMin;
            LatMax = latMax;
            LonMax = lonMax;
        }

        public double LatMin { get; }
        public double LonMin { get; }
        public double LatMax { get; }
        public double LonMax { get; }

        public bool IsEmpty => double.IsNaN(LatMin) || double.IsNaN(LonMin) || double.IsNaN(LatMax) || double.IsNaN(LonMax);

        /// <summary>
        /// Arithmetic mean of the bounds, e.g. latitudes 10 and 20 give 15.
        /// </summary>
        public GeoPosition2D CenterPosition2D => new((LatMin + LatMax) / 2, (LonMin + LonMax) / 2);

        public static GeoExtent Empty() => new(double.NaN, double.NaN, double.NaN, double.NaN);
    }
}
