using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Esri.ArcGISRuntime.UI.Controls
{
    /// <summary>
    /// Holds event data for the <see cref="GeoView.GeoViewTapped"/> and <see cref="GeoView.GeoViewDoubleTapped"/> events.
    ///  <para>
    /// <h1>Requirements</h1>
    /// <b>Namespace: </b> Esri.ArcGISRuntime.UI.Controls
    /// </para>
    /// </summary>
    /// <since>100.2.0</since>
    [SuppressMessage("Microsoft.Maintainability", "CA1724:VisualBasicTypeNamesShouldNotCollideWithNamespaces", Justification = "Matches Esri data collection")]
    public class GeoViewInputEventArgs : EventArgs, IGeoViewInputEventArgs
    {
        /// <summary>
        /// These hold the device's type, id and count as they were when the event was built.
        /// </summary>
        private int _pointerCount;
        private int _pointerId;
        private DeviceType _deviceType;

        internal GeoViewInputEventArgs(Point position, Geometry.MapPoint location, DeviceIndependentPointingDevice device)
        {
            Position = position;
            Location = location;
            _deviceType = device.Type;
            _pointerId = device.PointerID;
            _pointerCount = device.PointerCount;
        }

        // Explicit implementation of the shared input event interface
        DeviceType IGeoViewInputEventArgs.DeviceType => _deviceType;

        /// <summary>
        /// The int cast truncates toward zero and drops sub-pixel detail. For example, 12.7 becomes
        /// 12 and -0.5 becomes 0.
        /// </summary>
        System.Drawing.Point IGeoViewInputEventArgs.Position => new System.Drawing.Point((int)Position.X, (int)Position.Y);

        int IGeoViewInputEventArgs.PointerID => _pointerId;

        int IGeoViewInputEventArgs.PointerCount => _pointerCount;

        #region Xamarin members

        /// <summary>
        /// Location of the event on the device screen.
        /// </summary>
        /// <since>100.2.0</since>
        public Point Position { get; private set; }

        /// <summary>
        /// Location of the event on the map.
        /// </summary>
        /// <since>100.2.0</since>
        public Geometry.MapPoint Location { get; private set; }

        /// <summary>
        /// When set to true, the event handler will mark the arguments as handled.
        /// </summary>
        /// <since>100.2.0</since>
        public bool Handled { get; set; }

        #endregion Xamarin members
    }

    /// <summary>
    /// Event data for manipulation input on a geo view.
    /// </summary>
    internal class GeoViewManipulationInputEventArgs : GeoViewInputEventArgs, IGeoViewManipulationInputEventArgs, IGeoViewInputEventArgs
    {
        /// <summary>
        /// The caller passes the five trailing values by position, in the order translateX,
        /// translateY, scale, rotation, isFlick. The doubles are easy to swap unnoticed.
        /// </summary>
        internal GeoViewManipulationInputEventArgs(Point position, Geometry.MapPoint location, DeviceIndependentPointingDevice device,
            double translateX, double translateY, double scale, double rotation, bool isFlick) :
            base(position, location, device)
        {
            Scale = scale;
            Rotation = rotation;
            Device = device;
            IsFlick = isFlick;
            TranslationX = translateX;
            TranslationY = translateY;
        }

        #region Xamarin IGeoViewManipulationInputEventArgs

        public double TranslationX { get; }

        public double TranslationY { get; }

        public double Scale { get; }

        public double Rotation { get; }

        public bool IsFlick { get; }

        #endregion Xamarin IGeoViewManipulationInputEventArgs

        /// <summary>
        /// This keeps the device object itself, alongside the values the base copied from it.
        /// </summary>
        internal DeviceIndependentPointingDevice Device { get; }
    }
}
