/*
 * Converts a map centre and scale to and from one text value of three fields separated by
 * semicolons.
 */
using Esri.ArcGISRuntime.Geometry;
using System;
using System.Globalization;

namespace BRAVEBEX.Maps.Utils
{
    public class Encodings
    {
        //position
        public static string EncodePosition(MapPoint centerCoord, double scale)
        {
            return string.Format(centerCoord.X.ToString() + ";" + centerCoord.Y.ToString() + ";" + scale.ToString());

        }
        /// <summary>
        /// Expects at least three parts. It replaces commas with dots so that values written where
        /// the decimal separator is a comma still parse invariantly: "2,5;48,1;10000" gives (2.5,
        /// 48.1, 10000).
        /// </summary>
        public static (double, double, double) DecodePosition(string lastPos)
        {
            string[] parts = lastPos.Split(';');

            double cenrerCoordX = double.Parse(parts[0].Replace(",", "."), CultureInfo.InvariantCulture);
            double cenrerCoordY = double.Parse(parts[1].Replace(",", "."), CultureInfo.InvariantCulture);
            double scale = double.Parse(parts[2].Replace(",", "."), CultureInfo.InvariantCulture);

            return (cenrerCoordX, cenrerCoordY, scale);

        }

    }
}
