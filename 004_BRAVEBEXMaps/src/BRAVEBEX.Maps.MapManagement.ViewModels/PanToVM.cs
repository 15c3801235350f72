/*
 * Drives the pan-to panel. It can pan to an address, to coordinates, or to the UAV or mission
 * position. An address is looked up with an online geocoder, which takes its first suggestion and
 * then geocodes that suggestion's label. Coordinates are read from the WGS84 parameters of
 * PositionVM. Both searches clear and reuse the same graphics overlay, which draws a location pin,
 * and both pan either the 2D map view or the 3D scene view depending on IMapModeSelector. The UAV
 * and mission buttons delegate entirely to IPanToService.
 */
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Definitions.Input;
using BRAVEBEX.Definitions.SystemOfUnits;
using BRAVEBEX.Maps.Manager;
using BRAVEBEX.Maps.ESRI;
using log4net;
using System;
using System.Windows;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.Tasks.Geocoding;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using BRAVEBEX.Maps.Abstractions.Viewing;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.Definitions;
using BRAVEBEX.Icons;
using BRAVEBEX.Common.UI.Position;
using System.Linq;
using System.Threading.Tasks;

namespace BRAVEBEX.Maps.MapManagement.ViewModels
{
    internal class PanToVM : QSINotifyPropertyChanged
    {
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(PanToVM));

        private readonly IImageResourceAccessor _imageResourceAccessor;
        private readonly IMapModeSelector _mapModeSelector;
        private readonly MapView _mapView;
        private readonly SceneView _sceneView;
        private readonly IPanToService _panToService;

        #region Fields

#nullable disable
        public InputSystemTypeVM InputSystemTypeVM { get; }

        /// <summary>
        /// The address typed by the user. OnSearchAddressCommand reads it when a search runs.
        /// </summary>
        string _address = "";

        /// <summary>
        /// Created again on every address search and stored here. The previous instance is
        /// replaced.
        /// </summary>
        Esri.ArcGISRuntime.Tasks.Geocoding.LocatorTask _geocoder;

        public bool preventClosing;

        /// <summary>
        /// These strings are only raised as properties. The coordinate search reads PositionVM
        /// instead.
        /// </summary>
        string _longitude = "";
        string _latitude = "";
        bool _panToAddress = true;
        Visibility _searchAddressAnimation = Visibility.Hidden;
        Visibility _searchCoordinateAnimation = Visibility.Hidden;

        /// <summary>
        /// Geocoding service endpoint that LocatorTask.CreateAsync connects to on each address
        /// search.
        /// </summary>
        Uri _serviceUri = new(@"https://geocode.arcgis.com/arcgis/rest/services/World/GeocodeServer");

        Prism.Commands.DelegateCommand _searchAddressCommand;
        Prism.Commands.DelegateCommand _searchCoordinateCommand;

        Prism.Commands.DelegateCommand _panToUavCommand;
        Prism.Commands.DelegateCommand _panToMissionCommand;

        public string address
        {
            get => _address;
            set
            {
                // Change notification is raised only when the value actually differs. A null
                // backing field is always treated as a change.
                if (_address == null || !_address.Equals(value))
                {
                    _address = value;
                    OnPropertyChanged(nameof(address));
                }
            }
        }

        public string longitude
        {
            get => _longitude;
            set
            {
                if (_longitude == null || !_longitude.Equals(value))
                {
                    _longitude = value;
                    OnPropertyChanged(nameof(longitude));
                }
            }
        }

        public string latitude
        {
            get => _latitude;
            set
            {
                if (_latitude == null || !_latitude.Equals(value))
                {
                    _latitude = value;
                    OnPropertyChanged(nameof(latitude));
                }
            }
        }

        public bool PanToAddress
        {
            get => _panToAddress;
            set
            {
                if (_panToAddress != value)
                {
                    _panToAddress = value;
                    OnPropertyChanged(nameof(PanToAddress));
                }
            }
        }

        public Visibility SearchAddressAnimation
        {
            get => _searchAddressAnimation;
            set => SetProperty(ref _searchAddressAnimation, value);
        }

        public Visibility SearchCoordinateAnimation
        {
            get => _searchCoordinateAnimation;
            set => SetProperty(ref _searchCoordinateAnimation, value);
        }

        public Prism.Commands.DelegateCommand SearchAddressCommand
        {
            get
            {
                return _searchAddressCommand ?? (_searchAddressCommand = new Prism.Commands.DelegateCommand(OnSearchAddressCommand));
            }
        }

        public Prism.Commands.DelegateCommand SearchCoordinateCommand
        {
            get
            {
                return _searchCoordinateCommand ?? (_searchCoordinateCommand = new Prism.Commands.DelegateCommand(OnSearchCoordinateCommand));
            }
        }

        public Prism.Commands.DelegateCommand PanToUavCommand
        {
            get
            {
                return _panToUavCommand ?? (_panToUavCommand = new Prism.Commands.DelegateCommand(OnPanToUavCommand));
            }
        }

        public Prism.Commands.DelegateCommand PanToMissionCommand
        {
            get
            {
                return _panToMissionCommand ?? (_panToMissionCommand = new Prism.Commands.DelegateCommand(OnPanToMissionCommand));
            }
        }


        /// <summary>
        /// Shared by both searches. At most one pin is shown, because each search clears the
        /// graphics first.
        /// </summary>
        GraphicsOverlay _addressOverlay = new();

        private bool _showPanToUAVAndMission = true;
        public bool ShowPanToUAVAndMission
        {
            get => _showPanToUAVAndMission;
            set => SetProperty(ref _showPanToUAVAndMission, value);
        }

        #endregion


        public PositionVM PositionVM { get; private set; }
        /// <summary>
        /// Wires the overlay and its renderer before PositionVM is created, so the pin symbol is
        /// ready before any search can run.
        /// </summary>
        public PanToVM
            (
            InputSystemTypeVM inputSystemTypeVM,
            EsriViews mainMapContext,
            PositionFormatVM positionFormatVM,
            IMapModeSelector mapModeSelector,
            IPositionConverter positionConverter,
            IImageResourceAccessor imageResourceAccessor,
            IPanToService panToService
            )
        {
            _imageResourceAccessor = imageResourceAccessor;
            InputSystemTypeVM = inputSystemTypeVM;
            _mapModeSelector = mapModeSelector;
            _mapView = mainMapContext.MapView;
            _sceneView = mainMapContext.SceneView;

            // The overlay is added only to the 2D map view's overlays. No overlay is added to the
            // scene view here, although 3D searches still move the scene camera.
            _mapView.GraphicsOverlays.Add(_addressOverlay);

            _panToService = panToService;
            // Blocks the constructor until the pin image is loaded. Failures are caught inside the
            // method, so construction continues and the overlay keeps its default renderer.
            SetSimpleRendererSymbolsAsync().Wait();

            PositionVM = new PositionVM(InputSystemTypeVM, positionFormatVM, positionConverter);
        }

        public void ClearAddressOverlay() => _addressOverlay.Graphics.Clear();

        #region Pan to buttons

        private void OnPanToUavCommand() => _panToService.PanToUAV();
        private void OnPanToMissionCommand() => _panToService.PanToMission();

        #endregion

        #region Address

        private async void OnSearchAddressCommand()
        {
            try
            {
                // The animation is shown first, and every exit path (empty input, no suggestions,
                // no results, exceptions) sets it back to Hidden.
                SearchAddressAnimation = Visibility.Visible;
                _addressOverlay.Graphics.Clear();

                _geocoder = await LocatorTask.CreateAsync(_serviceUri);
                var address = this.address;

                // A blank or whitespace address stops the search after the geocoder has been
                // created, without querying it.
                if (String.IsNullOrWhiteSpace(address) || _geocoder == null)
                {
                    SearchAddressAnimation = Visibility.Hidden;
                    return;
                }

                // Only the first suggestion is used. Its label, not the raw input, is passed to
                // GeocodeAsync, and the first geocode result becomes the pin location.
                var suggestedResults = await _geocoder.SuggestAsync(address);

                if (suggestedResults.Count < 1)
                {
                    SearchAddressAnimation = Visibility.Hidden;
                    return;
                }

                var selectedSuggestion = suggestedResults.First();
                var results = await _geocoder.GeocodeAsync(selectedSuggestion.Label);

                if (results.Count < 1)
                {
                    SearchAddressAnimation = Visibility.Hidden;
                    return;
                }

                _addressOverlay.Graphics.Add(GraphicForPoint(results.First().DisplayLocation));
                _addressOverlay.IsVisible = true;

                // Both views use a scale of 30000, so 2D and 3D searches zoom to a comparable
                // level.
                if (_mapModeSelector.Is2DMode)
                    await _mapView.SetViewpointCenterAsync(results.First().DisplayLocation, scale: 30000);
                else
                    await _sceneView.SetViewpointAsync(new Viewpoint(results.First().DisplayLocation, scale: 30000));

                SearchAddressAnimation = Visibility.Hidden;
            }
            catch (System.AggregateException aggregationException)
            {
                log.Error("Error in getting location information: " + aggregationException.ToString());
                foreach (Exception exception in aggregationException.InnerExceptions)
                {
                    log.Error("LocatorSearch - InnerException: " + exception?.ToString());
                }
                SearchAddressAnimation = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                log.Error("Error in getting location information: " + ex.ToString()); ;
                SearchAddressAnimation = Visibility.Hidden;
            }
        }

        #endregion

        #region Coordinate
        private async void OnSearchCoordinateCommand()
        {
            SearchCoordinateAnimation = Visibility.Visible;

            _addressOverlay.Graphics.Clear();

            // These are numeric values from PositionVM, already in WGS84 degrees, which is why the
            // point below is built directly in the Wgs84 reference.
            double longitude = PositionVM.LongitudeWGS84Param.CurrentValue;
            double latitude = PositionVM.LatitudeWGS84Param.CurrentValue;

            // Inclusive bounds: longitude from -180 to 180 and latitude from -90 to 90. For
            // example, longitude 200 fails the check, so no pin is added and no pan happens, but
            // the earlier Clear has already removed any previous pin.
            if (longitude <= 180 && longitude >= -180 &&
                latitude <= 90 && latitude >= -90)
            {
                MapPoint point = new MapPoint(longitude, latitude, QSSpatialReferences.Wgs84);

                _addressOverlay.Graphics.Add(GraphicForPoint(point));

                _addressOverlay.IsVisible = true;

                if (_mapModeSelector.Is2DMode)
                    await _mapView.SetViewpointCenterAsync(point, scale: 30000);
                else
                    await _sceneView.SetViewpointAsync(new Viewpoint(point, scale: 30000));

                SearchCoordinateAnimation = Visibility.Hidden;
            }
            else
                SearchCoordinateAnimation = Visibility.Hidden;
        }
        #endregion

        /// <summary>
        /// No symbol is set on the graphic, so its look comes entirely from the overlay's
        /// SimpleRenderer.
        /// </summary>
        private Graphic GraphicForPoint(MapPoint point)
        {
            return new Graphic(point);
        }

        private async Task SetSimpleRendererSymbolsAsync()
        {
            try
            {
                // Loads the location pin image through the image accessor and turns it into a
                // picture marker symbol.
                var foregroundSymbol = await PictureMarkerSymbol.CreateAsync(_imageResourceAccessor.SearchIconRequest("Map.location_pin", 0).StreamSource);

                // An 80 by 80 marker, shifted 10 across and 30 up, so the tip of the pin sits near
                // the point instead of the image's center.
                foregroundSymbol.Width = 80;
                foregroundSymbol.Height = 80;
                foregroundSymbol.OffsetY = 30;
                foregroundSymbol.OffsetX = 10;

                var renderer = new SimpleRenderer();

                renderer.Symbol = foregroundSymbol;

                _addressOverlay.Renderer = renderer;
            }
            catch (Exception ex)
            {
                log.Debug("SetSimpleRendererSymbols - Error occurred : " + ex.Message);
            }
        }

        public void CloseView()
        {

        }
    }
}
