/*
 * Immutable value records that pair a map with its extent, and a raster layer used on the map view
 * with the one used on the scene view.
 */
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;

namespace BRAVEBEX.Maps.Manager
{
    internal readonly record struct MapInfo(Map Map, Envelope Extent);

    internal readonly record struct RasterLayers(RasterLayer MapLayer, RasterLayer SceneLayer);
}
