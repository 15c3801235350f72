using System.Configuration;
using System.Linq;

namespace BRAVEBEX.Maps.Elevation.DataProviders.SRTM
{
    /// <summary>Where SRTM GL1 tiles are downloaded from (&lt;ServerDirectoryPath&gt;&lt;name&gt;&lt;FileExtension&gt;, a zip holding &lt;name&gt;.hgt).</summary>
    internal static class SRTMFileList
    {
        /// <summary>App setting "SrtmServerDirectory"; default is NASA LP DAAC (needs an Earthdata login).</summary>
        public static string ServerDirectoryPath { get; set; } = ConfigurationManager.AppSettings["SrtmServerDirectory"]
            ?? "https://e4ftl01.cr.usgs.gov/MEASURES/SRTMGL1.003/2000.02.11/";

        /// <summary>
        /// Appended to each tile name to form the download file name, so a name from SRTMDictionary
        /// becomes "&lt;ServerDirectoryPath&gt;&lt;name&gt;.SRTMGL1.hgt.zip".
        /// </summary>
        public const string FileExtension = ".SRTMGL1.hgt.zip";

        /// <summary>Tile names of the SRTM band S56..N59 (cells without land are not left out).</summary>
        public static readonly string[] SRTMDictionary = Enumerable.Range(-56, 116)
            .SelectMany(lat => Enumerable.Range(-180, 360).Select(lon => new TileId((short)lat, (short)lon).ToTileName()))
            .ToArray();
    }
}
