using Esri.ArcGISRuntime.Geometry;
using System;
using System.Globalization;
using System.Threading;

namespace BRAVEBEX.Maps.Utils
{
    public class Encodings
    {
        //position
        public static string EncodePosition(MapPoint centerCoord, double scale)
        {
            return string.Format(centerCoord.X.ToString() + ";" + centerCoord.Y.ToString() + ";" + scale.ToString());

        }
        public static (double, double, double) DecodePosition(string lastPos)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            string[] parts = lastPos.Split(';');

            double cenrerCoordX = double.Parse(parts[0].Replace(",", "."));
            double cenrerCoordY = double.Parse(parts[1].Replace(",", "."));
            double scale = double.Parse(parts[2].Replace(",", "."));

            return (cenrerCoordX, cenrerCoordY, scale);

        }

    }
}
