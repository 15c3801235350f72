/*
 * Shows raster images and mobile map packages that the user has imported into a workspace folder
 * as layers on both the main 2D map and the 3D scene. ImportOverlayFile copies or converts a
 * source file into the folder. AddUserFileToList then turns each stored file into a
 * UserOverlayFile with one UserOverlayLayer per displayable layer, and ApplyToMapAndScene pushes
 * every layer onto the shared EsriModels. Several dictionaries keyed by layer hold the paired map
 * and scene layer objects and the loaded package maps, and removal, extent lookup and the
 * property-changed handler all read them. Init must run after construction; after that, each
 * basemap replacement re-applies all overlays.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;
using Esri.ArcGISRuntime.Rasters;
using RasterLayer = Esri.ArcGISRuntime.Mapping.RasterLayer;
using BRAVEBEX.Maps.Elevation.DataProviders.GDAL;
using BRAVEBEX.Maps.ESRI;
using BRAVEBEX.Maps.VectorFeatureNS;
using BRAVEBEX.Definitions.Files;
using GenericViews.GenericMessageBox;
using GenericViews.Dialogs;
using BRAVEBEX.Definitions.Localization;
using BRAVEBEX.Definitions.General;

using BRAVEBEX.Definitions.Infrastructure;

namespace BRAVEBEX.Maps.Manager
{
	class UserOverlaysManager
	{
		readonly ILog _log = LogManager.GetLogger(typeof(UserOverlaysManager));

		public ObservableCollection<UserOverlayFile> UserFiles => _userFiles;

		private readonly string _userOverlayFolder;

		/// <summary>
		/// The collection behind UserFiles is only cleared and refilled in this class, never
		/// reassigned, so anything bound to UserFiles keeps seeing the same instance.
		/// </summary>
		private ObservableCollection<UserOverlayFile> _userFiles = new ObservableCollection<UserOverlayFile>();

		private readonly EsriModels _mainMapModels;
		private readonly IGDALDataProvider _gdalDataProvider;
		private readonly IMessageBoxService _messageBoxService;
		private readonly IOperatingSystemAccessService _osAccessService;

		// Keep a collection of the generated map and scene layers
		IDictionary<UserOverlayLayer, RasterLayers> _toRasterLayers = new Dictionary<UserOverlayLayer, RasterLayers>();
		/// <summary>
		/// Holds the base layers of each MMPK, cloned twice so the map and the scene each get their
		/// own object, keyed by the UserOverlayLayer made for that base layer.
		/// </summary>
		IDictionary<UserOverlayLayer, Layers> _toBasemapLayers = new Dictionary<UserOverlayLayer, Layers>();
		/// <summary>
		/// Holds the same kind of map/scene clone pairs as the basemap dictionary, but for the
		/// operational layers of each MMPK.
		/// </summary>
		IDictionary<UserOverlayLayer, Layers> _toOperationalLayers = new Dictionary<UserOverlayLayer, Layers>();
		/// <summary>
		/// Keyed by the stored package path, this holds the first map opened from an MMPK and its
		/// computed extent; RemoveFile uses it to cancel loading and empty that map.
		/// </summary>
		IDictionary<string, MapInfo> _fileToMap = new Dictionary<string, MapInfo>();

		/// <summary>
		/// Filled by Init with the newline-separated load errors from UpdateUserFileList; it is
		/// empty when every file loaded.
		/// </summary>
		public string LastError { get; private set; } = "";
		readonly FilePath _filePath;

		/// <summary>
		/// An empty workspaceForTesting selects the default workspace subfolder. The
		/// BasemapReplaced subscription makes every basemap swap re-add all overlay layers.
		/// </summary>
		public UserOverlaysManager(EsriModels mainMapModels, IGDALDataProvider gdalDataProvider, IMessageBoxService messageBoxService, IOperatingSystemAccessService osAccessService, FilePath filePath, string workspaceForTesting = "")
		{
			_mainMapModels = mainMapModels;
			_gdalDataProvider = gdalDataProvider;
			_messageBoxService = messageBoxService;
			_osAccessService = osAccessService;
			_filePath = filePath;
			_mainMapModels.BasemapReplaced += OnBasemapReplaced;
			_userOverlayFolder = workspaceForTesting != "" ? workspaceForTesting : QSDirectory.GetWorkspace("\\Maps\\Layer");
		}

		/// <summary>
		/// async void because it is an event handler; the caller cannot await the re-application.
		/// </summary>
		private async void OnBasemapReplaced()
		{
			await ApplyToMapAndScene();
		}

		/// <summary>
		/// The file list must be rebuilt first, because ApplyToMapAndScene only iterates what is in
		/// _userFiles.
		/// </summary>
		public async Task Init()
		{
			LastError = await UpdateUserFileList();
			await ApplyToMapAndScene();
		}

		/// <summary>
		/// Returns (success, error text). A declined overwrite returns (false, "") and copies
		/// nothing. Otherwise the stored file is validated and added to the list, and on success
		/// all overlays are re-applied.
		/// </summary>
		public async Task<(bool, string)> ImportOverlayFile(string filePath)
		{
			var file_type = DetermineFileType(filePath);

			// A JPEG is stored as a GeoTIFF, so the name clash check uses the .tif name; e.g.
			// importing photo.jpg checks for photo.tif in the folder.
			var checkFilePath = file_type == FileType.JPEG ? FilePath.ReplaceExtension(filePath, ".tif").newFilePath : filePath;

			// newFileName is the name the file is stored under, with or without a clash.
			var exists = _filePath.CheckIfFileExists(checkFilePath, _userOverlayFolder, out string newFileName);
			bool copy = true;
			if (exists)
			{
				var msg = string.Format(Language.GenericDialog_FilenameAlreadyExistsDoYouWantToImportAs, newFileName);
				// Only an explicit No sets copy to false; any other result leaves the default of
				// true.
				_messageBoxService.Notify(QSMessageBoxType.YesNo, msg, Language.Generic_Yes, "", Language.Generic_No, mbResult =>
				{
					switch (mbResult)
					{
						case QSMessageBoxResult.Yes:
							copy = true;
							break;
						case QSMessageBoxResult.No:
							copy = false;
							break;
					}
				}, null, false, true, null);
			}

			if (!copy)
			{
				return (false, "");
			}

			// The target path is built by joining the folder and newFileName with a backslash.
			var copyFileName = _userOverlayFolder + "\\" + newFileName;

			try
			{
				switch (file_type)
				{
					case FileType.TIFF:
						// GDAL merges the sidecars into a new GeoTIFF only when both the .tfw and
						// the .tif.aux.xml exist; every other combination copies the tif byte for
						// byte.
						var (hasTfw, hasAuxXml) = AreTifSupportFilesPresent(filePath);
						if (hasTfw && hasAuxXml)
						{
							_log.Info($"Found .tfw and .tif.aux.xml files, combining with tif...");
							_gdalDataProvider.CreateGeoTifFile(filePath, "", copyFileName);
						}
						else if (hasTfw && !hasAuxXml)
						{
							// A .tfw on its own can georeference a tif wrongly, e.g. when it is just a copy of the loaded file
							_log.Info($"No .tif.aux.xml file found, ignoring .tfw file to not break projection");
							File.Copy(filePath, copyFileName, overwrite: true);
						}
						else
						{
							_log.Info($"No .tfw file found, expecting .tif file to be geo-referenced");
							File.Copy(filePath, copyFileName, overwrite: true);
						}
						break;

					case FileType.JPEG:
						var (hasJgw, hasJpgAuxXml) = AreJpegSupportFilesPresent(filePath);
						if (hasJgw && hasJpgAuxXml)
						{
							_log.Info($"Found .jgw and .jpeg.aux.xml files, combining with jpeg and converting to GeoTIFF...");

							//We can't reference an image file for a map layer directly. We need to convert it to a tif here.
							//change copyFileName extension to tif so that the output file is also tif
							var (newCopyResult, newCopyFileName) = FilePath.ReplaceExtension(copyFileName, ".tif");
							if (!newCopyResult)
							{
								string error = "Could not create new file path";
								_log.Error(error);
								return (false, error);
							}
							copyFileName = newCopyFileName;
							_gdalDataProvider.CreateGeoTifFile(filePath, "", copyFileName);
						}
						else
						{
							// A JPEG carries no georeference of its own, so both sidecar files are
							// required.
							string error = "Cannot import jpg without additional jgw file and jpg.aux.xml file";
							_log.Error(error);
							return (false, error);
						}
						break;

					// A mobile map package is copied unchanged; its layers are read later by
					// AddUserFileToList.
					case FileType.MMPK:
						File.Copy(filePath, copyFileName, overwrite: true);
						break;

					default:
						{
							string error = "Cannot import a file of this type";
							_log.Error(error);
							return (false, error);
						}
				}
			}
			catch (IOException ex)
			{
				// Only IOException is turned into the localized copy error here; other exceptions
				// reach the caller.
				_log.Error(ex);
				return (false, Language.CouldNotCopyFile);
			}

			_log.Info($"Successfully copied file {filePath} to target {copyFileName} in Maps/Layer folder, applying to map...");
			// AddUserFileToList validates the stored copy and deletes it if it cannot be loaded.
			var (fileDto, errorString) = await AddUserFileToList(copyFileName);

			if (fileDto != null && string.IsNullOrEmpty(errorString))
			{
				await ApplyToMapAndScene();
			}

			// Success means an empty error string. A package with no maps also returns an empty
			// error, because AddUserFileToList leaves err empty in that case.
			return (errorString == "", errorString);
		}

		// Helper method to check if a matching .tfw file exists for a .tif file
		private bool HasMatchingTfwFile(string filePath, out string matchingTfwFile)
		{
			// The expected .tfw path is returned through the out parameter even when no such file
			// exists.
			string baseFileName = Path.GetFileNameWithoutExtension(filePath);
			string directory = Path.GetDirectoryName(filePath);
			matchingTfwFile = Path.Combine(directory, baseFileName + ".tfw");

			return File.Exists(matchingTfwFile);
		}

		/// <summary>
		/// Looks beside the source file for sidecars with the same base name; e.g. C:\img\a.jpg is
		/// checked against C:\img\a.jgw and C:\img\a.jpg.aux.xml. A path with no directory part,
		/// such as a root, reports neither.
		/// </summary>
		private (bool hasJgw, bool hasJpgAuxXml) AreJpegSupportFilesPresent(string filePath)
		{
			string baseFileName = Path.GetFileNameWithoutExtension(filePath);
			string directory = Path.GetDirectoryName(filePath);
			if (directory is null)
			{
				return (false, false);
			}
			string matchingJgwFile = Path.Combine(directory, baseFileName + ".jgw");
			string matchingJpgAuxFile = Path.Combine(directory, baseFileName + ".jpg.aux.xml");

			var jgw = File.Exists(matchingJgwFile);
			var jpgaux = File.Exists(matchingJpgAuxFile);
			
			return (jgw, jpgaux);
		}

		/// <summary>
		/// Same lookup as for JPEG, but for a tif: C:\img\a.tif is checked against C:\img\a.tfw and
		/// C:\img\a.tif.aux.xml.
		/// </summary>
		private (bool hasTfw, bool hasTifAuxXml) AreTifSupportFilesPresent(string filePath)
		{
			string baseFileName = Path.GetFileNameWithoutExtension(filePath);
			string directory = Path.GetDirectoryName(filePath);
			if (directory is null)
			{
				return (false, false);
			}
			string matchingTfwFile = Path.Combine(directory, baseFileName + ".tfw");
			string matchingTifAuxFile = Path.Combine(directory, baseFileName + ".tif.aux.xml");

			var tfw = File.Exists(matchingTfwFile);
			var tifAux = File.Exists(matchingTifAuxFile);
			
			return (tfw, tifAux);
		}

		// Remove a file from the user file list
		public void RemoveFile(UserOverlayFile file)
		{
			foreach (var layer in file.Layers)
			{
				// Removal goes by the id prefix that MakeLayerId puts on every layer it places, so
				// both the map and the scene copies are found in the base and the operational
				// collections.
				_mainMapModels.RemoveAllBaseLayersIdStartingWith(layer.MakeLayerId(""));
				_mainMapModels.RemoveAllOperationalLayersIdStartingWith(layer.MakeLayerId(""));
				_toBasemapLayers.Remove(layer);
				_toOperationalLayers.Remove(layer);

				if (_toRasterLayers.ContainsKey(layer))
				{
					var rasterLayer = _toRasterLayers[layer];
				}
				_toRasterLayers.Remove(layer);
			}

			// For .mmpk files we also need to dismiss the map loader
			if (file.FileType == FileType.MMPK)
			{
				// The indexer needs an entry for this path, which AddUserFileToList creates for
				// every MMPK it accepts.
				var mapInfo = _fileToMap[file.FilePath];
				mapInfo.Map.CancelLoad();
				mapInfo.Map.OperationalLayers.Clear();
				mapInfo.Map.Basemap?.CancelLoad();
				mapInfo.Map.Basemap?.BaseLayers.Clear();
				mapInfo.Map.Basemap?.ReferenceLayers.Clear();
				mapInfo.Map.Basemap = null;
				_fileToMap.Remove(file.FilePath);
			}

			// Removing the file from the observable collection is what updates any bound list; the
			// file on disk is not deleted here.
			UserFiles.Remove(file);
		}


		// Places a map or scene layer onto the map/scene
		private async Task AddLayerToMapAndScene(UserOverlayLayer layer)
		{
			// The old entry is dropped first so the Add below cannot hit a duplicate key. A hidden
			// layer gets no entry at all, which OnLayerSettingChanged relies on to rebuild it once
			// it is shown again.
			_toRasterLayers.Remove(layer);
			if (layer.IsVisible)
			{
				var rasterLayers = await CreateRasterLayers(layer);
				_toRasterLayers.Add(layer, rasterLayers);
				// Both views must have a layer; otherwise nothing is added to the map models.
				if (rasterLayers.MapLayer != null && rasterLayers.SceneLayer != null)
				{
					// The id prefix lets RemoveFile and ApplyFileToMapAndScene find these layers
					// again.
					rasterLayers.MapLayer.Id = layer.MakeLayerId(rasterLayers.MapLayer.Id);
					rasterLayers.SceneLayer.Id = layer.MakeLayerId(rasterLayers.SceneLayer.Id);
					
					_mainMapModels.AddBasemapLayers(rasterLayers.MapLayer, rasterLayers.SceneLayer);

					try {
						await rasterLayers.MapLayer.LoadAsync();
						await rasterLayers.SceneLayer.LoadAsync();
					} catch (Exception e) {
						
					}
				}
			}
		}

		// Applies all the layers in the file list to the map and scene
		public async Task ApplyToMapAndScene()
		{
			// Clearing every layer whose id starts with "qbase" before re-adding them keeps
			// repeated calls from stacking duplicates.
			_mainMapModels.RemoveAllBaseLayersIdStartingWith("qbase");
			_mainMapModels.RemoveAllOperationalLayersIdStartingWith("qbase");
			foreach (var file in _userFiles)
			{
				// Imported JPEGs are stored under .tif names, so they arrive here as TIFF and get
				// fresh raster layers. Every other file type uses the clones prepared by
				// AddUserFileToList.
				if (file.FileType == FileType.TIFF)
				{
					foreach (var layer in file.Layers)
					{
						await AddLayerToMapAndScene(layer);
					}
				}
				else
				{
					// For .mmpk files we need to copy in bulk rather than per layer for performance reasons
					var map_BasemapLayers = new List<Esri.ArcGISRuntime.Mapping.Layer>();
					var map_OperationalLayers = new List<Esri.ArcGISRuntime.Mapping.Layer>();
					var scene_BasemapLayers = new List<Esri.ArcGISRuntime.Mapping.Layer>();
					var scene_OperationalLayers = new List<Esri.ArcGISRuntime.Mapping.Layer>();
					
					// Each clone is loaded before it is collected, so AddLayers receives loaded
					// layers.
					foreach (var layer in file.Layers)
					{
						if (_toBasemapLayers.ContainsKey(layer))
						{
							var entry = _toBasemapLayers[layer];
							await entry.MapLayer.LoadAsync();
							await entry.SceneLayer.LoadAsync();
							map_BasemapLayers.Add(entry.MapLayer);
							scene_BasemapLayers.Add(entry.SceneLayer);
						}
						if (_toOperationalLayers.ContainsKey(layer))
						{
							var entry = _toOperationalLayers[layer];
							await entry.MapLayer.LoadAsync();
							await entry.SceneLayer.LoadAsync();
							map_OperationalLayers.Add(entry.MapLayer);
							scene_OperationalLayers.Add(entry.SceneLayer);
						}
					}

					// A single AddLayers call per package hands over all four lists at once.
					_mainMapModels.AddLayers(map_BasemapLayers, map_OperationalLayers, scene_BasemapLayers, scene_OperationalLayers);

					foreach (var layer in file.Layers)
					{
						if (_toBasemapLayers.ContainsKey(layer))
						{
							var entry = _toBasemapLayers[layer];
							await entry.MapLayer.LoadAsync();
							await entry.SceneLayer.LoadAsync();

							// Visibility is copied from the overlay settings only after the layers
							// are in the models.
							entry.MapLayer.IsVisible = layer.IsVisible;
							entry.SceneLayer.IsVisible = layer.IsVisible;
						}
						if (_toOperationalLayers.ContainsKey(layer))
						{
							var entry = _toOperationalLayers[layer];
							await entry.MapLayer.LoadAsync();
							await entry.SceneLayer.LoadAsync();

							entry.MapLayer.IsVisible = layer.IsVisible;
							entry.SceneLayer.IsVisible = layer.IsVisible;
						}
					}
				}
			}
		}

		/// Also places a map or scene layer onto the map/scene
		public async Task ApplyFileToMapAndScene(UserOverlayLayer layer)
		{
			if (layer.FileType != FileType.TIFF)
			{
				return;
			}

			_mainMapModels.RemoveAllBaseLayersIdStartingWith(layer.MakeLayerId(""));
			await AddLayerToMapAndScene(layer);
		}

		/// <summary>
		/// Builds two separate RasterLayer objects over the same file, one for the map and one for
		/// the scene. When a NoDataValue is set, both are wrapped in a mask function. If that
		/// function cannot be parsed, the default value is returned.
		/// </summary>
		public async Task<RasterLayers> CreateRasterLayers(UserOverlayLayer layer)
		{
			RasterLayers ret = default(RasterLayers);

			if (layer.NoDataValue != NoDataValue.None)
			{
				// White masks the value 255; any other setting except None masks 0. E.g. with
				// White, pixels of value 255 become transparent.
				double noDataValue = 0;
				if (layer.NoDataValue == NoDataValue.White)
				{
					noDataValue = 255;
				}

				// Mask out the no data values
				dynamic myJObject = new JObject();
				myJObject.raster_function = new JObject();
				myJObject.raster_function.type = "Mask_function";
				myJObject.raster_function_arguments = new JObject();
				myJObject.raster_function_arguments.nodata_values = new JObject();
				myJObject.raster_function_arguments.nodata_values.double_array = new JArray();
				myJObject.raster_function_arguments.nodata_values.double_array.Add(noDataValue);
				myJObject.raster_function_arguments.nodata_values.type = "Raster_function_variable";

				myJObject.raster_function_arguments.nodata_interpretation = new JObject();
				myJObject.raster_function_arguments.nodata_interpretation.nodata_interpretation = "all";
				myJObject.raster_function_arguments.nodata_interpretation.type = "Raster_function_variable";

				myJObject.raster_function_arguments.raster = new JObject();
				myJObject.raster_function_arguments.raster.name = "raster";
				myJObject.raster_function_arguments.raster.is_raster = true;
				myJObject.raster_function_arguments.raster.type = "Raster_function_variable";

				myJObject.raster_function_arguments.type = "Raster_function_arguments";
				myJObject.type = "Raster_function_template";

				string jsonInput = myJObject.ToString();
				var myRasterFunction = RasterFunction.FromJson(jsonInput);
				var myRasterFunctionArguments = myRasterFunction?.Arguments;
				var myRasterNames = myRasterFunctionArguments?.GetRasterNames();
				var rasta = new Raster(layer.FilePath);
				await rasta.LoadAsync();

				if (myRasterFunctionArguments != null && myRasterNames != null && myRasterFunction != null)
				{
					// The first raster name in the parsed arguments receives the loaded source
					// raster, so the mask is applied to this file.
					myRasterFunctionArguments.SetRaster(myRasterNames[0], rasta);

					// Each view gets its own Raster built from the same function.
					var rasterLayer_forMap = new RasterLayer(new Raster(myRasterFunction));
					var rasterLayer_forScene = new RasterLayer(new Raster(myRasterFunction));

					ret = new RasterLayers(rasterLayer_forMap, rasterLayer_forScene);
				}
			}
			else
			{
				// With no mask, each layer opens the file path directly.
				var rasterLayer_forMap = new RasterLayer(layer.FilePath);
				var rasterLayer_forScene = new RasterLayer(layer.FilePath);

				ret = new RasterLayers(rasterLayer_forMap, rasterLayer_forScene);
			}

			return ret;
		}

				

		/// <summary>
		/// Copies NoDataValue and IsVisible from the first old entry with the same path, pairing
		/// layers by index. E.g. with 3 old layers and 2 new ones, only the first 2 are copied. The
		/// new layers are already subscribed to OnLayerSettingChanged when these are set.
		/// </summary>
		private void TransferPropertyValues(UserOverlayFile newFile, List<UserOverlayFile> oldFileList)
		{
			foreach (var oldFile in oldFileList)
			{
				if (oldFile.FilePath == newFile.FilePath)
				{
					for (int i = 0; i < oldFile.Layers.Count && i < newFile.Layers.Count; i++)
					{
						newFile.Layers[i].NoDataValue = oldFile.Layers[i].NoDataValue;
						newFile.Layers[i].IsVisible = oldFile.Layers[i].IsVisible;
					}

					return;
				}
			}
		}

		/// <summary>
		/// Rebuilds the list from the folder and returns the load errors, one per line. Settings
		/// survive the rebuild through the snapshot taken first.
		/// </summary>
		public async Task<string> UpdateUserFileList()
		{
			string errorString = "";

			// The snapshot is taken before clearing, so TransferPropertyValues can read the
			// previous settings.
			var oldList = UserFiles.ToList();

			// Clear current user file list and the layers made for it
			if (UserFiles != null)
			{
				UserFiles.Clear();
				_toRasterLayers.Clear();
				_toBasemapLayers.Clear();
				_toOperationalLayers.Clear();
			}

			var directory = new DirectoryInfo(_userOverlayFolder);
			// Files are loaded oldest first by last write time, which sets their order in
			// UserFiles.
			var files = new[] { "*.tif", "*.tiff", "*.mmpk" }.SelectMany(x => directory.GetFiles(x)).OrderBy(x => x.LastWriteTime);

			foreach (var file in files)
			{
				// A tif that GDAL cannot open is deleted from the folder by AddUserFileToList, and
				// its error is added to the result.
				var (fileDto, errorStringCurrent) = await AddUserFileToList(file.FullName);
				if (!string.IsNullOrEmpty(errorStringCurrent))
				{
					errorString += errorStringCurrent + "\n";
				}
				if (fileDto != null)
				{
					TransferPropertyValues(fileDto, oldList);
				}
			}
			return errorString;
		}

		/// <summary>
		/// A file counts as importable when GDAL opens a dataset for it. Otherwise the message
		/// combines the localized prefix, the path and GDAL's last error.
		/// </summary>
		private (bool isSupported, string errorString) CanImportTiff(string filePath)
		{
			var filename = Path.GetFileName(filePath);
			var gdal = (GDALFileContext)_gdalDataProvider.CreateDataset(filePath, false, false);
			if (gdal?.Dataset != null)
			{
				return (true, "");
			}

			var errorString = $"{Language.FailedToLoad_Colon} " + filePath + ". " + gdal?.GetLastError() + "\n";
			return (false, errorString);
		} 
		
		private FileType DetermineFileType(string filePath)
		{
			// The extension is lowercased before matching, so Photo.JPG maps to JPEG; ".jpeg"
			// falls through to Unknown.
			var extension = Path.GetExtension(filePath).ToLower();
			FileType fileType;
			switch (extension)
			{
				case ".tif":
					fileType = FileType.TIFF;
					break;
				case ".tiff":
					fileType = FileType.TIFF;
					break;
				case ".mmpk":
					fileType = FileType.MMPK;
					break;
				case ".jpg":
					fileType = FileType.JPEG;
					break;
				default:
					fileType = FileType.Unknown;
					break;
			}

			return fileType;
		}

		/// <summary>
		/// Returns the new file and an empty string, or null and the error text. On failure the
		/// file at filePath is deleted.
		/// </summary>
		public async Task<(UserOverlayFile, string errorString)> AddUserFileToList(string filePath)
		{
			// Each file can contain multiple layers. For example, a .mmpk file
			// could contain multiple visible layers from different map viewpoints
			var layers = new List<UserOverlayLayer>();

			bool ok = false;
			string err = "";
			var fileType = DetermineFileType(filePath);

			// A JPEG is checked with GDAL the same way as a tif and becomes a single layer that is
			// visible by default.
			if (fileType == FileType.TIFF || fileType == FileType.JPEG) // Image file type is tif
			{
				(ok, err) = CanImportTiff(filePath);
				if (ok)
				{
					var layer = new UserOverlayLayer
					{
						FileType = fileType,
						IsVisible = true,
						Name = Path.GetFileName(filePath),
						FilePath = filePath
					};
					layer.PropertyChanged += OnLayerSettingChanged;
					layers.Add(layer);
				}
			} else if (fileType == FileType.MMPK)
			{
				// Only the first map in the package is used.
				var package = await MobileMapPackage.OpenAsync(filePath);
				await package.LoadAsync();

				var map = package.Maps.FirstOrDefault();
				if (map != null)
				{
					await map.LoadAsync();
					var maxExtent = map.MaxExtent;

					// Some maps don't have the max extent set, in which case we have to calculate it manually,
					// by traversing through all the layers
					if (maxExtent == null && map.AllLayers.Any())
					{
						foreach (Esri.ArcGISRuntime.Mapping.Layer layer in map.AllLayers)
						{
							await layer.LoadAsync();
							if (maxExtent == null && (layer.FullExtent is not null))
							{
								maxExtent = layer.FullExtent;
							}
							else if (maxExtent is not null && layer.FullExtent is not null)
							{
								maxExtent = GeometryEngine.Union(maxExtent, layer.FullExtent).Extent;
							}
						}
					}

					if (map.Basemap != null)
					{
						// Each base layer becomes its own UserOverlayLayer plus a map clone and a
						// scene clone, whose ids carry that layer's prefix.
						foreach (Esri.ArcGISRuntime.Mapping.Layer temp in map.Basemap.BaseLayers)
						{
							var layer = new UserOverlayLayer
							{
								FileType = fileType,
								FilePath = filePath,
								Name = temp.Name
							};

							layer.PropertyChanged += OnLayerSettingChanged;
							layers.Add(layer);

							var mapLayer_clone = temp.Clone();
							var sceneLayer_clone = temp.Clone();

							mapLayer_clone.Id = layer.MakeLayerId(mapLayer_clone.Id);
							sceneLayer_clone.Id = layer.MakeLayerId(sceneLayer_clone.Id);

							var entry = new Layers(mapLayer_clone, sceneLayer_clone);
							_toBasemapLayers.Add(layer, entry);
						}
					}

					foreach (Esri.ArcGISRuntime.Mapping.Layer temp in (map.OperationalLayers))
					{
						var layer = new UserOverlayLayer
						{
							FileType = fileType,
							FilePath = filePath,
							Name = temp.Name
						};

						layer.PropertyChanged += OnLayerSettingChanged;
						layers.Add(layer);

						var mapLayer_clone = temp.Clone();
						var sceneLayer_clone = temp.Clone();

						mapLayer_clone.Id = layer.MakeLayerId(mapLayer_clone.Id);
						sceneLayer_clone.Id = layer.MakeLayerId(sceneLayer_clone.Id);

						var entry = new Layers(mapLayer_clone, sceneLayer_clone);
						_toOperationalLayers.Add(layer, entry);
					}

					// Assigning by key replaces any earlier entry for the same path.
					_fileToMap[filePath] = new MapInfo(map, maxExtent);
					ok = true;
				}
			}

			if (ok)
			{
				
				var file = new UserOverlayFile(filePath, layers) 
				{ FileType = fileType };

				// Add new file to user files
				UserFiles.Add(file);

				return (file, "");
			}
			else
			{
				// Deleting here removes the file that was passed in, which for imports and folder
				// scans is the copy in the workspace folder.
				try { File.Delete(filePath); } catch (System.Exception ex) { }
			}
			return (null, err);
		}

		// Event for when the noDataValue or IsVisible changes on a layer
		private async void OnLayerSettingChanged(object sender, PropertyChangedEventArgs e)
		{
			var layer = sender as UserOverlayLayer;
			if (layer == null)
			{
				return;
			}

			if (e.PropertyName == nameof(layer.IsVisible))
			{
				if (_toRasterLayers.ContainsKey(layer))
				{
					var stuffs = _toRasterLayers[layer];
					stuffs.MapLayer.IsVisible = layer.IsVisible;
					stuffs.SceneLayer.IsVisible = layer.IsVisible;
				}
				else if (_toBasemapLayers.ContainsKey(layer))
				{
					var stuffs = _toBasemapLayers[layer];
					stuffs.MapLayer.IsVisible = layer.IsVisible;
					stuffs.SceneLayer.IsVisible = layer.IsVisible;
				}
				else if (_toOperationalLayers.ContainsKey(layer))
				{
					var stuffs = _toOperationalLayers[layer];
					stuffs.MapLayer.IsVisible = layer.IsVisible;
					stuffs.SceneLayer.IsVisible = layer.IsVisible;
				}
				else
				{
					await ApplyFileToMapAndScene(layer);
				}
			}
			else if (e.PropertyName == nameof(layer.NoDataValue))
			{
				await ApplyFileToMapAndScene(layer);
			}
		}

		/// <summary>
		/// Checks the raster pairs first, then the basemap clones, then the operational clones. It
		/// returns null for a layer with no entry, for example a hidden raster.
		/// </summary>
		internal Envelope GetSceneExtent(UserOverlayLayer layer)
		{
			if (_toRasterLayers.ContainsKey(layer))
			{
				return _toRasterLayers[layer].SceneLayer?.FullExtent;
			}
			else if (_toBasemapLayers.ContainsKey(layer))
			{
				var thing = _toBasemapLayers[layer];
				return thing.SceneLayer.FullExtent;
			}
			else if (_toOperationalLayers.ContainsKey(layer))
			{
				return _toOperationalLayers[layer].SceneLayer.FullExtent;
			}

			return null;
		}

		/// <summary>
		/// Uses the same lookup order as GetSceneExtent but returns the extent of the 2D map layer.
		/// </summary>
		internal Envelope GetMapExtent(UserOverlayLayer layer)
		{
			if (_toRasterLayers.ContainsKey(layer))
			{
				return _toRasterLayers[layer].MapLayer?.FullExtent;
			}
			else if (_toBasemapLayers.ContainsKey(layer))
			{
				var thing = _toBasemapLayers[layer];
				return thing.MapLayer.FullExtent;
			}
			else if (_toOperationalLayers.ContainsKey(layer))
			{
				return _toOperationalLayers[layer].MapLayer.FullExtent;
			}

			return null;
		}
	}
}
