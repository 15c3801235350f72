/*
 * Hosts a native core map or scene view inside a WPF control and connects the two sides: rendering
 * surface, layout and DPI, input gestures, dependency properties, callouts and overlays. The
 * native view reports changes through the callback interfaces this class implements, and those
 * callbacks can run on other threads, so most of them pass their work through RunOnDispatcher
 * before raising public events. When the surface border loads, OnLoadedAsync creates a DirectX
 * device, pins the view with a GCHandle and starts rendering. Unload or dispatcher shutdown pauses
 * the device, waits for PauseCompleted, then disposes it and frees the handle. Size changes are
 * debounced, converted to pixels and stored as a locked pending resize, which is applied before a
 * pulse, after a surface unlock, or at once in the legacy single-thread mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Internal;
using Esri.ArcGISRuntime.Internal.Tracing;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Ogc;
using Esri.ArcGISRuntime.RealTime;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;
using Microsoft.Win32;
using RuntimeCoreNet;
using RuntimeCoreNet.GeneratedWrappers;
using HorizontalAlignment = System.Windows.HorizontalAlignment;

namespace Esri.ArcGISRuntime.UI.Controls
{
    /// <summary>
    /// Subclasses provide FindLayerByCoreLayer, ResizeCoreView, GetCoreViewSize and
    /// CancelSetViewpointOperations; everything else here works the same for map and scene views.
    /// Where behaviour differs, it branches on MapView or SceneView at run time. The class is also
    /// the IDxSurfaceSource that the surface image reads sizes, DPI and back buffers from, and it
    /// is the target of every native callback registered in Initialize.
    /// </summary>
    [TemplatePart(Name = "MapSurface", Type = typeof(Border))]
    public abstract class GeoView : Control, RuntimeCoreNet.ICoreCallback_GeoView_LockSurface, IDxSurfaceSource, ICoreCallback_GeoView_NavigationChanged, ICoreCallback_GeoView_DrawStatusChanged, ICoreCallback_GeoView_LayerViewStateChanged, ICoreCallback_GeoView_SpatialReferenceChanged, ICoreCallback_GeoView_ViewpointChanged, ICoreCallback_GeoView_AttributionChanged, ICoreCallback_GeoView_TimeExtentChanged, IGeoView, INotifyPropertyChanged, RuntimeCoreNet.ICoreCallback_GeoView_PauseCompleted
    {
        // Rendering thread and device
        private float _currentDpi = GeoView.GetInitialDpi();
        /// <summary>
        /// The template's "MapSurface" Border. It stays null until OnApplyTemplate finds it and in
        /// templates without it; TransformToDrawSurface and TransformFromDrawSurface skip the
        /// coordinate conversion while it is null.
        /// </summary>
        private Border _mapSurfaceElement;
        /// <summary>
        /// Either a HostedSurfaceElement or a LegacySurface, chosen by
        /// _useSecondaryUiRenderingThread in OnApplyTemplate. It stays null in design mode, so the
        /// rendering callbacks and StartRendering do nothing while it is null.
        /// </summary>
        private IDxSurfaceImage _dxSurfaceImage;
        /// <summary>
        /// Template Border that receives _overlayElementsPanel as its child; its parent Panel also
        /// hosts the callout.
        /// </summary>
        private Border _overlayBorder;
        private FrameworkElement _attributionArea;
        /// <summary>
        /// Set once in Initialize from Switches.DisableSecondaryUIThread. It decides the surface
        /// type, whether SetPendingResize may resize the core at once, and whether OnLoadedAsync
        /// sets a pulse rate.
        /// </summary>
        private bool _useSecondaryUiRenderingThread;
        /// <summary>
        /// Captured on each StartRendering; the surface reads it through IDxSurfaceSource, and
        /// OnDrawException writes it to the trace.
        /// </summary>
        private bool _isRemoteDesktop;
        /// <summary>
        /// Last logo height seen, kept so that Logo_SizeChanged recomputes insets only when the
        /// height actually changes.
        /// </summary>
        private double _logoHeight = 0;
        /// <summary>
        /// True while a resize is stored but not yet applied to the core. It is read and written
        /// only under _pendingResizeLock.
        /// </summary>
        private bool _hasPendingResize = false;
        /// <summary>
        /// Set by ApplyPendingResize when the screen scale changes, passed to the surface on the
        /// next LockSurfaceRequested, then cleared so the surface sees each DPI change only once.
        /// </summary>
        private bool _pendingDpiChanged = false;
        /// <summary>
        /// Starts at InProgress, so PerformDrawStatusChangedChecks raises events only when the
        /// status first moves to another value, and then on each later change.
        /// </summary>
        private CoreDrawStatus _lastDrawStatus = CoreDrawStatus.InProgress;
        /// <summary>
        /// Created in OnLoadedAsync and disposed and set to null in OnUnloadedAsync. A null value
        /// means no device exists, which is also how OnLoadedAsync decides whether to create one.
        /// </summary>
        internal CoreDevice CoreDevice { get; private set; }

        /// <summary>
        /// Gets the flag to control if the overlay panel needs to be re-arranged as its children's
        /// layout has changed. This must be done outside of LockSurfaceRequested or
        /// the control can deadlock if its size changes.
        /// </summary>
        private bool _overlayNeedsArrange = false;

        /// <summary>
        /// Gets the <see cref="Esri.ArcGISRuntime.Internal.RenderingMode" /> for the current display device used when rendering the GeoView.
        /// </summary>
        internal RenderingMode DxRenderingMode
        {
            get
            {
                return _dxRenderingMode;
            }

            private set
            {
                _dxRenderingMode = value;
            }
        }

        /// <summary>
        /// Backing field for DxRenderingMode. It is set from the device right after each device
        /// creation, returned to the surface through IDxSurfaceSource, and written to the trace
        /// when drawing fails.
        /// </summary>
        private RenderingMode _dxRenderingMode;

        // Callout handling
        private Callout _callout;
        /// <summary>
        /// Last IsNavigating value that was announced, so the NavigationChanged callback raises
        /// PropertyChanged only when the value actually flips.
        /// </summary>
        private bool _lastIsNavigatingState;
        /// <summary>
        /// Re-entrancy guard shared by the core TimeExtentChanged callback and
        /// OnTimeExtentPropertyChanged. While one side is writing the time extent to the other, the
        /// flag stops the write from being echoed back in a loop.
        /// </summary>
        private bool _suppressTimeExtentChangedEvent = false;

        // Action to be executed in DismissCallout (to unsubscribe from events to avoid memory leaks)
        private Action _calloutOnCloseAction = null;
        private const string PoweredByString = "Powered by Esri";
        /// <summary>
        /// Native view handed to the constructor; it is readonly, and nearly every core call in
        /// this class goes through it.
        /// </summary>
        private readonly RuntimeCoreNet.GeneratedWrappers.CoreGeoView _coreReference;

        // By default we use ANGLE with software fallback
        private static readonly CoreGraphicAPIType s_GraphicAPIType = CoreGraphicAPIType.ANGLE;

        /// <summary>
        /// GetSystemMetrics index that returns nonzero when the process runs in a remote session;
        /// IsRemoteDesktop uses it.
        /// </summary>
        private const int SM_REMOTESESSION = 0x1000;

        /// <summary>
        /// Identifies the <see cref="GraphicsOverlays"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GraphicsOverlaysProperty;

        /// <summary>
        /// Identifies the <see cref="IsAttributionTextVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsAttributionTextVisibleProperty;

        /// <summary>
        /// Identifies the <see cref="ViewInsets"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewInsetsProperty;

        /// <summary>
        /// Identifies the <see cref="TimeExtent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TimeExtentProperty;

        /// <summary>
        /// Identifies the <see cref="Overlays"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlaysProperty;

        /// <summary>
        /// Identifies the ViewOverlayAnchor attached property.
        /// </summary>
        public static readonly DependencyProperty ViewOverlayAnchorProperty;

        /// <summary>
        /// Identifies the <see cref="SelectionProperties"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionPropertiesProperty;

        /// <summary>
        /// Identifies the <see cref="Labeling"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LabelingProperty;

        /// <summary>
        /// Created in the constructor as a DesktopDeviceInteractionHandler. OnApplyTemplate gives
        /// it the surface element so it can attach input events, and the manipulation code uses it
        /// to cancel flicks and test modifier keys.
        /// </summary>
        internal readonly UserInteractionHandler DeviceInteractionHandler;

        // Input handling
        private CurrentManipulation _activeManipulation;
        /// <summary>
        /// Handlers added through the explicit IGeoView events. They are stored apart from the
        /// public events and run only when the public handlers leave the event args unhandled.
        /// </summary>
        private EventHandler<IGeoViewInputEventArgs> _geoViewDoubleTapped;
        private EventHandler<IGeoViewInputEventArgs> _geoViewTapped;
        private EventHandler<IGeoViewInputEventArgs> _geoViewDragCompleted;

        /// <summary>
        /// True only while InitializeDependencyProperties copies values out of the core. The change
        /// callbacks check it so they do not write those same values straight back into the core.
        /// </summary>
        private bool _initializingDependencyProperties;
        /// <summary>
        /// Lazy cache of the wrapped core sketch overlay. RefreshSketchOverlay clears it so the
        /// next read wraps the core overlay again.
        /// </summary>
        private bool _lazySketchOverlayInitialized;
        private GraphicsOverlay _lazySketchOverlay;
        private PropertyChangedEventHandler _propertyChanged;
        /// <summary>
        /// Cached spatial reference wrapper. The SpatialReferenceChanged callback clears it so the
        /// next read of SpatialReference asks the core again.
        /// </summary>
        private SpatialReference _spatialReference;
        private bool _spatialReferenceInitialized;
        /// <summary>
        /// Debounce timer for surface resizes; it is non-null only while a delayed resize is
        /// waiting to run.
        /// </summary>
        private DispatcherTimer _resizeDelayTimer;
        /// <summary>
        /// Static map from each loaded view to a normal GCHandle that roots it. The entry is added
        /// in OnLoadedAsync and freed and removed in OnUnloadedAsync, so the view stays alive while
        /// a device holds callbacks to it.
        /// </summary>
        private static Dictionary<GeoView, GCHandle> s_gcGeoViewHandles;
        /// <summary>
        /// Created by OnUnloadedAsync just before rendering is paused and completed by the
        /// PauseCompleted callback. OnLoadedAsync waits on it so that a reload never overlaps an
        /// unfinished unload.
        /// </summary>
        private TaskCompletionSource<bool> _unloadAfterPauseTask;

        /// <summary>
        /// Cancels any pending set viewpoint operations.
        /// </summary>
        public abstract void CancelSetViewpointOperations();

        internal abstract Layer FindLayerByCoreLayer(CoreLayer coreLayer);

        /// <summary>
        /// Receives pixel sizes from ApplyPendingResize, already multiplied by the scale factor.
        /// </summary>
        internal abstract void ResizeCoreView(int width, int height);

        /// <summary>
        /// Returns the core view size in pixels. ArrangeCallout and ArrangeViewOverlays divide it
        /// by the scale factor to get device-independent units.
        /// </summary>
        internal abstract Size GetCoreViewSize();

        /// <summary>
        /// Override of OnApplyTemplate from base class <see cref="FrameworkElement"/>
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The template can be applied more than once, so the previous surface, overlay and
            // callout are torn down before the new template parts are looked up.
            base.OnApplyTemplate();

            // Rendering is stopped and every handler is removed from the old border before it is
            // dropped; otherwise its Loaded, Unloaded or SizeChanged events would keep driving
            // this view.
            if (_mapSurfaceElement != null)
            {
                // Detach from current surface
                StopRendering();
                if (_dxSurfaceImage != null)
                {
                    _dxSurfaceImage.DpiChanged -= DxSurfaceImage_DpiChanged;
                }
                _dxSurfaceImage = null;
                _mapSurfaceElement.SizeChanged -= SurfaceImage_SizeChanged;
                _mapSurfaceElement.Loaded -= MapSurfaceElement_Loaded;
                _mapSurfaceElement.Unloaded -= MapSurfaceElement_Unloaded;
                // Detaching the child frees the old surface container, and the interaction handler
                // is pointed at no element until the new surface is attached.
                _mapSurfaceElement.Child = null;
                _mapSurfaceElement = null;
                (DeviceInteractionHandler as DesktopDeviceInteractionHandler)?.UpdateEventElement(null);
            }

            if (_overlayBorder != null)
            {
                // _overlayElementsPanel is reused across templates, and a WPF element can have
                // only one parent, so it must leave the old Border before the new one can take it.
                _overlayBorder.Child = null;
                _overlayBorder = null;
            }
            // The callout is rebuilt below, and only if the overlay border sits inside a Panel.
            _callout = null;

            // Create and initialize the map drawing surface
            DependencyObject element = GetTemplateChild("MapSurface");
            // If the template has no "MapSurface" Border, no surface is created and rendering
            // never starts.
            _mapSurfaceElement = element as Border;
            if (_mapSurfaceElement != null)
            {
                // The designer gets a static preview image instead of a DirectX surface.
                if (DesignTime.IsDesignMode)
                {
                    LoadDesignTimePreview(_mapSurfaceElement);
                }
                else
                {
                    // The secondary UI thread mode gets the hosted element and the legacy mode
                    // gets the LegacySurface; this choice also decides when resizes are applied.
                    _dxSurfaceImage = _useSecondaryUiRenderingThread ? (IDxSurfaceImage)new HostedSurfaceElement(this) : new LegacySurface(this);
                    _dxSurfaceImage.DpiChanged += DxSurfaceImage_DpiChanged;
                    _mapSurfaceElement.Child = _dxSurfaceImage.SurfaceContainer;
                    // Forcing LeftToRight keeps WPF from mirroring the rendered map under a
                    // right-to-left layout; UpdateViewInsets swaps the left and right insets
                    // instead.
                    _mapSurfaceElement.FlowDirection = FlowDirection.LeftToRight;
                    // SizeChanged feeds the debounced resize path, and Loaded and Unloaded create
                    // and release the rendering device.
                    _mapSurfaceElement.SizeChanged += SurfaceImage_SizeChanged;
                    _mapSurfaceElement.Loaded += MapSurfaceElement_Loaded;
                    _mapSurfaceElement.Unloaded += MapSurfaceElement_Unloaded;
                    (DeviceInteractionHandler as DesktopDeviceInteractionHandler)?.UpdateEventElement(_mapSurfaceElement);
                }
            }

            // Setup the overlay
            _overlayBorder = GetTemplateChild("Overlay") as Border;
            if (_overlayBorder != null)
            {
                // The overlay panel created with this instance becomes the child of the new
                // overlay border.
                _overlayBorder.Child = _overlayElementsPanel;

                // Also create the callout
                if (_overlayBorder.Parent is Panel)
                {
                    // The callout is added as a sibling of the overlay border in the same Panel
                    // and starts collapsed. If the parent is not a Panel, _callout stays null and
                    // callout requests are silently ignored.
                    _callout = new Callout { Visibility = Visibility.Collapsed };
                    ((Panel)_overlayBorder.Parent).Children.Add(_callout);
                }
            }

            // Apply the view insets to the image and look up the attribution control for Logo handling
            _attributionArea = GetTemplateChild("AttributionArea") as FrameworkElement;
            if (_attributionArea != null)
            {
                // Applies the current IsAttributionTextVisible value, because the property may
                // have been set before the template existed.
                _attributionArea.Visibility = IsAttributionTextVisible ? Visibility.Visible : Visibility.Collapsed;
                // A click or stylus tap gives the attribution area focus; the GotFocus and
                // LostFocus handlers below then expand and collapse it.
                _attributionArea.MouseLeftButtonDown += new MouseButtonEventHandler((s, e) => { _attributionArea.Focus(); });
                _attributionArea.StylusSystemGesture += new StylusSystemGestureEventHandler((s, e) =>
                {
                    if (e.SystemGesture == SystemGesture.Tap)
                    {
                        _attributionArea.Focus();
                    }
                });
                // Focus() succeeds only on focusable elements, so this is required for the
                // expand-on-click behaviour.
                _attributionArea.Focusable = true;
                _attributionArea.LostFocus += new RoutedEventHandler((s, e) => { CollapseAttribution(); });
                _attributionArea.GotFocus += new RoutedEventHandler((s, e) => { ExpandAttribution(); });
                // The logo's height is part of the bottom inset sent to the core, so its size
                // changes are tracked.
                if (GetTemplateChild("EsriLogo") is FrameworkElement logo)
                {
                    logo.SizeChanged += Logo_SizeChanged;
                }
            }

            // Recomputes insets for the new attribution area and logo.
            UpdateViewInsets();
        }

        /// <summary>
        /// On a DPI change the surface's current size is passed as both the old and the new size.
        /// The resize then goes through the debounce path, and ResizeSurface recomputes pixels with
        /// the new scale factor: 800×600 at scale 1.5 becomes 1200×900.
        /// </summary>
        private void DxSurfaceImage_DpiChanged(object sender, EventArgs e)
        {
            if (_dxSurfaceImage == null)
            {
                return;
            }
            OnSurfaceSizeChanged(_dxSurfaceImage.SurfaceContainer.ActualWidth, _dxSurfaceImage.SurfaceContainer.ActualHeight,
                _dxSurfaceImage.SurfaceContainer.ActualWidth, _dxSurfaceImage.SurfaceContainer.ActualHeight);
        }

        private void AttributionArea_StylusSystemGesture(object sender, StylusSystemGestureEventArgs e)
        {
            if (e.SystemGesture == SystemGesture.Tap)
            {
                ExpandAttribution();
            }
        }

        /// <summary>
        /// Named visual states defined by the control template. GoToState does nothing if the
        /// template has no such states.
        /// </summary>
        private void ExpandAttribution()
        {
            VisualStateManager.GoToState(this, "ExpandedAttribution", true);
        }

        private void CollapseAttribution()
        {
            VisualStateManager.GoToState(this, "CollapsedAttribution", true);
        }

        /// <summary>
        /// Only a change in height matters, because only the height adds to the bottom inset.
        /// </summary>
        private void Logo_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_logoHeight != e.NewSize.Height)
            {
                _logoHeight = e.NewSize.Height;
                UpdateViewInsets();
            }
        }

        /// <summary>
        /// Forwards the border's old and new sizes in device-independent units to the debounce
        /// logic.
        /// </summary>
        private void SurfaceImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnSurfaceSizeChanged(e.PreviousSize.Width, e.PreviousSize.Height, e.NewSize.Width, e.NewSize.Height);
        }

        /// <summary>
        /// The shutdown handler is added only after loading finishes, so a dispatcher shutdown
        /// while the view is loaded still pauses and releases the device.
        /// </summary>
        private async void MapSurfaceElement_Loaded(object sender, RoutedEventArgs e)
        {
            await OnLoadedAsync();
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
        }

        /// <summary>
        /// Releases the device when the dispatcher shuts down without an Unloaded event, then
        /// unsubscribes.
        /// </summary>
        private async void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            await OnUnloadedAsync();
            Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
        }

        /// <summary>
        /// Unsubscribes from shutdown after unloading, so a later shutdown does not unload a second
        /// time.
        /// </summary>
        private async void MapSurfaceElement_Unloaded(object sender, RoutedEventArgs e)
        {
            await OnUnloadedAsync();
            Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
        }

        /// <summary>
        /// 96 is WPF's device-independent base DPI; _currentDpi keeps this value until the first
        /// resize is applied.
        /// </summary>
        internal static float GetInitialDpi()
        {
            return 96 * 1.0f;
        }

        /// <summary>
        /// The DPI follows the window's scale factor, for example 1.25 × 96 = 120.
        /// </summary>
        internal float GetDpi()
        {
            return (float)(GetScaleFactor() * 96);
        }

        /// <summary>
        /// The designer always gets 1.0; at run time the factor comes from DpiHelper for this
        /// element.
        /// </summary>
        internal double GetScaleFactor()
        {
            if (DesignTime.IsDesignMode)
            {
                return 1.0;
            }

            return DpiHelper.GetScaleFactor(this);
        }

        /// <summary>
        /// Each call overwrites any earlier pending values, so only the latest size and scale reach
        /// the core.
        /// </summary>
        private void SetPendingResize(int newWidth, int newHeight, double scaleFactor)
        {
            lock (_pendingResizeLock)
            {
                _pendingResize = new System.Windows.Size(newWidth, newHeight);
                _pendingScaleFactor = (float)scaleFactor;
                _hasPendingResize = true;
            }

            // If we don't have a secondary UI thread
            // then we can apply the resize immediately
            if (!_useSecondaryUiRenderingThread &&
                _dxSurfaceImage != null &&
                !_dxSurfaceImage.IsSurfaceLocked)
            {
                ApplyPendingResize();
            }
        }

        /// <summary>
        /// Read from Pulse and UnlockSurfaceRequested, so it takes the same lock as the writers.
        /// </summary>
        private bool HasPendingResize
        {
            get
            {
                lock (_pendingResizeLock)
                {
                    return _hasPendingResize;
                }
            }
        }

        /// <summary>
        ///   Applies any pending resize to the core and clears out the pending resize value.
        /// </summary>
        internal void ApplyPendingResize()
        {
            // The whole check-and-apply runs under the lock, so two callers cannot both apply the
            // same resize; the second one sees an Empty size and returns.
            lock (_pendingResizeLock)
            {
                if (_pendingResize.IsEmpty)
                {
                    return;
                }

                // A scale change is pushed to the core first, and the DPI flag is raised so the
                // next LockSurfaceRequested tells the surface about it.
                if (_pendingScaleFactor != _currentCoreScreenScale)
                {
                    _pendingDpiChanged = true;
                    SetCoreScreenScale(_pendingScaleFactor);
                }

                // Keeps _currentDpi in step with the applied scale, for example 1.5 → 144, for
                // diagnostics and OnDrawException.
                _currentDpi = _pendingScaleFactor * 96;

                ResizeCoreView((int)_pendingResize.Width, (int)_pendingResize.Height);

                // Tells subclasses and the core that a valid size has been applied.
                OnSizeAppliedToCoreView();
                // Resetting to Empty is what marks "nothing pending" for later callers.
                _pendingResize = System.Windows.Size.Empty;
                _pendingScaleFactor = 1f;
                _hasPendingResize = false;
            }
        }

        /// <summary>
        /// The core device calls this before it renders into the surface, and the call may come
        /// from a thread other than the dispatcher. Insets are recomputed on the first lock and
        /// after each resize; UpdateViewInsets runs inline on the dispatcher and is otherwise
        /// queued at Render priority.
        /// </summary>
        void ICoreCallback_GeoView_LockSurface.LockSurfaceRequested(bool wasResized)
        {
#region dxsurfaceinterop
            if (_dxSurfaceImage != null)
            {
                if (!_dxSurfaceImage.IsSurfaceInitialized | wasResized)
                {
                    // invalidate the viewinsets whenever the surface is resized or first initialized
                    if (Dispatcher.CheckAccess())
                    {
                        UpdateViewInsets();
                    }
                    else
                    {
                        Dispatcher.InvokeAsync(UpdateViewInsets, System.Windows.Threading.DispatcherPriority.Render);
                    }
                }

                // The surface gets the resize flag and the one-shot DPI flag, which is then
                // cleared.
                _dxSurfaceImage.LockSurfaceRequested(wasResized, _pendingDpiChanged);
                _pendingDpiChanged = false;

                // Start-of-render timestamp that Pulse logs with the frame metrics.
                renderBegin = Stopwatch.GetTimestamp();
            }
#endregion
        }

        /// <summary>
        /// The counterpart called after drawing into the surface. Work that had to wait while the
        /// surface was locked is done here.
        /// </summary>
        void ICoreCallback_GeoView_LockSurface.UnlockSurfaceRequested(bool wasResized)
        {
#region dxsurfaceinterop
            if (_dxSurfaceImage != null)
            {
                try
                {
                    // End-of-render timestamp for the Pulse frame metrics.
                    renderEnd = Stopwatch.GetTimestamp();
                    _dxSurfaceImage.UnlockSurfaceRequested(wasResized);
                    // If we froze rendering while the window was moving/resizing
                    // apply the latest window size that we received
                    if (!_useSecondaryUiRenderingThread && HasPendingResize)
                    {
                        ApplyPendingResize();
                    }

                    // A resize frame only marks the overlays. The arrange is posted to the
                    // dispatcher on the first unlock without a resize, so it never runs inside a
                    // resizing frame.
                    if (wasResized)
                    {
                        // mark overlays as pending arrange
                        _overlayNeedsArrange = true;
                    }
                    else if (_overlayNeedsArrange)
                    {
#region dxsurfaceinterop
                        Dispatcher.InvokeAsync(InvalidateElementsPanel, System.Windows.Threading.DispatcherPriority.Normal);
#endregion
                    }
                }
                catch (System.NullReferenceException)
                {
                    // ignore exception
                }
            }
#endregion
        }

        /// <summary>
        /// The arrange is skipped when the panel is not in a tree, but the flag is cleared either
        /// way so the arrange is not posted again.
        /// </summary>
        private void InvalidateElementsPanel()
        {
            if (_overlayElementsPanel.Parent != null)
            {
                _overlayElementsPanel.InvalidateArrange();
            }
            _overlayNeedsArrange = false;
        }

        RenderingMode IDxSurfaceSource.DxRenderingMode => DxRenderingMode;

        /// <summary>
        /// Computed from the last scale sent to the core, for example 1.25 → 120.
        /// </summary>
        float IDxSurfaceSource.SurfaceDpi
        {
            get
            {
                // return the latest applied dpi rather than CoreDxDevice.GetResolution()
                // as that may have already been updated without the DirectX device rendering using the new value
                return _currentCoreScreenScale * 96.0f;
            }
        }

        /// <summary>
        /// Core view size in pixels, not device-independent units.
        /// </summary>
        System.Windows.Size IDxSurfaceSource.SurfaceSize => new System.Windows.Size(CoreGeoView.Width, CoreGeoView.Height);

        bool IDxSurfaceSource.IsRemoteDesktop => _isRemoteDesktop;

        void IDxSurfaceSource.SetSoftwarePixelBuffer(System.IntPtr buffer)
        {
#region dxsurfaceinterop
            (CoreDevice as CoreDxDevice)?.SetSoftwarePixelBuffer(buffer);
#endregion
        }

        /// <summary>
        /// Returns IntPtr.Zero when there is no device or it is not a CoreDxDevice.
        /// </summary>
        System.IntPtr IDxSurfaceSource.GetD3DBackBuffer()
        {
#region dxsurfaceinterop
            if (CoreDevice is not CoreDxDevice coreDxDevice)
            {
                return IntPtr.Zero;
            }
            return coreDxDevice.GetD3DSurfaceHandle();
#endregion
        }

        /// <summary>
        /// The surface calls this for each frame. A waiting resize is applied first, so the frame
        /// is drawn at the latest size.
        /// </summary>
        void IDxSurfaceSource.Pulse()
        {
            // If we have a pending resize apply it before the next pulse
            if (HasPendingResize)
            {
                ApplyPendingResize();
            }

            // Pulse the core
            renderBegin = renderEnd = -1;
            var pulseBegin = Stopwatch.GetTimestamp();
            CoreGeoView.Pulse();
            if (RenderingMetrics.Log.IsEnabled())
            {
                // Log frame time.
                var pulseEnd = Stopwatch.GetTimestamp();
                // Stopwatch ticks are converted to milliseconds; with a frequency of 10,000,000
                // ticks per second, one tick is 0.0001 ms.
                var timestampToMillisecond = 1000.0 / Stopwatch.Frequency;
                RenderingMetrics.Log.FrameMetrics(pulseBegin * timestampToMillisecond, pulseEnd * timestampToMillisecond,
                    renderBegin > 0 ? renderBegin * timestampToMillisecond : -1,
                    renderEnd > 0 ? renderEnd * timestampToMillisecond : -1,
                    _coreReference.Handle);
            }
        }

        void IDxSurfaceSource.Pause()
        {
#region dxsurfaceinterop
            _dxSurfaceImage?.Pause();
#endregion
        }

        /// <summary>
        /// Recreates the device by running a full unload and reload on the dispatcher. Unwrap
        /// flattens the Task&lt;Task&gt; from InvokeAsync, so the caller waits for both steps.
        /// Non-DirectX devices return at once.
        /// </summary>
        Task IDxSurfaceSource.ResetDeviceAsync()
        {
            if (CoreDevice is not CoreDxDevice)
            {
                return Task.CompletedTask;
            }

            return Dispatcher.InvokeAsync(async () =>
            {
                await OnUnloadedAsync();
                await OnLoadedAsync();
            }).Task.Unwrap();
        }

        /// <summary>
        /// Writes the rendering context and the exception to the trace. Unless the ThrowOnDrawError
        /// switch is set, it also stops rendering and shows the message inside the control.
        /// </summary>
        void IDxSurfaceSource.OnDrawException(string errorContext, Exception ex)
        {
            Trace.TraceError(string.Join(System.Environment.NewLine,
                $"Is Remote Desktop: {_isRemoteDesktop}",
                $"Rendering Mode: {_dxRenderingMode}",
                $"Surface Size: {((IDxSurfaceSource)this).SurfaceSize}",
                $"DPI: {_currentDpi}",
                errorContext,
                ex.ToString()));

            if (!Switches.ThrowOnDrawError)
            {
                StopRendering();
                CreateRenderingErrorMessage(errorContext + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Gets a flag indicating whether the process is running within a remote desktop.
        /// </summary>
        private static bool IsRemoteDesktop => GetSystemMetrics(SM_REMOTESESSION) != 0;

        /// <summary>
        /// Checks to see if we need to force software or since that is a global setting
        /// best way is to simply check if hardware tier level is not sufficient
        /// </summary>
        private bool RequiresSoftwareRendering()
        {
            // Checks run in a fixed order and the first match wins: AppContext switch, registry,
            // process render mode, window render mode, then hardware tier. Each match is traced.
            if (Switches.ForceSoftwareRendering)
            {
                Trace.TraceInformation("Software rendering forced by AppContext Switch");
                return true;
            }
            // WPF's per-user setting to disable hardware acceleration. The value counts only when
            // it is an int equal to 1; a missing key gives null, which fails the int check.
            object disableHardwareAccelerationObject = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Avalon.Graphics", "DisableHWAcceleration", 0);
            if (disableHardwareAccelerationObject is int && (int)disableHardwareAccelerationObject == 1)
            {
                Trace.TraceInformation("Software rendering forced in Registry");
                return true;
            }

            if (RenderOptions.ProcessRenderMode == RenderMode.SoftwareOnly)
            {
                Trace.TraceInformation("Software rendering forced by process");
                return true;
            }

            // The hosting window's composition target can force software rendering even when the
            // process allows hardware.
            HwndSource hwnd = PresentationSource.FromVisual(this) as HwndSource;
            if (hwnd != null && hwnd.CompositionTarget.RenderMode == RenderMode.SoftwareOnly)
            {
                Trace.TraceInformation("Software rendering forced by window");
                return true;
            }
            // The high word of RenderCapability.Tier is the WPF rendering tier; anything below 2
            // is treated as too weak for hardware rendering.
            if (RenderCapability.Tier >> 16 < 2)
            {
                Trace.TraceInformation("Software rendering forced due to hardware tier level too low");
                return true;
            }
            return false;
        }

        /// <summary>
        /// The previous callout's close action runs before any argument check, so its subscriptions
        /// and cancellation happen even if this request is rejected or ignored.
        /// </summary>
        private void ShowCalloutAtInternal(MapPoint location, UIElement calloutContent, Point leaderOffset)
        {
            // Dismiss existing callout first. Triggers anything attached to the OnClose action (e.g.: unsubscribing from events)
            _calloutOnCloseAction?.Invoke();
            _calloutOnCloseAction = null;

            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            // Silently ignore the request if no callout rendering canvas has been setup.
            if (_callout == null)
            {
                return;
            }

            // Location must be in the spatial reference of the view
            var mapSpatialReference = SpatialReference;
            if (mapSpatialReference == null)
            {
                // null SpatialReference means there is no View, bail
                return;
            }
            // A location in another spatial reference is projected. A location with none is
            // assumed to be in the view's coordinates already and is rebuilt with that reference,
            // keeping Z when present.
            if (location.SpatialReference != null && !location.SpatialReference.IsEqual(mapSpatialReference))
            {
                location = (MapPoint)Geometry.GeometryEngine.Project(location, mapSpatialReference);
            }
            else if (location.SpatialReference == null)
            {
                if (location.HasZ)
                {
                    location = new MapPoint(location.X, location.Y, location.Z, mapSpatialReference);
                }
                else
                {
                    location = new MapPoint(location.X, location.Y, mapSpatialReference);
                }
            }
            if (location.IsEmpty)
            {
                return; // Silently ignore the request to show a callout at an empty location.                
            }

            // Setup Callout
            _callout.Content = calloutContent;
            _callout.LeaderOffsetX = leaderOffset.X;
            _callout.LeaderOffsetY = leaderOffset.Y;
            // ArrangeCallout reads this attached anchor to place the callout.
            SetViewOverlayAnchor(_callout, location);
#region hideVisualState
            _callout.StartHideVisualState();
#endregion
            _callout.StartShowVisualState();

            // Places the callout at once, without waiting for the next viewpoint change.
            ArrangeCallout();
        }

        /// <summary>
        /// Padding is passed as a delegate so the view reads the callout's current padding each
        /// time, and zero when there is no callout.
        /// </summary>
        private CalloutDefinitionView GenerateCalloutContents(CalloutDefinition style)
        {
            return new CalloutDefinitionView(style, () => _callout?.Padding ?? new Thickness(0));
        }

        /// <summary>
        /// Clearing Content frees the view and also makes IsCalloutVisible false.
        /// </summary>
        private void DismissCalloutInternal()
        {
            if (_callout != null)
            {
                _callout.Visibility = Visibility.Collapsed;
                _callout.Content = null; // Free the view
            }
        }

        /// <summary>
        /// Visible here means the callout has content, not that it is on screen; a callout scrolled
        /// off the map still counts as visible.
        /// </summary>
        private bool IsCalloutVisibleInternal => _callout?.Content != null;

        /// <summary>
        /// Updates the callout's location in response to GeoView changes
        /// </summary>
        private void ArrangeCallout()
        {
            // Runs after each viewpoint change through ArrangeViewOverlays, and after a callout is
            // shown or moved.
            if (_callout != null && IsCalloutVisible)
            {
#region geoviewsizeinsets
                // Size is not yet properly factored for insets
                Size currentSize = GetCoreViewSize();
                double scaleFactor = GetScaleFactor();
                LocationVisibility visibility = LocationVisibility.NotOnScreen;
#endregion

                // A callout shown without an anchor is left where it is.
                MapPoint anchor = GetViewOverlayAnchor(_callout);
                if (anchor == null)
                {
                    return;
                }

#region geoviewsizeinsets
                // For example 1600×1200 pixels at scale 2.0 gives a 800×600 view in
                // device-independent units, the same units LocationToScreen returns.
                double w = currentSize.Width / scaleFactor;
                double h = currentSize.Height / scaleFactor;
#endregion
                Point screenPoint = new Point();
#region geoviewpointconversions
                // A map view has no occlusion, so the only test is the view bounds: a screen X of
                // -5 or above the width w gives NotOnScreen.
                if (this is MapView)
                {
                    screenPoint = ((MapView)this).LocationToScreen(anchor);
                    visibility = (screenPoint.X < 0 || screenPoint.Y < 0 || screenPoint.X > w || screenPoint.Y > h) ? LocationVisibility.NotOnScreen : LocationVisibility.Visible;
                }
                else if (this is SceneView)
                {
                    // A scene view reports occlusion itself. A point hidden by terrain or the base
                    // surface is still shown when the camera is more than 10000 above the
                    // ellipsoid.
                    screenPoint = ((SceneView)this).LocationToScreen(anchor, out visibility);
                    switch (visibility)
                    {
                        case LocationVisibility.HiddenByElevation:
                        case LocationVisibility.HiddenByBaseSurface:
                            // Show the location at any distance if very high above the ellipsoid
                            if (((SceneView)this).Camera.Location.Z > 10000)
                            {
                                visibility = LocationVisibility.Visible;
                            }
                            break;
                    }
                }
#endregion
                // The callout gets the visibility even when it is off screen, so it can hide
                // itself.
                _callout.UpdateVisibility(visibility);
                if (visibility != LocationVisibility.NotOnScreen)
                {
                    // Transform the callout to the correct screen location                    
                    Point location = TransformToVisual((_callout.Parent as FrameworkElement)).Transform(screenPoint);
#region geoviewrendertransform
                    _callout.RenderTransform = new TranslateTransform { X = location.X, Y = location.Y };
#endregion
                    _callout.UpdateAlignment(w, h, location);
                }
            }
        }

        /// <summary>
        /// Core navigation callbacks can arrive on a render thread, so the handling runs on the
        /// dispatcher. It waits 50 ms and then reads the core flags again, and NavigationCompleted
        /// fires only when both the callback value and the current state say navigation has
        /// stopped.
        /// </summary>
        void ICoreCallback_GeoView_NavigationChanged.NavigationChanged(bool isNavigating)
        {
            // Callback comes from a different thread for GeoView.UpdateFrame. Run on Main thread so that routed events work properly
            Action action = async () =>
            {
                await Task.Delay(50);
                bool navigating = _coreReference.IsNavigating || _coreReference.IsInteracting;

                // If we've stopped navigating and we're not interacting then we're done with our navigation action.
                if (!isNavigating && !navigating)
                {
                    NavigationCompleted?.Invoke(this, EventArgs.Empty);
                }

                // PropertyChanged for IsNavigating fires only when the value differs from the last
                // one announced.
                if (_lastIsNavigatingState != navigating)
                {
                    OnPropertyChanged(nameof(GeoView.IsNavigating));
                    _lastIsNavigatingState = navigating;
                }

                // Attribution collapses while the user interacts with the view.
                if (_coreReference.IsInteracting)
                {
                    CollapseAttribution();
                }
            };
            RunOnDispatcher(action);
        }

        /// <summary>
        /// The status argument is not used. The current status is read again on the dispatcher, and
        /// PerformDrawStatusChangedChecks drops repeats.
        /// </summary>
        void ICoreCallback_GeoView_DrawStatusChanged.DrawStatusChanged(CoreDrawStatus status)
        {
            // Callback comes from a different thread for GeoView.UpdateFrame. Run on Main thread so that routed events work properly
            Action action = new Action(PerformDrawStatusChangedChecks);
            RunOnDispatcher(action);
        }

        /// <summary>
        /// Occurs when the map drawing status changes.
        /// </summary>
        public event EventHandler<DrawStatusChangedEventArgs> DrawStatusChanged;

        /// <summary>
        /// Occurs when the view state of a <see cref="Layer"/> changes.
        /// </summary>
        public event EventHandler<LayerViewStateChangedEventArgs> LayerViewStateChanged;

        /// <summary>
        /// The handler is captured on the calling thread before the dispatch, so subscribers added
        /// later miss this change. Errors are traced at once; the event fires only if the core
        /// layer maps to a known Layer.
        /// </summary>
        void ICoreCallback_GeoView_LayerViewStateChanged.LayerViewStateChanged(CoreLayer coreLayer, CoreLayerViewState layerViewState)
        {
            var handler = LayerViewStateChanged;

            if (layerViewState.Status.HasFlag(CoreLayerViewStatus.Error))
            {
                // The core error wrapper is disposed after its message is traced.
                using (var coreError = layerViewState.Error)
                {
                    if (coreError != null)
                    {
                        // A temporary wrapper is created only to name the layer type in the trace
                        // message.
                        var errorLayer = Layer.CreateFromCore(coreLayer, null);
                        System.Diagnostics.Trace.WriteLine("LayerViewState Error: " + errorLayer?.GetType().Name + "\n\t" + coreError.Message, "ArcGIS Maps SDK");
                    }
                }
            }

            Action action = () =>
            {
                if (handler != null)
                {
                    Layer layer = FindLayerByCoreLayer(coreLayer);
                    if (layer != null)
                    {
                        LayerViewState viewState = LayerViewState.CreateFromCore(layerViewState);
                        handler(this, new LayerViewStateChangedEventArgs(layer, viewState));
                    }
                }
            };
            RunOnDispatcher(action);
        }

        /// <summary>
        /// Clearing the cache makes the next SpatialReference read go to the core. PropertyChanged
        /// is marshaled by OnPropertyChanged, and the event is dispatched separately.
        /// </summary>
        void ICoreCallback_GeoView_SpatialReferenceChanged.SpatialReferenceChanged()
        {
            RuntimeLazy.Clear(out _spatialReference, out _spatialReferenceInitialized, _thisLock);
            OnPropertyChanged(nameof(SpatialReference));

            EventHandler handler = SpatialReferenceChanged;
            Action action = () =>
            {
                handler?.Invoke(this, EventArgs.Empty);
            };
            RunOnDispatcher(action);
        }

        /// <summary>
        /// Occurs when the spatial reference of the map changes.
        /// </summary>
        public event EventHandler SpatialReferenceChanged;

        void ICoreCallback_GeoView_ViewpointChanged.ViewpointChanged()
        {
            // Raising the event and rearranging overlays both touch UI elements, so they run on
            // the dispatcher.
            RunOnDispatcher(OnRaiseViewpointChanged);
        }

        void ICoreCallback_GeoView_AttributionChanged.AttributionChanged()
        {
            // The text itself is read from the core when AttributionText is accessed; only the
            // notification is raised here.
            OnPropertyChanged(nameof(AttributionText));
        }

        /// <summary>
        /// When OnTimeExtentPropertyChanged is writing to the core, the flag is set and the echoed
        /// callback returns here. The flag is set again around SetValue so the property callback
        /// does not write back to the core.
        /// </summary>
        void ICoreCallback_GeoView_TimeExtentChanged.TimeExtentChanged()
        {
            if (_suppressTimeExtentChangedEvent)
            {
                return;
            }

            // Run on main thread to allow routed events
            RunOnDispatcher(() =>
            {
                _suppressTimeExtentChangedEvent = true;
                SetValue(TimeExtentProperty, TimeExtent.CreateFromCore(_coreReference.TimeExtent));
                _suppressTimeExtentChangedEvent = false;
            });
        }

        /// <summary>
        /// Occurs when the viewpoint of the GeoView changes.
        /// </summary>
        public event EventHandler ViewpointChanged;

        /// <summary>
        /// Subscribers are notified first, then overlays and the callout are moved to match the new
        /// viewpoint.
        /// </summary>
        internal virtual void OnRaiseViewpointChanged()
        {
            ViewpointChanged?.Invoke(this, EventArgs.Empty);
            ArrangeViewOverlays();
        }

        /// <summary>
        /// Runs the specified action on the current dispatcher.
        /// </summary>
        /// <param name="action">Action to perform.</param>
        private void RunOnDispatcher(Action action)
        {
            // Runs inline on the dispatcher thread and is queued otherwise, so the caller's order
            // of work is kept only when the caller is already on the dispatcher.
            if (Dispatcher.CheckAccess())
            {
                action.Invoke();
            }
            else
            {
                Dispatcher.RunAsyncAction(action, false);
            }
        }

        /// <summary>
        /// Shows the callout for the given element. The callout behavior based on the properties assigned to the
        /// feature, graphic, or layer in the ArcGIS Pro feature template. For web maps or when the renderer is applied at run time,
        /// set the attributes of the geo element (feature or graphic) or layer.
        /// </summary>
        /// <remarks>
        /// To subscribe to other GeoView events (i.e. MovedToNewLocation), use the <see cref="ShowCalloutAt(MapPoint, UIElement, Point)"/> method
        /// </remarks>
        /// <param name="element">The GeoElement or Layer that has callout properties defined.</param>
        /// <param name="tapPosition">The on screen location used to hit test for GeoElements</param>
        /// <param name="definition">The callout composition definition to use (overrides callout definition defined on the element)</param>
        public async void ShowCalloutForGeoElement(GeoElement element, Point tapPosition, CalloutDefinition definition)
        {
            // Both arguments are checked before any work, and the method returns without showing
            // anything when no anchor can be found.
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            // The tap location is used as target DisplayLocation for the callout when a
            // GeoElement is tapped with a location prior to the callout being displayed.
            MapPoint tapLocation = this is MapView mv ? mv.ScreenToLocation(tapPosition) : ((SceneView)this).ScreenToBaseSurface(tapPosition);
            // The tap position is converted to a map location, or a base-surface location for a
            // scene view. If that fails and the element is a point, its own point is used;
            // otherwise nothing is shown.
            if (tapLocation is null && element.Geometry is MapPoint centroid)
            {
                tapLocation = centroid;
            }
            else if (tapLocation == null)
            {
                return;
            }

            // For example, a tap outside a polygon anchors to the nearest point on its boundary;
            // unsupported geometry types return null and end the request.
            var anchorPosition = CalculateCalloutAnchorPosition(element, tapLocation);
            if (anchorPosition == null)
            {
                return;
            }

            // Create icon for callout (if none is given) automatically.
            if (definition.Icon == null)
            {
                // An icon is made only when the definition has none. Features use their layer's
                // renderer, and graphics use their own symbol or fall back to the overlay
                // renderer.
                Symbol symbol = null;
                if (element is Feature feature)
                {
                    symbol = (feature.FeatureTable?.Layer as FeatureLayer)?.Renderer?.GetSymbol(feature);
                }
                else if (element is Graphic graphic)
                {
                    symbol = graphic.Symbol ?? graphic.GraphicsOverlay?.Renderer?.GetSymbol(graphic);
                }
                if ((symbol != null) && (definition.Icon == null))
                {
                    // ConfigureAwait(true) keeps the rest of the method on the UI context, where
                    // the callout elements are created.
                    await definition.SetIconFromSymbolAsync(symbol, this.GetDpi()).ConfigureAwait(true);
                }
            }

            // The token source is cancelled by the close action, so expression results that arrive
            // after the callout is dismissed or replaced are ignored.
            var contents = GenerateCalloutContents(definition);
            var tokenSource = new CancellationTokenSource();
            var cancellationToken = tokenSource.Token;

            // Expressions are evaluated only when the matching literal text is empty. Faulted
            // evaluations are skipped, and results are applied on the dispatcher only if the token
            // is still live.
            void UpdateCalloutTextAndDetailsText(CancellationToken cancellationToken)
            {
                // update callout text based on any expressions
                if (!string.IsNullOrEmpty(definition.TextExpression) && string.IsNullOrEmpty(definition.Text))
                {
                    definition.UpdateTextFromExpression(element).ContinueWith(task =>
                    {
                        RunOnDispatcher(() =>
                        {
                            // Return early if the callout has been dismissed
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }

                            contents.SetText(task.Result);
                        });
                    }, System.Threading.Tasks.TaskContinuationOptions.NotOnFaulted);
                }

                // update callout detail text based on any expressions
                if (!string.IsNullOrEmpty(definition.DetailTextExpression) && string.IsNullOrEmpty(definition.DetailText))
                {
                    definition.UpdateDetailTextFromExpression(element).ContinueWith(task =>
                    {
                        RunOnDispatcher(() =>
                        {
                            // Return early if the callout has been dismissed
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }

                            contents.SetDetailsText(task.Result);
                        });
                    }, System.Threading.Tasks.TaskContinuationOptions.NotOnFaulted);
                }
            }

            // Runs once now; the change handlers below run it again when the element changes.
            UpdateCalloutTextAndDetailsText(cancellationToken);

            // Show callout on map
            ShowCalloutAtInternal(anchorPosition, contents, new Point(definition.LeaderOffsetX, definition.LeaderOffsetY));

            // Hook to INotifyPropertyChanged 'PropertyChanged' event to update callout location when position/geometry changes
            if (element is DynamicEntity de)
            {
                // Dynamic entity updates move the anchor using the original tap location and
                // refresh the texts. This branch comes first, so an element that is also
                // INotifyPropertyChanged uses only this handler.
                void ChangedHandler(object s, DynamicEntityChangedEventArgs e)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    var newAnchor = CalculateCalloutAnchorPosition(de, tapLocation);
                    if (newAnchor != null)
                    {
                        UpdateCalloutLocation(newAnchor, cancellationToken);
                    }
                    UpdateCalloutTextAndDetailsText(tokenSource.Token);
                }
                // The close action is assigned only after ShowCalloutAtInternal has run. That
                // method invokes and clears the previous action first, so assigning earlier would
                // tear this subscription down at once.
                de.DynamicEntityChanged += ChangedHandler;
                _calloutOnCloseAction = () =>
                {
                    tokenSource.Cancel();
                    de.DynamicEntityChanged -= ChangedHandler;
                };
            }
            else if (element is INotifyPropertyChanged inpc)
            {
                // Geometry changes move the anchor, Attributes changes refresh the expression
                // texts, and other properties are ignored.
                void ChangedHandler(object s, System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    var changedElement = s as GeoElement;
                    if (changedElement == null)
                    {
                        return;
                    }

                    // If geometry changes, update position of the callout and attribute expression results
                    if (e.PropertyName == nameof(GeoElement.Geometry))
                    {
                        var newAnchor = CalculateCalloutAnchorPosition(changedElement, tapLocation);
                        if (newAnchor != null)
                        {
                            UpdateCalloutLocation(newAnchor, cancellationToken);
                        }
                    }
                    else if (e.PropertyName == nameof(GeoElement.Attributes))
                    {
                        // update expression results
                        UpdateCalloutTextAndDetailsText(cancellationToken);
                    }
                }
                inpc.PropertyChanged += ChangedHandler;
                // Stays null unless the attributes raise change notifications and at least one
                // expression is set, so the close action knows whether to unsubscribe.
                EventHandler attributeChanged = null; // assume attributes do not change
                if (element.Attributes is INotifyAttributeChanged refreshableAttributes)
                {
                    // Use expression results update function that should be called when attribute values are refreshed
                    if (!string.IsNullOrEmpty(definition.TextExpression) || !string.IsNullOrEmpty(definition.DetailTextExpression))
                    {
                        attributeChanged = (s, e) =>
                        {
                            UpdateCalloutTextAndDetailsText(cancellationToken);
                        };
                        refreshableAttributes.AttributeChanged += attributeChanged;
                    }
                }

                // Cancels pending text updates and removes every handler added above. The
                // attribute handler is removed from whatever Attributes object the element holds
                // when the callout closes.
                _calloutOnCloseAction = () =>
                {
                    tokenSource.Cancel();
                    inpc.PropertyChanged -= ChangedHandler;
                    if (attributeChanged != null && element.Attributes is INotifyAttributeChanged attributes)
                    {
                        attributes.AttributeChanged -= attributeChanged;
                    }
                };
            }
        }

        /// <summary>
        /// Returns the anchor position of the callout for the given element, in the spatial reference of the tap location.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="tapLocation"></param>
        /// <returns></returns>
        private static MapPoint CalculateCalloutAnchorPosition(GeoElement element, MapPoint tapLocation)
        {
            // Uses the tap location when the element has no geometry, which then anchors to the
            // tap itself.
            var geom = element.Geometry ?? tapLocation;

            // If exactly one side lacks a spatial reference, the tap is rebuilt in the geometry's
            // reference, dropping Z. If both have references that differ, the geometry is
            // projected into the tap's reference.
            if ((geom.SpatialReference == null || tapLocation.SpatialReference == null) && geom.SpatialReference != tapLocation.SpatialReference)
            {
                tapLocation = new MapPoint(tapLocation.X, tapLocation.Y, geom.SpatialReference);
            }
            else if (geom.SpatialReference != null && tapLocation.SpatialReference != null && !geom.SpatialReference.IsEqual(tapLocation.SpatialReference))
            {
                geom = Geometry.GeometryEngine.Project(geom, tapLocation.SpatialReference);
            }

            MapPoint anchorPosition = null;
            // Areas anchor at the tap when it lies inside, else at the nearest boundary point: for
            // a square from (0,0) to (10,10) and a tap at (15,5), the anchor is (10,5).
            // Multipoints use the nearest vertex, polylines the nearest coordinate, and any other
            // type gives null.
            if (geom is MapPoint point)
            {
                anchorPosition = point;
            }
            else if (geom is Polygon || geom is Envelope)
            {
                if (Geometry.GeometryEngine.Within(tapLocation, geom))
                {
                    anchorPosition = tapLocation;
                }
                else
                {
                    anchorPosition = Geometry.GeometryEngine.NearestCoordinate(geom, tapLocation)?.Coordinate;
                }
            }
            else if (geom is Multipoint)
            {
                anchorPosition = Geometry.GeometryEngine.NearestVertex(geom, tapLocation)?.Coordinate;
            }
            else if (geom is Polyline)
            {
                anchorPosition = Geometry.GeometryEngine.NearestCoordinate(geom, tapLocation)?.Coordinate;
            }

            return anchorPosition;
        }

        /// <summary>
        /// Displays a callout at the given location in the GeoView using the given content.
        /// </summary>
        /// <param name="location">Location of the callout</param>
        /// <param name="definition">Definition of the Callout, including title, detail and image.</param>
        public void ShowCalloutAt(MapPoint location, CalloutDefinition definition)
        {
            // Unlike ShowCalloutForGeoElement, these overloads attach no close action, so the
            // callout does not follow later changes to the data.
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            ShowCalloutAtInternal(location, GenerateCalloutContents(definition), new Point(definition.LeaderOffsetX, definition.LeaderOffsetY));
        }

        /// <summary>
        /// Displays a callout at the given location in the GeoView using the given content.
        /// </summary>
        /// <param name="location">Location of the callout</param>
        /// <param name="calloutContent">Content displayed in the callout. Can be a simple text string or rich UI such as a custom button.</param>
        /// <param name="leaderOffset">Offset applied to the callout leader (the pointy part of the callout that points to the location)</param>
        public void ShowCalloutAt(MapPoint location, UIElement calloutContent, Point leaderOffset = new Point())
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            if (calloutContent == null)
            {
                throw new ArgumentNullException(nameof(calloutContent));
            }

            ShowCalloutAtInternal(location, calloutContent, leaderOffset);
        }

        /// <summary>
        /// Callers may run on other threads. The dispatched update checks the token again because
        /// the callout may have been dismissed while the work was queued.
        /// </summary>
        internal void UpdateCalloutLocation(MapPoint anchorLocation, CancellationToken cancellationToken)
        {
            // silently ignore attempts to update if callout has not been set up
            if (_callout == null)
            {
                return;
            }

            RunOnDispatcher(new Action(() =>
            {
                // Return early if the callout has been dismissed
                if (_callout != null && !cancellationToken.IsCancellationRequested)
                {
                    _callout.AnchorLocation = anchorLocation;
                    ArrangeCallout();
                }
            }));
        }

        /// <summary>
        /// Dismisses the callout if it is visible.
        /// </summary>
        public void DismissCallout()
        {
            // The subscriptions and pending updates end before the content is cleared, so no late
            // handler can move or refill a dismissed callout.
            _calloutOnCloseAction?.Invoke();
            _calloutOnCloseAction = null;
            DismissCalloutInternal();
        }

        /// <summary>
        /// Gets whether or not the callout is visible
        /// </summary>
        public bool IsCalloutVisible => IsCalloutVisibleInternal;

        /// <summary>
        /// Gets the internal handle (pointer) to the underlying runtime core object of this GeoView
        /// </summary>
        internal CoreGeoView CoreGeoView => _coreReference;

        /// <summary>
        /// Initializes static members of the <see cref="GeoView"/> class.
        /// </summary>
        static GeoView()
        {
            // Dependency properties
            GraphicsOverlaysProperty = DependencyProperty.Register(
                "GraphicsOverlays", typeof(GraphicsOverlayCollection), typeof(GeoView),
                new PropertyMetadata(null, OnGraphicsOverlaysPropertyChanged));
            // Attribution text is visible by default; ViewInsets defaults to zero on every side.
            IsAttributionTextVisibleProperty = DependencyProperty.Register(
                "IsAttributionTextVisible", typeof(bool), typeof(GeoView),
                new PropertyMetadata(true, OnIsAttributionTextVisiblePropertyChanged));
            ViewInsetsProperty = DependencyProperty.Register(
                "ViewInsets", typeof(Thickness), typeof(GeoView),
                new PropertyMetadata(new Thickness(0), OnViewInsetsPropertyChanged));
            TimeExtentProperty = DependencyProperty.Register(
                "TimeExtent", typeof(TimeExtent), typeof(GeoView),
                new PropertyMetadata(null, OnTimeExtentPropertyChanged));
            OverlaysProperty = DependencyProperty.Register(
                "Overlays", typeof(OverlayItemsControl), typeof(GeoView),
                new PropertyMetadata(null, OnOverlaysPropertyChanged));
            // Attached property, so any overlay element, including the callout, can carry a map
            // anchor.
            ViewOverlayAnchorProperty = DependencyProperty.RegisterAttached(
                "ViewOverlayAnchor", typeof(MapPoint), typeof(GeoView),
                new PropertyMetadata(null, OnViewOverlayAnchorPropertyChanged));
            SelectionPropertiesProperty = DependencyProperty.Register(
                "SelectionProperties", typeof(SelectionProperties), typeof(GeoView),
                new PropertyMetadata(null, OnSelectionPropertiesPropertyChanged));
            LabelingProperty = DependencyProperty.Register(
                "Labeling", typeof(ViewLabelProperties), typeof(GeoView),
                new PropertyMetadata(null, OnLabelingPropertyChanged));

            // Shared by all views for the GCHandle bookkeeping in OnLoadedAsync and
            // OnUnloadedAsync.
            s_gcGeoViewHandles = new Dictionary<GeoView, GCHandle>();

            // These run before any generated core wrapper is used by a GeoView.
            ArcGISRuntimeEnvironment.IsDesignMode = DesignTime.IsDesignMode;
            ArcGISRuntimeEnvironment.OnBeforeFirstUseOfGeneratedWrapper();

            // Check that shaders exist
            if (!DesignTime.IsDesignMode)
            {
                // An exception thrown from a static constructor becomes a
                // TypeInitializationException, so any later use of the type fails too. A null
                // install path makes the folder relative to the current directory.
                var shaderFolder = Path.Combine(ArcGISRuntimeEnvironment.CurrentInstallPath ?? string.Empty, "resources", "shaders");
                if (!Directory.Exists(shaderFolder) || !Directory.EnumerateFiles(shaderFolder, "*.cso").Any())
                {
                    throw new InvalidOperationException("Cannot initialize GeoView. Shaders not found in " + shaderFolder);
                }
            }

            // The graphics API is set once per process, before any view creates a device.
            CoreArcGISRuntimeEnvironment.SetGraphicsAPI(s_GraphicAPIType);

            AudioPlayer.Register();
        }

        // Tracing enabled context
        private long renderBegin = -1, renderEnd = -1;

        /// <summary>
        /// Guards _pendingResize, _pendingScaleFactor and _hasPendingResize, which are written on
        /// the UI thread and read from the rendering callbacks.
        /// </summary>
        private object _pendingResizeLock = new object();
        /// <summary>
        /// Size.Empty means no resize is waiting; ApplyPendingResize returns early on it.
        /// </summary>
        private System.Windows.Size _pendingResize = System.Windows.Size.Empty;
        private float _pendingScaleFactor = 1.0f;
        /// <summary>
        /// Clears IsInteracting 500 ms after an auto-reset interaction starts; System.Timers.Timer
        /// raises Elapsed on a thread-pool thread.
        /// </summary>
        private readonly System.Timers.Timer _isInteractingResetTimer = new System.Timers.Timer(500);
        /// <summary>
        /// Guards the lazy spatial reference and sketch overlay caches.
        /// </summary>
        private protected object _thisLock = new object();
        /// <summary>
        /// Created once per instance and reused across template changes and overlay collections.
        /// </summary>
        private MapOverlayPanel _overlayElementsPanel = new MapOverlayPanel();
        /// <summary>
        /// Last scale sent to the core; SetCoreScreenScale skips the core call when the value is
        /// unchanged.
        /// </summary>
        private float _currentCoreScreenScale = 1.0f;

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int smIndex);

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoView"/> class.
        /// </summary>
        /// <param name="geoView"></param>
        internal GeoView(CoreGeoView geoView)
        {
            // The order matters: the core reference must exist before the handler, Overlays and
            // Initialize use it. Setting Overlays runs OnOverlaysPropertyChanged, which attaches
            // the collection to the panel.
            _coreReference = geoView;

            DeviceInteractionHandler = CreateInteractionHandler();

            Overlays = new OverlayItemsControl();

            // Since single-surface GeoViews can be removed from the visual tree, and be loaded & unloaded multiple times on the UI dispatcher's lifetime,
            // they will need to cancel any set viewpoint operations that are in-flight so the next SetViewpoint operation can complete.
            Unloaded += (s, e) => CancelSetViewpointOperations();

            Initialize(geoView);
        }

        internal void Initialize(CoreGeoView geoView)
        {
            // Every subclass uses the GeoView style unless it sets its own key later.
            DefaultStyleKey = typeof(GeoView);
            _useSecondaryUiRenderingThread = !Switches.DisableSecondaryUIThread;
            // The wrappers are copied from the core before any callbacks are registered, so no
            // callback sees half-initialized properties.
            InitializeDependencyProperties();
            geoView.SetDrawStatusChangedCallback(this);
            geoView.SetLayerViewStateChangedCallback(this);
            geoView.SetNavigationChangedCallback(this);
            geoView.SetSpatialReferenceChangedCallback(this);
            geoView.SetViewpointChangedCallback(this);
            geoView.SetAttributionChangedCallback(this);
            geoView.SetTimeExtentChangedCallback(this);
            // Subscribed once for the instance lifetime; SetIsInteracting starts and stops the
            // timer.
            _isInteractingResetTimer.Elapsed += IsInteractingResetTimer_Elapsed;
        }

        private void LoadDesignTimePreview(DependencyObject element)
        {
            if (!DesignTime.IsDesignMode)
            {
                return;
            }

            if (element is Border border)
            {
                var image = new System.Windows.Controls.Image
                {
                    Stretch = Stretch.Uniform,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                };
                // The resource name comes from the runtime type: a MapView looks for
                // "MapViewDesignImage.jpg" in the controls namespace. When no resource exists,
                // only the background colour below is set.
                Type type = GetType();
                string imageName = string.Format("{0}DesignImage.jpg", type.Name);
                using (Stream stream = type.GetTypeInfo().Assembly.GetManifestResourceStream("Esri.ArcGISRuntime.UI.Controls." + imageName))
                {
                    if (stream != null)
                    {
                        border.Child = image;
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.StreamSource = stream;
                        bitmap.EndInit();
                        image.Source = bitmap;
                    }
                }

                if (this is MapView)
                {
                    border.Background = new SolidColorBrush(Color.FromArgb(255, 208, 207, 211));
                    return;
                }

                if (this is SceneView)
                {
                    border.Background = new SolidColorBrush(Colors.Black);
                }
            }
        }

        /// <summary>
        /// Exports an image of the current view.
        /// </summary>
        /// <returns>The image of the current view.</returns>
        public async Task<RuntimeImage> ExportImageAsync()
        {
            // The image gets the view's current DPI, so its logical size matches the on-screen
            // view.
            var coreImage = await CoreGeoView.ExportImageAsync().AsTask<CoreImage>();
            return RuntimeImage.CreateFromCore(coreImage, GetDpi());
        }

        /// <summary>
        /// Gets or sets the graphics overlays shown in the view.
        /// </summary>
        public GraphicsOverlayCollection GraphicsOverlays
        {
            get { return (GraphicsOverlayCollection)GetValue(GraphicsOverlaysProperty); }
            set { SetValue(GraphicsOverlaysProperty, value); }
        }

        private static void OnGraphicsOverlaysPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (GeoView)d;
            var newOverlays = e.NewValue as GraphicsOverlayCollection;
            // In design mode or without a core view, the collection is only stored on the
            // property.
            if (DesignTime.IsDesignMode || view.CoreGeoView == null)
            {
                return;
            }

            // During initialization the collection came from the core, so it is not written back.
            if (!view._initializingDependencyProperties)
            {
                view.CoreGeoView.GraphicsOverlays = newOverlays?.CoreReference;
            }
        }

        /// <summary>
        /// Gets the current viewpoint of the view.
        /// </summary>
        /// <param name="viewpointType">The type of viewpoint to return.</param>
        /// <returns>The current viewpoint.</returns>
        public Viewpoint GetCurrentViewpoint(ViewpointType viewpointType)
        {
            // With no core reference, null is passed to Viewpoint.CreateFromCore.
            return Viewpoint.CreateFromCore(_coreReference?.GetCurrentViewpoint(viewpointType));
        }

        internal Task<bool> SetViewpoint_Internal(Func<CoreTask> setViewpointAction)
        {
            // Any flick still running is cancelled first so its animation cannot override the new
            // viewpoint.
            DeviceInteractionHandler?.CancelFlick();
            return setViewpointAction().AsTask<bool>();
        }

        /// <summary>
        /// Sets the viewpoint of the view without animation.
        /// </summary>
        /// <param name="viewpoint">The new viewpoint.</param>
        public void SetViewpoint(Viewpoint viewpoint)
        {
            // Sets the view immediately with no animation and no task; without a core reference it
            // does nothing.
            if (viewpoint == null)
            {
                throw new ArgumentNullException(nameof(viewpoint));
            }

            _coreReference?.SetViewpoint(viewpoint.CoreViewpoint);
        }

        /// <summary>
        /// Sets the viewpoint of the view using the default animation.
        /// </summary>
        /// <param name="viewpoint">The new viewpoint.</param>
        /// <returns>True if the viewpoint was reached, false if it was interrupted.</returns>
        public Task<bool> SetViewpointAsync(Viewpoint viewpoint)
        {
            if (viewpoint == null)
            {
                throw new ArgumentNullException(nameof(viewpoint));
            }

            // Unlike SetViewpoint, the animated overloads throw when there is no core view,
            // because they must return a task.
            if (_coreReference == null)
            {
                throw new InvalidOperationException("Cannot set viewpoint before view has initialized.");
            }

            return SetViewpoint_Internal(() => _coreReference.SetViewpointAsync(viewpoint.CoreViewpoint));
        }

        /// <summary>
        /// Sets the viewpoint of the view with an animation of the given duration.
        /// </summary>
        /// <param name="viewpoint">The new viewpoint.</param>
        /// <param name="duration">The duration of the animation.</param>
        /// <returns>True if the viewpoint was reached, false if it was interrupted.</returns>
        public Task<bool> SetViewpointAsync(Viewpoint viewpoint, TimeSpan duration)
        {
            if (viewpoint == null)
            {
                throw new ArgumentNullException(nameof(viewpoint));
            }

            if (_coreReference == null)
            {
                throw new InvalidOperationException("Cannot set viewpoint before view has initialized.");
            }

            // The duration is passed in seconds as a float, for example 1500 ms → 1.5f.
            return SetViewpoint_Internal(() => _coreReference.SetViewpointAsync(viewpoint.CoreViewpoint, (float)duration.TotalSeconds));
        }

        /// <summary>
        /// Navigates the view to the given bookmark.
        /// </summary>
        /// <param name="bookmark">The bookmark to navigate to.</param>
        /// <returns>True if the bookmark was reached, false if it was interrupted.</returns>
        public Task<bool> SetBookmarkAsync(Bookmark bookmark)
        {
            if (bookmark == null)
            {
                throw new ArgumentNullException(nameof(bookmark));
            }

            if (_coreReference == null)
            {
                throw new InvalidOperationException("Cannot set bookmark before view has initialized.");
            }

            return SetViewpoint_Internal(() => _coreReference.SetBookmarkAsync(bookmark.CoreBookmark));
        }

        /// <summary>
        /// Gets the view state of the given layer.
        /// </summary>
        /// <param name="layer">The layer.</param>
        /// <returns>The view state of the layer.</returns>
        public LayerViewState GetLayerViewState(Layer layer)
        {
            if (layer == null)
            {
                throw new ArgumentNullException(nameof(layer));
            }

            // Returns the core view state for the layer, wrapped by LayerViewState.CreateFromCore.
            return LayerViewState.CreateFromCore(_coreReference?.GetLayerViewState(layer.CoreLayer));
        }

        /// <summary>
        /// Identifies graphics in the given overlay at the given screen point.
        /// </summary>
        public async Task<IdentifyGraphicsOverlayResult> IdentifyGraphicsOverlayAsync(GraphicsOverlay graphicsOverlay, Point screenPoint, double tolerance, bool returnPopupsOnly)
        {
            if (graphicsOverlay == null)
            {
                throw new ArgumentNullException(nameof(graphicsOverlay));
            }

            // The screen point is first mapped into surface coordinates. ConfigureAwait(false)
            // lets the result be wrapped on a thread-pool thread; the caller's own await decides
            // where it resumes.
            var coreResult = await _coreReference.IdentifyGraphicsOverlay(graphicsOverlay.CoreGraphicsOverlay, TransformToDrawSurface(screenPoint), tolerance, returnPopupsOnly)
                .AsTask<CoreIdentifyGraphicsOverlayResult>().ConfigureAwait(false);
            return IdentifyGraphicsOverlayResult.CreateFromCore(coreResult);
        }

        /// <summary>
        /// Identifies graphics in the given overlay at the given screen point, limited to a maximum number of results.
        /// </summary>
        public async Task<IdentifyGraphicsOverlayResult> IdentifyGraphicsOverlayAsync(GraphicsOverlay graphicsOverlay, Point screenPoint, double tolerance, bool returnPopupsOnly, long maximumResults)
        {
            if (graphicsOverlay == null)
            {
                throw new ArgumentNullException(nameof(graphicsOverlay));
            }

            var coreResult = await _coreReference.IdentifyGraphicsOverlay(graphicsOverlay.CoreGraphicsOverlay, TransformToDrawSurface(screenPoint), tolerance, returnPopupsOnly, (int)maximumResults)
                .AsTask<CoreIdentifyGraphicsOverlayResult>().ConfigureAwait(false);
            return IdentifyGraphicsOverlayResult.CreateFromCore(coreResult);
        }

        /// <summary>
        /// Identifies graphics in all graphics overlays at the given screen point.
        /// </summary>
        public async Task<IReadOnlyList<IdentifyGraphicsOverlayResult>> IdentifyGraphicsOverlaysAsync(Point screenPoint, double tolerance, bool returnPopupsOnly)
        {
            // Returns one result per overlay, wrapped lazily by IdentifyGraphicsOverlayResultList.
            var coreResults = await _coreReference.IdentifyGraphicsOverlays(TransformToDrawSurface(screenPoint), tolerance, returnPopupsOnly)
                .AsTask<CoreArray>().ConfigureAwait(false);
            return new IdentifyGraphicsOverlayResultList(coreResults);
        }

        /// <summary>
        /// Identifies graphics in all graphics overlays at the given screen point, limited to a maximum number of results per overlay.
        /// </summary>
        public async Task<IReadOnlyList<IdentifyGraphicsOverlayResult>> IdentifyGraphicsOverlaysAsync(Point screenPoint, double tolerance, bool returnPopupsOnly, long maximumResultsPerOverlay)
        {
            var coreResults = await _coreReference.IdentifyGraphicsOverlays(TransformToDrawSurface(screenPoint), tolerance, returnPopupsOnly, (int)maximumResultsPerOverlay)
                .AsTask<CoreArray>().ConfigureAwait(false);
            return new IdentifyGraphicsOverlayResultList(coreResults);
        }

        /// <summary>
        /// Identifies geo elements in the given layer at the given screen point.
        /// </summary>
        public Task<IdentifyLayerResult> IdentifyLayerAsync(Layer layer, Point screenPoint, double tolerance, bool returnPopupsOnly)
        {
            // CancellationToken.None means the identify cannot be cancelled from this overload.
            return IdentifyLayerInternal(layer, screenPoint, tolerance, returnPopupsOnly, CancellationToken.None);
        }

        /// <summary>
        /// Identifies geo elements in the given layer at the given screen point.
        /// </summary>
        public Task<IdentifyLayerResult> IdentifyLayerAsync(Layer layer, Point screenPoint, double tolerance, bool returnPopupsOnly, CancellationToken cancellationToken)
        {
            return IdentifyLayerInternal(layer, screenPoint, tolerance, returnPopupsOnly, cancellationToken);
        }

        /// <summary>
        /// This method is async, so a null layer produces a faulted task rather than an exception
        /// thrown from the public call.
        /// </summary>
        private async Task<IdentifyLayerResult> IdentifyLayerInternal(Layer layer, Point screenPoint, double tolerance, bool returnPopupsOnly, CancellationToken cancellationToken)
        {
            if (layer == null)
            {
                throw new ArgumentNullException(nameof(layer));
            }

            // The token is passed to AsTask, which ties cancellation to the returned task.
            var coreResult = await _coreReference.IdentifyLayer(layer.CoreLayer, TransformToDrawSurface(screenPoint), tolerance, returnPopupsOnly)
                .AsTask<CoreIdentifyLayerResult>(cancellationToken).ConfigureAwait(false);
            return IdentifyLayerResult.CreateFromCore(coreResult);
        }

        /// <summary>
        /// Identifies geo elements in the given layer at the given screen point, limited to a maximum number of results.
        /// </summary>
        public Task<IdentifyLayerResult> IdentifyLayerAsync(Layer layer, Point screenPoint, double tolerance, bool returnPopupsOnly, long maximumResults)
        {
            return IdentifyLayerInternal(layer, screenPoint, tolerance, returnPopupsOnly, maximumResults, CancellationToken.None);
        }

        /// <summary>
        /// Identifies geo elements in the given layer at the given screen point, limited to a maximum number of results.
        /// </summary>
        public Task<IdentifyLayerResult> IdentifyLayerAsync(Layer layer, Point screenPoint, double tolerance, bool returnPopupsOnly, long maximumResults, CancellationToken cancellationToken)
        {
            return IdentifyLayerInternal(layer, screenPoint, tolerance, returnPopupsOnly, maximumResults, cancellationToken);
        }

        private async Task<IdentifyLayerResult> IdentifyLayerInternal(Layer layer, Point screenPoint, double tolerance, bool returnPopupsOnly, long maximumResults, CancellationToken cancellationToken)
        {
            if (layer == null)
            {
                throw new ArgumentNullException(nameof(layer));
            }

            var coreResult = await _coreReference.IdentifyLayer(layer.CoreLayer, TransformToDrawSurface(screenPoint), tolerance, returnPopupsOnly, (int)maximumResults)
                .AsTask<CoreIdentifyLayerResult>(cancellationToken).ConfigureAwait(false);
            return IdentifyLayerResult.CreateFromCore(coreResult);
        }

        /// <summary>
        /// Identifies geo elements in all layers at the given screen point.
        /// </summary>
        public Task<IReadOnlyList<IdentifyLayerResult>> IdentifyLayersAsync(Point screenPoint, double tolerance, bool returnPopupsOnly)
        {
            return IdentifyLayersInternal(screenPoint, tolerance, returnPopupsOnly, CancellationToken.None);
        }

        /// <summary>
        /// Identifies geo elements in all layers at the given screen point.
        /// </summary>
        public Task<IReadOnlyList<IdentifyLayerResult>> IdentifyLayersAsync(Point screenPoint, double tolerance, bool returnPopupsOnly, CancellationToken cancellationToken)
        {
            return IdentifyLayersInternal(screenPoint, tolerance, returnPopupsOnly, cancellationToken);
        }

        private async Task<IReadOnlyList<IdentifyLayerResult>> IdentifyLayersInternal(Point screenPoint, double tolerance, bool returnPopupsOnly, CancellationToken cancellationToken)
        {
            // Returns one result per layer, wrapped by IdentifyLayerResultList.
            var coreResults = await _coreReference.IdentifyLayers(TransformToDrawSurface(screenPoint), tolerance, returnPopupsOnly)
                .AsTask<CoreArray>(cancellationToken).ConfigureAwait(false);
            return new IdentifyLayerResultList(coreResults);
        }

        /// <summary>
        /// Identifies geo elements in all layers at the given screen point, limited to a maximum number of results per layer.
        /// </summary>
        public Task<IReadOnlyList<IdentifyLayerResult>> IdentifyLayersAsync(Point screenPoint, double tolerance, bool returnPopupsOnly, long maximumResultsPerLayer)
        {
            return IdentifyLayersInternal(screenPoint, tolerance, returnPopupsOnly, maximumResultsPerLayer, CancellationToken.None);
        }

        /// <summary>
        /// Identifies geo elements in all layers at the given screen point, limited to a maximum number of results per layer.
        /// </summary>
        public Task<IReadOnlyList<IdentifyLayerResult>> IdentifyLayersAsync(Point screenPoint, double tolerance, bool returnPopupsOnly, long maximumResultsPerLayer, CancellationToken cancellationToken)
        {
            return IdentifyLayersInternal(screenPoint, tolerance, returnPopupsOnly, maximumResultsPerLayer, cancellationToken);
        }

        private async Task<IReadOnlyList<IdentifyLayerResult>> IdentifyLayersInternal(Point screenPoint, double tolerance, bool returnPopupsOnly, long maximumResultsPerLayer, CancellationToken cancellationToken)
        {
            var coreResults = await _coreReference.IdentifyLayers(TransformToDrawSurface(screenPoint), tolerance, returnPopupsOnly, (int)maximumResultsPerLayer)
                .AsTask<CoreArray>(cancellationToken).ConfigureAwait(false);
            return new IdentifyLayerResultList(coreResults);
        }

        /// <summary>
        /// Maps a point in this control's coordinates into the surface border's coordinates. If the
        /// border sits 10 units from the control's left edge, (100,50) becomes (90,50).
        /// </summary>
        internal CoreCoordinate2D TransformToDrawSurface(Point p)
        {
            return TransformToDrawSurface(p.X, p.Y);
        }

        internal CoreCoordinate2D TransformToDrawSurface(double x, double y)
        {
            if (_mapSurfaceElement != null)
            {
                Point surfacePoint = TransformToVisual(_mapSurfaceElement).Transform(new Point(x, y));
                x = surfacePoint.X;
                y = surfacePoint.Y;
            }

            return new CoreCoordinate2D { X = x, Y = y };
        }

        /// <summary>
        /// Inverse of TransformToDrawSurface: maps a surface point back into this control's
        /// coordinates.
        /// </summary>
        internal Point TransformFromDrawSurface(CoreCoordinate2D corePoint)
        {
            var point = new Point(corePoint.X, corePoint.Y);
            if (_mapSurfaceElement != null)
            {
                point = _mapSurfaceElement.TransformToVisual(this).Transform(point);
            }

            return point;
        }

        /// <summary>
        /// These wrappers do nothing without a core view; the ones that return bool report false
        /// then, meaning the editor did not take the input.
        /// </summary>
        internal void GeometryEditorInteractionCancel()
        {
            CoreGeoView?.GeometryEditorInteractionCancel();
        }

        internal void GeometryEditorInteractionDragEnd(Point screenPoint)
        {
            CoreGeoView?.GeometryEditorInteractionDragEnd(TransformToDrawSurface(screenPoint));
        }

        internal void GeometryEditorInteractionDragMove(Point screenPoint)
        {
            CoreGeoView?.GeometryEditorInteractionDragMove(TransformToDrawSurface(screenPoint));
        }

        internal bool GeometryEditorInteractionDragStart(Point screenPoint, DeviceType deviceType)
        {
            return CoreGeoView?.GeometryEditorInteractionDragStart(TransformToDrawSurface(screenPoint), deviceType) ?? false;
        }

        internal bool GeometryEditorInteractionTap(Point screenPoint, DeviceType deviceType)
        {
            return CoreGeoView?.GeometryEditorInteractionTap(TransformToDrawSurface(screenPoint), deviceType) ?? false;
        }

        internal void GeometryEditorInteractionMouseMove(Point screenPoint, DeviceType deviceType)
        {
            CoreGeoView?.GeometryEditorInteractionMouseMove(TransformToDrawSurface(screenPoint), deviceType);
        }

        internal void GeometryEditorInteractionMouseExit()
        {
            CoreGeoView?.GeometryEditorInteractionMouseExit();
        }

        /// <summary>
        /// The timer is stopped first so an earlier auto-reset cannot clear a newer interaction.
        /// Only an auto-reset start arms the 500 ms timer.
        /// </summary>
        internal void SetIsInteracting(bool isInteracting, bool autoReset = false)
        {
            _isInteractingResetTimer.Stop();
            if (isInteracting)
            {
                _coreReference.IsInteracting = true;
                if (autoReset)
                {
                    _isInteractingResetTimer.Start();
                }
            }
            else
            {
                _coreReference.IsInteracting = false;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. The Enabled check ignores an Elapsed that raced with Stop,
        /// and the disposal check avoids touching a released core view.
        /// </summary>
        internal void IsInteractingResetTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_isInteractingResetTimer.Enabled)
            {
                _isInteractingResetTimer.Stop();
                if (!_coreReference.IsDisposed)
                {
                    _coreReference.IsInteracting = false;
                }
            }
        }

        /// <summary>
        /// None until the geometry editor claims a drag, then Editor until
        /// OnGeoViewManipulationComplete resets it.
        /// </summary>
        private protected CurrentManipulation ActiveManipulation
        {
            get { return _activeManipulation; }
            set { _activeManipulation = value; }
        }

        private UserInteractionHandler CreateInteractionHandler()
        {
            return new DesktopDeviceInteractionHandler(this);
        }

        /// <summary>
        /// Only map views have a geometry editor, so this is always false for a scene view.
        /// </summary>
        private bool IsGeometryEditorStarted => this is MapView mapView && mapView.GeometryEditor?.IsStarted == true;

        /// <summary>
        /// The tap location is computed only when someone listens. Public handlers run before
        /// interface handlers, which run only if the args are unhandled. The geometry editor gets
        /// the tap only if nothing handled it, and for a mouse only on the left button.
        /// </summary>
        internal virtual bool OnGeoViewTapped(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            CollapseAttribution();
            bool handled = false;
            if (GeoViewTapped != null || _geoViewTapped != null)
            {
                MapPoint location = ScreenToLocationInternal(screenLocation);
                var args = new GeoViewInputEventArgs(screenLocation, location, device);
                GeoViewTapped?.Invoke(this, args);
                if (!args.Handled)
                {
                    _geoViewTapped?.Invoke(this, args);
                }

                handled = args.Handled;
            }

            if (!handled && IsGeometryEditorStarted)
            {
                if (device.Type != DeviceType.Mouse || device.PointingDeviceButton == DeviceIndependentPointingDevice.Button.Left)
                {
                    handled = GeometryEditorInteractionTap(screenLocation, device.Type);
                }
            }

            return handled;
        }

        /// <summary>
        /// Same order as a tap, but it does not collapse attribution or pass the tap to the
        /// geometry editor.
        /// </summary>
        internal virtual bool OnGeoViewDoubleTapped(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            if (GeoViewDoubleTapped != null || _geoViewDoubleTapped != null)
            {
                MapPoint location = ScreenToLocationInternal(screenLocation);
                var args = new GeoViewInputEventArgs(screenLocation, location, device);
                GeoViewDoubleTapped?.Invoke(this, args);
                if (!args.Handled)
                {
                    _geoViewDoubleTapped?.Invoke(this, args);
                }

                return args.Handled;
            }

            return false;
        }

        /// <summary>
        /// Only the public event is raised; there is no interface fallback for holding.
        /// </summary>
        internal virtual bool OnGeoViewHolding(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            if (GeoViewHolding != null)
            {
                MapPoint location = ScreenToLocationInternal(screenLocation);
                var args = new GeoViewInputEventArgs(screenLocation, location, device);
                GeoViewHolding.Invoke(this, args);
                return args.Handled;
            }

            return false;
        }

        /// <summary>
        /// The base class handles none of these gestures; each returns false so the interaction
        /// handler falls back to its default navigation.
        /// </summary>
        internal virtual bool OnGeoViewPointerDown()
        {
            return false;
        }

        internal virtual bool OnGeoViewKeyDown(string keyName, bool isRepeat, TimeSpan totalDuration, TimeSpan timeSinceLastRepeat, out bool startTracking)
        {
            startTracking = false;
            return false;
        }

        internal virtual bool OnGeoViewKeyUp(string keyName)
        {
            return false;
        }

        /// <summary>
        /// Map views return a map location and scene views a base-surface location; any other
        /// subclass gets NotSupportedException.
        /// </summary>
        private MapPoint ScreenToLocationInternal(Point screenLocation)
        {
            if (this is MapView mapView)
            {
                return mapView.ScreenToLocation(screenLocation);
            }

            if (this is SceneView sceneView)
            {
                return sceneView.ScreenToBaseSurface(screenLocation);
            }

            throw new NotSupportedException(nameof(GeoView) + " must be a MapView or SceneView");
        }

        internal virtual bool OnGeoViewHoldEnded(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            return false;
        }

        internal virtual bool OnGeoViewPointerWheel(Point screenLocation, double rollAmount, DeviceIndependentPointingDevice device)
        {
            return false;
        }

        /// <summary>
        /// Returning true consumes the gesture for the geometry editor and false leaves it to
        /// navigation. Shift, pinch, rotate or multi-pointer input always goes to navigation, so a
        /// scale of 1.1 returns false. A scale of 0 counts as no scaling.
        /// </summary>
        internal virtual bool OnGeoViewManipulationDelta(Point origin, Point screenLocation, double translateX, double translateY, double scale, double rotation, bool isFlick, DeviceIndependentPointingDevice device)
        {
            if (IsGeometryEditorStarted)
            {
                if (DeviceInteractionHandler.IsModifierKeyPressed(UserInteractionHandler.ShiftKeyName))
                {
                    return false;
                }

                // Pinch, rotate and multi-pointer gestures are left to navigation
                if ((scale != 1 && scale != 0) || rotation != 0 || device.PointerCount > 1)
                {
                    return false;
                }

                // A flick during an editor drag is cancelled so the map does not keep sliding
                // under the edit.
                if (isFlick && ActiveManipulation == CurrentManipulation.Editor)
                {
                    DeviceInteractionHandler?.CancelFlick();
                    return true;
                }

                // The drag starts at the gesture's origin, not its current point, and only once;
                // if the editor refuses, the gesture stays with navigation.
                if (ActiveManipulation == CurrentManipulation.None)
                {
                    if (device.Type != DeviceType.Mouse || device.PointingDeviceButton == DeviceIndependentPointingDevice.Button.Left)
                    {
                        if (GeometryEditorInteractionDragStart(origin, device.Type))
                        {
                            ActiveManipulation = CurrentManipulation.Editor;
                        }
                    }
                }

                if (ActiveManipulation == CurrentManipulation.Editor)
                {
                    GeometryEditorInteractionDragMove(screenLocation);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The drag is ended and then the editor interaction is cancelled. ActiveManipulation is
        /// reset in every case so the next gesture starts from None.
        /// </summary>
        internal virtual void OnGeoViewManipulationComplete(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            if (IsGeometryEditorStarted)
            {
                if (device.Type != DeviceType.Mouse || device.PointingDeviceButton == DeviceIndependentPointingDevice.Button.Left)
                {
                    if (ActiveManipulation == CurrentManipulation.Editor)
                    {
                        GeometryEditorInteractionDragEnd(screenLocation);
                    }

                    GeometryEditorInteractionCancel();
                }
            }

            ActiveManipulation = CurrentManipulation.None;
        }

        internal virtual void OnGeoViewMouseMove(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            // Mouse hover is passed on only while the editor runs and no button is pressed. Pen
            // input is passed on in any state, whether the editor runs or not.
            if ((IsGeometryEditorStarted && device.Type == DeviceType.Mouse && device.PointingDeviceButton == DeviceIndependentPointingDevice.Button.None) || device.Type == DeviceType.Pen)
            {
                GeometryEditorInteractionMouseMove(screenLocation, device.Type);
            }
        }

        internal virtual void OnGeoViewMouseLeave(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            if ((IsGeometryEditorStarted && device.Type == DeviceType.Mouse && device.PointingDeviceButton == DeviceIndependentPointingDevice.Button.None) || device.Type == DeviceType.Pen)
            {
                GeometryEditorInteractionMouseExit();
            }
        }

        internal virtual bool OnGeoViewTwoFingerTap(Point screenLocation)
        {
            return false;
        }

        internal virtual bool OnGeoViewDoubleTapSlideStart(Point screenLocation)
        {
            return false;
        }

        internal virtual bool OnGeoViewDoubleTapSlideDrag(Point screenLocation, double translateX, double translateY)
        {
            return false;
        }

        internal virtual bool OnGeoViewDoubleTapSlideEnd(Point screenLocation, double translateX, double translateY)
        {
            return false;
        }

        /// <summary>
        /// Occurs when the view is tapped.
        /// </summary>
        public event EventHandler<GeoViewInputEventArgs> GeoViewTapped;

        /// <summary>
        /// Occurs when the view is double tapped.
        /// </summary>
        public event EventHandler<GeoViewInputEventArgs> GeoViewDoubleTapped;

        /// <summary>
        /// Occurs when the view is held.
        /// </summary>
        public event EventHandler<GeoViewInputEventArgs> GeoViewHolding;

        internal event EventHandler<GeoViewInputEventArgs> DragCompleted;

        /// <summary>
        /// The internal event runs first; interface subscribers see the drag only if it stayed
        /// unhandled.
        /// </summary>
        internal void RaiseDragCompleted(GeoViewInputEventArgs eventArgs)
        {
            DragCompleted?.Invoke(this, eventArgs);
            if (!eventArgs.Handled)
            {
                _geoViewDragCompleted?.Invoke(this, eventArgs);
            }
        }

        /// <summary>
        /// Interface subscriptions go to separate delegates so they can run after the public
        /// handlers and only when those leave the event unhandled.
        /// </summary>
        event EventHandler<IGeoViewInputEventArgs> IGeoView.GeoViewDoubleTapped
        {
            add { _geoViewDoubleTapped += value; }
            remove { _geoViewDoubleTapped -= value; }
        }

        event EventHandler<IGeoViewInputEventArgs> IGeoView.GeoViewTapped
        {
            add { _geoViewTapped += value; }
            remove { _geoViewTapped -= value; }
        }

        event EventHandler<IGeoViewInputEventArgs> IGeoView.DragCompleted
        {
            add { _geoViewDragCompleted += value; }
            remove { _geoViewDragCompleted -= value; }
        }

        /// <summary>
        /// Wraps the core's current objects as the initial property values while the flag blocks
        /// the write-back. If no core collection can be wrapped, an empty GraphicsOverlayCollection
        /// is used; the collection captures the constructing thread's SynchronizationContext.
        /// </summary>
        private void InitializeDependencyProperties()
        {
            _initializingDependencyProperties = true;
            GraphicsOverlays = GraphicsOverlayCollection.CreateFromCore(_coreReference.GraphicsOverlays, SynchronizationContext.Current) ?? new GraphicsOverlayCollection();
            this.SelectionProperties = SelectionProperties.CreateFromCore(_coreReference.SelectionProperties);
            Labeling = ViewLabelProperties.CreateFromCore(_coreReference.Labeling);
            _initializingDependencyProperties = false;
        }

        /// <summary>
        /// Wrapped lazily under _thisLock. The setter updates the core and the cache together so a
        /// later get returns the same object.
        /// </summary>
        internal GraphicsOverlay SketchOverlay
        {
            get
            {
                return RuntimeLazy.Get(ref _lazySketchOverlay, ref _lazySketchOverlayInitialized, _thisLock, _coreReference,
                    (CoreGeoView c) => GraphicsOverlay.CreateFromCore(c.SketchOverlay));
            }

            set
            {
                lock (_thisLock)
                {
                    _coreReference.SketchOverlay = value?.CoreGraphicsOverlay;
                    _lazySketchOverlay = value;
                    _lazySketchOverlayInitialized = true;
                }
            }
        }

        /// <summary>
        /// Forces the next get to wrap the core sketch overlay again.
        /// </summary>
        internal void RefreshSketchOverlay()
        {
            lock (_thisLock)
            {
                _lazySketchOverlay = null;
                _lazySketchOverlayInitialized = false;
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        /// <summary>
        /// CallerMemberName supplies the property name when it is omitted, and the notification is
        /// raised on the dispatcher.
        /// </summary>
        internal void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            Action action = () =>
            {
                _propertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            };
            RunOnDispatcher(action);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the attribution text is visible.
        /// </summary>
        public bool IsAttributionTextVisible
        {
            get { return (bool)GetValue(IsAttributionTextVisibleProperty); }
            set { SetValue(IsAttributionTextVisibleProperty, value); }
        }

        /// <summary>
        /// Gets the attribution text of the layers in the view.
        /// </summary>
        public string AttributionText => CoreGeoView.AttributionText;

        private static void OnIsAttributionTextVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GeoView)d).ApplyAttributionVisibilityToView();
        }

        /// <summary>
        /// Hiding attribution also removes the logo height from the bottom inset, so the insets are
        /// recomputed.
        /// </summary>
        private void ApplyAttributionVisibilityToView()
        {
            var attributionArea = _attributionArea;
            if (attributionArea != null)
            {
                attributionArea.Visibility = IsAttributionTextVisible ? Visibility.Visible : Visibility.Collapsed;
            }

            UpdateViewInsets();
        }

        /// <summary>
        /// Gets the spatial reference of the view.
        /// </summary>
        public SpatialReference SpatialReference
        {
            // Cached after the first read and cleared only by the core's SpatialReferenceChanged
            // callback.
            get
            {
                return RuntimeLazy.Get(ref _spatialReference, ref _spatialReferenceInitialized, _thisLock, _coreReference,
                    (CoreGeoView c) => SpatialReference.CreateFromCore(c.SpatialReference));
            }
        }

        /// <summary>
        /// Gets a value indicating whether wrap around is enabled.
        /// </summary>
        public bool IsWrapAroundEnabled => _coreReference.IsWrapAroundEnabled;

        /// <summary>
        /// Gets a value indicating whether the view is navigating.
        /// </summary>
        public bool IsNavigating => _coreReference != null && (_coreReference.IsNavigating || _coreReference.IsInteracting);

        /// <summary>
        /// Occurs when a navigation action has completed.
        /// </summary>
        public event EventHandler NavigationCompleted;

        /// <summary>
        /// Gets the current drawing status of the view.
        /// </summary>
        public DrawStatus DrawStatus => _coreReference.DrawStatus;

        /// <summary>
        /// Gets or sets the insets of the view.
        /// </summary>
        public Thickness ViewInsets
        {
            get { return (Thickness)GetValue(ViewInsetsProperty); }
            set { SetValue(ViewInsetsProperty, value); }
        }

        private static void OnViewInsetsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GeoView)d).UpdateViewInsets();
        }

        /// <summary>
        /// The attribution margin follows the left, right and bottom insets. The core bottom adds
        /// the logo height, and negatives clamp to 0. Insets (10,20,30,40) with a 16-unit logo give
        /// core left 10, right 30, top 20, bottom 56; right-to-left swaps them to left 30, right
        /// 10.
        /// </summary>
        private void UpdateViewInsets()
        {
            Thickness insets = ViewInsets;
            double left = insets.Left;
            double top = insets.Top;
            double right = insets.Right;
            double bottom = insets.Bottom;
            if (_attributionArea != null)
            {
                _attributionArea.Margin = new Thickness(left, 0, right, bottom);
            }

            var coreInsets = new CoreInsets(Math.Max(0, left), Math.Max(0, right), Math.Max(0, top), Math.Max(0, GetAttributionHeight() + bottom));
            if (FlowDirection == FlowDirection.RightToLeft)
            {
                double temp = coreInsets.Left;
                coreInsets.Left = coreInsets.Right;
                coreInsets.Right = temp;
            }

            // Only map views receive insets in this code.
            if (CoreGeoView is CoreMapView coreMapView)
            {
                coreMapView.ViewInsets = coreInsets;
            }
        }

        /// <summary>
        /// Returns the logo's rendered height while attribution is visible, and 0 when it is hidden
        /// or the template has no logo.
        /// </summary>
        private double GetAttributionHeight()
        {
            if (IsAttributionTextVisible)
            {
                return (GetTemplateChild("EsriLogo") as FrameworkElement)?.ActualHeight ?? 0;
            }

            return 0;
        }

        /// <summary>
        /// Gets or sets the time extent of the view.
        /// </summary>
        public TimeExtent TimeExtent
        {
            get { return (TimeExtent)GetValue(TimeExtentProperty); }
            set { SetValue(TimeExtentProperty, value); }
        }

        /// <summary>
        /// Skips the write when the core callback is the one setting the property; otherwise the
        /// flag stops the core's echo from coming back.
        /// </summary>
        private static void OnTimeExtentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (GeoView)d;
            if (view._suppressTimeExtentChangedEvent)
            {
                return;
            }

            view._suppressTimeExtentChangedEvent = true;
            view._coreReference.TimeExtent = (e.NewValue as TimeExtent)?.CoreTimeExtent;
            view._suppressTimeExtentChangedEvent = false;
        }

        /// <summary>
        /// Gets or sets the overlay items shown on top of the view.
        /// </summary>
        public OverlayItemsControl Overlays
        {
            get { return (OverlayItemsControl)GetValue(OverlaysProperty); }
            set { SetValue(OverlaysProperty, value); }
        }

        /// <summary>
        /// The panel detaches the old collection and attaches the new one.
        /// </summary>
        private static void OnOverlaysPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GeoView)d)._overlayElementsPanel.UpdateOverlays(e.OldValue as OverlayItemsControl, e.NewValue as OverlayItemsControl);
        }

        /// <summary>
        /// Gets the location an overlay element is anchored to.
        /// </summary>
        /// <param name="element">The overlay element.</param>
        /// <returns>The anchor location.</returns>
        public static MapPoint GetViewOverlayAnchor(FrameworkElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return element.GetValue(ViewOverlayAnchorProperty) as MapPoint;
        }

        /// <summary>
        /// Sets the location an overlay element is anchored to.
        /// </summary>
        /// <param name="element">The overlay element.</param>
        /// <param name="anchor">The anchor location.</param>
        public static void SetViewOverlayAnchor(FrameworkElement element, MapPoint anchor)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            element.SetValue(ViewOverlayAnchorProperty, anchor);
        }

        /// <summary>
        /// Only elements whose visual parent is an OverlayItem are re-anchored here; the callout
        /// sits in a plain Panel and is placed by ArrangeCallout instead.
        /// </summary>
        private static void OnViewOverlayAnchorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
            {
                if (VisualTreeHelper.GetParent(element) is OverlayItem overlayItem)
                {
                    overlayItem.InvalidateAnchor();
                }
            }
        }

        /// <summary>
        /// Queued to the dispatcher because the viewpoint callback may come from another thread.
        /// The panel is skipped while it has no parent.
        /// </summary>
        internal void ArrangeViewOverlays()
        {
            RunOnDispatcher(() =>
            {
                if (_overlayElementsPanel.Parent == null)
                {
                    return;
                }

                // The transform, scale and viewpoint delegates are built once and reused. They
                // capture this view, so they stay valid across viewpoint changes.
                if (_overlayElementsPanel.TransformMethod == null)
                {
                    MapOverlayPanel.TransformDelegate transform;
                    if (this is MapView mapView)
                    {
                        transform = (MapPoint p, out LocationVisibility visibility) =>
                        {
                            Point screenPoint = mapView.LocationToScreen(p);
                            // Map points outside the panel's own size are NotOnScreen, and the
                            // result is mapped into the panel's coordinates.
                            visibility = (screenPoint.X < 0 || screenPoint.Y < 0 || screenPoint.X > _overlayElementsPanel.ActualWidth || screenPoint.Y > _overlayElementsPanel.ActualHeight)
                                ? LocationVisibility.NotOnScreen
                                : LocationVisibility.Visible;
                            return TransformToVisual(_overlayElementsPanel).Transform(screenPoint);
                        };
                        _overlayElementsPanel.GetScaleMethod = () => mapView.MapScale;
                    }
                    else
                    {
                        transform = TransformSceneLocationToOverlay;
                    }

                    _overlayElementsPanel.GetViewpointMethod = () => GetCurrentViewpoint(ViewpointType.BoundingGeometry);
                    _overlayElementsPanel.TransformMethod = transform;
                }

                // The viewport is given in device-independent units, and the callout is moved
                // together with the overlays.
                Size viewSize = GetCoreViewSize();
                double scaleFactor = GetScaleFactor();
                _overlayElementsPanel.UpdateViewport(SpatialReference, viewSize.Width / scaleFactor, viewSize.Height / scaleFactor, IsWrapAroundEnabled);
                _overlayElementsPanel.InvalidateArrange();
                ArrangeCallout();
            });
        }

        /// <summary>
        /// Gets or sets the selection properties of the view.
        /// </summary>
        public SelectionProperties SelectionProperties
        {
            get { return (SelectionProperties)GetValue(SelectionPropertiesProperty); }
            set { SetValue(SelectionPropertiesProperty, value); }
        }

        private static void OnSelectionPropertiesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (GeoView)d;
            if (!view._initializingDependencyProperties)
            {
                // A null value resets the core to new default selection properties instead of
                // clearing them.
                view.CoreGeoView.SelectionProperties = (e.NewValue as SelectionProperties)?.CoreSelectionProperties ?? new CoreSelectionProperties();
            }
        }

        /// <summary>
        /// Gets or sets the labeling properties of the view.
        /// </summary>
        public ViewLabelProperties Labeling
        {
            get { return (ViewLabelProperties)GetValue(LabelingProperty); }
            set { SetValue(LabelingProperty, value); }
        }

        private static void OnLabelingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (GeoView)d;
            if (!view._initializingDependencyProperties)
            {
                // As with selection, null becomes a fresh set of default label properties on the
                // core.
                view._coreReference.Labeling = (e.NewValue as ViewLabelProperties)?.CoreViewLabelProperties ?? new CoreViewLabelProperties();
            }
        }

        /// <summary>
        /// The first sizing, from 0×0 with no timer, is applied at once. Later sizes restart a 0.2
        /// s timer, so resizing 800→810→820 quickly applies only 820, 0.2 s after the last change.
        /// A restarted timer drops the earlier completion callback.
        /// </summary>
        internal void OnSurfaceSizeChanged(double oldWidth, double oldHeight, double newWidth, double newHeight, Action notifyResizeCompleteCallback = null)
        {
            // The first resize is applied immediately, later ones are delayed
            if (oldWidth == 0 && oldHeight == 0 && _resizeDelayTimer == null)
            {
                ResizeSurface(newWidth, newHeight);
                return;
            }

            if (_resizeDelayTimer != null)
            {
                _resizeDelayTimer.Stop();
                _resizeDelayTimer = null;
                // With the timer cleared, the recursive call takes either the immediate path or
                // the new-timer path.
                OnSurfaceSizeChanged(oldWidth, oldHeight, newWidth, newHeight, notifyResizeCompleteCallback);
                return;
            }

            _resizeDelayTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.2) };
            _resizeDelayTimer.Tick += (s, t) =>
            {
                _resizeDelayTimer?.Stop();
                _resizeDelayTimer = null;
                ResizeSurface(newWidth, newHeight);
                notifyResizeCompleteCallback?.Invoke();
            };
            _resizeDelayTimer.Start();
        }

        /// <summary>
        /// A zero dimension or a missing core view is ignored. Pixels are truncated, for example
        /// 801.5 × 1.25 = 1001.875 → 1001, and a resize is queued only when the size differs from
        /// the core's or the core has none.
        /// </summary>
        private void ResizeSurface(double width, double height)
        {
            if (width == 0 || height == 0 || _coreReference == null)
            {
                return;
            }

            double scaleFactor = GetScaleFactor();
            int pixelWidth = (int)(width * scaleFactor);
            int pixelHeight = (int)(height * scaleFactor);
            Size coreSize = GetCoreViewSize();
            if (coreSize == Size.Empty || pixelWidth != coreSize.Width || pixelHeight != coreSize.Height)
            {
                SetPendingResize(pixelWidth, pixelHeight, GetScaleFactor());
            }
        }

        /// <summary>
        /// Shown code only ever sets this to true, after the first size reaches the core.
        /// </summary>
        internal bool CoreViewHasSize { get; private set; }

        private void SetCoreScreenScale(float scaleFactor)
        {
            if (_currentCoreScreenScale != scaleFactor)
            {
                _currentCoreScreenScale = scaleFactor;
                _coreReference.SetScreenScale(scaleFactor);
            }
        }

        /// <summary>
        /// Virtual, so subclasses can react once a size has been applied; the core is told that its
        /// size is now valid.
        /// </summary>
        internal virtual void OnSizeAppliedToCoreView()
        {
            CoreViewHasSize = true;
            _coreReference.HasValidSize();
        }

        internal virtual void OnDeviceCreationFailed(Exception ex)
        {
            ((IDxSurfaceSource)this).OnDrawException("Device Creation Failed", ex);
        }

        /// <summary>
        /// Waits for any unload still in progress so the old device is disposed before a new one is
        /// created. A device failure is reported and loading stops without rendering.
        /// </summary>
        internal virtual async Task OnLoadedAsync()
        {
            // Wait for a pending unload to finish first
            var pendingUnload = _unloadAfterPauseTask;
            if (pendingUnload != null)
            {
                await pendingUnload.Task;
            }

            if (CoreDevice == null)
            {
                ClearRenderingErrorMessage();
                try
                {
                    bool requiresSoftwareRendering = RequiresSoftwareRendering();
                    CoreDevice = new CoreDxDevice(_coreReference, requiresSoftwareRendering);
                    // The device may still fall back to software even when hardware was allowed;
                    // the trace below records that case.
                    DxRenderingMode = (RenderingMode)CoreDxDevice.GetDxRenderingMode((CoreDxDevice)CoreDevice);
                    if (!requiresSoftwareRendering && DxRenderingMode == RenderingMode.Software)
                    {
                        Trace.TraceInformation("Software rendering enabled due to device creation fallback");
                    }
                }
                catch (Exception ex)
                {
                    OnDeviceCreationFailed(ex);
                    return;
                }
            }

            // The handle is added only once, even when the view is loaded repeatedly.
            if (!s_gcGeoViewHandles.ContainsKey(this))
            {
                s_gcGeoViewHandles.Add(this, GCHandle.Alloc(this));
            }

            SetCoreScreenScale((float)GetScaleFactor());
            // In the legacy mode the core paces itself: 30 pulses a second in a remote session,
            // otherwise 60.
            if (!_useSecondaryUiRenderingThread)
            {
                CoreGeoView.SetPulseRate(IsRemoteDesktop ? 30u : 60u);
            }

            StartRendering();
        }

        /// <summary>
        /// The completion source is created before StopRendering, so a PauseCompleted that fires
        /// during the pause is not lost. The finally block always disposes the device and frees the
        /// GCHandle, even when the pause fails.
        /// </summary>
        internal virtual async Task OnUnloadedAsync()
        {
            if (CoreDevice != null && !CoreDevice.IsDisposed)
            {
                try
                {
                    ((CoreDxDevice)CoreDevice).SetPauseCompletedCallback(this);
                    _unloadAfterPauseTask = new TaskCompletionSource<bool>();
                    StopRendering();
                    await _unloadAfterPauseTask.Task;
                }
                catch (Exception ex)
                {
                    ((IDxSurfaceSource)this).OnDrawException("GeoView Unload Failed", ex);
                }
                finally
                {
                    _unloadAfterPauseTask = null;
                    ((CoreDxDevice)CoreDevice).SetPauseCompletedCallback(null);
                    CoreDevice.Dispose();
                    CoreDevice = null;
                    if (s_gcGeoViewHandles.TryGetValue(this, out GCHandle handle))
                    {
                        handle.Free();
                        s_gcGeoViewHandles.Remove(this);
                    }
                }
            }
        }

        /// <summary>
        /// Completes the task that OnUnloadedAsync is waiting on; nothing happens when no unload is
        /// waiting.
        /// </summary>
        void RuntimeCoreNet.ICoreCallback_GeoView_PauseCompleted.PauseCompleted()
        {
            _unloadAfterPauseTask?.SetResult(true);
        }

        /// <summary>
        /// The message is traced at once. The TextBlock is tagged so ClearRenderingErrorMessage can
        /// find it, and it is shown only when the surface border sits inside a Panel.
        /// </summary>
        internal void CreateRenderingErrorMessage(string message)
        {
            Trace.WriteLine("Rendering failed: " + message, "ArcGIS Maps SDK");
            RunOnDispatcher(() =>
            {
                if (GetTemplateChild("MapSurface") is Border surface && surface.Parent is Panel panel)
                {
                    var errorText = new TextBlock
                    {
                        Text = message,
                        Tag = "RenderingErrorPlaceHolder",
                        TextWrapping = TextWrapping.Wrap,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                    };
                    panel.Children.Add(errorText);
                }
            });
        }

        /// <summary>
        /// Removes the first tagged message found; it looks for the placeholder by its Tag.
        /// </summary>
        private void ClearRenderingErrorMessage()
        {
            if (GetTemplateChild("MapSurface") is Border surface && surface.Parent is Panel panel)
            {
                var errorText = panel.Children.OfType<TextBlock>().FirstOrDefault(t => t.Tag as string == "RenderingErrorPlaceHolder");
                if (errorText != null)
                {
                    panel.Children.Remove(errorText);
                }
            }
        }

        /// <summary>
        /// The surface stops first, then the lock callbacks are removed so the device cannot call
        /// back while paused. Pausing passes the resource retention choice through to the device.
        /// </summary>
        internal void StopRendering(CoreGraphicsHardwareResources resourceRetention = default)
        {
            _dxSurfaceImage?.StopRendering();
            if (CoreDevice is CoreDxDevice coreDxDevice)
            {
                coreDxDevice.SetLockSurfaceCallbacks(null);
                coreDxDevice.Pause(resourceRetention);
            }
        }

        /// <summary>
        /// Requires a device from OnLoadedAsync. Without a surface, it only clears error messages
        /// and returns.
        /// </summary>
        internal void StartRendering()
        {
            if (CoreDevice == null)
            {
                throw new InvalidOperationException("Device not initialized");
            }

            RunOnDispatcher(ClearRenderingErrorMessage);
            if (_dxSurfaceImage == null)
            {
                return;
            }

            ClearRenderingErrorMessage();
            // The order is: record the session type, start the surface, register for lock
            // callbacks, then resume the core with the device.
            _isRemoteDesktop = IsRemoteDesktop;
            _dxSurfaceImage.StartRendering();
            ((CoreDxDevice)CoreDevice).SetLockSurfaceCallbacks(this);
            CoreGeoView.Resume(CoreDevice);
        }

        /// <summary>
        /// Runs on the dispatcher; a repeated status raises neither PropertyChanged nor
        /// DrawStatusChanged.
        /// </summary>
        private void PerformDrawStatusChangedChecks()
        {
            CoreDrawStatus status = _coreReference.DrawStatus;
            if (status != _lastDrawStatus)
            {
                _lastDrawStatus = status;
                _propertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(DrawStatus)));
                DrawStatusChanged?.Invoke(this, new DrawStatusChangedEventArgs(status));
            }
        }

        /// <summary>
        /// Empty or off-screen points come back as NaN coordinates with NotOnScreen, so the panel
        /// can hide those items.
        /// </summary>
        private Point TransformSceneLocationToOverlay(MapPoint p, out LocationVisibility visibility)
        {
            if (p.IsEmpty)
            {
                visibility = LocationVisibility.NotOnScreen;
                return new Point(double.NaN, double.NaN);
            }

            Point screenPoint = ((SceneView)this).LocationToScreen(p, out visibility);
            if (visibility == LocationVisibility.NotOnScreen)
            {
                return new Point(double.NaN, double.NaN);
            }

            return TransformToVisual(_overlayElementsPanel).Transform(screenPoint);
        }

        /// <summary>
        /// Tracks which gesture owns the current drag; shown code assigns only None and Editor.
        /// </summary>
        internal enum CurrentManipulation
        {
            None = 0,
            PanZoomRotate = 1,
            ZoomBox = 2,
            Editor = 3,
        }
    }
}
