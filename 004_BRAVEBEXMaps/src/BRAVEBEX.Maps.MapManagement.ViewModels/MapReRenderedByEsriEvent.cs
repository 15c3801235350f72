using Prism.Events;

namespace BRAVEBEX.Maps.MapManagement.ViewModels
{
    /// <summary>
    /// Published after the displayed map or scene view has been switched,
    /// so that basemap image adjustments can be applied again.
    /// </summary>
    class MapReRenderedByEsriEvent : PubSubEvent
    {
    }
}
