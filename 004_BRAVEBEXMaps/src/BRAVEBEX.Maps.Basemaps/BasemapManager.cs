/*
 * Keeps the list of selectable basemaps and switches the main map between them.
 * FindAvailableBasemaps fills BasemapDescriptors from the provider and must run before
 * InitializeLastUsedMap, which indexes the list and looks names up in it.
 * SetCurrentBasemapDescriptor builds the layers, sets the scale limits, restores the viewpoint and
 * saves the basemap's name in the settings. An offline basemap stacks the "Default" tile package,
 * the chosen package and an optional "<name>_Labels" package. Most failures fall back to the
 * descriptor named "Default".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI.Controls;
using GenericViews.Dialogs;
using log4net;
using BRAVEBEX.Maps.Utils;
using BRAVEBEX.Maps.ESRI;
using BRAVEBEX.Maps.Definitions;
using BRAVEBEX.Maps.Geometries;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Definitions.Localization;
using BRAVEBEX.Definitions.Workspace;
using BRAVEBEX.Maps.Basemaps;
using BRAVEBEX.Maps.Properties;

namespace BRAVEBEX.Maps.Basemaps
{
    class BasemapManager : QSINotifyPropertyChanged
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BasemapManager));
        private readonly IMessageBoxService _messageBoxService;
        private readonly BasemapsProvider _basemapsProvider;
        private readonly EsriModels _mainMapModels;
        private readonly EsriViews _mainMapViews;
        /// <summary>
        /// Set only by SetCurrentBasemapDescriptor, and before any layer is built, so it holds the
        /// requested basemap even when applying it throws.
        /// </summary>
        private BasemapDescriptor _currentBasemapDescriptor;

        /// <summary>
        /// WGS84 point decoded from the stored position; null when nothing was stored or it could
        /// not be parsed.
        /// </summary>
        public MapPoint LastLocation { get; private set; }

        /// <summary>
        /// Zero when no position was decoded; otherwise capped at 100000000.
        /// </summary>
        public double LastPositionScale { get; private set; }

        public BasemapDescriptor CurrentBasemapDescriptor
        {
            get => _currentBasemapDescriptor;
        }
        /// <summary>
        /// Finds the main map's basemap layer by descriptor name and passes its scale range on; a
        /// bound that is missing, zero, negative or NaN is sent as 0. Example: MinScale 500000 with
        /// MaxScale NaN gives SetMapScale(500000, 0).
        /// </summary>
        private void LimitMapScale(BasemapDescriptor basemapDescriptor)
        {
            var (basemapLayer, _) = _mainMapModels.GetBasemapLayerByName(basemapDescriptor.Name);
            double maxScale = 0.0;
            double minScale = 0.0;
            if (basemapLayer != null)
            {
                if (basemapLayer.MaxScale > 0.0 && !double.IsNaN(basemapLayer.MaxScale))
                {
                    maxScale = basemapLayer.MaxScale;
                }

                if (basemapLayer.MinScale > 0.0 && !double.IsNaN(basemapLayer.MinScale))
                {
                    minScale = basemapLayer.MinScale;
                }
            }
            _mainMapModels.SetMapScale(minScale, maxScale);
        }
        /// <summary>
        /// The steps run in a fixed order: capture the viewpoint, replace the layers, limit the
        /// scale, re-apply the viewpoint, then save the name. An exception from an earlier step
        /// skips the later ones, so the name is not saved.
        /// </summary>
        public async Task SetCurrentBasemapDescriptor(BasemapDescriptor basemapDescriptor)
        {
            log.Info($"Set current Basemap '{basemapDescriptor.Name}'");
            _currentBasemapDescriptor = basemapDescriptor;

            // Read before the layers change so the previous center and scale can be re-applied to
            // the new basemap.
            var mapViewpoint = _mainMapViews.MapView.GetCurrentViewpoint(ViewpointType.CenterAndScale);
            
            await ApplyBasemapLayers(_currentBasemapDescriptor);

            LimitMapScale(_currentBasemapDescriptor);
            if (mapViewpoint != null)
            {
                await ApplyMapViewpoint(_mainMapViews.MapView, mapViewpoint, _currentBasemapDescriptor);
            }
            MapsSettings.Default.LastBasemapName = _currentBasemapDescriptor.Name;
            MapsSettings.Default.Save();
        }
        /// <summary>
        /// Name lookups take the first match, so with duplicate names the earliest entry wins.
        /// </summary>
        public ObservableCollection<BasemapDescriptor> BasemapDescriptors = new ObservableCollection<BasemapDescriptor>();

        /// <summary>
        /// Starts with an empty handler, so raising it never finds a null delegate; it is raised
        /// after entries are added.
        /// </summary>
        public event Action StoredBasemapsChanged = () => { };

        public BasemapManager(EsriModels mainMapModels,
                              EsriViews mainMapViews,
                              IMessageBoxService messageBoxService,
                              BasemapsProvider basemapsProvider)
        {
            _messageBoxService = messageBoxService;
            _basemapsProvider = basemapsProvider;
            _mainMapModels = mainMapModels;
            _mainMapViews = mainMapViews;
        }

        public IReadOnlyCollection<BasemapDescriptor> GetBasemapDescriptors()
        {
            return _basemapsProvider.GetBasemapDescriptors();
        }

        /// <summary>
        /// Appends to the existing entries rather than replacing them, so each further call adds
        /// the provider's descriptors again.
        /// </summary>
        public void FindAvailableBasemaps()
        {
            IReadOnlyCollection<BasemapDescriptor> basemapDescriptors = GetBasemapDescriptors();

            BasemapDescriptors.AddRange(basemapDescriptors);
            StoredBasemapsChanged?.Invoke();
        }

        /// <summary>
        /// The name comes from the file name without its extension, so "Area1.tpk" becomes "Area1".
        /// The entry is only listed, not applied.
        /// </summary>
        public BasemapDescriptor AddOfflineMap(string offlineMapPath)
        {
            BasemapDescriptor basemapDescriptor = new BasemapDescriptor(
                System.IO.Path.GetFileNameWithoutExtension(offlineMapPath), 
                "offline", 
                offlineMapPath);

            BasemapDescriptors.Add(basemapDescriptor);
            StoredBasemapsChanged?.Invoke();
            return basemapDescriptor;
        }

        /// <summary>
        /// The descriptor stays in the list even if applying it throws; in that case "Default" is
        /// applied instead. The event is raised in both cases.
        /// </summary>
        public async Task AddAndApplyOfflineMap(string offlineMapPath)
        {
            BasemapDescriptor basemapDescriptor = new BasemapDescriptor(
                System.IO.Path.GetFileNameWithoutExtension(offlineMapPath),
                "offline",
                offlineMapPath);

            BasemapDescriptors.Add(basemapDescriptor);
            try
            {
                await SetCurrentBasemapDescriptor(basemapDescriptor);
            }
            catch (Exception)
            {
                basemapDescriptor = FindDescriptorByName("Default");
                await SetCurrentBasemapDescriptor(basemapDescriptor);
            }

            StoredBasemapsChanged?.Invoke();
        }

        /// <summary>
        /// Case-sensitive exact match; returns null when no entry has that name.
        /// </summary>
        private BasemapDescriptor FindDescriptorByName(string name)
        {
            return BasemapDescriptors.Where(entry => entry.Name.Equals(name)).FirstOrDefault();
        }

        /// <summary>
        /// Returns null for a null descriptor; otherwise an unloaded tiled layer built from Source.
        /// A relative or malformed Source makes the Uri constructor throw.
        /// </summary>
        private static ArcGISTiledLayer CreateBasemapLayerAsync(BasemapDescriptor basemapDescriptor)
        {
            ArcGISTiledLayer basemapLayerCreated = null;
            if (basemapDescriptor != null)
            {
                basemapLayerCreated = new ArcGISTiledLayer(new Uri(basemapDescriptor.Source));
            }
            return basemapLayerCreated;
        }
        /// <summary>
        /// An online basemap takes the viewpoint as it is. An offline basemap keeps it only when
        /// its center lies inside the named offline layer's envelope; otherwise the view zooms to
        /// the whole envelope. If no layer has that name, the view is left unchanged.
        /// </summary>
        public async Task ApplyMapViewpoint(MapView mapView, Viewpoint viewpoint, BasemapDescriptor basemapDescriptor)
        {
            if (viewpoint != null)
            {
                if (basemapDescriptor.Status == "offline")
                {
                    Layer? basemapOfflineLayer = mapView.Map?.Basemap?.BaseLayers.Where(x => x.Name == basemapDescriptor.Name).FirstOrDefault();
                    if(basemapOfflineLayer != null)
                    {
                        Envelope offlineMapExtent = GeometryHelpers.CalculateLayerEnvelope(basemapOfflineLayer);
                        MapPoint? layerPoint = viewpoint.TargetGeometry.Extent?.GetCenter();
                        if (layerPoint != null && GeometryHelpers.ContainsPoint(layerPoint, offlineMapExtent))
                        {
                            await mapView.SetViewpointAsync(viewpoint);
                        }
                        else
                        {
                            await mapView.SetViewpointAsync(new Viewpoint(offlineMapExtent));
                        }
                    }
                }
                else
                {
                    await mapView.SetViewpointAsync(viewpoint);
                }
            }
        }
        /// <summary>
        /// Builds a basemap for any map, not only the main one, and attaches it through the static
        /// EsriModels.SetBasemap.
        /// </summary>
        public async Task ApplyBasemap(Map map, BasemapDescriptor basemapDescriptor)
        {
            var basemap = await CreateBasemap(basemapDescriptor);
            EsriModels.SetBasemap(map, basemap);
        }

        /// <summary>
        /// Returns the full extent of the base layer named after the descriptor, or null when the
        /// map has no basemap or no layer matches.
        /// </summary>
        public static Envelope GetExtents(Map map, BasemapDescriptor basemapDescriptor)
        {
            var basemapLayer = map.Basemap?.BaseLayers.FirstOrDefault(x => x.Name == basemapDescriptor.Name);
            if (basemapLayer != null)
                return basemapLayer.FullExtent;
            return null;
        }

        /// <summary>
        /// The result depends on Status: "online" asks the provider for a styled basemap, "offline"
        /// builds a stack of tile packages, and any other value gives an empty Basemap.
        /// </summary>
        private async Task<Basemap> CreateBasemap(BasemapDescriptor basemapDescriptor)
        {
            var basemap = new Basemap();
            if (basemapDescriptor.Status == "online")
            {
                basemap = _basemapsProvider.CreateOnlineBasemap(basemapDescriptor);    
                await basemap.LoadAsync();
                if (basemap.LoadStatus == LoadStatus.Loaded)
                {
                    var baseLayer = basemap.BaseLayers.FirstOrDefault();
                    if (baseLayer != null)
                    {
                        // The first layer takes the descriptor's name because LimitMapScale,
                        // ApplyMapViewpoint and GetExtents find layers by that name.
                        baseLayer.Name = basemapDescriptor.Name;
                        await baseLayer.LoadAsync();
                    }
                }
            }
            else if (basemapDescriptor.Status == "offline")
            {
                var basemapLayer = CreateBasemapLayerAsync(basemapDescriptor);
                if (basemapLayer != null)
                {
                    basemapLayer.Name = basemapDescriptor.Name;
                    // The labels package is found by suffix, so "Area1" looks for a descriptor
                    // named "Area1_Labels"; the lookup gives null when there is none.
                    var defaultBasemapLayer = CreateBasemapLayerAsync(FindDescriptorByName("Default"));
                    var basemapLayerLabels = CreateBasemapLayerAsync(FindDescriptorByName(basemapDescriptor.Name + "_Labels"));
                    // Layers are drawn in the order they are added: Default at the bottom, then
                    // the chosen package, then the labels on top.
                    basemap.BaseLayers.Add(defaultBasemapLayer);
                    basemap.BaseLayers.Add(basemapLayer);
                    await defaultBasemapLayer.LoadAsync();
                    await basemapLayer.LoadAsync();
                    if (basemapLayerLabels != null)
                    {
                        basemap.BaseLayers.Add(basemapLayerLabels);
                        await basemapLayerLabels.LoadAsync();
                    }
                }
            }
            return basemap;
        }
        /// <summary>
        /// Two separate Basemap instances are built from the same descriptor, and both are handed
        /// to SetBasemap instead of one shared instance.
        /// </summary>
        private async Task ApplyBasemapLayers(BasemapDescriptor basemapDescriptor)
        {
            var basemapMap = await CreateBasemap(basemapDescriptor);
            var basemapOvertaken = await CreateBasemap(basemapDescriptor);

            _mainMapModels.SetBasemap(basemapMap, basemapOvertaken);
        }

        /// <summary>
        /// The work is sent to the main dispatcher; on FailedToLoad the "Default" descriptor is
        /// applied.
        /// </summary>
        private async void Map_LoadStatusChanged(object sender, LoadStatusEventArgs e)
        {
            await QSDispatcher.MainDispatcher.Invoke(async () =>
            {
                if (e.Status == LoadStatus.FailedToLoad)
                    await SetCurrentBasemapDescriptor(FindDescriptorByName("Default"));
            });
        }

        /// <summary>
        /// Does nothing unless DecodeLastPosition produced a location; otherwise centers the view
        /// there at the stored scale.
        /// </summary>
        private async Task ApplyLastStoredPosition()
        {
            if (LastLocation != null)
            {
                await _mainMapViews.MapView.SetViewpointCenterAsync(LastLocation, LastPositionScale);
            }
        }

        /// <summary>
        /// Both values are reset first so an earlier position never survives a missing or bad
        /// string. The text must split into exactly three ';' tokens, which are decoded as
        /// longitude, latitude and scale. For example, "1;2" returns early, and a decoded scale of
        /// 250000000 is stored as 100000000. Decode errors are logged and leave the location null.
        /// </summary>
        public void DecodeLastPosition(string lastPos)
        {
            LastLocation = null;
            LastPositionScale = 0;
            if (lastPos is null)
            {
                return;
            }
            var tokens = lastPos.Split(';');
            if (tokens.Length != 3)
            {
                return;
            }
            try
            {
                var (longitude, latitude, scale) = Encodings.DecodePosition(lastPos);
                LastLocation = new MapPoint(longitude, latitude, QSSpatialReferences.Wgs84);
                LastPositionScale = scale;
                if (LastPositionScale > 100000000)
                {
                    LastPositionScale = 100000000;
                }
            }
            catch (Exception ex)
            {
                log.Error($"DecodeLastPosition {ex.ToString()}");
            }
        }

        /// <summary>
        /// If the stored name is unknown, the first descriptor is used, so the list must not be
        /// empty. An exception while applying the basemap or the position switches to "Default".
        /// </summary>
        public async Task InitializeLastUsedMap(string lastBasemap)
        {
            DecodeLastPosition(MapsSettings.Default.LastMapPosition);
            var basemapDescriptor = FindDescriptorByName(lastBasemap);
            if (basemapDescriptor == null)
                basemapDescriptor = BasemapDescriptors[0];
            try
            {
                await SetCurrentBasemapDescriptor(basemapDescriptor);
                await ApplyLastStoredPosition();
            }
            catch (Exception)
            {
                await SetCurrentBasemapDescriptor(FindDescriptorByName("Default"));
            }

        }
    }
}
