/*
 * Drives the offline map export from the UI. It estimates the size of a tile export, runs the
 * export through ExportMapManager, reports progress to bound properties and the taskbar, and
 * handles cancellation. DownloadExportMap moves the finished package into the workspace under
 * ExportedMapName and, for imagery with labels, also exports a separate labels package. After a
 * success the user is asked whether to apply the map, and OfflineMapQuestionAnswered then
 * registers it with the basemap manager, applying it only on Yes. The running job is kept in a
 * field so CancelExportMap can cancel it.
 */
using Esri.ArcGISRuntime.ArcGISServices;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Tasks.Offline;
using GenericViews.Dialogs;
using log4net;
using Prism.Commands;
using BRAVEBEX.Definitions.Localization;
using BRAVEBEX.Maps.Basemaps;
using BRAVEBEX.Maps.MapCreation.Definitions;
using BRAVEBEX.Maps.MapCreation.Manager;
using BRAVEBEX.Definitions.Attributes;
using BRAVEBEX.Definitions.Elevation;
using BRAVEBEX.Maps.Extensions;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shell;
using GenericViews.GenericMessageBox;
using GenericViews.GenericMVVM;

namespace BRAVEBEX.Maps.MapCreation.ViewModels
{
	internal class ExportMapVM : ValidatableBindableBase<ExportMapVM>
	{
		public long EstimatedBytes
		{
			get { return _estimatedBytes; }
			set { if (_estimatedBytes != value) { _estimatedBytes = value; OnPropertyChanged("EstimatedBytes"); } }
		}

		public double DownloadProgressPercentage
		{
			get { return _downloadProgressPercentage; }
			set
			{ 
				if (_downloadProgressPercentage != value)
				{
					_downloadProgressPercentage = value;
					// Taskbar progress uses the 0 to 1 range, so 45 percent becomes 0.45.
					TaskbarProgress = _downloadProgressPercentage / 100;
					OnPropertyChanged("DownloadProgressPercentage");
				}
			}
		}

		public string DownloadProgressInfo 
		{ 
			get => _downloadProgressInfo; 
			set { if (_downloadProgressInfo == null || !_downloadProgressInfo.Equals(value)) { _downloadProgressInfo = value; OnPropertyChanged("DownloadProgressInfo"); } }
		}


		public bool IsRunning
		{
			get => _isRunning; 
			set { SetProperty(ref _isRunning, value); }
		}

		
		public double TaskbarProgress
		{
			get { return _taskbarProgress; }
			set
			{
				if (_taskbarProgress != value)
				{
					_taskbarProgress = value;
					OnPropertyChanged("TaskbarProgress");
				}
			}
		}
		public TaskbarItemProgressState TaskbarProgressStatus
		{
			get => _taskbarProgressStatus; 
			set { if (_taskbarProgressStatus != value) { _taskbarProgressStatus = value; OnPropertyChanged("TaskbarProgressStatus"); } }
		}

		/// <summary>
		/// The forbidden text _Labels is the suffix that DownloadExportMap gives the labels
		/// package.
		/// </summary>
		[FieldRequired]
		[ValidFileNameChars()]
		[ForbiddenText("_Labels")]
		public string ExportedMapName { get => _exportedMapName; set => SetProperty(ref _exportedMapName, value); }
		/// <summary>
		/// Recomputed on each read from ExportedMapName, so it follows later edits to the name.
		/// </summary>
		public string ExportedMapPath => ExportMapManager.GetMapFullPath(ExportedMapName);

		public Window ParentWindow { get; set; }

		private static readonly ILog logger = LogManager.GetLogger(typeof(ExportMapVM));

		private long _estimatedBytes;
		private double _downloadProgressPercentage;
		private string _downloadProgressInfo = "";
		private bool _isRunning;
		private double _taskbarProgress;
		private TaskbarItemProgressState _taskbarProgressStatus;
		private string _exportedMapName;
		/// <summary>
		/// Export task and parameters from the latest size estimate.
		/// </summary>
		private ExportTileCacheParameters _genOptions;
		private ExportTileCacheTask _exportTilesTask;
		/// <summary>
		/// Holds the job that is currently running. It is replaced by the labels job when that one
		/// starts, so CancelExportMap targets whichever job is active.
		/// </summary>
		private ExportTileCacheJob _exportTileCacheJob;
		private IElevationManager _elevationManager;
		private readonly BasemapManager _basemapManager;
		private readonly IMessageBoxService _messageBoxService;

		public ExportMapManager ExportMapManager;


		public ExportMapVM(Window mapCreatorWindow, IElevationManager elevationManager, BasemapManager basemapManager, IMessageBoxService messageBoxService) : base(true)
		{
			ParentWindow = mapCreatorWindow;
			_elevationManager = elevationManager;
			_basemapManager = basemapManager;
			_messageBoxService = messageBoxService;
			ExportMapManager = new ExportMapManager(_elevationManager);
		}

		/// <summary>
		/// Runs the main export, moves the package to ExportedMapPath, optionally exports labels,
		/// and then either prompts the user or resets progress. All exceptions are caught here, so
		/// callers only see the outcome through notifications and bound properties.
		/// </summary>
		public async Task DownloadExportMap(ExportModel expoModel, Geometry areaOfInterest, LevelOfDetail lodMin, LevelOfDetail lodMax)
		{
			// Set only after every step succeeds; the finally block uses it to choose between the
			// success prompt and resetting progress.
			bool downloaded = false;
			try
			{
				TaskbarProgressStatus = TaskbarItemProgressState.Normal;
				IsRunning = true;

				string webMercatorURI = GetOfflineMapUri(expoModel.ShownExportMap);
				// For the main map, elevation tiles for the area are fetched before the job is
				// returned.
				_exportTileCacheJob = await ExportMapManager.StartDownloadingOfflineMap(webMercatorURI, areaOfInterest, lodMin, lodMax, true);
				_exportTileCacheJob.ProgressChanged += Job_ProgressChanged;

				// Awaiting the result runs the job to completion; cancellation or failure surfaces
				// as an exception handled below.
				TileCache tileCache = await _exportTileCacheJob.GetResultAsync();
				ExportMapManager.MoveDownloadFile(tileCache.Path, ExportedMapPath);

				// Only the imagery-with-labels basemap gets a second package, and its labels come
				// from a separate reference layer service.
				if (expoModel.ShownExportMap.Name == Language.BasemapManager_WorldImageryWithLabels)
				{
					//Descargar la capa de los labels
					string sourceLabels = "https://services.arcgisonline.com/ArcGIS/rest/services/Reference/World_Boundaries_and_Places/MapServer";
					// Elevation tiles are skipped here because the first export already fetched
					// them for the same area.
					_exportTileCacheJob = await ExportMapManager.StartDownloadingOfflineMap(sourceLabels, areaOfInterest, lodMin, lodMax, false);
					_exportTileCacheJob.ProgressChanged += Job_ProgressChanged;

					TileCache tileCacheLabels = await _exportTileCacheJob.GetResultAsync();
					// For ...\Maps\Alps.tpk the labels go to ...\Maps\Alps_Labels.tpk in the same
					// folder.
					string exportedLabelsPath = Path.Combine(Path.GetDirectoryName(ExportedMapPath), $"{Path.GetFileNameWithoutExtension(ExportedMapPath)}_Labels.tpk");
					ExportMapManager.MoveDownloadFile(tileCacheLabels.Path, exportedLabelsPath);
					// Only the labels package is registered here; the main package is added after
					// the user answers the prompt.
					_basemapManager.AddOfflineMap(exportedLabelsPath);
				}

				DownloadProgressPercentage = 100;
				DownloadProgressInfo = "";
				downloaded = true;
			}
			catch (Exception e)
			{
				logger.Error("Error Downloading MissingRemote map: " + e.Message);
				// Errors while showing the message are swallowed, so the method still reaches the
				// IsRunning reset.
				try
				{
					TaskbarProgressStatus = TaskbarItemProgressState.Error;
					// Cancellation is recognized by the exact text of the exception message and
					// gets a plain notice instead of an error.
					if (e.Message == "User canceled: Job canceled.")
					{
						_messageBoxService.Notify(QSMessageBoxType.Ok, string.Format(Language.MapExport_DownloadCanceled), ParentWindow, false);
					}
					else
					{
						_messageBoxService.Notify(QSMessageBoxType.Error, string.Format(Language.ExportMapVM_CreationOfflineMapError, e.Message), ParentWindow, false);
					}
				}
				catch
				{
					//no action
				}
			}
			finally
			{
                // On success the user is asked whether to apply the new map; the answer arrives in
                // OfflineMapQuestionAnswered.
                if (downloaded)
                {
                    TaskbarProgressStatus = TaskbarItemProgressState.None;
                    string message = string.Format(Language.ExportMapVM_OfflineMapFolderInfo, ExportedMapName, ExportMapManager.GetMapFolder());
					message += "\n" + Language.ExportMapVM_ApplyOfflineMapInfo;
                    _messageBoxService.Notify(QSMessageBoxType.YesNo, message, Language.Generic_Yes, "", Language.Generic_No, OfflineMapQuestionAnswered, ParentWindow, false);
                }
                else
                {
                    // On any failure, cancellation included, progress returns to 0 and the taskbar
                    // stays in its error state.
                    DownloadProgressPercentage = 0;
                    DownloadProgressInfo = string.Format("0" + "%");
                    TaskbarProgressStatus = TaskbarItemProgressState.Error;
                }
            }

			// Reached after either outcome because the catch block swallows every exception.
			IsRunning = false;
		}

		/// <summary>
		/// Maps the basemap's display name to the service to export from. Names not listed fall
		/// back to the world imagery service, as do several listed ones.
		/// </summary>
		private string GetOfflineMapUri(BasemapDescriptor basemapDescriptor)
		{
			if (basemapDescriptor.Name == Language.BasemapManager_WorldImagery) return "https://ibasemaps-api.arcgis.com/arcgis/rest/services/World_Imagery/MapServer";
			if (basemapDescriptor.Name == Language.BasemapManager_WorldImageryWithLabels) return "https://ibasemaps-api.arcgis.com/arcgis/rest/services/World_Imagery/MapServer";
			if (basemapDescriptor.Name == Language.BasemapManager_WorldStreets) return "https://tiledbasemaps.arcgis.com/arcgis/rest/services/World_Street_Map/MapServer";
			if (basemapDescriptor.Name == Language.BasemapManager_TerrainWithLabels) return "https://ibasemaps-api.arcgis.com/arcgis/rest/services/World_Imagery/MapServer";
			if (basemapDescriptor.Name == Language.BasemapManager_Topographic) return "https://tiledbasemaps.arcgis.com/arcgis/rest/services/World_Topo_Map/MapServer";
			if (basemapDescriptor.Name == Language.BasemapManager_OpenStreetMap) return "https://ibasemaps-api.arcgis.com/arcgis/rest/services/World_Imagery/MapServer";

			return "https://ibasemaps-api.arcgis.com/arcgis/rest/services/World_Imagery/MapServer";
		}


		private void Job_ProgressChanged(object sender, EventArgs e)
		{
			ExportTileCacheJob job = sender as ExportTileCacheJob;

			// Progress is shown only while the job is in the Started state; Progress is a
			// percentage, so 37 shows as "37%".
			if (job.Status == Esri.ArcGISRuntime.Tasks.JobStatus.Started)
			{
				DownloadProgressPercentage = job.Progress;
				DownloadProgressInfo = string.Format(job.Progress + "%");
			}
		}

		/// <summary>
		/// With no job started yet, only IsRunning is reset. Otherwise the result awaited in
		/// DownloadExportMap ends with an exception that its catch block handles.
		/// </summary>
		public async Task CancelExportMap()
		{
			if (_exportTileCacheJob != null)
				await _exportTileCacheJob.CancelAsync();
			IsRunning = false;
		}




		/// <summary>
		/// No adds the package without switching to it, Yes adds it and applies it, and any other
		/// result does nothing.
		/// </summary>
		private async void OfflineMapQuestionAnswered(QSMessageBoxResult result)
		{
			switch (result)
			{				

				case QSMessageBoxResult.No:
					try
					{
						_basemapManager.AddOfflineMap(ExportedMapPath);
						CancelExportMap();
					}
					catch (Exception e)
					{
						logger.Error("Error adding offline map: " + e.Message);
						_messageBoxService.Notify(QSMessageBoxType.Error, string.Format(Language.ExportMapVM_CreationOfflineMapError, e.Message), ParentWindow, false);
					}
					
					break;

				case QSMessageBoxResult.Yes:
					await _basemapManager.AddAndApplyOfflineMap(ExportedMapPath);
					break;
			}
		}

		/// <summary>
		/// Estimates the export from the basemap's own Source rather than from the URI chosen by
		/// GetOfflineMapUri, then shows the tile count in a message box. Failures are only logged.
		/// </summary>
		public async void EstimateOfflineMapData(ExportModel expoModel, Geometry areaOfInterest, LevelOfDetail lODMin, LevelOfDetail lODMax)
		{
			try
			{
                _exportTilesTask = await ExportTileCacheTask.CreateAsync(new Uri(expoModel.ShownExportMap.Source));
                _genOptions = await _exportTilesTask.CreateDefaultExportTileCacheParametersAsync(areaOfInterest, lODMin.Scale, lODMax.Scale);
                EstimateTileCacheSizeJob estimateJob = _exportTilesTask.EstimateTileCacheSize(_genOptions);
                // Failure details are reported through Job_JobChanged as the status changes.
                estimateJob.StatusChanged += Job_JobChanged;
                EstimateTileCacheSizeResult estimate = await estimateJob.GetResultAsync();

                if (estimate != null)
                {
                    // Stored in bytes for binding.
                    EstimatedBytes = estimate.FileSize;
                    if (estimate.FileSize < 1024)
                        _ = estimate.FileSize;
                    else if (estimate.FileSize > 1024 && estimate.FileSize < 1048576)
                        _ = (int)estimate.FileSize / 1024;
                    else if (estimate.FileSize >= 1048576 && estimate.FileSize < 1073741824)
                        _ = (int)estimate.FileSize / 1048576;
                    else
                        _ = (int)estimate.FileSize / 1073741824;

                    _messageBoxService.Notify(QSMessageBoxType.Ok, string.Format(Language.ExportMapVM_TilesCount, (int)estimate.TileCount), null, false);
                }

            }
            catch (Exception e)
            {
                logger.Error("Error estimating MissingRemote map data: " + e.Message);
            }
		}

        /// <summary>
        /// On failure, shows each job message that contains that error code; other failure messages
        /// are not shown to the user.
        /// </summary>
        private void Job_JobChanged(object sender, Esri.ArcGISRuntime.Tasks.JobStatus e)
        {
            EstimateTileCacheSizeJob job = sender as EstimateTileCacheSizeJob;

            if (e == Esri.ArcGISRuntime.Tasks.JobStatus.Failed)
            {
                foreach (var message in job.Messages)
                {
                    if (message.Message.Contains("ERROR 001564"))
                    {
	                    _messageBoxService.Notify(QSMessageBoxType.Error, string.Format(Language.ExportMapVM_CreatingOfflineMapError, message.Message), null, false);
                    }
                }
            }
        }
    }
}
