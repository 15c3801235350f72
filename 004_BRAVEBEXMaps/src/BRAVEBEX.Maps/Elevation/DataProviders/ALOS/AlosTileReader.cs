using System;
using System.Runtime.CompilerServices;

namespace BRAVEBEX.Maps.Elevation.DataProviders.ALOS
{
    static class AlosTileReader
    {
		/// <summary>
		/// Returns the bilinear height at lat/lon from the pixel at the point and its east, north
		/// and north-east neighbours. Neighbours beyond the tile edge come from the adjacent tiles,
		/// and a null adjacent tile reuses zA.
		/// </summary>
		public static double GetHeightInterpolated(TileImage tileImage, TileImage tileImageN, TileImage tileImageE, TileImage tileImageNE, double lat, double lon)
        {
			// tileImage is the main tile, the other images are for neighboring edge pixels. They may be null. These will be ignored if the device is located in the middle of the main tile.

		    var xPixelA = CoordToPixelX(tileImage.Width, lon);
		    var yPixelA = CoordToPixelY(tileImage.Height, lat);

		    // Is the device on the East edge of the tile?
		    var xPixelB = xPixelA + 1 >= tileImage.Width ? 0 : xPixelA + 1;
			// Is the device on the North edge of the tile?
			var yPixelB = yPixelA + 1 >= tileImage.Height ? 0 : yPixelA + 1;

			// On the last column or row the neighbour index wraps to 0 inside the adjacent tile.
			var tileImageB = xPixelA + 1 >= tileImage.Width ? tileImageE : tileImage;
			var tileImageC = yPixelA + 1 >= tileImage.Height ? tileImageN : tileImage;
			// D is the diagonal neighbour: the own tile when inside, E or N when one edge is
			// crossed, and NE at the corner.
			var tileImageD = (xPixelA + 1 < tileImage.Width) && (yPixelA + 1 < tileImage.Height) ? tileImage :
			  (xPixelA + 1 >= tileImage.Width) && (yPixelA + 1 < tileImage.Height) ? tileImageE :
			  (xPixelA + 1 < tileImage.Width) && (yPixelA + 1 >= tileImage.Height) ? tileImageN : tileImageNE;

			var zA = GetPixelValue(tileImage, xPixelA, yPixelA);
			var zB = tileImageB != null ? GetPixelValue(tileImageB, xPixelB, CoordToPixelY(tileImageB.Height, lat)) : zA;
			var zC = tileImageC != null ? GetPixelValue(tileImageC, CoordToPixelX(tileImageC.Width, lon), yPixelB) : zA;
			var zD = tileImageD != null ? GetPixelValue(tileImageD, xPixelB, yPixelB) : zA;

			// These are fractions within the pixel, from 0 to 1. Example: width 3600 and lon
			// 10.50025 give 1800.9, so the pixel is 1800 and x is 0.9.
			var x = CoordToTileX(tileImage.Width, lon) - xPixelA;
			var y = CoordToTileY(tileImage.Height, lat) - yPixelA;

			var heightInterpolated = BRAVEBEX.Definitions.Calculations.Maths.BilinearInterpolation(x, y, zA, zB, zC, zD);

			return heightInterpolated;
		}

		/// <summary>
		/// Only the fractional degree is used, so each tile spans one degree. Floor also maps
		/// negative longitudes into range, e.g. -0.25 gives 0.75.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		static double CoordToTileX(int pixelWidth,double lon) => ((lon - Math.Floor(lon)) * pixelWidth);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CoordToPixelX(int pixelWidth, double lon) => (int)CoordToTileX(pixelWidth, lon);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static double CoordToTileY(int pixelHeight, double lat) => ((lat - Math.Floor(lat)) * pixelHeight);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CoordToPixelY(int pixelHeight, double lat) => (int)CoordToTileY(pixelHeight, lat);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static short GetPixelValue(TileImage tileImage, int x__pixels, int y__pixels)
        {
            // Row 0 of Data is the northernmost row, so y, which is counted from the south, is
            // flipped.
            return tileImage.Data[tileImage.Width * (tileImage.Height - 1 - y__pixels) + x__pixels];
        }
    }
}
