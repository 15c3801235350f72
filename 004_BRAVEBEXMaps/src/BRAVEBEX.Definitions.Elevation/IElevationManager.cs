/*
 * Contracts for elevation data. A user raster file has a path and an activation flag. The manager
 * keeps the list of user files, and it imports, activates and recycles them. It downloads tiles
 * covering an extent and answers elevation queries along with the source that supplied each value.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Maps.Elevation.Definitions;

namespace BRAVEBEX.Definitions.Elevation
{
    public interface IElevationRasterFile
    {
        string FilePath { get; }
        bool IsActive { get; set; }
    }

    public interface IElevationManager
    {
        string LastError { get; }
        bool Use2DPlanning { get; set; }
        bool Using2DPlanning();
        /// <summary>
        /// Read-only view: callers see changes to the user files as they happen but cannot add or
        /// remove items through it.
        /// </summary>
        ReadOnlyObservableCollection<IElevationRasterFile> UserFiles { get; }
        Task Init();
        string UpdateUserElevationFileList();
        Task MoveFileToRecycleBin(IElevationRasterFile file1);
        void SetCustomElevationFileActive(string filePath, bool isActive);
        (bool, string) ImportElevationFile(string filePath, bool newFilenameIfExists = false);
        /// <summary>
        /// The position overload and the latitude/longitude overload take the same optional flag
        /// and cancellation token, which defaults to none.
        /// </summary>
        Task<(double resultElevationMsl, ElevationSourceType resultElevationSource)> QueryElevation(GeoPosition pos,
            bool preventDownloads = false, CancellationToken cancelToken = default);
        Task<(double resultElevationMsl, ElevationSourceType resultElevationSource)> QueryElevation(double lat, double lon,
            bool preventDownloads = false, CancellationToken cancelToken = default);
        Task DownloadTilesIfNotYetDownloaded(GeoExtent geoExtent);
        string GetLocalHGTFile(double lat, double lon);
        IReadOnlyCollection<string> GetDownloadedTileFiles();
    }
}
