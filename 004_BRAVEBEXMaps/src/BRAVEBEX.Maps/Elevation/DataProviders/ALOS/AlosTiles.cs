using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace BRAVEBEX.Maps.Elevation.DataProviders.ALOS
{
    /// <summary>Decoded ALOS tile: Int16 heights, row 0 = northern edge.</summary>
    internal class TileImage
    {
        public TileId TileId { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// Defaults to an empty array, so an image whose heights were never set has Data.Length 0
        /// rather than null.
        /// </summary>
        public short[] Data { get; set; } = System.Array.Empty<short>();
    }

    /// <summary>
    /// AllPossibleTiles holds 180 × 360 = 64,800 names: latitudes -90..89 in the outer loop,
    /// longitudes -180..179 in the inner one, so the first name is the (-90, -180) cell.
    /// </summary>
    internal static class AlosTileNames
    {
        /// <summary>Address the packed tiles (&lt;name&gt;.lz) are fetched from; app setting "AlosServerDirectory" (none built in).</summary>
        public static string ServerDirectory { get; set; } = ConfigurationManager.AppSettings["AlosServerDirectory"] ?? "";

        /// <summary>Every 1° cell of the globe (AW3D30 is global; cells without land are not left out).</summary>
        public static readonly string[] AllPossibleTiles = Enumerable.Range(-90, 180)
            .SelectMany(lat => Enumerable.Range(-180, 360).Select(lon => new TileId((short)lat, (short)lon).ToTileName()))
            .ToArray();
    }

    /// <summary>
    /// MD5 (lower-case hex) of each unpacked tile (.tif), by tile name. No checksums ship here:
    /// the real table holds those of the tiles the server provides; until they are added every tile fails verification.
    /// </summary>
    internal static class AlosMD5
    {
        public static Dictionary<string, string> TileNameToHash { get; } = new Dictionary<string, string>();
    }
}
