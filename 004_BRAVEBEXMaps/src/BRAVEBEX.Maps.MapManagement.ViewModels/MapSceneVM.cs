/*
 * Switches the main display between the 2D map view and the 3D scene view. It carries the current
 * center and scale across, so the newly shown view opens on the same area. It then publishes
 * MapReRenderedByEsriEvent, which MapSettingsVM handles by reapplying basemap image adjustments. A
 * separate EsriMapSetup supplies the map and scene views used for screenshots, chosen
 * independently of the displayed view.
 */
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI;
using GenericViews.Dialogs;
using Prism.Events;
using System;
using System.Threading.Tasks;
using BRAVEBEX.Definitions.Elevation;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Definitions.Workspace;
using BRAVEBEX.Maps.ESRI;
using BRAVEBEX.Maps.MapManagement.Services;
using Esri.ArcGISRuntime.UI.Controls;

namespace BRAVEBEX.Maps.MapManagement.ViewModels
{
    class MapSceneVM : QSINotifyPropertyChanged
    {
        private readonly EsriViews _views;
        private readonly IEventAggregator _eventAggregator;
        private GeoView _currentGeoView;
        private GeoView _screenshotGeoView;
        private EsriMapSetup _screenshotMapSetup;

        public GeoView CurrentGeoView
        {
            get => _currentGeoView;
	        private set => SetProperty(ref _currentGeoView, value);
        }
        /// <summary>
        /// Reference comparison: true only while the map view from EsriViews is the displayed one;
        /// the scene view or any other view gives false.
        /// </summary>
        public bool IsMapShown => CurrentGeoView == _views.MapView;
        public GeoView ScreenshotGeoView 
        { 
            get => _screenshotGeoView; 
            set => SetProperty(ref _screenshotGeoView, value);
        }

        public MapSceneVM(EsriViews mainMapContext, IMessageBoxService messageBoxService, 
            IElevationManager elevationManager, MapsWorkspace mapsWorkspace, IEventAggregator eventAggregator)
        {
            _views = mainMapContext;
            _eventAggregator = eventAggregator;

            CurrentGeoView = _views.MapView;
            // The screenshot setup gets its own views, built with a DummyMapModeSelector instead
            // of the main mode selector; the constructor starts it on its map view.
            _screenshotMapSetup = new EsriMapSetup(messageBoxService, new DummyMapModeSelector(), elevationManager, mapsWorkspace);
            SetScreenshotView(false);
        }

        public void SetScreenshotView(bool isScene)
        {
            ScreenshotGeoView = isScene ? _screenshotMapSetup.SceneView : _screenshotMapSetup.MapView;
        }

        public async Task Show(bool isMap)
        {
            if (isMap)
            {
                // The scene viewpoint is read before the switch. The map is then centered on the
                // center of its target geometry's extent at the same scale, and a null viewpoint
                // leaves the map where it was.
                var e = _views.SceneView.GetCurrentViewpoint(ViewpointType.CenterAndScale);
                var center = e?.TargetGeometry?.Extent?.GetCenter();
                CurrentGeoView = _views.MapView;
                if (e != null)
                    await _views.MapView.SetViewpointCenterAsync(center, e.TargetScale);
            }
            else
            {
                Viewpoint viewpoint = _views.MapView.GetCurrentViewpoint(ViewpointType.CenterAndScale);
                CurrentGeoView = _views.SceneView;
                // A zero TimeSpan makes the scene jump to the map's viewpoint instead of animating
                // to it.
                if (viewpoint != null)
                    await CurrentGeoView.SetViewpointAsync(viewpoint, TimeSpan.FromSeconds(0));
            }

            // Published in both directions, and only after the new viewpoint has been set.
            _eventAggregator.GetEvent<MapReRenderedByEsriEvent>().Publish();
        }
    }
}
