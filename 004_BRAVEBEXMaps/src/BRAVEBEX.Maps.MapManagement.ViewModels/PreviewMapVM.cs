/*
 * Creates a stand-alone MapView for previews. Attribution text is hidden, and zooming and the
 * magnifier are disabled.
 */
using Esri.ArcGISRuntime.UI.Controls;

namespace BRAVEBEX.Maps.MapManagement.ViewModels
{
    internal class PreviewMapVM
    {
        public PreviewMapVM()
        {
            PreviewMapView = new MapView();
            PreviewMapView.IsAttributionTextVisible = false;
            // A fresh options object is assigned first, so the two flags below are set on options
            // that this view owns.
            PreviewMapView.InteractionOptions = new Esri.ArcGISRuntime.UI.MapViewInteractionOptions();
            PreviewMapView.InteractionOptions.IsZoomEnabled = false;
            PreviewMapView.InteractionOptions.IsMagnifierEnabled = false;
        }

        public MapView PreviewMapView { get; }
    }
}
