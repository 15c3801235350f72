/*
 * Declares the viewing contracts. A 2D/3D mode selector reports changes both through
 * INotifyPropertyChanged and its own MapModeChanged event. A pan service moves to objects owned by
 * other modules. A viewpoint service zooms, centres, pans to points or extents, and converts
 * between screen and map positions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using BRAVEBEX.Definitions.Geodesy;

namespace BRAVEBEX.Maps.Abstractions.Viewing
{
    public enum MapMode
    {
        MapMode2D,
        MapMode3D
    }

    public interface IMapModeSelector : INotifyPropertyChanged
    {
        /// <summary>Argument: true when the 2D map is now shown.</summary>
        event Action<bool> MapModeChanged;
        bool Is2DMode { get; set; }
        bool Is3DAllowed { get; set; }
        void ToggleMapMode();
        void SetMapMode(MapMode requestedMapMode);
    }

    /// <summary>Pans to objects owned by other modules (aircraft, mission).</summary>
    public interface IPanToService
    {
        void PanToUAV();
        void PanToMission();
    }

    public interface IViewpointService
    {
        void ZoomIn();
        void ZoomOut();
        void PanToPoint(double latitude, double longitude);
        /// <summary>
        /// Centring, panning to several points and PanToExtentAsync return tasks, while PanToPoint
        /// and PanToExtent return nothing to await.
        /// </summary>
        Task CenterMap(GeoPosition geoPoint);
        Task CenterMap(double longitude, double latitude, double altitude);
        Task PanToGeopoints(IReadOnlyCollection<GeoPosition> geopoints);
        void PanToExtent(double minLon, double maxLon, double minLat, double maxLat, double altitude);
        Task PanToExtentAsync(GeoExtent geoExtent);
        string GetCurrentEncodedCenterViewPoint();
        bool ConvertScreenToMapPosition(Point point, UIElement uiElement, out GeoPosition mapPosition);
        bool ConvertMapToScreenPosition(GeoPosition mapPosition, out Point point);
    }
}
