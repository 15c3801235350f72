/*
 * Turns mouse and touch gestures on the main map view into generic input events. A gesture handler
 * bound to the view sorts presses by how long they last, and each kind is forwarded to
 * OnInputEventReceived with its matching InputEventType.
 */
using Geo;
using Geo.Geometries;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Definitions.Input;
using BRAVEBEX.Maps.ESRI;

namespace BRAVEBEX.Maps.Manager;

/// <summary>
/// Menedżer obsługi interakcji z mapami (kliknięcia, przeciąganie)
/// </summary>
class MapEventsDispatcher : InputEventsDispatcher, IMapEventsDispatcher
{
    public MapEventsDispatcher(EsriViews mainMapContext)
    {
        // 200 and 500 fill the same constructor slots that MapViewService names
        // maxShortClickTimeMS and minLongClickTimeMS, and true enables touch input.
        var mouseAndTouchHandler = new MouseAndTouchHandler(mainMapContext.MapView, 200, 500, true);

        mouseAndTouchHandler.ShortClickAction += (point, pos) => OnInputEventReceived(InputEventType.SingleClick, point);
        // A long press is reported as ContextClick, and every subscription here drops the second
        // callback argument.
        mouseAndTouchHandler.LongClickAction += (point, pos) => OnInputEventReceived(InputEventType.ContextClick, point);
        mouseAndTouchHandler.MouseDownAction += (point, pos) => OnInputEventReceived(InputEventType.MouseDown, point);
        mouseAndTouchHandler.DraggedAction += (point, pos) => OnInputEventReceived(InputEventType.MouseMove, point);

    }
}
