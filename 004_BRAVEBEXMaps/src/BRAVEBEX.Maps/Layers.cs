using Esri.ArcGISRuntime.Mapping;

namespace BRAVEBEX.Maps
{
    /// <summary>The same content as a layer of the 2D map and a layer of the 3D scene.</summary>
    internal record Layers(Layer MapLayer, Layer SceneLayer);
}
