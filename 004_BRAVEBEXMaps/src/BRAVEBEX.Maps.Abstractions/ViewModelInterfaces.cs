/*
 * Declares internal view-model contracts that tie the map screen together. They cover the shown
 * map/scene view model, the action tabs with their child view models, and the map tools with the
 * mode selector and measurement event. They also cover the map view model that exposes the Esri
 * MapView and SceneView with the graphics, basemap, query, viewpoint, view and elevation services.
 */
using System;
using Esri.ArcGISRuntime.UI.Controls;
using BRAVEBEX.Definitions.Accounts;
using BRAVEBEX.Definitions.Elevation;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Maps.Abstractions.Graphics;
using BRAVEBEX.Maps.Abstractions.Viewing;
using BRAVEBEX.Maps.Basemaps;
using BRAVEBEX.Maps.Manager;
using BRAVEBEX.Maps.MapManagement.ViewModels;
using GenericViews.Tools;

namespace BRAVEBEX.Maps.Abstractions
{
    internal interface IMapAccessVM
    {
        MapSceneVM ShownMapSceneVM { get; set; }
        /// <summary>
        /// Takes and returns object, so callers cast, and the returned value may be null.
        /// </summary>
        object? ExchangeShownMapScene(object obj);
    }

    internal interface IMapActionTabsVM
    {
        PreviewMapVM PreviewMapVM { get; }
        int SelectedTabIndex { get; set; }
        MapSelectionVM MapSelectionVM { get; }
        PanToVM PanToVM { get; set; }
        IProStatusProvider ProStatusProvider { get; set; }
        /// <summary>
        /// Several tab view models are typed only as QSINotifyPropertyChanged, so consumers see
        /// change notification but not their concrete members.
        /// </summary>
        QSINotifyPropertyChanged VectorDatasetVM { get; set; }
        bool IsExportTabSelected { get; }
        QSINotifyPropertyChanged MapSettingsVM { get; set; }
        QSINotifyPropertyChanged MapExportVM { get; set; }
        MapUserOverlayVM MapUserOverlayVM { get; }
        MapUserElevationVM MapUserElevationVM { get; }
    }

    internal interface IMapToolsVM
    {
        IMapModeSelector MapModeSelector { get; }
        event Action<bool>? MeasurementStateChanged;
        ScaleBarVM? ScaleBarVM { get; set; }
        ToolsPanelVM? ToolsPanelVM { get; set; }
    }

    internal interface IMapVM
    {
        MapView MapView { get; }
        SceneView SceneView { get; }
        GraphicsOverlayManager GraphicsOverlayManager { get; }
        IGraphicsService GraphicsService { get; }
        BasemapManager BasemapManager { get; }
        IMapQueryManager MapQueryManager { get; }
        IViewpointService ViewpointService { get; }
        IMapViewService MapViewService { get; }
        IElevationManager ElevationManager { get; }
    }
}
