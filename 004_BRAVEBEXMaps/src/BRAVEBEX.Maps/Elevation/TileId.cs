/*
 * Identifies a one-degree cell by the whole-degree latitude and longitude of its south-west
 * corner. It converts to and from names such as N47W123 and gives the neighbouring cells to the
 * north and east. Invalid uses short.MinValue for both coordinates.
 */
namespace BRAVEBEX.Maps.Elevation;

public readonly record struct TileId
{
    public readonly short Lat;
    public readonly short Lon;
    
    public static readonly TileId Invalid = new TileId(short.MinValue, short.MinValue);

    public TileId(short lat, short lon)
    {
        Lat = lat;
        Lon = lon;
    }

    /// <summary>
    /// Floor rounds toward negative infinity, so -122.3 becomes -123 and 47.6 becomes 47. A plain
    /// cast would give -122.
    /// </summary>
    public static TileId FromCoordinates(double lat, double lon)
    {
        short globalTileIdLat = (short)Math.Floor(lat);
        short globalTileIdLon = (short)Math.Floor(lon); // (short) conversion loses decimals
        return new TileId(globalTileIdLat, globalTileIdLon);
    }

    /// <summary>
    /// Expects a fixed layout: a letter, two latitude digits, a letter, then three longitude
    /// digits. Any letter other than N or E counts as south or west. For example, S05W010 gives
    /// (-5, -10).
    /// </summary>
    public static TileId FromTileName(string tileName)
    {
        int lat = tileName[0] == 'N' ? 1 : -1;
        int latVal = int.Parse(tileName.Substring(1, 2));
        int lon = tileName[3] == 'E' ? 1 : -1;
        int lonVal = int.Parse(tileName.Substring(4, 3));
        latVal *= lat;
        lonVal *= lon;
        return new TileId((short)latVal, (short)lonVal);
    }

    public string ToTileName()
    {
        // Zero-pads the values, so (-5, -10) becomes S05W010, the layout FromTileName parses.
        return $"{(Lat < 0 ? "S" : "N")}{Math.Abs(Lat):D2}{(Lon < 0 ? "W" : "E")}{Math.Abs(Lon):D3}";
    }

    public (TileId neighbourNorth, TileId neighbourEast, TileId neighbourNorthEast) GetNeighboringTiles()
    {
        // Longitude wraps from 179 to -180, but latitude does not wrap.
        int lonNextEast = (Lon == 179) ? -180 : (Lon + 1);
        int latNextNorth = (Lat + 1);
        var neighbourNorth = new TileId((short)latNextNorth, Lon);
        var neighbourEast = new TileId(Lat, (short)lonNextEast);
        var neighbourNorthEast = new TileId((short)latNextNorth, (short)lonNextEast);
        return (neighbourNorth, neighbourEast, neighbourNorthEast);
    }
}
