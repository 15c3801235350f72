namespace Esri.ArcGISRuntime.UI
{
    /// <summary>
    /// For visual elements that are only valid while the AVM is bound to a given GeoView, such as scale bar or mini-map.
    /// </summary>
    public interface IViewOverlay
    {
        void ArrangeOverlay(ViewOverlayArrangeParameters parameters);
    }
}
