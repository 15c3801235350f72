using System.Windows;
using Esri.ArcGISRuntime.Mapping;

namespace Esri.ArcGISRuntime.UI
{
    /// <summary>
    /// Contains properties describing how a view overlay is arranged.
    /// </summary>
    public class ViewOverlayArrangeParameters
    {
        #region Constructors

        /// <summary>
        /// Creates an instance of ViewOverlayArrangeParameters
        /// </summary>
        internal ViewOverlayArrangeParameters(Viewpoint extent, Size size, Point anchor, double scale, LocationVisibility visibility)
        {
            // Every value is fixed here. The setters are private, and the constructor is internal,
            // so only this assembly creates instances.
            Viewpoint = extent;
            ViewportSize = size;
            OverlayAnchor = anchor;
            Visibility = visibility;
            Scale = scale;
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// The Viewpoint that the GeoView is currently showing.
        /// </summary>
        public Viewpoint Viewpoint { get; private set; }

        /// <summary>
        /// The size of the viewport of the GeoView.
        /// </summary>
        public Size ViewportSize { get; private set; }

        /// <summary>
        /// The pixel location where the overlay Graphic's content should be
        /// anchored. E.g., this point will be the center of an element
        /// created by an overlay Graphic if its alignment is `Alignment.Center`
        /// </summary>
        public Point OverlayAnchor { get; private set; }

        /// <summary>
        /// The `ViewOverlay.Scale` property value of the current ViewOverlay.
        /// </summary>
        public double Scale { get; private set; }
        /// <summary>
        /// Holds the visibility value passed to the constructor, stored unchanged. Like the other
        /// properties, it is read-only to callers.
        /// </summary>
        public LocationVisibility Visibility { get; private set; }

        #endregion // Properties
    }
}
