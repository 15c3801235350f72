using BRAVEBEX.Definitions.Geodesy;
using Prism.Events;

namespace BRAVEBEX.Missions.Elements.Definitions
{
    /// <summary>A mission offered on the mission-selection map.</summary>
    public class PreviewableMission
    {
        public string Name { get; set; } = "";
        public GeoPosition GeoPoint { get; set; }
    }

    /// <summary>Published by the missions module with the missions to show.</summary>
    public class MissionPreviewsChangedEvent : PubSubEvent<PreviewableMission[]> { }

    public class MissionPreviewsRequestedEvent : PubSubEvent { }

    public class MissionMapPreviewSelectedEvent : PubSubEvent<PreviewableMission> { }

    public class MissionMapPreviewDeselectedEvent : PubSubEvent { }
}
