/*
 * Converts between WGS84 degrees and a local east/north metre frame around a reference position.
 * FlatConversion works out metres per radian at the reference once. FlatPoint uses those factors
 * to convert in both directions, keeping the altitude as z. The scale is fixed at the reference,
 * so accuracy drops as points move away from it.
 */
using System;

namespace BRAVEBEX.Definitions.Geodesy
{
    /// <summary>
    /// Local flat (east/north) metric frame tangent to the WGS84 ellipsoid at a reference position,
    /// using the meridian and prime-vertical radii of curvature there.
    /// </summary>
    public class FlatConversion
    {
        public FlatConversion(GeoPosition reference, double referenceAltitude)
        {
            Reference = reference;
            // First eccentricity squared from the flattening, e² = f(2 − f) ≈ 0.00669.
            double e2 = GeoMaths.Flattening * (2 - GeoMaths.Flattening);
            double sinLat = Math.Sin(GeoMaths.ToRad(reference.Latitude));
            double w = 1 - e2 * sinLat * sinLat;
            double primeVertical = GeoMaths.SemiMajorAxis / Math.Sqrt(w);
            // Meridian radius M = a(1 − e²)/w^1.5, while the prime-vertical radius is N = a/√w; at
            // the equator M ≈ 6,335,439 m and N = a.
            double meridian = GeoMaths.SemiMajorAxis * (1 - e2) / (w * Math.Sqrt(w));
            // Adding the altitude scales the radii to the reference height; the east factor also
            // shrinks with cos(latitude), reaching zero at the poles.
            MetersPerRadianNorth = meridian + referenceAltitude;
            MetersPerRadianEast = (primeVertical + referenceAltitude) * Math.Cos(GeoMaths.ToRad(reference.Latitude));
        }

        public GeoPosition Reference { get; }
        internal double MetersPerRadianNorth { get; }
        internal double MetersPerRadianEast { get; }
    }

    /// <summary>Point in a <see cref="FlatConversion"/> frame: x east and y north in metres, z altitude.</summary>
    public class FlatPoint
    {
        public double x;
        public double y;
        public double z;

        public FlatPoint(FlatConversion conversion, double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static FlatPoint FromGeoPosition(GeoPosition position, FlatConversion conversion)
        {
            double dLon = position.Longitude - conversion.Reference.Longitude;
            // Wraps the longitude difference into [−180, 180), so a point at 179° with the
            // reference at −179° gives −2°, not 358°.
            dLon = (dLon + 540) % 360 - 180;
            double x = GeoMaths.ToRad(dLon) * conversion.MetersPerRadianEast;
            double y = GeoMaths.ToRad(position.Latitude - conversion.Reference.Latitude) * conversion.MetersPerRadianNorth;
            // z takes the MSL altitude unchanged.
            return new FlatPoint(conversion, x, y, position.AltitudeMSL);
        }

        public GeoPosition ToGeoPosition(FlatConversion conversion)
        {
            double lat = conversion.Reference.Latitude + GeoMaths.ToDeg(y / conversion.MetersPerRadianNorth);
            double lon = conversion.Reference.Longitude + GeoMaths.ToDeg(x / conversion.MetersPerRadianEast);
            // The longitude is wrapped back into [−180, 180) the same way.
            return new GeoPosition(lat, (lon + 540) % 360 - 180, z);
        }
    }
}
