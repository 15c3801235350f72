/*
 * Deep-copies ESRI maps and scenes layer by layer. MapCloneExtensions.CloneLayer rebuilds group
 * layers recursively and hands every other layer to Layer.Clone. EsriMapCloner builds a fresh Map
 * or Scene, copies its viewpoint and scale settings, and then fills in cloned operational, base
 * and reference layers in source order, which keeps the drawing order. Scenes also get a new
 * surface, but of the elevation sources only the raster ones are recreated.
 */
using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using log4net;

namespace BRAVEBEX.Maps.ESRI
{
    public static class MapCloneExtensions
    {
        /// <summary>
        /// Group layers are not passed to Clone here. They go through CloneInternal, which copies
        /// the group's own properties and recurses into each sublayer, so nested groups of any
        /// depth are rebuilt.
        /// </summary>
        public static Layer CloneLayer(this Layer layer)
        {
            if (layer is GroupLayer groupLayer)
                return CloneInternal(groupLayer);
            else
                return layer.Clone();
        }

        static Layer CloneInternal(GroupLayer sourceGroupLayer)
        {
            var groupLayer = new GroupLayer()
            {
                Id = sourceGroupLayer.Id,
                Name = sourceGroupLayer.Name,
                IsVisible = sourceGroupLayer.IsVisible,
                Opacity = sourceGroupLayer.Opacity,
                MaxScale = sourceGroupLayer.MaxScale,
                MinScale = sourceGroupLayer.MinScale,
            };

            // Each sublayer goes back through CloneLayer, so a group inside a group is handled the
            // same way.
            foreach (var srcSubLayer in sourceGroupLayer.Layers)
            {
                groupLayer.Layers.Add(srcSubLayer.CloneLayer());
            }

            return groupLayer;
        }

    }

    class EsriMapCloner
    {
        public static Map CloneMap(Map srcMap)
        {
            // The new map keeps the source's spatial reference, initial viewpoint and scale
            // limits. It starts with an empty Basemap, which stays empty when the source has none.
            Map dstMap = new Map(srcMap.SpatialReference)
            {
                InitialViewpoint = srcMap.InitialViewpoint,
                MaxScale = srcMap.MaxScale,
                MinScale = srcMap.MinScale,
                Basemap = new Basemap()
            };

            // Layers are added in source order, so the drawing order of the clone matches the
            // source.
            foreach(var srcOperationalLayer in srcMap.OperationalLayers)
            {
                dstMap.OperationalLayers.Add(srcOperationalLayer.CloneLayer());
            }
            
            if(srcMap.Basemap != null)
            {
                foreach(var srcBaseLayer in srcMap.Basemap.BaseLayers)
                {
                    dstMap.Basemap.BaseLayers.Add(srcBaseLayer.CloneLayer());
                }
                foreach(var srcReferenceLayer in srcMap.Basemap.ReferenceLayers)
                {
                    dstMap.Basemap.ReferenceLayers.Add(srcReferenceLayer.CloneLayer());
                }
            }
            return dstMap;
        }


        public static Scene CloneScene(Scene srcScene)
        {
            // No spatial reference is passed to the new Scene. It gets its own empty Basemap and
            // Surface, which stay empty when the source has none.
            Scene dstScene = new Scene()
            {
                InitialViewpoint = srcScene.InitialViewpoint,
                Basemap = new Basemap(),
                BaseSurface = new Surface(),
            };

            foreach (var srcOperationalLayer in srcScene.OperationalLayers)
            {
                dstScene.OperationalLayers.Add(srcOperationalLayer.CloneLayer());
            }

            if (srcScene.Basemap != null)
            {
                foreach (var srcBaseLayer in srcScene.Basemap.BaseLayers)
                {
                    dstScene.Basemap.BaseLayers.Add(srcBaseLayer.CloneLayer());
                }
                foreach (var srcReferenceLayer in srcScene.Basemap.ReferenceLayers)
                {
                    dstScene.Basemap.ReferenceLayers.Add(srcReferenceLayer.CloneLayer());
                }
            }

            if(srcScene.BaseSurface != null)
            {
                foreach (var srcElevationSource in srcScene.BaseSurface.ElevationSources)
                {
                    ElevationSource e = null;

                    // Only raster elevation sources are recreated, from their file names. Every
                    // other kind leaves e null and is dropped, including the
                    // ArcGISTiledElevationSource that EsriMapSetup adds.
                    if(srcElevationSource is RasterElevationSource srcRasterElevationSource)
                    {
                        e = new RasterElevationSource(srcRasterElevationSource.FileNames);
                    }

                    if (e != null)
                    {
                        dstScene.BaseSurface.ElevationSources.Add(e);
                    }
                }

                // The enabled flag is copied even when no elevation source was carried over.
                dstScene.BaseSurface.IsEnabled = srcScene.BaseSurface.IsEnabled;
            }
            return dstScene;
        }
    }

}
