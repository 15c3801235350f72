using Prism.Events;

namespace BRAVEBEX.Maps.Abstractions
{
    /// <summary>Payload: whether a flight-plan element is being edited.</summary>
    public class GeometryEditingEnabledEvent : PubSubEvent<bool> { }

    /// <summary>Payload: whether the measuring tool is active.</summary>
    public class MeasurementToolActivatedEvent : PubSubEvent<bool> { }
}
