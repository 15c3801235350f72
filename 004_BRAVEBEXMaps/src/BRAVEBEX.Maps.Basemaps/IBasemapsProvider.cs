/*
 * Contract for a basemap source: list its descriptors and build a Basemap from one.
 */
using System.Collections.Generic;
using Esri.ArcGISRuntime.Mapping;

namespace BRAVEBEX.Maps.Basemaps
{
    interface IBasemapsProvider
    {
        IReadOnlyCollection<BasemapDescriptor> GetBasemapDescriptors();
        
        Basemap CreateBasemap(BasemapDescriptor basemapDescriptor);
    }
}
