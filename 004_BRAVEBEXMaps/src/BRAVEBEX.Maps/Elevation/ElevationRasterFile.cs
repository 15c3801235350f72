/*
 * Pairs a raster file path with the GDAL file context used to read it, plus a settable active
 * flag; path and context are fixed once constructed.
 */
using BRAVEBEX.Definitions.Elevation;

namespace BRAVEBEX.Maps.Elevation
{
    internal class ElevationRasterFile : IElevationRasterFile
    {
        public bool IsActive { get; set; }

        public string FilePath { get; init; }
        public Elevation.DataProviders.GDAL.GDALFileContext GDALContext { get; init; }

        public ElevationRasterFile(string filePath, DataProviders.GDAL.GDALFileContext gdalContext)
        {
            FilePath = filePath;
            GDALContext = gdalContext;
        }
    }
}
