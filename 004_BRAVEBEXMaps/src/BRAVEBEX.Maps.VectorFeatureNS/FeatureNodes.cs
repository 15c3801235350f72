using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Ogc;

namespace BRAVEBEX.Maps.VectorFeatureNS
{
    /// <summary>One shapefile feature as loaded into the map's and the scene's layer.</summary>
    internal record Features(Feature ForMap, Feature ForScene);

    /// <summary>One KML node as loaded into the map's and the scene's dataset.</summary>
    internal record KmlNodes(KmlNode ForMap, KmlNode ForScene);
}
