/*
 * Computes geodesic distances and forward positions on the WGS84 ellipsoid with Vincenty's
 * iterative formulae, plus degree/radian helpers used by other geodesy code. GetDistance iterates
 * on the longitude difference on the auxiliary sphere. If that fails to settle, it falls back to a
 * spherical haversine distance. GetPointOnCourseInDistance iterates on the arc length instead.
 * Both share the DeltaSigma series.
 */
using System;

namespace BRAVEBEX.Definitions.Geodesy
{
    /// <summary>Geodesy on the WGS84 ellipsoid (Vincenty's inverse and direct formulae).</summary>
    public static class GeoMaths
    {
        /// <summary>
        /// WGS84 semi-major axis a in metres and flattening f, giving b = a(1 − f) ≈ 6,356,752.3 m.
        /// </summary>
        internal const double SemiMajorAxis = 6378137.0;
        internal const double Flattening = 1 / 298.257223563;
        internal const double SemiMinorAxis = SemiMajorAxis * (1 - Flattening);
        /// <summary>
        /// Mean radius used only by the spherical fallback.
        /// </summary>
        const double MeanEarthRadius = 6371008.8;

        /// <summary>
        /// Ranges are inclusive, so ±90 and ±180 are valid.
        /// </summary>
        public static bool AreCoordinatesValid(double latitude, double longitude) =>
            latitude >= -90 && latitude <= 90 && longitude >= -180 && longitude <= 180;

        /// <summary>Distance in metres along the ellipsoid between two positions (altitudes ignored).</summary>
        public static double GetDistance(GeoPosition from, GeoPosition to)
        {
            double f = Flattening, a = SemiMajorAxis, b = SemiMinorAxis;
            // Longitude difference in radians; it is not wrapped, since the trigonometry below is
            // periodic.
            double L = ToRad(to.Longitude - from.Longitude);
            // Reduced latitudes on the auxiliary sphere: tan U = (1 − f) tan φ.
            double U1 = Math.Atan((1 - f) * Math.Tan(ToRad(from.Latitude)));
            double U2 = Math.Atan((1 - f) * Math.Tan(ToRad(to.Latitude)));
            double sinU1 = Math.Sin(U1), cosU1 = Math.Cos(U1), sinU2 = Math.Sin(U2), cosU2 = Math.Cos(U2);

            double lambda = L, sinSigma, cosSigma, sigma, cos2Alpha, cos2SigmaM;
            int iterations = 0;
            while (true)
            {
                double sinLambda = Math.Sin(lambda), cosLambda = Math.Cos(lambda);
                double t1 = cosU2 * sinLambda, t2 = cosU1 * sinU2 - sinU1 * cosU2 * cosLambda;
                sinSigma = Math.Sqrt(t1 * t1 + t2 * t2);
                // For coincident points sinSigma is zero; returning here avoids dividing by it on
                // the next lines.
                if (sinSigma == 0)
                {
                    return 0;
                }
                cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
                sigma = Math.Atan2(sinSigma, cosSigma);
                double sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;
                cos2Alpha = 1 - sinAlpha * sinAlpha;
                // cos2Alpha is zero for lines along the equator, where cos2SigmaM is taken as 0 to
                // avoid dividing by zero.
                cos2SigmaM = cos2Alpha != 0 ? cosSigma - 2 * sinU1 * sinU2 / cos2Alpha : 0;
                double C = f / 16 * cos2Alpha * (4 + f * (4 - 3 * cos2Alpha));
                double previous = lambda;
                lambda = L + (1 - C) * f * sinAlpha * (sigma + C * sinSigma * (cos2SigmaM + C * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));
                // Converged once lambda changes by less than 1e-12 radians, about 6 µm on the
                // earth's surface.
                if (Math.Abs(lambda - previous) < 1e-12)
                {
                    break;
                }
                if (++iterations > 200)
                {
                    // nearly antipodal points: Vincenty does not converge, the sphere is close enough there
                    return GetDistanceOnSphere(from, to);
                }
            }

            // u² = cos²α (a² − b²)/b² sets the series coefficients A and B.
            double u2 = cos2Alpha * (a * a - b * b) / (b * b);
            double A = 1 + u2 / 16384 * (4096 + u2 * (-768 + u2 * (320 - 175 * u2)));
            double B = u2 / 1024 * (256 + u2 * (-128 + u2 * (74 - 47 * u2)));
            double deltaSigma = DeltaSigma(B, sinSigma, cosSigma, cos2SigmaM);
            // s = b·A·(σ − Δσ), the ellipsoidal distance in metres.
            return b * A * (sigma - deltaSigma);
        }

        /// <summary>
        /// Position reached from <paramref name="start"/> after <paramref name="distanceMeters"/> on the initial course
        /// <paramref name="courseDegrees"/> (0 = north, 90 = east). The altitude is kept.
        /// </summary>
        public static GeoPosition GetPointOnCourseInDistance(GeoPosition start, double courseDegrees, double distanceMeters)
        {
            double f = Flattening, a = SemiMajorAxis, b = SemiMinorAxis;
            double alpha1 = ToRad(courseDegrees);
            double sinAlpha1 = Math.Sin(alpha1), cosAlpha1 = Math.Cos(alpha1);
            double tanU1 = (1 - f) * Math.Tan(ToRad(start.Latitude));
            double cosU1 = 1 / Math.Sqrt(1 + tanU1 * tanU1), sinU1 = tanU1 * cosU1;
            // sigma1 is the angular distance on the auxiliary sphere from the equator to the
            // start, measured along the course.
            double sigma1 = Math.Atan2(tanU1, cosAlpha1);
            double sinAlpha = cosU1 * sinAlpha1;
            double cos2Alpha = 1 - sinAlpha * sinAlpha;
            double u2 = cos2Alpha * (a * a - b * b) / (b * b);
            double A = 1 + u2 / 16384 * (4096 + u2 * (-768 + u2 * (320 - 175 * u2)));
            double B = u2 / 1024 * (256 + u2 * (-128 + u2 * (74 - 47 * u2)));

            // The first guess is distance divided by b·A. Adding Δσ refines it until it moves less
            // than 1e-12 or 200 rounds pass; the last value is then used.
            double sigma = distanceMeters / (b * A), sinSigma, cosSigma, cos2SigmaM;
            int iterations = 0;
            while (true)
            {
                cos2SigmaM = Math.Cos(2 * sigma1 + sigma);
                sinSigma = Math.Sin(sigma);
                cosSigma = Math.Cos(sigma);
                double previous = sigma;
                sigma = distanceMeters / (b * A) + DeltaSigma(B, sinSigma, cosSigma, cos2SigmaM);
                if (Math.Abs(sigma - previous) < 1e-12 || ++iterations > 200)
                {
                    break;
                }
            }
            // Recomputes the trigonometric terms from the final sigma, since the loop's values
            // belong to the previous one.
            sinSigma = Math.Sin(sigma);
            cosSigma = Math.Cos(sigma);
            cos2SigmaM = Math.Cos(2 * sigma1 + sigma);

            double tmp = sinU1 * sinSigma - cosU1 * cosSigma * cosAlpha1;
            double lat2 = Math.Atan2(sinU1 * cosSigma + cosU1 * sinSigma * cosAlpha1, (1 - f) * Math.Sqrt(sinAlpha * sinAlpha + tmp * tmp));
            double lambda = Math.Atan2(sinSigma * sinAlpha1, cosU1 * cosSigma - sinU1 * sinSigma * cosAlpha1);
            double C = f / 16 * cos2Alpha * (4 + f * (4 - 3 * cos2Alpha));
            // L is the ellipsoidal longitude difference: the sphere's lambda minus the flattening
            // correction.
            double L = lambda - (1 - C) * f * sinAlpha * (sigma + C * sinSigma * (cos2SigmaM + C * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));
            double lon2 = start.Longitude + ToDeg(L);
            // Wraps the longitude into [−180, 180), e.g. 190° becomes −170°.
            lon2 = (lon2 + 540) % 360 - 180;
            return new GeoPosition(ToDeg(lat2), lon2, start.AltitudeMSL);
        }

        /// <summary>
        /// Correction Δσ to the spherical arc, shared by the distance and forward calculations.
        /// </summary>
        static double DeltaSigma(double B, double sinSigma, double cosSigma, double cos2SigmaM) =>
            B * sinSigma * (cos2SigmaM + B / 4 * (cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)
                - B / 6 * cos2SigmaM * (-3 + 4 * sinSigma * sinSigma) * (-3 + 4 * cos2SigmaM * cos2SigmaM)));

        static double GetDistanceOnSphere(GeoPosition from, GeoPosition to)
        {
            double dLat = ToRad(to.Latitude - from.Latitude), dLon = ToRad(to.Longitude - from.Longitude);
            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(ToRad(from.Latitude)) * Math.Cos(ToRad(to.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            // Haversine formula with the mean radius; Min(1, …) keeps Asin's argument in range
            // when rounding pushes it above 1.
            return 2 * MeanEarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        internal static double ToRad(double degrees) => degrees * Math.PI / 180;
        internal static double ToDeg(double radians) => radians * 180 / Math.PI;
    }
}
