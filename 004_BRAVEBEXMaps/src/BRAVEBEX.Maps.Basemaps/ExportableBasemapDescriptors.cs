/*
 * Gives a fixed set of three online tiled map services, each with a localized description, as
 * candidates for export.
 */
using BRAVEBEX.Maps;
using BRAVEBEX.Maps.ESRI;
using BRAVEBEX.Maps.Basemaps;
using System.Collections.Generic;

namespace BRAVEBEX.Maps.Basemaps
{
    class ExportableBasemapDescriptors
    {
        /// <summary>
        /// Builds a new list on each call, so a caller may change it freely. The English names here
        /// differ from the localized names that ArcGISBasemapsProvider matches.
        /// </summary>
        public static List<BasemapDescriptor> GetBasemapDescriptors()
        {
            return new List<BasemapDescriptor>()
            {
                new BasemapDescriptor(){ Name = "World Imagery", Source = "https://tiledbasemaps.arcgis.com/arcgis/rest/services/World_Imagery/MapServer", Status = "online", Description= BRAVEBEX.Definitions.Localization.Language.ExportMapManager_WorldImageryDescription},
                new BasemapDescriptor(){ Name = "World Street", Source = "https://tiledbasemaps.arcgis.com/arcgis/rest/services/World_Street_Map/MapServer", Status = "online", Description= BRAVEBEX.Definitions.Localization.Language.ExportMapManager_WorldStreetDescription},
                new BasemapDescriptor(){ Name = "World Topo", Source = "https://tiledbasemaps.arcgis.com/arcgis/rest/services/World_Topo_Map/MapServer", Status = "online", Description= BRAVEBEX.Definitions.Localization.Language.ExportMapManager_WorldTopoDescription}
            };
        }
    }
}
