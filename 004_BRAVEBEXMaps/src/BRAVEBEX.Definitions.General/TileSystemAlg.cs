/*
 * Converts WGS84 latitude and longitude to Web-Mercator pixel coordinates at a level of detail.
 * PixelXYToTileXY then turns those pixels into tile indices.
 */
using System;

namespace BRAVEBEX.Definitions.General
{
    /// <summary>Web-Mercator tile system (256-pixel tiles, level of detail 0 = whole world in one tile).</summary>
    public static class TileSystemAlg
    {
        /// <summary>
        /// Latitude at which the square Mercator map ends; positions beyond it are clipped to it.
        /// </summary>
        const double MinLatitude = -85.05112878;
        const double MaxLatitude = 85.05112878;
        const int TileSize = 256;

        static double Clip(double n, double min, double max) => Math.Min(Math.Max(n, min), max);

        /// <summary>
        /// Map width in pixels is 256 × 2^level, e.g. level 3 gives 2048; it is a long because from
        /// level 23 the size exceeds int.
        /// </summary>
        public static long MapSize(int levelOfDetail) => (long)TileSize << levelOfDetail;

        public static void LatLongToPixelXY(double latitude, double longitude, int levelOfDetail, out int pixelX, out int pixelY)
        {
            latitude = Clip(latitude, MinLatitude, MaxLatitude);
            longitude = Clip(longitude, -180, 180);
            double x = (longitude + 180) / 360;
            double sinLatitude = Math.Sin(latitude * Math.PI / 180);
            // y runs from 0 at the northern clip latitude to 1 at the southern one.
            double y = 0.5 - Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI);
            long mapSize = MapSize(levelOfDetail);
            // Caps pixels at int.MaxValue so the cast to int stays in range at deep levels.
            double maxPixel = Math.Min(mapSize - 1, int.MaxValue);
            pixelX = (int)Clip(x * mapSize + 0.5, 0, maxPixel);
            pixelY = (int)Clip(y * mapSize + 0.5, 0, maxPixel);
        }

        public static void PixelXYToTileXY(int pixelX, int pixelY, out int tileX, out int tileY)
        {
            // Integer division, e.g. pixel 600 lies in tile 2.
            tileX = pixelX / TileSize;
            tileY = pixelY / TileSize;
        }
    }
}
