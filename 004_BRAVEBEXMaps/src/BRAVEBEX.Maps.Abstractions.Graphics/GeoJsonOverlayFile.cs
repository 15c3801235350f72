using Esri.ArcGISRuntime.UI;

namespace BRAVEBEX.Maps.Abstractions.Graphics
{
    /// <summary>A GeoJSON file on disk and the overlays filled from it.</summary>
    public class GeoJsonOverlayFile
    {
        public GeoJsonOverlayFile(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
        public GraphicsOverlay? MilSpecSymbolsOverlay { get; set; }
        public GraphicsOverlay? GenericSymbolsOverlay { get; set; }
        public GraphicsOverlay? LineOverlay { get; set; }
    }
}
