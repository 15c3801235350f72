/*
 * Builds one set of ESRI models and views and hangs the map services of the IMapVM around them, so
 * the graphics, basemap, query, viewpoint and map-view services all act on the same MapView and
 * SceneView. The constructor creates these objects in a fixed order, because later services take
 * earlier ones as inputs. CopyMapSetup is a separate static helper. It clones the layers of one
 * GeoView into another through EsriMapCloner, refills the graphics overlays that match, and then
 * aligns the viewpoint.
 */
using Esri.ArcGISRuntime.UI.Controls;
using BRAVEBEX.Definitions.Elevation;
using BRAVEBEX.Definitions.Workspace;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.Abstractions.Graphics;
using BRAVEBEX.Maps.Abstractions.Viewing;
using BRAVEBEX.Maps.Basemaps;
using BRAVEBEX.Maps.MapManagement.ViewModels;
using BRAVEBEX.Maps.MapManagement.Services;
using BRAVEBEX.Maps.Manager;
using BRAVEBEX.Maps.Properties;
using System.IO.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;
using GenericViews.Dialogs;
using Esri.ArcGISRuntime.Mapping;

namespace BRAVEBEX.Maps.ESRI
{
	internal class EsriMapSetup: IMapVM
    {
        #region IMapSetup
        public MapView MapView { get; }

        public SceneView SceneView { get; }

        public GraphicsOverlayManager GraphicsOverlayManager { get; }

        public IGraphicsService GraphicsService { get; }

        public BasemapManager BasemapManager { get; }

        public IMapQueryManager MapQueryManager { get; }

        public IViewpointService ViewpointService { get; }

        public IMapViewService MapViewService { get; }

        #endregion
        public IElevationManager ElevationManager { get; }

        public EsriMapSetup(IMessageBoxService msgBoxService, IMapModeSelector mapModeSelector, IElevationManager elevationManager, MapsWorkspace mapsWorkspace)
        {
            ElevationManager = elevationManager;
            var models = new EsriModels();
            var views = new EsriViews(models);
            // The tiled elevation source is added only when the scene view already has a scene.
            // Otherwise the null-conditional skips the whole call.
            views.SceneView.Scene?.BaseSurface.ElevationSources.Add(new ArcGISTiledElevationSource());
            MapView = views.MapView;
            SceneView = views.SceneView;
            GraphicsOverlayManager = new GraphicsOverlayManager(views);
            // GraphicsService wraps the overlay manager built on the line above, so these two
            // assignments must keep this order.
            GraphicsService = new GraphicsService(GraphicsOverlayManager);
            BasemapManager = new BasemapManager(models, views, msgBoxService, new BasemapsProvider(new FileSystem(), mapsWorkspace));
            // Basemap discovery runs before the basemap named in the saved settings is restored.
            BasemapManager.FindAvailableBasemaps();
            BasemapManager.InitializeLastUsedMap(MapsSettings.Default.LastBasemapName);
            MapQueryManager = new MapQueryManager(views);
            ViewpointService = new BRAVEBEX.Maps.MapManagement.Services.ViewpointService(mapModeSelector, views, elevationManager);
            MapViewService = new Manager.MapViewService(views);
        }

        public static async Task CopyMapSetup(GeoView dst, GeoView src)
        {
            // Layers are cloned only when both views are of the same kind. A MapView paired with a
            // SceneView keeps its current map or scene. LoadAsync is awaited so that the clone has
            // finished loading before the overlays and viewpoint are touched.
            if (dst is MapView dstMap && src is MapView srcMap)
            {
                dstMap.Map = EsriMapCloner.CloneMap(srcMap.Map);
                await dstMap.Map.LoadAsync();
            }
            else if (dst is SceneView dstScene && src is SceneView srcScene)
            {
                dstScene.Scene = EsriMapCloner.CloneScene(srcScene.Scene);
                await dstScene.Scene.LoadAsync();
            }

            // Copy all graphics overlays.
            foreach (var srcOverlay in src.GraphicsOverlays)
            {
                // Overlays are paired by Id. A source overlay without a counterpart is skipped,
                // and destination overlays with no source stay untouched.
                var dstOverlay = dst.GraphicsOverlays.Where(x => x.Id == srcOverlay.Id).FirstOrDefault();
                if (dstOverlay != null)
                {
                    // Clearing first leaves the destination with exactly the source graphics, so
                    // repeated copies do not pile up duplicates.
                    dstOverlay.Graphics.Clear();
                    foreach (var graphic in srcOverlay.Graphics)
                    {
                        // A new Graphic is built from the source's geometry, attributes and
                        // symbol, and its visibility, selection state and z-index are carried
                        // over.
                        var newGraphic = new Esri.ArcGISRuntime.UI.Graphic(graphic.Geometry, graphic.Attributes, graphic.Symbol) 
                        { 
                            IsVisible = graphic.IsVisible, 
                            IsSelected = graphic.IsSelected,
                            ZIndex = graphic.ZIndex
                        };

                        dstOverlay.Graphics.Add(newGraphic);
                    }
                }
            }

            // Synchronize views.
            if (dst is MapView)
            {
                // A MapView destination takes the center-and-scale viewpoint of the source,
                // whatever kind of view the source is. If there is no viewpoint yet (null), the
                // destination is left as it was.
                var currentViewpoint = src.GetCurrentViewpoint(ViewpointType.CenterAndScale);
                if (currentViewpoint != null)
                {
                    dst.SetViewpoint(currentViewpoint);
                }
            }
            else if (dst is SceneView dstScene2 && src is SceneView srcScene2)
            {
                // Between two scene views the whole camera is copied, so position, heading and
                // pitch match.
                dstScene2.SetViewpointCamera(srcScene2.Camera);
            }
        }
          
	}
}
