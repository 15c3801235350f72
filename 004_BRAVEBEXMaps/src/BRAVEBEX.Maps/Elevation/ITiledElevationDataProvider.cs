/*
 * Contract for a tiled elevation dataset: it maps coordinates to tile ids and file names,
 * downloads missing tiles, and reads the elevation at a point. Before the read, callers use the
 * RequiresInterpolationWith checks to decide whether the north, east and north-east neighbour
 * tiles must take part.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BRAVEBEX.Maps.Elevation
{
    public interface ITiledElevationDataProvider
    {
        string Name { get; }
        string Description { get; }
        string Url { get; }

        bool HasLocalFile(TileId tileId);
        /// <summary>
        /// Note all interoperation parameters must be calculated decimal degrees.
        /// </summary>
        TileId[] DetermineRequiredTileFiles(double lonLeft, double lonRight, double latUp, double latDown);
        /// <summary>
        /// Downloads tile if not exits in the dataset directory
        /// </summary>
        Task<bool> DownloadTilesIfNotYetDownloadedAsync(IReadOnlyCollection<TileId> tileIds);
        /// <summary>
        /// Downloads a single tile and can be cancelled, unlike the batch method above.
        /// </summary>
        Task<bool> DownloadTile(TileId tileId, CancellationToken token);
        IReadOnlyCollection<string> GetDownloadedFiles();
        IReadOnlyCollection<TileId> GetTileIds();
        string CoordinatesToFileName(double lat, double lon);
        string GetLocalDirectory();
        bool IsTileIdInDataset(TileId tileId);
        bool RequiresInterpolationWithNTile(double lat, double lon);
        bool RequiresInterpolationWithETile(double lat, double lon);
        bool RequiresInterpolationWithNETile(double lat, double lon);
        /// <summary>
        /// The three flags and neighbour tile ids should come from the RequiresInterpolationWith
        /// checks for the same latitude and longitude; the status is returned alongside the
        /// elevation.
        /// </summary>
        Task<(ElevationTileFileStatus status, double elevation)> FetchElevationAsync(TileId tileName, TileId tileNameN, TileId tileNameE, TileId tileNameNE, bool requiresN, bool requiresE, bool requiresNE, double lat, double lon);
    }
}
