/*
 * Defines mission element kinds and KML/shapefile geometry types, and the description a module
 * publishes to request a new element. It also holds the Prism pub/sub events around element
 * creation and a start/end flight leg.
 */
using System.Collections.Generic;
using BRAVEBEX.Definitions.Geodesy;
using Prism.Events;

namespace BRAVEBEX.Missions.Elements
{
    /// <summary>Kind of geometry read from KML/shapefile data.</summary>
    public enum QSGeoType
    {
        /// <summary>
        /// Invalid comes first, so it is the value of an unset QSGeoType.
        /// </summary>
        Invalid,
        Point,
        Polyline,
        Polygon
    }

    public enum ElementType
    {
        Area,
        Corridor,
        WorkingZone,
        NoFlyZone
    }

    /// <summary>A mission element to be created by the missions module.</summary>
    public class ElementDescription
    {
        public ElementType ElementType { get; set; }
        public string ElementName { get; set; } = "";
        /// <summary>
        /// Defaults to an empty list, so subscribers see null only if a publisher assigns it.
        /// </summary>
        public IReadOnlyList<GeoPosition> GeoPoints { get; set; } = new List<GeoPosition>();
        public bool Editable { get; set; }
    }

    public static class ElementEvents
    {
        public class ElementsCreationStarted : PubSubEvent { }

        public class CreateElementRequested : PubSubEvent<ElementDescription> { }

        public class ElementsCreationFinished : PubSubEvent { }
    }

    public class FlightLeg
    {
        public GeoPosition Start { get; set; }
        public GeoPosition End { get; set; }
    }
}
