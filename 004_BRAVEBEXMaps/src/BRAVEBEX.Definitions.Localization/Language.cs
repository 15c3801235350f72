/*
 * Fixed English texts for dialogs and messages, grouped by the screen or component that shows
 * them. Each property returns a literal, so a caller formatting a text with placeholders must
 * supply every argument in order. Otherwise string.Format throws a FormatException.
 */
namespace BRAVEBEX.Definitions.Localization
{
    /// <summary>User-visible texts (English). Placeholders {0}, {1} are filled with string.Format.</summary>
    public static class Language
    {
        /// <summary>
        /// Button captions shared by several dialogs.
        /// </summary>
        public static string Generic_Yes => "Yes";
        public static string Generic_No => "No";
        public static string Generic_Cancel => "Cancel";
        public static string Generic_Overwrite => "Overwrite";
        public static string Unnamed => "Unnamed";
        public static string CouldNotCopyFile => "The file could not be copied.";
        public static string FailedToLoad_Colon => "Failed to load:";
        /// <summary>
        /// {0} is the alternative file name the import would use.
        /// </summary>
        public static string GenericDialog_FilenameAlreadyExistsDoYouWantToImportAs => "A file with this name already exists. Do you want to import it as \"{0}\"?";
        public static string KmlFileCouldNotBeLoaded => "The file could not be loaded.";

        /// <summary>
        /// Display names of the selectable base maps.
        /// </summary>
        public static string BasemapManager_WorldImagery => "World Imagery";
        public static string BasemapManager_WorldImageryWithLabels => "World Imagery with Labels";
        public static string BasemapManager_WorldStreets => "World Streets";
        public static string BasemapManager_TerrainWithLabels => "Terrain with Labels";
        public static string BasemapManager_Topographic => "Topographic";
        public static string BasemapManager_OpenStreetMap => "OpenStreetMap";

        /// <summary>
        /// Descriptions shown for base maps offered for export.
        /// </summary>
        public static string ExportMapManager_WorldImageryDescription => "Satellite and aerial imagery of the world.";
        public static string ExportMapManager_WorldStreetDescription => "Street map of the world.";
        public static string ExportMapManager_WorldTopoDescription => "Topographic map of the world.";

        /// <summary>
        /// Messages for map export: too many tiles, zoom level, an existing name and failed or
        /// cancelled downloads.
        /// </summary>
        public static string TileLimitReached => "Too many tiles: reduce the area or the maximum zoom level.";
        public static string MapCreatorWindowVM_IncreaseMaxZoomWarning => "Zoom in further or increase the maximum zoom level to export the map.";
        public static string MapCreatorWindowVM_FileNameAlreadyExistsInfo => "A map with this name already exists. Do you want to overwrite it?";
        public static string MapCreatorWindowVM_ExportingMapWarning => "The map could not be exported.";
        public static string MapExport_DownloadCanceled => "The map download was cancelled.";
        /// <summary>
        /// In these two texts {0} takes the reason for the failure.
        /// </summary>
        public static string ExportMapVM_CreationOfflineMapError => "The offline map could not be created: {0}";
        public static string ExportMapVM_CreatingOfflineMapError => "Error while creating the offline map: {0}";
        /// <summary>
        /// {0} is the map name and {1} the folder, in that order.
        /// </summary>
        public static string ExportMapVM_OfflineMapFolderInfo => "The offline map \"{0}\" was stored in the folder {1}.";
        public static string ExportMapVM_ApplyOfflineMapInfo => "Do you want to use it now?";
        /// <summary>
        /// {0} is the number of tiles.
        /// </summary>
        public static string ExportMapVM_TilesCount => "The map consists of {0} tiles.";

        /// <summary>
        /// Messages about elevation files; {0} is the file or tile name.
        /// </summary>
        public static string TileDownloader_UnzippingFileFailed => "Unpacking the elevation file {0} failed.";
        public static string TileDownloader_MD5ChecksumInfo => "The elevation file {0} is damaged (MD5 checksum mismatch) and was deleted.";
        public static string TileDownloader_ComputingMD5ChecksumInfo => "The MD5 checksum of the elevation file {0} could not be computed.";
        public static string TileRenderer_FileAlreadyDownloaded => "The elevation tile {0} is already downloaded.";

        /// <summary>
        /// Messages for importing KML and GeoTIFF files; the GeoTIFF texts state the single-band
        /// and WGS 84 requirements.
        /// </summary>
        public static string ImportKMLManager_ClearKMLGeometriesInfo => "Remove the KML geometries already shown on the map?";
        public static string GeoTIFFInvalidForElevation => "The GeoTIFF cannot be used as elevation data: it must have a single band of elevation values.";
        public static string GeoTiffExpectedCoordinateSystem_Error => "The GeoTIFF must use the WGS 84 geographic coordinate system.";
    }
}
