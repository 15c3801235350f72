/*
 * Shows one clickable image preview per mission on a map and reports which preview the user picks.
 * The constructor builds the map and its interaction handler through Initialize, subscribes to
 * preview-list changes, and then requests the current list. Each new list replaces every preview
 * graphic on the map. A left-button press on a preview selects it, publishes the matching mission
 * and shows the preview actions. A plain click clears the selection, hides the actions and
 * publishes a deselection. _graphicList holds the shared selection state.
 */
using System;
using System.Collections.Generic;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI.Controls;
using GenericViews.Dialogs;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using BRAVEBEX.Definitions;
using BRAVEBEX.Definitions.Dialog;
using BRAVEBEX.Definitions.Elevation;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Definitions.Workspace;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.MapManagement.Services;
using BRAVEBEX.Maps.MapManagement.Views;
using BRAVEBEX.Maps.Abstractions.Graphics;
using BRAVEBEX.Maps.ESRI;
using BRAVEBEX.Missions.Elements;
using BRAVEBEX.Missions.Elements.Definitions;
using BRAVEBEX.Missions.MissionMenu.Views;

namespace BRAVEBEX.Maps.MissionSelection
{
    class MissionSelectionMapVM: BindableBase, INavigationAware, IDisposable
    {
        #region Constructors

        public MissionSelectionMapVM(IEventAggregator eventAggregator, IMessageBoxService messageBoxService, IElevationManager elevationManager, MapsWorkspace mapsWorkspace)
        {
            _messageBoxService = messageBoxService;
            _elevationManager = elevationManager;
            _eventAggregator = eventAggregator;
            _mapsWorkspace = mapsWorkspace;

            // Initialize must run before the subscription, because OnMissionPreviewsChanged needs
            // the graphics service that Initialize sets.
            Initialize();

            // Subscribing before publishing the request means a reply published in answer to the
            // request reaches OnMissionPreviewsChanged.
            _eventAggregator.GetEvent<MissionPreviewsChangedEvent>().Subscribe(OnMissionPreviewsChanged);
            eventAggregator.GetEvent<MissionPreviewsRequestedEvent>().Publish();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a new map setup and exposes its MapView through the bindable property. It keeps
        /// that setup's graphics service for adding and deleting previews, and routes map
        /// interactions to OnNewInteractionTriggered.
        /// </summary>
        public void Initialize()
        {
            var mapSetup = new EsriMapSetup(_messageBoxService, new DummyMapModeSelector(), _elevationManager, _mapsWorkspace);
            MapView = mapSetup.MapView;
            _graphicsService = mapSetup.GraphicsService;
            MapInteractionsHandler interactionsHandler = new MapInteractionsHandler(MapView, null);
            interactionsHandler.EnableInteractions(true);
            interactionsHandler.DisableDragging();
            interactionsHandler.SetTolerance(100);
            interactionsHandler.NewInteractionTriggered += OnNewInteractionTriggered;
        }

        /// <summary>
        /// Handles only left-button presses and clicks; every other interaction type is ignored.
        /// </summary>
        private void OnNewInteractionTriggered(QSGraphicModel graphicModel, GeoPosition arg2, GraphicsInteractions interaction, System.Windows.Point arg4)
        {
            switch (interaction)
            {
                case GraphicsInteractions.MouseLeftButtonDown:
                    // Only preview graphics built in OnMissionPreviewsChanged have an Owner, so
                    // presses on anything else change nothing.
                    if (graphicModel.Owner == null)
                        break;
                    DeselectAllGraphics();
                    graphicModel.IsSelected = true;
                    // The cast holds because OnMissionPreviewsChanged sets each graphic's Owner to
                    // its PreviewableMission.
                    var mission = (PreviewableMission)graphicModel.Owner;
                    _eventAggregator.GetEvent<MissionMapPreviewSelectedEvent>().Publish(mission);
                    ShowPreviewActions = true;
                    break;

                case GraphicsInteractions.Click:
                    ShowPreviewActions = false;
                    DeselectAllGraphics();
                    _eventAggregator.GetEvent<MissionMapPreviewDeselectedEvent>().Publish();
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the previews from scratch: it clears the selection, deletes the old graphics
        /// and then adds one 150 by 100 graphic per mission at that mission's GeoPoint. An empty
        /// array leaves the map with no previews.
        /// </summary>
        private void OnMissionPreviewsChanged(PreviewableMission[] previewableMissions)
        {
            DeselectAllGraphics();
            ShowPreviewActions = false;

            // Only graphics tracked in _graphicList are deleted, so every preview from the
            // previous list is removed before new ones are added.
            foreach (var graphic in _graphicList)
            {
                _graphicsService.DeleteGraphic(graphic);
            }

            _graphicList.Clear();

            foreach (var mission in previewableMissions)
            {
                var mapView = new MissionMapImageView()
                {
                    DataContext = mission
                };

                UserControlGraphicModel graphicModel = new UserControlGraphicModel(mapView)
                {
                    Owner = mission,
                    Geometry = new List<GeoPosition>(),
                    Type = QSOverlayType.PhotoLocation,
                    GeometryType = QSGeometryType.TypePoint,
                    Surface = QSGraphicSurface.SurfaceMap,
                    Width = 150,
                    Height = 100
                };
                
                // Each preview is a single point, so the geometry holds exactly one position.
                graphicModel.Geometry.Add(mission.GeoPoint);

                bool isSuccess = _graphicsService.CreateUIElementGraphic(graphicModel, null);

                // Failed graphics are not tracked, so later deletes and deselects only touch
                // graphics that exist on the map.
                if(isSuccess)
                    _graphicList.Add(graphicModel);
            }
        }

        #endregion

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Returning true lets Prism reuse this instance for every navigation to the view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Hides the preview actions when the view is left, so they are not still shown on return.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            ShowPreviewActions = false;
        }

        /// <summary>
        /// Clears IsSelected on every tracked preview and publishes nothing; callers send any event
        /// themselves.
        /// </summary>
        private void DeselectAllGraphics()
        {
            foreach (var graphicModel in _graphicList)
            {
                graphicModel.IsSelected = false;
            }
        }

        public void Dispose()
        {

        }

        #region Private Fields

        private readonly IMessageBoxService _messageBoxService;
        private readonly IEventAggregator _eventAggregator;
        private BRAVEBEX.Maps.Abstractions.Graphics.IGraphicsService _graphicsService;
        private readonly IElevationManager _elevationManager;
        private bool _showPreviewActions;
        private MapView _mapView;
        private readonly MapsWorkspace _mapsWorkspace;
        #endregion

        #region Public Properties

        public bool ShowPreviewActions
        {
            get { return _showPreviewActions; }
            set { SetProperty(ref _showPreviewActions, value); }
        }

        public MapView MapView
        {
            get { return _mapView; }
            set { SetProperty(ref _mapView, value); }
        }

        #endregion

        /// <summary>
        /// Holds the preview graphics that were created, in mission order.
        /// </summary>
        readonly List<UserControlGraphicModel> _graphicList = new List<UserControlGraphicModel>();
    }
}
