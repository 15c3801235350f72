/*
 * Answers elevation queries for a coordinate and manages the user's own elevation raster files
 * kept in a configured folder. Each query tries the first active user raster that contains the
 * point. When that gives no usable value, it falls back to a base tile plus its north, east and
 * northeast neighbours from the tiled provider, downloading missing tiles when allowed and letting
 * the provider interpolate. User files are always rebuilt as a whole by
 * UpdateUserElevationFileList, which import also calls. Background neighbour downloads are shared
 * through a pending list, so a later query awaits the same task instead of starting a second
 * download.
 */
using System;
using System.IO.Abstractions;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BRAVEBEX.Definitions.Elevation;
using Prism.Events;
using System.Collections.Generic;
using log4net;
using BRAVEBEX.DeveloperTools.Performance.EventMonitoring.Definitions;
using BRAVEBEX.Definitions.Maps;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Definitions.Infrastructure;
using BRAVEBEX.Maps.Elevation.DataProviders.SRTM;
using BRAVEBEX.Maps.Elevation.DataProviders.GDAL;
using BRAVEBEX.Definitions.Localization;
using BRAVEBEX.Definitions.Events;
using BRAVEBEX.Definitions.Files;
using System.Threading;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Maps.Elevation.Definitions;
using OSGeo.GDAL;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.DeveloperTools.Performance.EventMonitoring.Manager;
using BRAVEBEX.Definitions.FeatureSwitcher;
using BRAVEBEX.Maps.DataModels.Elevation;

namespace BRAVEBEX.Maps.Elevation
{
    /// <summary>
    /// Keeps the user raster collection, the pending download list and a single warning flag as
    /// shared state for all queries and file operations.
    /// </summary>
    internal sealed class ElevationManager :
        QSINotifyPropertyChanged,
        IElevationManager
    {
        protected static readonly ILog log = LogManager.GetLogger(typeof(ElevationManager));


        /// <summary>
        /// Stored and raised through SetProperty, but not read by the elevation lookup itself.
        /// </summary>
        private bool _use2DPlanning;
        readonly IFileSystem _fileSystem;
        readonly ElevationTileProviderVM _elevationTileProviderVM;
        readonly IInternetAvailabilityService _internetAvailabilityService;

        public string LastError { get; private set; } = "";

        public bool Use2DPlanning { get => _use2DPlanning; set => SetProperty(ref _use2DPlanning, value); }
        public bool Using2DPlanning() => Use2DPlanning;

        readonly IEventAggregator _eventAggregator;
        readonly IMapsUserSettings _mapsUserSettings;

        readonly IOperatingSystemAccessService _osAccessService;
        readonly FilePath _filePath;

        /// <summary>
        /// Every item this class adds is an ElevationRasterFile, which the casts in the reload,
        /// activation and query loops rely on.
        /// </summary>
        private ObservableCollection<IElevationRasterFile> _userTifFiles = new ObservableCollection<IElevationRasterFile>();
        readonly ITiledElevationDataProvider _tiledElevationDataProvider;
        readonly IGDALDataProvider _gdalDataProvider;

        /// <summary>
        /// Shared by every status warning here (custom DEM, SRTM corrupted, SRTM error,
        /// inconsistency), so only the first of them is ever published; it is reset only in the
        /// constructor.
        /// </summary>
        bool _elevationWarningDisplayed;

        /// <summary>
        /// Holds tile downloads started without being awaited, keyed by tile; an entry leaves the
        /// list only when CheckIfPending later finds and awaits it.
        /// </summary>
        readonly List<(TileId, Task<bool>)> _pendingTileDownloads = new List<(TileId, Task<bool>)>();

        readonly ReadOnlyObservableCollection<IElevationRasterFile> _userTifFilesRo;

        public ReadOnlyObservableCollection<IElevationRasterFile> UserFiles => _userTifFilesRo;

        internal IReadOnlyList<(TileId, Task<bool>)> PendingTileDownloads => _pendingTileDownloads;

        /// <summary>
        /// Folder scanned for *.tif files on reload and used as the copy target for imports.
        /// </summary>
        string _customElevationFolder = "";
        /// <summary>
        /// Publishing ElevationDataChanged on every pro status change lets listeners re-query
        /// elevation; the GetEvent null checks make a missing event a no-op.
        /// </summary>
        public ElevationManager(ElevationSettings settings,
            ITiledElevationDataProvider tiledElevationDataProvider,
            IGDALDataProvider gdalProvider,
            IEventAggregator eventAggregator,
            IMapsUserSettings mapsUserSettings,
            IFileSystem fileSystem,
            IOperatingSystemAccessService osAccessService,
            FilePath filePath,
            IInternetAvailabilityService internetAvailabilityService,
            ElevationTileProviderVM elevationTileProviderVM)
        {
            this._customElevationFolder = settings.CustomDemDirectory;
            this._fileSystem = fileSystem;
            this._elevationTileProviderVM = elevationTileProviderVM;
            this._internetAvailabilityService = internetAvailabilityService;
            _eventAggregator = eventAggregator;
            _tiledElevationDataProvider = tiledElevationDataProvider;
            _gdalDataProvider = gdalProvider;
            _mapsUserSettings = mapsUserSettings;
            _osAccessService = osAccessService;
            _filePath = filePath;
            _userTifFilesRo = new ReadOnlyObservableCollection<IElevationRasterFile>(_userTifFiles);
            // Subscribes here so that a pro status change republishes ElevationDataChanged.
            eventAggregator.GetEvent<ProStatusChangedEvent>()?.Subscribe(OnProStatusChanged);
            _elevationWarningDisplayed = false;
        }

        void OnProStatusChanged(ProStatusChangedEventArgs args)
        {
            _eventAggregator.GetEvent<ElevationDataChanged>()?.Publish();
        }

        /// <summary>
        /// Reloads user files before restoring the saved active file, because activation searches
        /// the freshly built collection. ElevationDataChanged is published last, so listeners see
        /// the restored state; load errors stay in LastError. The method has no awaits and
        /// completes synchronously.
        /// </summary>
        public async Task Init()
        {
            // The returned list is discarded here; the call runs only for its effect on the tile
            // provider.
            _tiledElevationDataProvider.GetDownloadedFiles();
            LastError = UpdateUserElevationFileList();
            ActivatePreviousUserDEM(_mapsUserSettings.CustomElevationFile);
            _eventAggregator.GetEvent<ElevationDataChanged>()?.Publish();
            EventMonitoringManager.RecordEntry(new EventEntry("StartUp", "ElevationManager"), "LoadElevation", false);
        }

        #region User elevation files

        /// <summary>
        /// Empties the collection from the end, publishing a removal per file and disposing its
        /// dataset, band and coordinate transformation, then loads every *.tif in the folder.
        /// Returns one error line per file GDAL could not open, or an empty string when all loaded.
        /// </summary>
        public string UpdateUserElevationFileList()
        {
            string errorsOnLoading = "";
            while (_userTifFiles.Any())
            {
                _eventAggregator.GetEvent<CustomElevationFileRemoved>()?.Publish(_userTifFiles.Last().FilePath);
                GDALFileContext removedContext = ((ElevationRasterFile)_userTifFiles.Last()).GDALContext;
                // The item leaves the collection before its GDAL objects are disposed.
                _userTifFiles.RemoveAt(_userTifFiles.Count - 1);
                removedContext.Dataset.Dispose();
                removedContext.Band.Dispose();
                removedContext.CoordinateTransformation.Dispose();
            }
            try
            {
                foreach (IFileInfo file in _fileSystem.DirectoryInfo
                    .New(_customElevationFolder).GetFiles("*.tif"))
                {
                    GDALFileContext gdalFileContext = (GDALFileContext)_gdalDataProvider.CreateDataset(file.FullName, true, true);
                    // A null dataset is the failure signal from CreateDataset.
                    if (gdalFileContext.Dataset != null)
                    {
                        ElevationRasterFile elevationRasterFile = new ElevationRasterFile(file.FullName, gdalFileContext);
                        _userTifFiles.Add(elevationRasterFile);
                        _eventAggregator.GetEvent<CustomElevationFileAdded>()?.Publish(file.FullName);
                    }
                    else
                    {
                        try
                        {
                            // Files GDAL cannot open are removed from the folder; a failed delete
                            // is ignored and the error is still reported.
                            _fileSystem.File.Delete(file.FullName);
                        }
                        catch (Exception)
                        {
                        }
                        // For a file that fails, appends a line built from the localized prefix,
                        // the full path and GDAL's last error, ending in a newline.
                        errorsOnLoading += Language.FailedToLoad_Colon + " " + file.FullName + ". " + gdalFileContext.GetLastError() + "\n";
                    }
                }
            }
            catch (System.IO.IOException ex)
            {
                log.Error(ex.Message);
            }
            catch (ArgumentException)
            {
            }
            return errorsOnLoading;
        }

        #region Delete and restore
        /// <summary>
        /// Does nothing for items of another type or items not in the collection. Listeners are
        /// notified before the GDAL handles are disposed and the file is moved.
        /// </summary>
        public async Task MoveFileToRecycleBin(IElevationRasterFile file1)
        {
            if (file1 is not ElevationRasterFile file)
            {
                return;
            }
            if (_userTifFiles.Contains(file))
            {
                if (_userTifFiles.Remove(file))
                {
                    _eventAggregator.GetEvent<CustomElevationFileRemoved>()?.Publish(file.FilePath);
                    _eventAggregator.GetEvent<ElevationDataChanged>()?.Publish();
                    OnPropertyChanged(nameof(UserFiles));

                    file.GDALContext.Dataset.Dispose();
                    file.GDALContext.Band.Dispose();
                    file.GDALContext.CoordinateTransformation.Dispose();


                    string path = file.FilePath;
                    // A forced collection, a finalizer wait and a one-second pause run before the
                    // OS move, so handles released by finalizers are gone when the move is
                    // attempted.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    await Task.Delay(1000);

                    _osAccessService.MoveToRecycleBin(path);
                }
            }
        }

        #endregion

        #endregion

        #region ElevationVisualizing

        /// <summary>
        /// First sets the flag on every file whose path matches. It then persists the selection:
        /// each active file writes its path to settings, so with several active files the last one
        /// in list order wins. An inactive file whose path equals the saved value clears it.
        /// Settings are saved on each such write.
        /// </summary>
        public void SetCustomElevationFileActive(string filePath, bool isActive)
        {
            foreach (ElevationRasterFile elevationFile in _userTifFiles)
            {
                if (elevationFile.FilePath == filePath)
                {
                    elevationFile.IsActive = isActive;
                }
            }
            foreach (ElevationRasterFile elevationFile in _userTifFiles)
            {
                if (elevationFile.IsActive)
                {
                    _mapsUserSettings.CustomElevationFile = elevationFile.FilePath;
                    _mapsUserSettings.Save();
                }
                else if (_mapsUserSettings.CustomElevationFile == elevationFile.FilePath)
                {
                    _mapsUserSettings.CustomElevationFile = "";
                    _mapsUserSettings.Save();
                }
            }
            _eventAggregator.GetEvent<ElevationDataChanged>()?.Publish();
            OnPropertyChanged(nameof(UserFiles));
        }
        #endregion ElevationVisualizing

        #region Importing Elevation file
        /// <summary>
        /// Matches by file name only, so a saved path from another folder still activates a
        /// same-named file here. Only the first match is activated, and settings are not written.
        /// </summary>
        void ActivatePreviousUserDEM(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            string fileName = System.IO.Path.GetFileName(filePath);
            foreach (IElevationRasterFile elevationFile in _userTifFiles)
            {
                if (_fileSystem.Path.GetFileName(elevationFile.FilePath) == fileName)
                {
                    elevationFile.IsActive = true;
                    _eventAggregator.GetEvent<CustomElevationFileActiveChanged>()
                        .Publish((elevationFile.FilePath, true));
                    return;
                }
            }
        }

        /// <summary>
        /// If CheckIfFileExists reports a clash and no new name is requested, returns false with
        /// the reported name and copies nothing. Otherwise it copies over any existing target and
        /// reloads all user files. The return pairs true with the reload's error text, which can
        /// cover other files too.
        /// </summary>
        public (bool, string) ImportElevationFile(string filePath, bool newFilenameIfExists = false)
        {
            if (_filePath.CheckIfFileExists(filePath, _customElevationFolder, out string fileName) && !newFilenameIfExists)
            {
                return (false, fileName);
            }
            string destFilePath = _customElevationFolder + "\\" + fileName;
            _fileSystem.File.Copy(filePath, destFilePath, true);
            string errors = UpdateUserElevationFileList();
            // An exact string comparison, so the imported file is found only when the built path
            // equals the FullName reported by the folder scan; a file that failed to load was
            // deleted by the reload and stays unactivated.
            IElevationRasterFile file = _userTifFiles
                .Where(x => x.FilePath == destFilePath)
                .FirstOrDefault();
            if (file is not null)
            {
                file.IsActive = true;
                _eventAggregator.GetEvent<CustomElevationFileActiveChanged>()
                    .Publish((file.FilePath, true));
            }

            _eventAggregator.GetEvent<ElevationDataChanged>()?.Publish();
            return (true, errors);
        }

        #endregion

        #region GetElevation

        public Task<(double resultElevationMsl, ElevationSourceType resultElevationSource)> QueryElevation(GeoPosition pos, 
            bool preventDownloads = false, CancellationToken cancelToken = default)
        {
            return QueryElevation(pos.Latitude, pos.Longitude, preventDownloads, cancelToken);
        }

        /// <summary>
        /// Linear search returning the first matching index, or -1 when the tile has no pending
        /// download.
        /// </summary>
        private int GetIndexOfTileWithinPendingDownloads(TileId tileId)
        {
            int index = -1;
            for (int i = 0; i < _pendingTileDownloads.Count; i++)
            {
                if (_pendingTileDownloads[i].Item1 == tileId)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Returns false when nothing is pending, so callers fall back to checking for a local
        /// file. Awaiting a pending entry yields its download result. The entry is then looked up
        /// again, because the list may change during the await, and removed if still present.
        /// </summary>
        private async Task<bool> CheckIfPending(TileId tileId)
        {
            //Now check if tasks are still pending/ in progress.
            bool hasTile = false;
            int indexPending = GetIndexOfTileWithinPendingDownloads(tileId);
            //If id is in pending download list then check the status of that task.
            if (indexPending >= 0)
            {
                //Will wait until the pending download finishes in other thread.
                hasTile = await _pendingTileDownloads[indexPending].Item2;
                //Once download finishes it will remove itself from the pending list but we need to make sure.
                indexPending = GetIndexOfTileWithinPendingDownloads(tileId);
                if (indexPending >= 0)
                {
                    _pendingTileDownloads.RemoveAt(indexPending);
                }
            }
            return hasTile;
        }

        /// <summary>
        /// A cancelled token yields false without starting anything. A required tile is awaited,
        /// reusing a pending task when one exists. A tile that is not required starts downloading
        /// in the background, unless one is already pending, and yields false without waiting.
        /// </summary>
        private async Task<bool> ScheduleDownload(TileId tileId, bool isRequired, CancellationToken token )
        {
            //Check if downloading was cancelled.
            bool hasTile = false;
            if (token.IsCancellationRequested)
            {
                return hasTile;
            }
            //If file within target tile id is not downloaded, try downloading it and wait for it.
            if (isRequired)
            {
                int indexPending = GetIndexOfTileWithinPendingDownloads(tileId);
                if (indexPending >= 0)
                {
                    hasTile = await CheckIfPending(tileId);
                }
                //Otherwise just download it.
                else
                {
                    hasTile = await _tiledElevationDataProvider.DownloadTile(tileId, token);
                }
            }
            //Otherwise add the Task to the pending download

            else
            {
                //Check List of pending downloads for potential duplicates.
                if (GetIndexOfTileWithinPendingDownloads(tileId) < 0)
                {
                    _pendingTileDownloads.Add((tileId, _tiledElevationDataProvider.DownloadTile(tileId, token)));
                }
            }
            return hasTile;
        }

        /// <summary>
        /// The base tile is always required and awaited; each valid neighbour counts towards the
        /// result only when its requires flag is set. For example, with requiresN true and a failed
        /// north download the result is false, while with requiresE false the east tile downloads
        /// in the background and does not affect the result.
        /// </summary>
        private async Task<bool> DownloadTiles(TileId tileId, TileId tileIdN, TileId tileIdE, TileId tileIdNE, bool requiresN, bool requiresE, bool requiresNE, CancellationToken token)
        {
            //Always check if the base needed Tile is downloaded and if not - wait for the response.
            bool hasTile = await ScheduleDownload(tileId, true, token);
            if (tileIdN != TileId.Invalid)
            {
                bool hasTileN = await ScheduleDownload(tileIdN, requiresN, token);
                hasTile = requiresN ? hasTile & hasTileN : hasTile;
            }
            if (tileIdE != TileId.Invalid)
            {
                bool hasTileE = await ScheduleDownload(tileIdE, requiresE, token);
                hasTile = requiresE ? hasTile & hasTileE : hasTile;
            }
            if (tileIdNE != TileId.Invalid)
            {
                bool hasTileNE = await ScheduleDownload(tileIdNE, requiresNE, token);
                hasTile = requiresNE ? hasTile & hasTileNE : hasTile;
            }
            return hasTile;
        }

        /// <summary>
        /// A pending download that ends in false still falls through to the local file check.
        /// </summary>
        private async Task<bool> CheckIfDownloaded(TileId tileId)
        {
            //First check if its download is pending and if not - check if it already exists.
            bool isDownloaded = await CheckIfPending(tileId);
            if (!isDownloaded)
            {
                isDownloaded = _tiledElevationDataProvider.HasLocalFile(tileId);
            }
            return isDownloaded;
        }

        /// <summary>
        /// A valid neighbour is considered only when the provider says the coordinate needs
        /// interpolation with it. Its requires flag is then set whether or not it is downloaded,
        /// and the all-downloaded result is the AND of the base tile and each considered neighbour.
        /// </summary>
        private async Task<(bool areAllDownloaded, bool requiresN, bool requiresE, bool requiresNE)> 
            CheckForRequiredTilesAndIfFilesExistLocally(double lat, double lon, TileId tileId, TileId tileIdN, TileId tileIdE, TileId tileIdNE)
        {
            bool requiresN = false; bool requiresE = false; bool requiresNE = false;
            bool areAllDownloaded = await CheckIfDownloaded(tileId);

            if (tileIdN != TileId.Invalid && _tiledElevationDataProvider.RequiresInterpolationWithNTile(lat, lon))
            {
                areAllDownloaded &= await CheckIfDownloaded(tileIdN);
                requiresN = true;
            }
            if (tileIdE != TileId.Invalid && _tiledElevationDataProvider.RequiresInterpolationWithETile(lat, lon))
            {
                areAllDownloaded &= await CheckIfDownloaded(tileIdE);
                requiresE = true;
            }
            if (tileIdNE != TileId.Invalid 
                && _tiledElevationDataProvider.RequiresInterpolationWithNETile(lat, lon))
            {
                areAllDownloaded &= await CheckIfDownloaded(tileIdNE);
                requiresNE = true;
            }
           
            return (areAllDownloaded, requiresN, requiresE, requiresNE);
        }

        /// <summary>
        /// Returns (0, Invalid) for coordinates that fail validation or are exactly (0, 0). The
        /// result is clamped to at least -450 on every path.
        /// </summary>
        public async Task<(double resultElevationMsl, ElevationSourceType resultElevationSource)> QueryElevation(double lat, double lon, 
            bool preventDownloads = false, CancellationToken cancelToken = default)
        {
            double resultElevationMsl = 0;
            ElevationSourceType resultElevationSource = ElevationSourceType.Invalid;
            if (lat == 0 && lon == 0 || !GeoMaths.AreCoordinatesValid(lat, lon))
            {
                return (resultElevationMsl, resultElevationSource);
            }
            bool calcElevation = true;
            //Check for DEM tif file first
            foreach (IElevationRasterFile userFile in _userTifFiles)
            {
                if (userFile.IsActive)
                {
                    // The first active file that contains the point decides the first step, and
                    // the loop breaks there. A second value of true from GetElevationGDAL means no
                    // usable value, so the tiled path runs and a one-time transparent-data warning
                    // is published.
                    if (userFile is ElevationRasterFile elevationFile
                        && _gdalDataProvider.ContainsPoint(elevationFile.GDALContext, lat, lon))
                    {
                        double elevation = 0d;
                        (elevation, calcElevation) = _gdalDataProvider.GetElevationGDAL(elevationFile.GDALContext, lat, lon);
                        if (!calcElevation)
                        {
                            resultElevationMsl = elevation;
                            resultElevationSource = ElevationSourceType.CustomDEMFile;
                        }
                        else
                        {
                            if (!_elevationWarningDisplayed)
                            {
                                _elevationWarningDisplayed = true;
                                _eventAggregator.GetEvent<ElevationStatusEvent>()
                                    ?.Publish(ElevationStatusType.CustomDemTransparentData);
                                log.Info("Displayed transparent custom elevation data warning");
                            }
                        }
                        break;
                    }
                }
            }
            if (calcElevation)
            {
                //Check for SRTM tiff file
                TileId tileId = TileId.FromCoordinates(lat, lon);
                (TileId tileIdN, TileId tileIdE, TileId tileIdNE) = tileId.GetNeighboringTiles();

                //If neighboring tiles do not exist, set them to invalid. These tiles are used to eliminate interpolation glitches.
                if (!_tiledElevationDataProvider.IsTileIdInDataset(tileId))
                {
                    tileId = TileId.Invalid;
                }
                if (!_tiledElevationDataProvider.IsTileIdInDataset(tileIdN))
                {
                    tileIdN = TileId.Invalid;
                }
                if (!_tiledElevationDataProvider.IsTileIdInDataset(tileIdE))
                {
                    tileIdE = TileId.Invalid;
                }
                if (!_tiledElevationDataProvider.IsTileIdInDataset(tileIdNE))
                {
                    tileIdNE = TileId.Invalid;
                }
                if (tileId != TileId.Invalid)
                {
                    //Check if tiles are already downloaded or already have pending tasks to download them.
                    (bool areAllDownloaded, bool requiresN, bool requiresE, bool requiresNE) = await QSDispatcher.MainDispatcher.Invoke(() => CheckForRequiredTilesAndIfFilesExistLocally(lat, lon, tileId, tileIdN, tileIdE, tileIdNE));
                    
                    //Check if its allowed to download new tiles.
                    bool isTileDownloadAllowed = !preventDownloads 
                        && (Feature<DisallowDemTileDownloadsFeature>.Is().Enabled
                        ? _elevationTileProviderVM.IsTileDownloadAllowed
                        : true);                      
                    // No download is attempted without internet access; existing local tiles are
                    // still used below.
                    bool canDownload = _internetAvailabilityService.IsAvailable && isTileDownloadAllowed;
                 
                    //If all tiles are not downloaded then start a task to download the tiles.
                    if (!areAllDownloaded && canDownload)
                    {
                        // Already on the main dispatcher thread, the download runs directly.
                        // Otherwise the check is repeated inside the marshalled call, because
                        // another query may have fetched or scheduled the tiles in the meantime.
                        // Downloading then happens only if they are still missing.
                        if(Thread.CurrentThread == QSDispatcher.MainDispatcher.Thread)
                        {
                            areAllDownloaded = await DownloadTiles(tileId, tileIdN, tileIdE, tileIdNE, requiresN, requiresE, requiresNE, cancelToken);
                        }
                        else
                        {
                            await QSDispatcher.MainDispatcher.Invoke(async ()=> 
                            {
                                //Check if tiles are already downloaded or already have pending tasks to download them.
                                (bool allDownloaded, bool needsN, bool needsE, bool needsNE) = 
                                    await CheckForRequiredTilesAndIfFilesExistLocally(lat, lon, tileId, tileIdN, tileIdE, tileIdNE);
                                areAllDownloaded = allDownloaded;
                                if (!allDownloaded)
                                { 
                                    areAllDownloaded = await DownloadTiles(tileId, tileIdN, tileIdE, tileIdNE, needsN, needsE, needsNE, cancelToken);
                                }
                            });
                        }
                    }

                    // Elevation is fetched only when every required tile is present. The neighbour
                    // flags from the first check are passed even when the marshalled branch
                    // recomputed its own.
                    if (areAllDownloaded)
                    {
                        //Next update the elevation, regardless if updated as result can still return invalid elevation.
                        (ElevationTileFileStatus result, double interpolatedElevation) = 
                            await _tiledElevationDataProvider.FetchElevationAsync(tileId, 
                            tileIdN, tileIdE, tileIdNE, requiresN, requiresE, requiresNE, lat, lon);
                        // Only AVAILABLE sets a value; CORRUPTED and ERROR publish their warning
                        // only if no warning of any kind was shown yet.
                        if (result == ElevationTileFileStatus.AVAILABLE)
                        {
                            resultElevationMsl = interpolatedElevation;
                            resultElevationSource = ElevationSourceType.SrtmFile;
                            calcElevation = false;
                        }
                        else if (result == ElevationTileFileStatus.CORRUPTED && !_elevationWarningDisplayed)
                        {
                            _elevationWarningDisplayed = true;
                            _eventAggregator.GetEvent<ElevationStatusEvent>()
                                ?.Publish(ElevationStatusType.SrtmFileCorrupted);
                            log.Info("Displayed SRTM elevation data is corrupted warning");
                        }
                        else if (result == ElevationTileFileStatus.ERROR && !_elevationWarningDisplayed)
                        {
                            _elevationWarningDisplayed = true;
                            _eventAggregator.GetEvent<ElevationStatusEvent>()
                                ?.Publish(ElevationStatusType.SrtmFileError);
                            log.Info("Displayed SRTM elevation data is error warning");
                        }
                    }

                    //If downloads are prevented and elevation is still invalid. (No tiles or no connection). Display a warning.
                    if (!ElevationConstants.IsElevationValid(resultElevationMsl) && !_elevationWarningDisplayed)
                    {
                        _eventAggregator.GetEvent<ElevationStatusEvent>()
                            ?.Publish(ElevationStatusType.ElevationDateInconsistentWarning);
                        log.Info("Displayed elevation inconsistency warning");
                        _elevationWarningDisplayed = true;
                    }
                }
            }
            // Example: a raw -500 from either a user raster or a tile is returned as -450.
            if (resultElevationMsl < -450.0)
            {
                resultElevationMsl = -450.0;
            }
            return (resultElevationMsl, resultElevationSource);
        }
        #endregion GetElevation

        /// <summary>
        /// A null or empty extent does nothing. The provider receives longitude min, longitude max,
        /// latitude max and latitude min in that order. Out-of-range extents are logged as info and
        /// any other exception is logged as an error, so this method never throws. It does not
        /// touch the pending download list.
        /// </summary>
        public async Task DownloadTilesIfNotYetDownloaded(GeoExtent geoExtent)
        {
            if (geoExtent is not null && !geoExtent.IsEmpty)
            {
                try
                {
                    TileId[] tileIds = _tiledElevationDataProvider.DetermineRequiredTileFiles(
                        geoExtent.LonMin, geoExtent.LonMax, geoExtent.LatMax, geoExtent.LatMin);

                    await _tiledElevationDataProvider.DownloadTilesIfNotYetDownloadedAsync(tileIds);
                }
                catch (OutsideSRTMRangeException)
                {
                    log.Info("SRTM elevation data does not cover all flight elements.");
                }
                catch (Exception ex)
                {
                    log.Error("Error checking elevation files - " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Combines the provider's local directory with the file name derived from the coordinate,
        /// without checking that the file exists.
        /// </summary>
        public string GetLocalHGTFile(double lat, double lon)
        {
            string fileName = _tiledElevationDataProvider.CoordinatesToFileName(lat, lon);
            fileName = _fileSystem.Path.Combine(_tiledElevationDataProvider.GetLocalDirectory(), fileName);
            return fileName;
        }

        public IReadOnlyCollection<string> GetDownloadedTileFiles()
        {
            return _tiledElevationDataProvider.GetDownloadedFiles();
        }
    }
}
