using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace Esri.ArcGISRuntime.UI.Controls
{
    /// <summary>
    /// Automation peer for a <see cref="GeoView" /> component.
    /// </summary>
    /// <since>100.12.0</since>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public abstract class GeoViewAutomationPeer : FrameworkElementAutomationPeer
    {
        private readonly GeoView _geoView;

        /// <summary>
        /// Only peers in this assembly can derive, because the constructor is internal. Every peer
        /// is bound to one GeoView for its lifetime.
        /// </summary>
        internal GeoViewAutomationPeer(GeoView owner) : base(owner)
        {
            _geoView = owner;
        }

        internal void BeginInteracting()
        {
            // The interacting state set here stays on until Complete is called. Pan, Rotate and
            // Zoom set it before each change, and nothing on this peer clears it between them.
            _geoView.SetIsInteracting(true, true);
        }

        /// <summary>
        /// Sets the state of a <see cref="GeoView" /> that is being used with Screen Reader.
        /// </summary>
        /// <since>100.12</since>
        public void Complete()
        {
            _geoView.SetIsInteracting(false, false);
        }
    }

    /// <summary>
    /// Automation peer for a <see cref="MapView" /> component.
    /// </summary>
    /// <since>100.12.0</since>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class MapViewAutomationPeer : GeoViewAutomationPeer, ITransformProvider
    {
        private MapView _mapView;

        /// <summary>
        /// Initializes an instance of a <see cref="MapViewAutomationPeer" />.
        /// </summary>
        /// <param name="owner">The <see cref="MapView" /> which is providing automation support.</param>
        /// <exception cref="ArgumentNullException">The exception thrown when a param is null.</exception>
        /// <since>100.12.0</since>
        public MapViewAutomationPeer(MapView owner) : base(owner ?? throw new ArgumentNullException(nameof(owner)))
        {
            _mapView = owner;
        }

        /// <since>100.12.0</since>
        public override object GetPattern(PatternInterface patternInterface)
        {
            // Only the Transform pattern is answered by this peer. Every other pattern falls back
            // to the base so that default element behaviour is kept.
            return patternInterface switch
            {
                PatternInterface.Transform => this, // Supports Pan, Zoom, and Rotate.
                _ => base.GetPattern(patternInterface)
            };
        }

        /// <since>100.12.0</since>
        protected override string GetClassNameCore()
        {
            return nameof(MapView);  // Returning derived class's name, so localization can be more useful.
        }

        /// <summary>
        /// Pans the view in response to a screen gesture.
        /// </summary>
        /// <param name="deltaX">The amount of horizontal movement as expressed in screen units.</param>
        /// <param name="deltaY">The amount of vertical movement as expressed in screen units.</param>
        /// <since>100.12.0</since>
        public void Pan(double deltaX, double deltaY)
        {
            // A zero move on both axes returns early, so the view is never put into the
            // interacting state for a no-op.
            if (deltaX != 0 || deltaY != 0)
            {
                BeginInteracting();
                _mapView.CoreReference.InteractionDrag(deltaX, deltaY);
            }
        }

        /// <summary>
        /// Pans the view with a 'flick' to continuously pan the map.
        /// </summary>
        /// <param name="deltaX">The amount of horizontal movement as expressed in screen units.</param>
        /// <param name="deltaY">The amount of vertical movement as expressed in screen units.</param>
        /// <since>100.12.0</since>
        public void PanFlick(double deltaX, double deltaY)
        {
            if (deltaX != 0 || deltaY != 0)
            {
                _mapView.CoreReference.InteractionFlingAnimated(deltaX, deltaY);
            }
        }

        /// <summary>
        /// Rotates the view in response to a screen gesture.
        /// </summary>
        /// <param name="angleDegrees">The amount of rotation as expressed in degrees.</param>
        /// <param name="centerPoint">The location for the center of the rotation.</param>
        /// <since>100.12.0</since>
        public void Rotate(double angleDegrees, Point centerPoint)
        {
            BeginInteracting();
            // The core takes an absolute angle, so the delta is added to the current rotation. For
            // example, 30 plus 15 gives 45. The centre is converted from screen to draw-surface
            // coordinates first.
            _mapView.CoreReference.InteractionRotate(_mapView.CoreReference.Rotation + angleDegrees, _mapView.TransformToDrawSurface(centerPoint));
        }

        /// <summary>
        /// Zooms (in or out) the view in response to a scaling screen gesture.
        /// </summary>
        /// <param name="factor">The zoom factor (1 is no change; 0.5 is zoom out by 50%; 2 is zoom in by 100%)</param>
        /// <param name="centerPoint">The location for the center of the zoom.</param>
        public void Zoom(double factor, Point centerPoint)
        {
            // A zero factor would divide by zero below, and a negative one would give a negative
            // scale. Both are dropped along with 1, which is a no-op.
            if (factor <= 0 || factor == 1)
            {
                // No change, if factor is negative or 1.
                return;
            }
            // The new scale is the current scale divided by the factor. A scale of 10000 with
            // factor 2 becomes 5000, and with factor 0.5 it becomes 20000.
            BeginInteracting();

            // A factor of 1 is no change, 0.5 is zoom out by 50% (2x in scale), 2 is zoom in by 100% (0.5 in scale).
            _mapView.CoreReference.InteractionZoomToScale(_mapView.CoreReference.Scale / factor, _mapView.TransformToDrawSurface(centerPoint));
        }

        /// <summary>
        /// Zooms out the view as a response to keyboard action.
        /// </summary>
        /// <param name="centerPoint">The location for the center of the zoom.</param>
        public void ZoomOutAnimated(Point centerPoint)
        {
            // The step size comes from the view's current interaction options, not from a caller
            // argument.
            _mapView.CoreReference.InteractionZoomOutAnimated(_mapView.TransformToDrawSurface(centerPoint), _mapView.CurrentInteractionOptions.ZoomFactor);
        }

        /// <summary>
        /// Zooms in the view as a response to keyboard action.
        /// </summary>
        /// <param name="centerPoint">The location for the center of the zoom.</param>
        public void ZoomInAnimated(Point centerPoint)
        {
            _mapView.CoreReference.InteractionZoomInAnimated(_mapView.TransformToDrawSurface(centerPoint), _mapView.CurrentInteractionOptions.ZoomFactor);
        }

        bool ITransformProvider.CanMove => true;  // Pan is supported

        /// <summary>
        /// Clients are expected to check this before calling Resize, which always throws.
        /// </summary>
        bool ITransformProvider.CanResize => false;  // Resize is unsupported

        bool ITransformProvider.CanRotate => true;  // Rotation is supported

        /// <summary>
        /// Move goes through Pan, so a zero move is ignored here as well.
        /// </summary>
        void ITransformProvider.Move(double x, double y)
        {
            Pan(x, y);
        }

        void ITransformProvider.Resize(double width, double height)
        {
            // Resizing is not supported.
            throw new NotSupportedException();
        }

        void ITransformProvider.Rotate(double degrees)
        {
            // Automation gives no centre, so the rotation pivots on the middle of the view. An 800
            // by 600 view pivots at 400, 300.
            Rotate(degrees, new Point(_mapView.ActualWidth * 0.5, _mapView.ActualHeight * 0.5));
        }

    }
}
