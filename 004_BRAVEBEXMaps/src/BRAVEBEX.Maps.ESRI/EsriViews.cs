/*
 * Builds the main 2D map view, a 2D preview map view and a 3D scene view, then binds the main
 * views to the given models' Map and Scene; the preview view gets no model here.
 */
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using BRAVEBEX.Maps.MapManagement.Manager;
using System.Drawing;

namespace BRAVEBEX.Maps.ESRI
{
    /// <summary>
    /// Views for Esri ArcGISRuntime API
    /// </summary>
    internal class EsriViews
    {
        public MapView MapView { get; }
        public SceneView SceneView { get; }
        public MapView PreviewMapView { get; }

        public EsriViews(EsriModels models)
        {
            MapView = new MapViewBuilder().Build();
            PreviewMapView = new MapViewBuilder().Build();

            // An alpha of 100 of 255 makes the selection about 39% opaque.
            SceneView = new SceneView
            {
                SelectionProperties = new SelectionProperties
                {
                    Color = Color.FromArgb(100, 0, 200, 255)
                },
                AtmosphereEffect = AtmosphereEffect.HorizonOnly
            };
            models.SetModelOnView(this);
        }
    }
}
