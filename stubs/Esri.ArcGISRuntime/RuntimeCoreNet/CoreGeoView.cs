// Plain stand-in for the ArcGIS Runtime engine internals (the native map and scene views): nothing is drawn and no native
// library is called. Values set on a view are kept and given back; animations, identify and navigation gestures do nothing
// and their tasks complete at once.
using System;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI;

namespace RuntimeCoreNet.GeneratedWrappers
{
    internal class CoreGeoView : CoreWrapperBase
    {
        private CoreViewpoint _viewpoint;

        internal int Width { get; private protected set; }
        internal int Height { get; private protected set; }
        internal bool IsNavigating { get; private set; }
        internal bool IsInteracting { get; set; }
        internal bool IsWrapAroundEnabled { get; private protected set; }
        internal string AttributionText { get; private set; } = string.Empty;
        internal CoreDrawStatus DrawStatus { get; private set; } = CoreDrawStatus.Completed;
        internal CoreGraphicsOverlayCollection GraphicsOverlays { get; set; }
        internal CoreSelectionProperties SelectionProperties { get; set; } = new CoreSelectionProperties();
        internal CoreViewLabelProperties Labeling { get; set; } = new CoreViewLabelProperties();
        internal CoreTimeExtent TimeExtent { get; set; }
        internal CoreGraphicsOverlay SketchOverlay { get; set; }
        internal virtual CoreSpatialReference SpatialReference => null;

        internal void Resize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        internal void Pulse() { }
        internal void SetScreenScale(float scale) { }
        internal void HasValidSize() { }
        internal void SetPulseRate(uint rate) { }
        internal void Resume(CoreDevice device) { }

        // An empty (transparent) image of the view's size.
        internal CoreTask ExportImageAsync() => new CoreTask(new CoreImage(Math.Max(Width, 1), Math.Max(Height, 1)));

        internal CoreViewpoint GetCurrentViewpoint(ViewpointType viewpointType) => _viewpoint;
        internal void SetViewpoint(CoreViewpoint viewpoint) => _viewpoint = viewpoint;
        internal CoreTask SetViewpointAsync(CoreViewpoint viewpoint) => SetViewpointTask(viewpoint);
        internal CoreTask SetViewpointAsync(CoreViewpoint viewpoint, float durationSeconds) => SetViewpointTask(viewpoint);
        /// <summary>
        /// The bookmark is ignored and the viewpoint stays as it was; the runtime moves the view to
        /// the bookmark's viewpoint.
        /// </summary>
        internal CoreTask SetBookmarkAsync(CoreBookmark bookmark) => new CoreTask(true);

        private protected CoreTask SetViewpointTask(CoreViewpoint viewpoint)
        {
            _viewpoint = viewpoint;
            return new CoreTask(true);
        }

        internal CoreLayerViewState GetLayerViewState(CoreLayer layer) => layer == null ? null : new CoreLayerViewState();

        // Identify finds nothing: one empty result for the given overlay or layer, none for all of them.
        internal CoreTask IdentifyGraphicsOverlay(CoreGraphicsOverlay overlay, CoreCoordinate2D screenPoint, double tolerance, bool returnPopupsOnly) =>
            new CoreTask(new CoreIdentifyGraphicsOverlayResult(overlay));
        internal CoreTask IdentifyGraphicsOverlay(CoreGraphicsOverlay overlay, CoreCoordinate2D screenPoint, double tolerance, bool returnPopupsOnly, int maximumResults) =>
            new CoreTask(new CoreIdentifyGraphicsOverlayResult(overlay));
        internal CoreTask IdentifyGraphicsOverlays(CoreCoordinate2D screenPoint, double tolerance, bool returnPopupsOnly) => new CoreTask(new CoreArray());
        internal CoreTask IdentifyGraphicsOverlays(CoreCoordinate2D screenPoint, double tolerance, bool returnPopupsOnly, int maximumResults) => new CoreTask(new CoreArray());
        internal CoreTask IdentifyLayer(CoreLayer layer, CoreCoordinate2D screenPoint, double tolerance, bool returnPopupsOnly) =>
            new CoreTask(new CoreIdentifyLayerResult(layer));
        internal CoreTask IdentifyLayer(CoreLayer layer, CoreCoordinate2D screenPoint, double tolerance, bool returnPopupsOnly, int maximumResults) =>
            new CoreTask(new CoreIdentifyLayerResult(layer));
        internal CoreTask IdentifyLayers(CoreCoordinate2D screenPoint, double tolerance, bool returnPopupsOnly) => new CoreTask(new CoreArray());
        internal CoreTask IdentifyLayers(CoreCoordinate2D screenPoint, double tolerance, bool returnPopupsOnly, int maximumResults) => new CoreTask(new CoreArray());

        internal void GeometryEditorInteractionCancel() { }
        internal void GeometryEditorInteractionDragEnd(CoreCoordinate2D screenPoint) { }
        internal void GeometryEditorInteractionDragMove(CoreCoordinate2D screenPoint) { }
        internal bool GeometryEditorInteractionDragStart(CoreCoordinate2D screenPoint, DeviceType deviceType) => false;
        internal bool GeometryEditorInteractionTap(CoreCoordinate2D screenPoint, DeviceType deviceType) => false;
        internal void GeometryEditorInteractionMouseMove(CoreCoordinate2D screenPoint, DeviceType deviceType) { }
        internal void GeometryEditorInteractionMouseExit() { }

        // The engine never calls back.
        internal void SetDrawStatusChangedCallback(ICoreCallback_GeoView_DrawStatusChanged callback) { }
        internal void SetLayerViewStateChangedCallback(ICoreCallback_GeoView_LayerViewStateChanged callback) { }
        internal void SetNavigationChangedCallback(ICoreCallback_GeoView_NavigationChanged callback) { }
        internal void SetSpatialReferenceChangedCallback(ICoreCallback_GeoView_SpatialReferenceChanged callback) { }
        internal void SetViewpointChangedCallback(ICoreCallback_GeoView_ViewpointChanged callback) { }
        internal void SetAttributionChangedCallback(ICoreCallback_GeoView_AttributionChanged callback) { }
        internal void SetTimeExtentChangedCallback(ICoreCallback_GeoView_TimeExtentChanged callback) { }
    }

    internal sealed class CoreMapView : CoreGeoView
    {
        internal CoreMapView(int width, int height, float unitsPerDip, CorePulseThread pulseThread)
        {
            Width = width;
            Height = height;
            UnitsPerDIP = unitsPerDip;
        }

        internal CoreInsets ViewInsets { get; set; }
        internal CoreMap Map { get; set; }
        internal override CoreSpatialReference SpatialReference => (Map?.Wrapper as Map)?.SpatialReference?.CoreSpatialReference;
        internal CoreLocationDisplay LocationDisplay { get; } = new CoreLocationDisplay();
        internal CoreBackgroundGrid BackgroundGrid { get; set; }
        internal CoreGrid Grid { get; set; }
        internal CoreGeometryEditor GeometryEditor { get; set; }
        internal double Scale { get; private set; }
        internal double Rotation { get; private set; }
        internal double UnitsPerDIP { get; }
        /// <summary>
        /// Always null; the runtime's map view reports the polygon it currently shows.
        /// </summary>
        internal CorePolygon VisibleArea => null;
        internal WrapAroundMode WrapAroundMode
        {
            get => _wrapAroundMode;
            set { _wrapAroundMode = value; IsWrapAroundEnabled = value != WrapAroundMode.Disabled; }
        }
        private WrapAroundMode _wrapAroundMode = WrapAroundMode.Disabled;
        internal bool MagnifierEnabled { get; set; }
        internal bool AllowMagnifierToPanMap { get; set; }

        internal void SetScaleChangedCallback(ICoreCallback_MapView_ScaleChanged callback) { }
        internal void SetRotationChangedCallback(ICoreCallback_MapView_RotationChanged callback) { }

        internal void SetMagnifierImages(CoreImage mask, CoreImage magnifier, float width, float height) { }

        // A plain linear mapping around the current viewpoint: its centre is at the view's centre, and a pixel (1/96 inch) covers
        // the scale's share of the ground, in degrees of 111 320 m where the map's spatial reference is geographic (WGS84).
        internal CorePoint ScreenToLocation(CoreCoordinate2D screenPoint)
        {
            var (centre, unitsPerPixel, spatialReference) = ScreenFrame();
            return new MapPoint(centre.X + (screenPoint.X - Width / 2.0) * unitsPerPixel,
                centre.Y - (screenPoint.Y - Height / 2.0) * unitsPerPixel, spatialReference).CorePoint;
        }

        internal CoreCoordinate2D LocationToScreen(CorePoint location)
        {
            var (centre, unitsPerPixel, _) = ScreenFrame();
            var point = (MapPoint)location.Wrapper;
            return new CoreCoordinate2D { X = Width / 2.0 + (point.X - centre.X) / unitsPerPixel, Y = Height / 2.0 - (point.Y - centre.Y) / unitsPerPixel };
        }

        private (MapPoint Centre, double UnitsPerPixel, SpatialReference SpatialReference) ScreenFrame()
        {
            var viewpoint = Viewpoint.CreateFromCore(GetCurrentViewpoint(ViewpointType.CenterAndScale));
            var centre = viewpoint?.TargetGeometry?.Extent.GetCenter() ?? new MapPoint(0, 0);
            var spatialReference = Esri.ArcGISRuntime.Geometry.SpatialReference.CreateFromCore(SpatialReference) ?? centre.SpatialReference;
            // without a scale of its own the view shows about the whole world (1:100 000 000)
            double scale = viewpoint?.TargetScale > 0 ? viewpoint.TargetScale : Scale > 0 ? Scale : 100_000_000;
            return (centre, scale * 0.0254 / 96 / (spatialReference?.Wkid == 4326 ? 111_320 : 1), spatialReference);
        }

        internal void InteractionZoomInAnimated(CoreCoordinate2D screenPoint, double factor) { }
        internal void InteractionZoomOutAnimated(CoreCoordinate2D screenPoint, double factor) { }
        internal void InteractionZoomToScale(double scale, CoreCoordinate2D screenPoint) => Scale = scale;
        internal void InteractionFlingAnimated(double velocityX, double velocityY) { }
        internal void InteractionDrag(double translateX, double translateY) { }
        internal void InteractionRotate(double angle, CoreCoordinate2D screenPoint) => Rotation = angle;
        internal void ShowMagnifier(CoreCoordinate2D screenPoint) { }
        internal void HideMagnifier() { }
        internal void StopAnimations() { }

        internal CoreTask SetViewpointAsync(CoreViewpoint viewpoint, float durationSeconds, AnimationCurve curve) => SetViewpointTask(viewpoint);
        internal CoreTask SetViewpointCenterAsync(CorePoint center) => SetViewpointCenterAsync(center, Scale);
        internal CoreTask SetViewpointCenterAsync(CorePoint center, double scale)
        {
            Scale = scale;
            return SetViewpointTask(new Viewpoint((MapPoint)center.Wrapper, scale).CoreViewpoint);
        }
        internal CoreTask SetViewpointScaleAsync(double scale)
        {
            Scale = scale;
            return new CoreTask(true);
        }
        internal CoreTask SetViewpointRotationAsync(double angle)
        {
            Rotation = angle;
            return new CoreTask(true);
        }
        /// <summary>
        /// Both overloads ignore the geometry and padding and keep the old viewpoint, whereas the
        /// runtime moves the view to the geometry's extent.
        /// </summary>
        internal CoreTask SetViewpointGeometryAsync(CoreGeometry geometry) => new CoreTask(true);
        internal CoreTask SetViewpointGeometryAsync(CoreGeometry geometry, double padding) => new CoreTask(true);
    }

    internal sealed class CoreSceneView : CoreGeoView { }
}
