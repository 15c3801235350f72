/*
 * Pressed, Moved and Released share the press state (_pressed, _dragged, _pressPoint, _pressTime),
 * so a gesture only counts when it runs press, moves, release in that order. A release or move
 * with no press before it is ignored. The right button bypasses this state and raises a long click
 * immediately. Every raised event computes the map position at that moment.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using BRAVEBEX.Definitions.Geodesy;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.UI.Controls;

namespace BRAVEBEX.Definitions.Input
{
    /// <summary>
    /// Turns mouse (and optionally touch) input on a map view into clicks, long clicks and drags,
    /// each with the screen point and the WGS84 map position under it.
    /// A press released within the short-click time without dragging is a short click; one held at least
    /// the long-click time (or a right click) is a long click.
    /// </summary>
    public class MouseAndTouchHandler
    {
        readonly MapView _mapView;
        readonly int _maxShortClickTimeMS;
        readonly int _minLongClickTimeMS;
        readonly Stopwatch _pressTime = new();
        /// <summary>
        /// Screen point of the current press; drag distance is measured from here, not from the
        /// last move.
        /// </summary>
        Point _pressPoint;
        /// <summary>
        /// True from a press until its release; it is what lets moves and releases with no press be
        /// ignored.
        /// </summary>
        bool _pressed;
        /// <summary>
        /// Once set, stays true until the next press, so a drag never ends in a click.
        /// </summary>
        bool _dragged;

        public event Action<Point, GeoPosition?>? ShortClickAction;
        public event Action<Point, GeoPosition?>? LongClickAction;
        public event Action<Point, GeoPosition?>? MouseDownAction;
        public event Action<Point, GeoPosition?>? DraggedAction;

        public MouseAndTouchHandler(MapView mapView, int maxShortClickTimeMS, int minLongClickTimeMS, bool useTouch)
        {
            _mapView = mapView;
            _maxShortClickTimeMS = maxShortClickTimeMS;
            _minLongClickTimeMS = minLongClickTimeMS;

            mapView.PreviewMouseLeftButtonDown += (s, e) => { if (!IsFromTouch(e, useTouch)) Pressed(e.GetPosition(mapView)); };
            mapView.PreviewMouseLeftButtonUp += (s, e) => { if (!IsFromTouch(e, useTouch)) Released(e.GetPosition(mapView)); };
            mapView.PreviewMouseMove += (s, e) => { if (!IsFromTouch(e, useTouch)) Moved(e.GetPosition(mapView)); };
            // Right-button release raises a long click at once, with no timing or drag check and
            // no touch filter.
            mapView.PreviewMouseRightButtonUp += (s, e) => Raise(LongClickAction, e.GetPosition(mapView));
            if (useTouch)
            {
                mapView.PreviewTouchDown += (s, e) => Pressed(e.GetTouchPoint(mapView).Position);
                mapView.PreviewTouchUp += (s, e) => Released(e.GetTouchPoint(mapView).Position);
                mapView.PreviewTouchMove += (s, e) => Moved(e.GetTouchPoint(mapView).Position);
            }
        }

        // with touch handled directly, the mouse events WPF promotes from touch would count twice
        static bool IsFromTouch(MouseEventArgs e, bool useTouch) => useTouch && e.StylusDevice != null;

        void Pressed(Point point)
        {
            _pressed = true;
            _dragged = false;
            _pressPoint = point;
            // Restart resets the elapsed time to zero for each new press.
            _pressTime.Restart();
            Raise(MouseDownAction, point);
        }

        void Moved(Point point)
        {
            if (!_pressed)
            {
                return;
            }
            // Movement below the system drag distance on both axes is treated as jitter; once
            // either axis reaches it, every later move of this press raises DraggedAction, even
            // back near the start point.
            if (!_dragged && Math.Abs(point.X - _pressPoint.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(point.Y - _pressPoint.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            _dragged = true;
            Raise(DraggedAction, point);
        }

        void Released(Point point)
        {
            if (!_pressed)
            {
                return;
            }
            _pressed = false;
            // Stopping freezes the elapsed time that the thresholds below compare against.
            _pressTime.Stop();
            if (_dragged)
            {
                return;
            }
            // Presses between the two limits raise nothing: with 300 and 800 ms, a 500 ms press is
            // neither a short nor a long click.
            if (_pressTime.ElapsedMilliseconds <= _maxShortClickTimeMS)
            {
                Raise(ShortClickAction, point);
            }
            else if (_pressTime.ElapsedMilliseconds >= _minLongClickTimeMS)
            {
                Raise(LongClickAction, point);
            }
        }

        void Raise(Action<Point, GeoPosition?>? action, Point point)
        {
            // The map position is only computed when a handler is attached, because the
            // null-conditional call skips evaluating its arguments.
            action?.Invoke(point, ToGeoPosition(point));
        }

        GeoPosition? ToGeoPosition(Point point)
        {
            MapPoint? location = _mapView.ScreenToLocation(point);
            // When the view has no map location for the point, handlers get null instead of a
            // position.
            if (location is null)
            {
                return null;
            }
            var wgs84 = (MapPoint)GeometryEngine.Project(location, SpatialReferences.Wgs84);
            // The projected Y and X are passed in that order, with a zero third value.
            return new GeoPosition(wgs84.Y, wgs84.X, 0);
        }
    }
}
