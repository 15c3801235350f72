/*
 * Drives the map's scale bar and a click-to-measure distance tool on the main MapView. After
 * navigation it computes the ground length spanned by one window pixel and picks a round bar
 * length. It then sets the bar's pixel extension and label, and hides the bar once the span
 * reaches 50000. Measuring runs as a small state machine: starting takes input control from the
 * map events dispatcher, the first click sets a start point, and each later click adds a segment
 * and accumulates distance. While the distance box is open, mouse moves show the cursor position
 * and terrain elevation.
 */
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using log4net;
using Prism.Commands;
using Prism.Events;
using BRAVEBEX.Common.UI.Position;
using BRAVEBEX.Definitions.Elevation;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Definitions.Input;
using BRAVEBEX.Definitions.SystemOfUnits;
using BRAVEBEX.Definitions.WindowProxy;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.Definitions;
using BRAVEBEX.Maps.ESRI;
using BRAVEBEX.Maps.MapManagement.Definitions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace BRAVEBEX.Maps.MapManagement.ViewModels
{
    class ScaleBarVM : QSINotifyPropertyChanged, IInputEventsHandler
    {
        protected static readonly ILog log = LogManager.GetLogger(typeof(ScaleBarVM));

        IWindow window;
        MapView mapView;
        double scale;
        double mainWindowWidth;
        GraphicsOverlay measureLineOverlay;
        /// <summary>
        /// Ground length across one window pixel. It is set in MyMapView_NavigationCompleted and
        /// divided into bar lengths by CalculateExtension to get pixels.
        /// </summary>
        double lengthPerPixel;
        /// <summary>
        /// Start of the current segment. After each click it moves to the new point, so consecutive
        /// segments chain.
        /// </summary>
        GeoPosition beginnMeasurePoint, nextMeasurePoint;
        MapPoint beginnMeasureMp, nextMeasurePointMp;
        /// <summary>
        /// Running sum of all segment lengths. It is reset to zero whenever a measurement is
        /// started anew or the bar collapses.
        /// </summary>
        double totalDistance = 0;
        private IElevationManager elevationManager;
        private readonly IMapEventsDispatcher _mapEventsDispatcher;
        private readonly IEventAggregator _eventAggregator;
        public ScaleBar scaleBar { get; set; }
        /// <summary>
        /// Idle means no measurement, SetFirst means the next click sets the start point, and
        /// SetNext means each click ends a segment.
        /// </summary>
        public enum CurrentMeasureState { Idle, SetFirst, SetNext }
        CurrentMeasureState _measState;
        public CurrentMeasureState MeasState
        {
            get => _measState;
            set
            {
                if (_measState != value)
                {
                    _measState = value;
                    OnPropertyChanged("MeasState");
                }
            }
        }

        public DelegateCommand OpenMeasurementPanelCommand { get; }
        public DelegateCommand NewMeasurementCommand { get; }
        public Common.UI.Position.PositionDisplayVM PositionDisplayVM { get; private set; }

        public ScaleBarVM(IWindow window,
            EsriViews mapContext,
            IElevationManager elevationManager,
            PositionFormatVM positionFormatVM,
            IMapEventsDispatcher mapEventsDispatcher,
            Abstractions.IPositionConverter positionConverter,
            IEventAggregator eventAggregator
            )
        {
            this.window = window;
            this.mapView = mapContext.MapView;
            mapView.NavigationCompleted += MyMapView_NavigationCompleted;
            this.elevationManager = elevationManager;
            this._mapEventsDispatcher = mapEventsDispatcher;
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<GeometryEditingEnabledEvent>().Subscribe(OnFlightPlanElementEditingActive);
            
            scaleBar = new ScaleBar();
            PositionDisplayVM = new PositionDisplayVM(positionFormatVM, positionConverter);
            OpenMeasurementPanelCommand = new DelegateCommand(CommandMeasureDistance);
            NewMeasurementCommand = new DelegateCommand(CommandNewMeasureDistance);
            measureLineOverlay = new GraphicsOverlay();
            // Inserted at index 0, so measurement graphics draw beneath overlays added later. If
            // GraphicsOverlays is null, the overlay is not attached.
            mapView.GraphicsOverlays?.Insert(0, measureLineOverlay);

            scaleBar.PropertyChanged += ScaleBar_PropertyChanged;
        }

        /// <summary>
        /// Only single clicks are handled; all other input types are ignored.
        /// </summary>
        public void OnInputEventReceived(InputEventType inputEventType, Point point)
        {
            switch (inputEventType)
            {
                case InputEventType.SingleClick:
                    OnShortClick(point);
                    break;
            }
        }

        /// <summary>
        /// Losing input control to another handler closes the distance box and clears the
        /// measurement.
        /// </summary>
        public void OnControlStatusChanged(bool hasControl)
        {
            if(!hasControl)
            {
                DisableDistanceBox();
            }
        }

        private void ScaleBar_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ScaleBar.ScaleBarVisibility))
            {
                // Collapsing the bar also cancels any measurement, releases input control and
                // stops mouse tracking.
                if (scaleBar.ScaleBarVisibility == Visibility.Collapsed)
                {
                    if (measureLineOverlay.Graphics.Count > 0)
                        measureLineOverlay.Graphics.Clear();
                    scaleBar.MeasurementValue = "";
                    MeasState = CurrentMeasureState.Idle;
                    scaleBar.DistanceBoxVisibility = Visibility.Collapsed;
                    _mapEventsDispatcher.ReleaseControl(this);
                    mapView.MouseMove -= MapView_MouseMove;
                    totalDistance = 0;
                }
            }
        }



        /// <summary>
        /// Starts a fresh measurement: it announces the tool as active, clears graphics and the
        /// total, and requests input control so that clicks reach OnShortClick.
        /// </summary>
        void CommandNewMeasureDistance()
        {
            _eventAggregator.GetEvent<MeasurementToolActivatedEvent>().Publish(true);
            if (measureLineOverlay.Graphics.Count > 0)
                measureLineOverlay.Graphics.Clear();
            scaleBar.MeasurementValue = "";
            MeasState = CurrentMeasureState.SetFirst;
            totalDistance = 0;
            _mapEventsDispatcher.RequestControl(this);
        }

        /// <summary>
        /// Toggles the distance box. Only closing it publishes MeasurementToolActivatedEvent with
        /// false.
        /// </summary>
        void CommandMeasureDistance()
        {
            if (scaleBar.DistanceBoxVisibility == Visibility.Collapsed)
            {
                EnableDistanceBox();
            }
            else
            {
                DisableDistanceBox();
                _eventAggregator.GetEvent<MeasurementToolActivatedEvent>().Publish(false);
            }
        }

        void EnableDistanceBox()
        {
            // Clearing old graphics and showing the box happen only when no measurement is in
            // progress.
            if (MeasState == CurrentMeasureState.Idle)
            {
                if (measureLineOverlay.Graphics.Count > 0)
                    measureLineOverlay.Graphics.Clear();
                scaleBar.MeasurementValue = "";
                scaleBar.DistanceBoxVisibility = Visibility.Visible;
            }
            // Mouse tracking is removed again in DisableDistanceBox or when the bar collapses.
            mapView.MouseMove += MapView_MouseMove;
        }

        void DisableDistanceBox()
        {
            if (measureLineOverlay.Graphics.Count > 0)
                measureLineOverlay.Graphics.Clear();
            scaleBar.MeasurementValue = "";
            MeasState = CurrentMeasureState.Idle;
            scaleBar.DistanceBoxVisibility = Visibility.Collapsed;
            mapView.MouseMove -= MapView_MouseMove;
            _mapEventsDispatcher.ReleaseControl(this);
        }

        /// <summary>
        /// In SetFirst, the click is projected to WGS84, stored as the segment start and marked,
        /// and the state moves to SetNext. In SetNext, each click adds a marker and a line from the
        /// previous point, adds that segment's length, and then makes the new point the next start.
        /// </summary>
        void OnShortClick(Point point)
        {
            if (MeasState == CurrentMeasureState.SetFirst)
            {
                var mapPoint = mapView.ScreenToLocation(point);
                beginnMeasureMp =
                    (MapPoint)GeometryEngine.Project(mapPoint, QSSpatialReferences.Wgs84);

                beginnMeasurePoint = new GeoPosition(beginnMeasureMp.Y, beginnMeasureMp.X, 0);
                MeasState = CurrentMeasureState.SetNext;

                Graphic imageGraphic = new Graphic(beginnMeasureMp);
                imageGraphic.Symbol = scaleBar.SymbolInsertion;

                measureLineOverlay.Graphics.Add(imageGraphic);
            }
            else if (MeasState == CurrentMeasureState.SetNext)
            {
                var mapPoint = mapView.ScreenToLocation(point);
                nextMeasurePointMp =
                     (MapPoint)GeometryEngine.Project(mapPoint, QSSpatialReferences.Wgs84);

                nextMeasurePoint = new GeoPosition();


                Graphic imageGraphic = new Graphic(nextMeasurePointMp);
                imageGraphic.Symbol = scaleBar.SymbolInsertion;

                measureLineOverlay.Graphics.Add(imageGraphic);

                List<MapPoint> brackenPoints = new List<MapPoint>();
                brackenPoints.Add(beginnMeasureMp);
                brackenPoints.Add(nextMeasurePointMp);
                // The start moves on only after the list has captured the old start for the
                // polyline.
                beginnMeasureMp = nextMeasurePointMp;
                Polyline polyline = new Polyline(brackenPoints);

                Graphic lineGraphic = new Graphic(polyline);
                lineGraphic.Symbol = scaleBar.MeasureLine;

                measureLineOverlay.Graphics.Add(lineGraphic);

                nextMeasurePoint = new GeoPosition(nextMeasurePointMp.Y, nextMeasurePointMp.X, 0);

                // Example: clicks A, B, C add the length of AB and then of BC, so the label shows
                // the path length, not the straight A–C distance.
                CalculateDistance(beginnMeasurePoint, nextMeasurePoint);
                beginnMeasurePoint = nextMeasurePoint;
            }
        }

        private async void MapView_MouseMove(object sender, MouseEventArgs e)
        {
            await GestureMove(false, e.GetPosition(mapView));
        }

        private async Task GestureMove(bool Touch, Point pos)
        {
            var screenPoint = mapView.ScreenToLocation(pos);
            // Without a map location for the cursor, the position and elevation displays keep
            // their previous values.
            if (screenPoint == null)
                return;
            var mapPoint =
                (MapPoint)GeometryEngine.Project(screenPoint, QSSpatialReferences.Wgs84);
            var lat = mapPoint.Y;
            var lon = mapPoint.X;

            GeoPosition geoPos = new GeoPosition(lat, lon, 0);

            (double altiInInMeter, BRAVEBEX.Maps.Elevation.Definitions.ElevationSourceType sourceType) = await elevationManager.QueryElevation(geoPos);

            string elevationString = "N/A";

            // An Invalid source leaves the display at N/A. Otherwise the elevation is truncated to
            // a whole number before formatting.
            if (sourceType != BRAVEBEX.Maps.Elevation.Definitions.ElevationSourceType.Invalid)
            {
                elevationString = GenericViews.Converter.LengthInMeterOrFeetIntToStringConverter.Convert((int)altiInInMeter);
            }
            scaleBar.MeasurementAltitude = elevationString;

            PositionDisplayVM.SetPosition(geoPos);
        }

        void CalculateDistance(GeoPosition beginMP, GeoPosition finishMP)
        {
            double distance = GeoMaths.GetDistance(beginMP, finishMP);
            totalDistance += distance;
            scaleBar.MeasurementValue = GenericViews.Converter.LengthMeterMeterKilometerFeetMilesToStringConverter.Convert(totalDistance);
        }

        /// <summary>
        /// Recomputes only when the map scale or window width changed since the last pass, so pans
        /// at an unchanged scale skip the work.
        /// </summary>
        void MyMapView_NavigationCompleted(object sender, System.EventArgs e)
        {

            try
            {
                if ((scale != mapView.MapScale) || (mainWindowWidth != window.ActualWidth))
                {
                    double widthMapView = MapViewWidth(mapView, window.ActualWidth);
                    // Example: a width of 3000 across a 1500-pixel window gives lengthPerPixel 2.
                    lengthPerPixel = widthMapView / window.ActualWidth;

                    scale = mapView.MapScale;
                    mainWindowWidth = window.ActualWidth;

                    // This is twice the ground length of 100 pixels, and its band picks the power
                    // of ten. For example, 300 is below 500, so it uses range 2, which means
                    // hundreds.
                    double maxDistLine = 100 * lengthPerPixel * 2;
                    if (maxDistLine < 50)
                        CalculateExtension(maxDistLine, 1);
                    else if (maxDistLine < 500)
                        CalculateExtension(maxDistLine, 2);
                    else if (maxDistLine < 5000)
                        CalculateExtension(maxDistLine, 3);
                    else if (maxDistLine < 50000)
                        CalculateExtension(maxDistLine, 4);
                    else
                        CalculateExtension(maxDistLine);


                    // Spans of 50000 and more hide the bar. For them CalculateExtension gets no
                    // range and leaves the extension and label unchanged.
                    scaleBar.ScaleBarVisibility = (maxDistLine < 50000) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                log.Error("Error updating Scalebar - " + ex.Message);
            }
        }

        /// <summary>
        /// Picks stepA, stepB or stepC times 10^range according to whether maxLengthLine / 10^range
        /// is below 1, below 2, or larger. It converts 0.5, 1 or 2 × 10^range into pixels and
        /// subtracts 100. Example: lengthPerPixel 1.5 gives maxLengthLine 300 and ratio 3, so extAB
        /// = (1/1.5) × 2 × 100 − 100 ≈ 33.3 and the label shows stepC × 100.
        /// </summary>
        public void CalculateExtension(double maxLengthLine, int range = -1)
        {
            double extAB = 0;
            double brackenDistance = 0;

            // The default range of -1 updates nothing.
            if (range != -1)
            {
                if (maxLengthLine / Math.Pow(10, range) < 1)
                {
                    extAB = ((1 / lengthPerPixel) * 0.5) * Math.Pow(10, range);
                    brackenDistance = scaleBar.stepA * Math.Pow(10, range);
                }
                else if (maxLengthLine / Math.Pow(10, range) < 2)
                {
                    extAB = ((1 / lengthPerPixel) * 1) * Math.Pow(10, range);
                    brackenDistance = scaleBar.stepB * Math.Pow(10, range);
                }
                else
                {
                    extAB = ((1 / lengthPerPixel) * 2) * Math.Pow(10, range);
                    brackenDistance = scaleBar.stepC * Math.Pow(10, range);
                }
           
                extAB = extAB - 100;
                // A negative result is clamped to zero, so the extension never shrinks the bar
                // below its base.
                if (extAB > 0)
                {
                    scaleBar.ScaleBarExtension = extAB;
                }
                else
                {
                    scaleBar.ScaleBarExtension = 0;
                }
                scaleBar.ScaleBarValueLabel = GenericViews.Converter.LengthMeterMeterKilometerFeetMilesToStringConverter.Convert(brackenDistance);
            }
        }

        /// <summary>
        /// Measures the ground width of the window's top screen row. It projects the row's two ends
        /// to WGS84 and takes their east-west offset in a flat frame built from the left end.
        /// </summary>
        private double MapViewWidth(MapView mapView, double mainWindowWidthPixel)
        {
            // Above this map scale, the screen corners are not projected and the width is returned
            // as 65000000.
            if (mapView.MapScale > 65000000)  // <-- this is just an estimation
                return 65000000;

            var beginnPoint = mapView.ScreenToLocation(new Point(0, 0));
            var finishPoint = mapView.ScreenToLocation(new Point(mainWindowWidthPixel, 0));

            MapPoint beginnPointMp =
                (MapPoint)GeometryEngine.Project(beginnPoint, QSSpatialReferences.Wgs84);
            MapPoint finishPointMp =
                (MapPoint)GeometryEngine.Project(finishPoint, QSSpatialReferences.Wgs84);

            var beginnMapPoint = new GeoPosition(beginnPointMp.Y, beginnPointMp.X, 0); ;
            var finishMapPoint = new GeoPosition(finishPointMp.Y, finishPointMp.X, 0); ;

            FlatConversion fc = new FlatConversion(beginnMapPoint, 0);
            var mp1 = FlatPoint.FromGeoPosition(beginnMapPoint, fc);
            var mp2 = FlatPoint.FromGeoPosition(finishMapPoint, fc);
            return Math.Abs(mp1.x - mp2.x);
        }

        /// <summary>
        /// Enabling geometry editing closes the distance box and releases input control; disabling
        /// it changes nothing.
        /// </summary>
        public void OnFlightPlanElementEditingActive(bool isEditingEnabled)
        {
            if (isEditingEnabled)
            {
                DisableDistanceBox();
            }
        }
    }
}
