/*
 * Holds the EsriViews given to its constructor as its IMapQueryManager implementation; no query
 * members are defined here.
 */
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.ESRI;

namespace BRAVEBEX.Maps.Manager
{
    internal class MapQueryManager : IMapQueryManager
    {
        private readonly EsriViews _views;

        public MapQueryManager(EsriViews views)
        {
            _views = views;
        }
    }
}
