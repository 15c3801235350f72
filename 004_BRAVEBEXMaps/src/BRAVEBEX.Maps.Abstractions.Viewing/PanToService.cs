using System.Collections.Generic;
using System.Linq;
using BRAVEBEX.Definitions.Geodesy;

namespace BRAVEBEX.Maps.Abstractions.Viewing
{
    /// <summary>Pans to the aircraft and mission positions that their owning modules hand in; without them there is nothing to pan to.</summary>
    public class PanToService : IPanToService
    {
        private readonly IViewpointService _viewpointService;

        public GeoPosition? UavPosition { get; set; }
        public IReadOnlyCollection<GeoPosition> MissionPositions { get; set; } = new List<GeoPosition>();

        public PanToService(IViewpointService viewpointService)
        {
            _viewpointService = viewpointService;
        }

        public void PanToUAV()
        {
            if (UavPosition is GeoPosition uav)
                _viewpointService.PanToPoint(uav.Latitude, uav.Longitude);
        }

        public void PanToMission()
        {
            if (MissionPositions.Any())
                _ = _viewpointService.PanToGeopoints(MissionPositions);
        }
    }
}
