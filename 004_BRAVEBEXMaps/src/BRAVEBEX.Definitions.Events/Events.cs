using System;
using Prism.Events;

namespace BRAVEBEX.Definitions.Events
{
    public class ProStatusChangedEventArgs : EventArgs
    {
        public bool IsProEnabled { get; init; }
    }

    public class ProStatusChangedEvent : PubSubEvent<ProStatusChangedEventArgs> { }

    /// <summary>Payload: index of the map action tab to show.</summary>
    public class SetTabFromMapActionTabsEvent : PubSubEvent<int> { }
}
