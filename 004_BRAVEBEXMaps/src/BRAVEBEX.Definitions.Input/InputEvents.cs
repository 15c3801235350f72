using System.Collections.Generic;
using System.Windows;

namespace BRAVEBEX.Definitions.Input
{
    public enum InputEventType
    {
        SingleClick,
        ContextClick,
        MouseDown,
        MouseMove
    }

    /// <summary>Receives the map's input events while it has control of them.</summary>
    public interface IInputEventsHandler
    {
        void OnInputEventReceived(InputEventType inputEventType, Point point);
        void OnControlStatusChanged(bool hasControl);
    }

    public interface IMapEventsDispatcher
    {
        void RequestControl(IInputEventsHandler handler);
        void ReleaseControl(IInputEventsHandler handler);
    }

    /// <summary>
    /// Hands input events to one handler at a time: the last one that requested control.
    /// When it releases control, the handler that had it before gets it back.
    /// </summary>
    public abstract class InputEventsDispatcher : IMapEventsDispatcher
    {
        readonly List<IInputEventsHandler> _handlers = new();

        IInputEventsHandler? Current => _handlers.Count > 0 ? _handlers[^1] : null;

        public void RequestControl(IInputEventsHandler handler)
        {
            var previous = Current;
            if (previous == handler)
            {
                return;
            }
            _handlers.Remove(handler);
            _handlers.Add(handler);
            previous?.OnControlStatusChanged(false);
            handler.OnControlStatusChanged(true);
        }

        public void ReleaseControl(IInputEventsHandler handler)
        {
            bool hadControl = Current == handler;
            if (!_handlers.Remove(handler) || !hadControl)
            {
                return;
            }
            handler.OnControlStatusChanged(false);
            Current?.OnControlStatusChanged(true);
        }

        protected void OnInputEventReceived(InputEventType inputEventType, Point point)
        {
            Current?.OnInputEventReceived(inputEventType, point);
        }
    }
}
