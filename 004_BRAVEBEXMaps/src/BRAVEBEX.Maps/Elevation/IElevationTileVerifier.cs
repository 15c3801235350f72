/*
 * Decides whether a tile's stream contents form a valid tile for the given name.
 */
using System.IO;

namespace BRAVEBEX.Maps.Elevation
{
    internal interface IElevationTileVerifier
    {
        bool IsValidTile(string tileName, Stream tileFileContents);
    }
}
