/*
 * Builds the whole maps module in its constructor. Every service and view model is created once,
 * and the same event aggregator, EsriModels, EsriViews, message box and elevation manager go to
 * all that need them, so they act on one map and scene and receive each other's events. The order
 * of construction follows the dependencies: elevation comes before the scene view model, the mode
 * selector before the viewpoint and pan services, and the window before the map tools and the KML
 * import, which take the window or its tabs. Loading is left to Init, which the caller awaits
 * after the window shows, and SaveLastMapPosition stores the current view for the next start.
 */
using System.IO.Abstractions;
using BRAVEBEX.Common.UI.Position;
using BRAVEBEX.Definitions.Accounts;
using BRAVEBEX.Definitions.Analytics;
using BRAVEBEX.Definitions.Dialog;
using BRAVEBEX.Definitions.Elevation;
using BRAVEBEX.Definitions.Files;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Definitions.Infrastructure;
using BRAVEBEX.Definitions.Options;
using BRAVEBEX.Definitions.SystemOfUnits;
using BRAVEBEX.Definitions.Web;
using BRAVEBEX.Definitions.Workspace;
using BRAVEBEX.Icons;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.Abstractions.Graphics;
using BRAVEBEX.Maps.Abstractions.Viewing;
using BRAVEBEX.Maps.Basemaps;
using BRAVEBEX.Maps.DataModels.Elevation;
using BRAVEBEX.Maps.Elevation;
using BRAVEBEX.Maps.Elevation.DataProviders.ALOS;
using BRAVEBEX.Maps.Elevation.DataProviders.GDAL;
using BRAVEBEX.Maps.Elevation.DataProviders.SRTM;
using BRAVEBEX.Maps.Elevation.TileDownloadDialog;
using BRAVEBEX.Maps.ESRI;
using BRAVEBEX.Maps.Infrastructure;
using BRAVEBEX.Maps.KML;
using BRAVEBEX.Maps.Manager;
using BRAVEBEX.Maps.MapManagement.Services;
using BRAVEBEX.Maps.MapManagement.ViewModels;
using BRAVEBEX.Maps.Properties;
using BRAVEBEX.Maps.VectorFeatureNS;
using GenericViews.Dialogs;
using GenericViews.Tools;
using Prism.Events;

namespace BRAVEBEX.App
{
    /// <summary>
    /// The maps module composed by hand: one event aggregator, one map and scene (EsriModels/EsriViews)
    /// shared by every service and view model, and the window that shows them.
    /// </summary>
    internal class MapsModule
    {
        /// <summary>
        /// Kept in fields because Init and SaveLastMapPosition use them after the constructor ends.
        /// </summary>
        private readonly BasemapManager _basemapManager;
        private readonly ElevationManager _elevationManager;
        private readonly UserOverlaysManager _userOverlaysManager;
        private readonly IViewpointService _viewpointService;
        private readonly MapsUserSettings _mapsUserSettings;

        public MainWindow Window { get; }

        // Services other modules use (graphics, GeoJSON overlays, KML import, screenshots).
        public IGraphicsService GraphicsService { get; }
        public IGeoJsonOverlayManager GeoJsonOverlayManager { get; }
        public ImportKMLManager ImportKmlManager { get; }
        public IMapScreenshotService ScreenshotService { get; }

        public MapsModule(bool useSrtm)
        {
            var eventAggregator = new EventAggregator();
            var messageBox = new MessageBoxService();
            var dialogs = new DialogService();
            var osAccess = new OperatingSystemAccessService();
            var fileSystem = new FileSystem();
            var filePath = new FilePath();
            var httpClient = new QSHttpClient();
            var proStatus = new ProStatusProvider();
            var mapsWorkspace = new MapsWorkspace();
            _mapsUserSettings = new MapsUserSettings();

            var models = new EsriModels();
            // The views are built on the same models the managers below change.
            var views = new EsriViews(models);

            // Elevation: tiles (ALOS or SRTM), user GeoTIFFs through GDAL
            var elevationSettings = new ElevationSettings
            {
                DefaultDemDirectory = QSDirectory.GetWorkspace(@"\Elevation\Tiles"),
                CustomDemDirectory = QSDirectory.GetWorkspace(@"\Elevation\Custom")
            };
            // The dem choice only swaps this provider; the chosen one goes to the elevation
            // manager and is also captured by the DEM tiles button below. The two constructors
            // take their arguments in different orders.
            ITiledElevationDataProvider tileProvider = useSrtm
                ? new SRTMDataProvider(elevationSettings, new SRTMChecksumValidator(), messageBox, httpClient, eventAggregator)
                : new AlosDataProvider(elevationSettings, new AlosTileVerifier(), eventAggregator, messageBox, httpClient, fileSystem);
            // This same GDAL provider instance also goes to UserOverlaysManager below.
            var gdalProvider = new GDALDataProvider(new GDALOptions(), fileSystem);
            _elevationManager = new ElevationManager(elevationSettings, tileProvider, gdalProvider, eventAggregator,
                _mapsUserSettings, fileSystem, osAccess, filePath, new InternetAvailabilityService(), new ElevationTileProviderVM());

            var mapSceneVM = new MapSceneVM(views, messageBox, _elevationManager, mapsWorkspace, eventAggregator);
            // The mode selector wraps the scene view model and is shared by the elevation scene
            // layers, the viewpoint service, panning, export and the map tools.
            var mapModeSelector = new MapModeSelector(mapSceneVM);
            var elevationSceneLayerManager = new ElevationSceneLayerManager(_elevationManager, eventAggregator, models, proStatus, mapModeSelector);

            // Map services
            _basemapManager = new BasemapManager(models, views, messageBox, new BasemapsProvider(fileSystem, mapsWorkspace));
            GraphicsService = new GraphicsService(new GraphicsOverlayManager(views));
            _viewpointService = new ViewpointService(mapModeSelector, views, _elevationManager);
            _userOverlaysManager = new UserOverlaysManager(models, gdalProvider, messageBox, osAccess, filePath);
            var vectorDatasetManager = new VectorDatasetManager(models, eventAggregator);
            GeoJsonOverlayManager = new GeoJsonOverlayManager(views);
            ScreenshotService = new MapScreenshotService(views, mapSceneVM);
            var mapEventsDispatcher = new MapEventsDispatcher(views);

            // View models
            Window = new MainWindow();
            var positionFormatVM = new PositionFormatVM();
            var positionConverter = new PositionConverter();
            // One preview instance goes both into the tabs view model and into MapExportVM.
            var previewMapVM = new PreviewMapVM();
            var mapActionTabsVM = new MapActionTabsVM(
                previewMapVM,
                new MapSelectionVM(_basemapManager, dialogs),
                new PanToVM(new InputSystemTypeVM(), views, positionFormatVM, mapModeSelector, positionConverter,
                    ImageResourceAccess.Instance, new PanToService(_viewpointService)),
                new MapSettingsVM(views, models, eventAggregator),
                new VectorDatasetVM(vectorDatasetManager, dialogs, _viewpointService, eventAggregator),
                new MapExportVM(views, models, previewMapVM, _basemapManager, _elevationManager, mapModeSelector, messageBox,
                    new LogAnalyticsCollector()),
                new MapUserOverlayVM(views, _userOverlaysManager, osAccess, messageBox, fileSystem, dialogs),
                new MapUserElevationVM(views, _elevationManager, elevationSceneLayerManager, messageBox, dialogs),
                proStatus,
                eventAggregator);
            var mapToolsVM = new MapToolsVM(Window, views, mapModeSelector, _elevationManager, positionFormatVM,
                mapEventsDispatcher, positionConverter, eventAggregator); // creates the ScaleBarVM
            var mapAccessVM = new MapAccessVM(mapSceneVM, eventAggregator);

            // One toggle over the tabs view backs both the layer navigator and the tools accessor
            // of the KML import.
            var tabsTool = new ToggleTool(Window.MapActionTabs);
            ImportKmlManager = new ImportKMLManager(GraphicsService, new KMLEditorFeatureStatus(), eventAggregator,
                new OperationLayerNavigator(tabsTool), new ToolsAccessor(tabsTool), messageBox, dialogs);

            // Bound only after every view model exists.
            Window.SetViewModels(mapAccessVM, mapActionTabsVM, mapToolsVM);
            Window.AddButton("DEM tiles", () =>
            {
                // Each click opens a new menu window, which Owner keeps above the main window. Its
                // view model gets the same tile provider the elevation manager uses.
                var elevationMenu = new ElevationMenuWindow { Owner = Window };
                elevationMenu.DataContext = new ElevationMenuVM(elevationMenu.MyMapView, tileProvider, eventAggregator, messageBox);
                elevationMenu.Show();
            });
            // ImportKmlFile is passed as the click action and runs on each click.
            Window.AddButton("Import KML", ImportKmlManager.ImportKmlFile);
        }

        /// <summary>Loads elevation data, the basemaps (last used one and position) and the user's overlays.</summary>
        public async Task Init()
        {
            // Each step is awaited in turn, so a failure skips the rest and reaches the caller.
            // The available basemaps are found before the last used one is looked up by its saved
            // name.
            await _elevationManager.Init();
            _basemapManager.FindAvailableBasemaps();
            await _basemapManager.InitializeLastUsedMap(MapsSettings.Default.LastBasemapName);
            await _userOverlaysManager.Init();
        }

        public void SaveLastMapPosition()
        {
            // The center viewpoint is stored in encoded form in the user settings, then Save is
            // called.
            _mapsUserSettings.EncodedLastMapPosition = _viewpointService.GetCurrentEncodedCenterViewPoint();
            _mapsUserSettings.Save();
        }
    }
}
