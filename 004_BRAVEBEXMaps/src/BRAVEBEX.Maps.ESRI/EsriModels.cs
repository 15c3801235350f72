/*
 * Owns one 2D Map and one 3D Scene and keeps them in step: most methods apply one change to both,
 * taking a map layer and a scene layer as a pair. SetModelOnView binds the two models to a view.
 * SetBasemap swaps basemaps but carries over base layers whose Id starts with the custom prefix.
 * It relays each new basemap's load-status changes through MapBasemapLoaded and
 * SceneBasemapLoaded, then raises BasemapReplaced and BasemapLayersCompleted. Other methods remove
 * layers by Id prefix, copy layers from another map, set image adjustment on base layers and
 * rebuild the scene's elevation surface.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Mapping;
using BRAVEBEX.Maps.MapManagement.Manager;
using BRAVEBEX.Maps.MapManagement.Interface;

namespace BRAVEBEX.Maps.ESRI
{
    /// <summary>
    /// Models for Esri ArcGISRuntime API
    /// </summary>
    internal class EsriModels : IMapOperationalLayersService
    {
        /// <summary>
        /// The events start with empty handlers, so they can be raised directly, as the relay
        /// handlers below do, even with no subscriber.
        /// </summary>
        public event Action<Esri.ArcGISRuntime.LoadStatusEventArgs> MapBasemapLoaded = (a) => { }; // Custom event for signalling basemaps loaded.
        public event Action<Esri.ArcGISRuntime.LoadStatusEventArgs> SceneBasemapLoaded = (a) => { }; // Custom event for signalling basemaps loaded.
        public event Action BasemapReplaced = () => { }; // Custom event for signalling end of basemaps loading
        public event Action BasemapLayersCompleted = () => { }; // Custom event for signalling basemaps loaded.

        /// <summary>
        /// Base layers whose Id starts with this prefix are kept when SetBasemap swaps the basemap;
        /// all other base layers are dropped.
        /// </summary>
        public const string CustomBaseLayerPrefix = "qbase";
        /// <summary>
        /// Created once and never replaced, so views bound by SetModelOnView keep showing these
        /// same instances.
        /// </summary>
        private Map Map { get; } = new Map();
        private Scene Scene { get; } = new Scene();


        public void SetModelOnView(EsriViews view)
        {
            view.MapView.Map = Map;
            view.SceneView.Scene = Scene;
        }

        /// <summary>
        /// The Contains check keeps a layer from being added twice on this path, and lets removing
        /// an absent layer do nothing.
        /// </summary>
        private void CheckedAdd(LayerCollection layers, Layer layer)
        {
            if (!layers.Contains(layer))
            {
                layers.Add(layer);
            }
        }
        private void CheckedRemove(LayerCollection layers, Layer layer)
        {
            if (layers.Contains(layer))
            {
                layers.Remove(layer);
            }
        }

        public void AddOperationalLayer(Esri.ArcGISRuntime.Mapping.Layer mapLayer, Esri.ArcGISRuntime.Mapping.Layer sceneLayer)
        {
            CheckedAdd(Map.OperationalLayers, mapLayer);
            CheckedAdd(Scene.OperationalLayers, sceneLayer);
        }
        public void RemoveOperationalLayer(Esri.ArcGISRuntime.Mapping.Layer mapLayer, Esri.ArcGISRuntime.Mapping.Layer sceneLayer)
        {
            CheckedRemove(Map.OperationalLayers, mapLayer);
            CheckedRemove(Scene.OperationalLayers, sceneLayer);
        }
        /// <summary>
        /// Matches on Id, not Name, by prefix: "qbase" also removes "qbase2".
        /// </summary>
        public void RemoveAllOperationalLayersIdStartingWith(string layerIdentifier)
        {
            RemoveAllLayersWithId(Map.OperationalLayers, layerIdentifier);
            RemoveAllLayersWithId(Scene.OperationalLayers, layerIdentifier);
        }
        public void RemoveAllBaseLayersIdStartingWith(string layerIdentifier)
        {
            if (Map.Basemap != null)
            {
                RemoveAllLayersWithId(Map.Basemap.BaseLayers, layerIdentifier);
            }
            if (Scene.Basemap != null)
            {
                RemoveAllLayersWithId(Scene.Basemap.BaseLayers, layerIdentifier);
            }
        }
        /// <summary>
        /// Walks backwards so that RemoveAt(i) only shifts entries already visited. With inv true
        /// the test is reversed and non-matching layers are removed. Each removed layer is hidden
        /// and has its load cancelled first.
        /// </summary>
        private static void RemoveAllLayersWithId(LayerCollection layers, string name, bool inv = false)
        {
            if (layers == null)
            {
                return;
            }

            for (var i = layers.Count - 1; i >= 0; i--)
            {
                var l = layers[i];
                if (inv ? !l.Id.StartsWith(name) : l.Id.StartsWith(name))
                {
                    l.IsVisible = false;
                    l.CancelLoad();
                    layers.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Example: base layers with Ids "qbase1", "streets" and "qbase2" lose "streets", and
        /// "qbase1" and "qbase2" are moved into the new basemap. Reference layers are not carried
        /// over.
        /// </summary>
        public static void SetBasemap(GeoModel model, Basemap basemap)
        {
            RemoveAllLayersWithId(model.Basemap?.BaseLayers, CustomBaseLayerPrefix, true);
            // Snapshot the surviving custom layers before Clear empties the collection they sit
            // in.
            var allLayers = model.Basemap?.BaseLayers.ToArray();
            model.Basemap?.BaseLayers.Clear();
            model.Basemap?.ReferenceLayers.Clear();
            model.Basemap = null;
            model.Basemap = basemap;
            // allLayers is null when the model had no basemap before, so nothing is carried over.
            if (allLayers != null)
            {
                foreach (var l in allLayers)
                    if (model.Basemap.BaseLayers != null)
                    {
                        model.Basemap.BaseLayers.Add(l);
                    }
            }
        }
        /// <summary>
        /// Unsubscribing from the old basemaps first stops their late load events from reaching the
        /// public events after the swap.
        /// </summary>
        public void SetBasemap(Basemap basemapMap, Basemap basemapScene)
        {
            // Basemaps
            if (Map.Basemap != null)
            {
                Map.Basemap.LoadStatusChanged -= OnMapBasemapLoadStatusChanged;
            }

            if (Scene.Basemap != null)
            {
                Scene.Basemap.LoadStatusChanged -= OnSceneBasemapLoadStatusChanged;
            }

            SetBasemap(Map, basemapMap);
            SetBasemap(Scene, basemapScene);
            basemapMap.LoadStatusChanged += OnMapBasemapLoadStatusChanged;
            basemapScene.LoadStatusChanged += OnSceneBasemapLoadStatusChanged;
            // Both events fire right after the swap without waiting for loading; load progress
            // arrives later through the relay handlers.
            BasemapReplaced?.Invoke();
            BasemapLayersCompleted?.Invoke();
        }

        private void OnSceneBasemapLoadStatusChanged(object sender, Esri.ArcGISRuntime.LoadStatusEventArgs e)
        {
            SceneBasemapLoaded(e);
        }

        private void OnMapBasemapLoadStatusChanged(object sender, Esri.ArcGISRuntime.LoadStatusEventArgs e)
        {
            MapBasemapLoaded(e);
        }

        /// <summary>
        /// Does nothing for a view whose basemap is null, and unlike CheckedAdd it does not check
        /// for duplicates.
        /// </summary>
        public void AddBasemapLayers(Esri.ArcGISRuntime.Mapping.Layer forMap, Esri.ArcGISRuntime.Mapping.Layer forScene)
        {
            Map.Basemap?.BaseLayers.Add(forMap);
            Scene.Basemap?.BaseLayers.Add(forScene);
        }

        /// <summary>
        /// Matches on Name, not Id, and takes the first match; either element is null when that
        /// model has no basemap or no matching layer.
        /// </summary>
        public (Esri.ArcGISRuntime.Mapping.Layer, Esri.ArcGISRuntime.Mapping.Layer) GetBasemapLayerByName(string layerName)
        {
            Esri.ArcGISRuntime.Mapping.Layer mapBaseLayer = Map.Basemap?.BaseLayers.FirstOrDefault(x => x.Name == layerName);
            Esri.ArcGISRuntime.Mapping.Layer sceneBaseLayer = Scene.Basemap?.BaseLayers.FirstOrDefault(x => x.Name == layerName);

            return (mapBaseLayer, sceneBaseLayer);
        }

        /// <summary>
        /// Reads and sets scale limits on the 2D Map only; the Scene is left unchanged.
        /// </summary>
        public (double min, double max) GetMapScale() => (Map.MinScale, Map.MaxScale);

        public void SetMapScale(double minScale, double maxScale)
        {
            Map.MinScale = minScale;
            Map.MaxScale = maxScale;
        }
        /// <summary>
        /// Only ImageAdjustmentLayer instances are changed; other layers and any other adjustment
        /// type are skipped.
        /// </summary>
        private void SetImageAdjustment(LayerCollection layerCollection, ImageAdjustmentType adjustmentType, double value)
        {
            foreach (var layer in layerCollection)
            {
                if (layer is ImageAdjustmentLayer imageAdjustmentLayer)
                {
                    switch (adjustmentType)
                    {
                        case ImageAdjustmentType.Brightness:
                            imageAdjustmentLayer.Brightness = value;
                            break;

                        case ImageAdjustmentType.Contrast:
                            imageAdjustmentLayer.Contrast = value;
                            break;

                        case ImageAdjustmentType.Gamma:
                            imageAdjustmentLayer.Gamma = value;
                            break;
                    }
                }
            }
        }
        internal void SetBasemapImageAdjustment(ImageAdjustmentType type, double value)
        {
            if (Map.Basemap != null)
            {
                SetImageAdjustment(Map.Basemap.BaseLayers, type, value);
            }

            if (Scene.Basemap != null)
            {
                SetImageAdjustment(Scene.Basemap.BaseLayers, type, value);
            }
        }
        /// <summary>
        /// Fills only the 2D Map. Each layer is cloned and every clone gets the same Id, so
        /// RemoveAllOperationalLayersIdStartingWith(layersId) can remove them all later. Each load
        /// is awaited before the next clone is added. Base layers are copied only when both maps
        /// have a basemap.
        /// </summary>
        internal async Task AddBasemapAndOperationalLayers(Map map, string layersId)
        {
            if (map.Basemap != null && Map.Basemap != null)
            {
                foreach (var l in map.Basemap.BaseLayers)
                {
                    var layer = l.Clone();
                    layer.Id = layersId;
                    Map.Basemap.BaseLayers.Add(layer);
                    await layer.LoadAsync();
                }
            }
            foreach (var l in map.OperationalLayers)
            {
                var layer = l.Clone();
                layer.Id = layersId;
                Map.OperationalLayers.Add(layer);
                await layer.LoadAsync();
            }
        }
        /// <summary>
        /// Adds the given instances as they are, with no cloning or duplicate check. Basemap lists
        /// are skipped when that basemap is null, while operational lists are always added.
        /// </summary>
        internal void AddLayers(System.Collections.Generic.IReadOnlyList<Layer> map_BasemapLayers, System.Collections.Generic.IReadOnlyList<Layer> map_OperationalLayers, System.Collections.Generic.IReadOnlyList<Layer> scene_BasemapLayers, System.Collections.Generic.IReadOnlyList<Layer> scene_OperationalLayers)
        {
            if (Map.Basemap != null)
            {
                foreach (var l in map_BasemapLayers)
                {
                    Map.Basemap.BaseLayers.Add(l);
                }
            }

            foreach (var l in map_OperationalLayers)
            {
                Map.OperationalLayers.Add(l);
            }

            if (Scene.Basemap != null)
            {
                foreach (var l in scene_BasemapLayers)
                {
                    Scene.Basemap.BaseLayers.Add(l);
                }
            }

            foreach (var l in scene_OperationalLayers)
            {
                Scene.OperationalLayers.Add(l);
            }
        }

        /// <summary>
        /// Each call replaces the surface. When isProEnabled is false, or both sources are null,
        /// the surface has no elevation sources. Each source is loaded before it is added, with the
        /// tile source ahead of the TIF source.
        /// </summary>
        public async Task AddElevationSources(bool isProEnabled, ElevationSource offlineTileSource, ElevationSource offlineTifSource)
        {
            // 3D Surface
            Scene.BaseSurface = new Surface { Name = "Elevation Surface" };
            Scene.BaseSurface.ElevationSources.Clear();
            if (isProEnabled)
            {
                if (offlineTileSource != null)
                {
                    await offlineTileSource.LoadAsync();
                    Scene.BaseSurface.ElevationSources.Add(offlineTileSource);
                }

                if (offlineTifSource != null)
                {
                    await offlineTifSource.LoadAsync();
                    Scene.BaseSurface.ElevationSources.Add(offlineTifSource);
                }
            }

            await Scene.BaseSurface.LoadAsync();
        }

    }
}
