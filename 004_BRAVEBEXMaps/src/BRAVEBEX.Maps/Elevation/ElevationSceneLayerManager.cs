/*
 * Keeps the 3D scene's elevation surface and the half-transparent footprint overlays of user
 * elevation rasters in step with events from the event aggregator. Added, removed and activation
 * events keep a list of raster file entries up to date, and activation requests are passed on to
 * the elevation manager. UpdateSceneElevation first rebuilds the overlay layers and then rebuilds
 * the elevation sources from active user files plus downloaded tiles. A tile that finishes
 * downloading while the view is in 2D mode only sets a flag, and the rebuild waits until the mode
 * switches to 3D.
 */
using System.Collections.ObjectModel;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Rasters;
using log4net;
using Prism.Events;
using BRAVEBEX.Definitions.Accounts;
using BRAVEBEX.Definitions.Elevation;
using BRAVEBEX.Definitions.Events;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.Abstractions.Viewing;
using BRAVEBEX.Maps.ESRI;

namespace BRAVEBEX.Maps.Elevation
{
    internal class ElevationSceneLayerManager : QSINotifyPropertyChanged
    {
        private readonly IMapModeSelector _mapMode;
        private readonly IElevationManager _elevationManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly EsriModels _esriModels;
        private readonly IProStatusProvider _proStatusProvider;

        /// <summary>
        /// Only the event handlers below change this list. UserFiles wraps it read-only, so
        /// bindings see every change but outside code cannot edit it.
        /// </summary>
        private readonly ObservableCollection<IElevationRasterFile> _userTifFiles = new();
        private readonly ReadOnlyObservableCollection<IElevationRasterFile> _userTifFilesRo;
        public ReadOnlyObservableCollection<IElevationRasterFile> UserFiles => _userTifFilesRo;

        /// <summary>
        /// Set when a tile finishes downloading while the 2D map is shown. It is cleared only after
        /// the deferred reload has run on the next switch to 3D.
        /// </summary>
        private bool _requiredSceneLayerReload;

        /// <summary>
        /// Every footprint overlay gets this Id, so ReloadBoundsVisualizingLayers can remove all
        /// earlier overlays by prefix before it adds them again.
        /// </summary>
        private string _layerIdentifier = "elevationBoundsVisualizingLayer";

        public ElevationSceneLayerManager(
            IElevationManager elevationManager, IEventAggregator eventAggregator, EsriModels esriModels,
            IProStatusProvider proStatusProvider, IMapModeSelector mapMode)
        {
            _mapMode = mapMode;
            _mapMode.MapModeChanged += OnMapSceneViewChanged;
            _elevationManager = elevationManager;
            _eventAggregator = eventAggregator;
            _esriModels = esriModels;
            _proStatusProvider = proStatusProvider;
            _userTifFilesRo = new ReadOnlyObservableCollection<IElevationRasterFile>(_userTifFiles);

            // The true argument makes Prism hold the lambda strongly. A weakly held closure could
            // be collected and would then stop receiving Pro status changes.
            eventAggregator.GetEvent<ProStatusChangedEvent>()?.Subscribe(async (_) => { await UpdateSceneElevation(); },
                true);
            eventAggregator.GetEvent<ElevationDataChanged>()?.Subscribe(OnElevationDataChanged);
            eventAggregator.GetEvent<TileDownloadStatusChangedEvent>()
                ?.Subscribe(OnTileDownloadStatusChanged);
            eventAggregator.GetEvent<CustomElevationFileAdded>()?.Subscribe(OnCustomElevationFileAdded);
            eventAggregator.GetEvent<CustomElevationFileRemoved>()?.Subscribe(OnCustomElevationFileRemoved);
            eventAggregator.GetEvent<CustomElevationFileActiveChanged>()
                .Subscribe(OnCustomElevationFileActiveChanged);
            eventAggregator.GetEvent<CustomElevationFileActiveChangeRequested>()
                ?.Subscribe(OnCustomElevationFileChangeRequested);
        }

        /// <summary>
        /// Acts only when switching into 3D after a download was deferred. The flag is reset after
        /// the reload completes, not before.
        /// </summary>
        private async void OnMapSceneViewChanged(bool is2D)
        {
            if (!is2D && _requiredSceneLayerReload)
            {
                await ReloadSceneElevation();
                _requiredSceneLayerReload = false;
            }
        }

        /// <summary>
        /// Runs a full overlay and elevation refresh, then raises a change for UserFiles so bound
        /// views re-read the list.
        /// </summary>
        private async void OnElevationDataChanged()
        {
            await UpdateSceneElevation();
            OnPropertyChanged(nameof(UserFiles));
        }

        /// <summary>
        /// The local list is not touched here. An entry's IsActive changes only when a
        /// CustomElevationFileActiveChanged event arrives.
        /// </summary>
        private void OnCustomElevationFileChangeRequested((string tileFilePath, bool active) tuple)
        {
            _elevationManager.SetCustomElevationFileActive(tuple.tileFilePath, tuple.active);
        }

        /// <summary>
        /// Updates the first entry whose path matches. A path that is not in the list is ignored.
        /// </summary>
        private void OnCustomElevationFileActiveChanged((string tileFilePath, bool active) tuple)
        {
            for (int i = 0; i < _userTifFiles.Count; i++)
            {
                if (_userTifFiles[i].FilePath == tuple.tileFilePath)
                {
                    _userTifFiles[i].IsActive = tuple.active;
                    break;
                }
            }
        }

        /// <summary>
        /// Removes only the first matching entry. Its overlay layers stay in the model until the
        /// next ReloadBoundsVisualizingLayers clears them by Id.
        /// </summary>
        private void OnCustomElevationFileRemoved(string filePath)
        {
            for (int i = 0; i < _userTifFiles.Count; i++)
            {
                if (_userTifFiles[i].FilePath == filePath)
                {
                    _userTifFiles.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Builds two separate RasterLayer instances over the same file, because one is later added
        /// as the map layer and one as the scene layer. Each is set to half opacity so the base map
        /// shows through. Adding a file does not refresh overlays or elevation by itself.
        /// </summary>
        private void OnCustomElevationFileAdded(string tifFilePath)
        {
            var boundsVisualization = new RasterLayer(new Raster(tifFilePath));
            var boundsVisualization1 = new RasterLayer(new Raster(tifFilePath));
            boundsVisualization.Opacity = 0.5;
            boundsVisualization1.Opacity = 0.5;
            var rasterFile = new ElevationSceneRasterFile(tifFilePath, boundsVisualization, boundsVisualization1, _eventAggregator);
            _userTifFiles.Add(rasterFile);
        }
        

        /// <summary>
        /// Overlays are rebuilt first, then elevation sources.
        /// </summary>
        public async Task UpdateSceneElevation()
        {
            await ReloadBoundsVisualizingLayers();
            await ReloadSceneElevation();
        }

        /// <summary>
        /// Removes every layer whose Id starts with the identifier, then adds one map and scene
        /// pair per ElevationSceneRasterFile entry, visible according to IsVisualized. All layers
        /// load concurrently. Cancelled loads are swallowed, but other load exceptions reach the
        /// caller.
        /// </summary>
        private async Task ReloadBoundsVisualizingLayers()
        {
            if (_esriModels is null)
                return;
            _esriModels.RemoveAllOperationalLayersIdStartingWith(_layerIdentifier);
            var activeRasterLayers = _userTifFiles.OfType<ElevationSceneRasterFile>();
            List<Task> tasks = new();
            foreach (var elevationSceneRasterFile in activeRasterLayers)
            {
                RasterLayer mapLayer = elevationSceneRasterFile.BoundsVisualizingMapLayer;
                mapLayer.Id = _layerIdentifier;
                mapLayer.IsVisible = elevationSceneRasterFile.IsVisualized;
                RasterLayer sceneLayer = elevationSceneRasterFile.BoundsVisualizingSceneLayer;
                sceneLayer.Id = _layerIdentifier;
                sceneLayer.IsVisible = elevationSceneRasterFile.IsVisualized;
                _esriModels.AddOperationalLayer(mapLayer, sceneLayer);
                tasks.Add(mapLayer.LoadAsync());
                tasks.Add(sceneLayer.LoadAsync());
            }

            try
            {
                await Task.WhenAll(tasks);
            }
            catch (TaskCanceledException)
            {
            }
        }

        /// <summary>
        /// Builds up to two sources and leaves each one null when it has no files. For example, no
        /// active user files and three downloaded tiles give only a tile source, with
        /// customTifSource null. Any exception is only logged, so callers never see a failure.
        /// </summary>
        public async Task ReloadSceneElevation()
        {
            try
            {
                List<string> customTifFiles = new();
                foreach (IElevationRasterFile userFile in _userTifFiles)
                {
                    if (userFile.IsActive)
                    {
                        customTifFiles.Add(userFile.FilePath);
                    }
                }
                RasterElevationSource? customTifSource = null;
                if (customTifFiles.Count > 0)
                {
                    customTifSource = new RasterElevationSource(customTifFiles);
                }
                var rasterTiles = _elevationManager.GetDownloadedTileFiles();
                RasterElevationSource? tileSource = null;
                if (rasterTiles.Any())
                {
                    tileSource = new RasterElevationSource(rasterTiles);
                }

                // The current Pro status is read on every rebuild, which is why the
                // ProStatusChangedEvent subscription triggers UpdateSceneElevation.
                await _esriModels.AddElevationSources(_proStatusProvider.IsProEnabled, tileSource, customTifSource);
            }
            catch (Exception e)
            {
                log.Error("Error loading files - " + e.Message);
            }
        }

        /// <summary>
        /// A finished download reloads the elevation at once in 3D, or sets the deferred flag in
        /// 2D. Only Unavailable and Error are logged, and any other status is ignored.
        /// </summary>
        private async void OnTileDownloadStatusChanged((string TileName, TileDownloadStatus DownloadStatus, float DownloadProgress) tuple)
        {
            switch (tuple.DownloadStatus)
            {
                case TileDownloadStatus.Downloaded:
                    if (!_mapMode.Is2DMode)
                        await ReloadSceneElevation();
                    else
                        _requiredSceneLayerReload = true;
                    break;
                case TileDownloadStatus.Unavailable:
                case TileDownloadStatus.Error:
                    log.Info($"Elevation tile file could not be downloaded or is otherwise unusable ({tuple.TileName})");
                    break;
            }
        }

        /// <summary>
        /// Log entries are filed under the ElevationManager type name, not this class.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(typeof(ElevationManager));
    }
}
