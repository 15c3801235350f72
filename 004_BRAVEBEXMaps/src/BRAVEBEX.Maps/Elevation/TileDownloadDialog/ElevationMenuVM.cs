/*
 * Backs the tile download window. It shows provider details, tracks the name of the one-degree
 * tile under the mouse, and connects a TileRenderer on the map view to the data provider. The
 * renderer raises download requests, which go to the provider, and download status events are
 * passed back to the renderer. DisposeTileRenderer must run when the window closes, to detach
 * those handlers and dispose the renderer.
 */
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.UI.Controls;
using GenericViews.Dialogs;
using Prism.Events;
using Prism.Mvvm;
using BRAVEBEX.Definitions.Elevation;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.Definitions;
using System.Windows.Input;

namespace BRAVEBEX.Maps.Elevation.TileDownloadDialog;

internal class ElevationMenuVM : BindableBase
{
    private readonly ITiledElevationDataProvider _tiledElevationDataProvider;
    private readonly TileRenderer _tileRenderer;
    private readonly IEventAggregator _eventAggregator;
    private readonly MapView _mapView;
    private readonly IMessageBoxService _messageBoxService;

    /// <summary>
    /// Starts with an empty delegate, so it can be invoked without a null check.
    /// </summary>
    public event Action ViewClosed = () => { };

    public string TileProviderName { get; }
    public string TileProviderDescription { get; }
    public string TileProviderUrl { get; }
    private string _currentTileName;
    public string CurrentTileName
    {
        get => _currentTileName;
        private set => SetProperty(ref _currentTileName, value);
    }

    public ElevationMenuVM(MapView mapView, ITiledElevationDataProvider tileDataProvider,
        IEventAggregator eventAggregator, IMessageBoxService messageBoxService)
    {
        _eventAggregator = eventAggregator;
        _mapView = mapView;
        _messageBoxService = messageBoxService;
        _tiledElevationDataProvider = tileDataProvider;
        TileProviderName = tileDataProvider.Name;
        TileProviderDescription = tileDataProvider.Description;
        TileProviderUrl = tileDataProvider.Url;
        _tileRenderer = new TileRenderer(mapView, _tiledElevationDataProvider, _messageBoxService);
        _tileRenderer.TileDownloadRequested += DownloadTile;
        eventAggregator
            .GetEvent<TileDownloadStatusChangedEvent>()
            .Subscribe(OnTileDownloadStatusChanged);
        mapView.PreviewMouseMove += OnPreviewMouseMove;
    }

    private void OnTileDownloadStatusChanged((string TileName, TileDownloadStatus DownloadStatus, float DownloadProgress) t)
    {
        _tileRenderer.OnTileDownloaded(t.TileName, t.DownloadStatus);
    }

    /// <summary>
    /// ScreenToLocation returns null off the map surface, and the shown tile name then stays
    /// unchanged. Otherwise the point is projected to WGS84 and named. For example, latitude 47.6
    /// and longitude -122.3 give N47W123.
    /// </summary>
    private void OnPreviewMouseMove(object sender, MouseEventArgs e)
    {
        var position = e.GetPosition(_mapView);
        var mapPoint = _mapView.ScreenToLocation(position);
        if (mapPoint is not null)
        {
            var wgs84MapPoint = (MapPoint)GeometryEngine.Project(mapPoint, QSSpatialReferences.Wgs84);
            var latitude = wgs84MapPoint.Y;
            var longitude = wgs84MapPoint.X;
            var tileId = TileId.FromCoordinates(latitude, longitude);
            CurrentTileName = tileId.ToTileName();
        }
    }

    /// <summary>
    /// Turns the renderer's tile name back into an id and requests a one-element batch, so a tile
    /// that is already downloaded is not fetched again.
    /// </summary>
    private async void DownloadTile(string tileName)
    {
        var tileId = TileId.FromTileName(tileName);
        await _tiledElevationDataProvider.DownloadTilesIfNotYetDownloadedAsync([tileId]);
    }

    /// <summary>
    /// ViewClosed is raised first, then the renderer and aggregator handlers are detached before
    /// the renderer is disposed.
    /// </summary>
    public void DisposeTileRenderer()
    {
        ViewClosed();
        _tileRenderer.TileDownloadRequested -= DownloadTile;
        _eventAggregator.GetEvent<TileDownloadStatusChangedEvent>().Unsubscribe(OnTileDownloadStatusChanged);
        _tileRenderer.Dispose();
    }
}
