using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Internal;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI.Editing;
using RuntimeCoreNet.GeneratedWrappers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Esri.ArcGISRuntime.UI.Controls
{
  /// <summary>
  /// Control that displays a <see cref="Map" />.
  /// </summary>
  /// <remarks>
  /// <para>Associate a <see cref="Map" /> with a MapView using the <see cref="Map" /> property.</para>
  /// <para>Add graphics to a MapView using a <see cref="GraphicsOverlay" />.</para>
  /// <para>Use the <see cref="SetViewpointAsync(Viewpoint,TimeSpan,AnimationCurve)" /> method to programmatically specify the viewpoint.
  /// Use the <see cref="MapScale" />, <see cref="MapRotation" />, <see cref="VisibleArea" />, and <see cref="UnitsPerPixel" />
  /// properties to get information about the current viewpoint.</para>
  /// </remarks>
  /// <since>100.0</since>
  [TemplatePart(Name = "ZoomBox", Type = typeof(FrameworkElement))]
  [ContentProperty("Map")]
  public class MapView : GeoView, ICoreCallback_MapView_RotationChanged, ICoreCallback_MapView_ScaleChanged, IMapView, IMapViewWPF
  {
    #region DependencyProperty

    /// <summary>
    /// <see cref="DependencyProperty" /> associated with the <see cref="Map" /> property.
    /// </summary>
    /// <since>100.0</since>
    public static readonly DependencyProperty MapProperty =
          DependencyProperty.Register("Map", typeof(Map), typeof(MapView), new PropertyMetadata(null, OnMapPropertyChanged));

    /// <summary>
    /// <see cref="DependencyProperty" /> associated with the <see cref="LocationDisplay" /> property.
    /// </summary>
    /// <since>100.0</since>
    public static readonly DependencyProperty LocationDisplayProperty =
      DependencyProperty.Register("LocationDisplay", typeof(LocationDisplay), typeof(MapView), new PropertyMetadata(null, OnLocationDisplayPropertyChanged));

    /// <summary>
    /// <see cref="DependencyProperty" /> associated with the <see cref="BackgroundGrid" /> property.
    /// </summary>
    /// <since>100.0</since>
    public static readonly DependencyProperty BackgroundGridProperty =
      DependencyProperty.Register("BackgroundGrid", typeof(BackgroundGrid), typeof(MapView), new PropertyMetadata(null, OnBackgroundGridPropertyChanged));

    /// <summary>
    /// <see cref="DependencyProperty" /> associated with the <see cref="Grid" /> property.
    /// </summary>
    /// <since>100.0</since>
    public static readonly DependencyProperty GridProperty =
      DependencyProperty.Register("Grid", typeof(Grid), typeof(MapView), new PropertyMetadata(null, OnGridPropertyChanged));

    /// <summary>
    /// <see cref="DependencyProperty" /> associated with the <see cref="SketchEditor" /> property.
    /// </summary>
    /// <since>100.0</since>
    [Obsolete("Use GeometryEditor instead")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public static readonly DependencyProperty SketchEditorProperty =
      DependencyProperty.Register("SketchEditor", typeof(SketchEditor), typeof(MapView), new PropertyMetadata(null, OnSketchEditorPropertyChanged));

    /// <summary>
    /// <see cref="DependencyProperty" /> associated with the <see cref="GeometryEditor" /> property.
    /// </summary>
    /// <since>100.11</since>
    public static readonly DependencyProperty GeometryEditorProperty =
      DependencyProperty.Register("GeometryEditor", typeof(GeometryEditor), typeof(MapView), new PropertyMetadata(null, OnGeometryEditorPropertyChanged));

    /// <summary>
    /// <see cref="DependencyProperty" /> associated with the <see cref="InteractionOptions" /> property.
    /// </summary>
    /// <since>100.0</since>
    public static readonly DependencyProperty InteractionOptionsProperty = 
            DependencyProperty.Register(nameof(InteractionOptions), typeof(MapViewInteractionOptions), typeof(MapView), new PropertyMetadata(null, OnInteractionOptionsPropertyChanged));

    /// <summary>
    /// Called when [map property changed].
    /// </summary>
    /// <param name="d">The d.</param>
    /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
    private static void OnMapPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var mv = (MapView)d;
      // Skipped while UpdateCoreMapOnMapPropertyChanged is restoring the previous Map after the
      // core rejected a new one.
      if (!mv._mapChangedReentrancyFlag)
        mv.UpdateCoreMapOnMapPropertyChanged(e.OldValue as Map, e.NewValue as Map);
    }

    /// <summary>
    /// Updates the core map on map property changed.
    /// </summary>
    /// <param name="oldMap">The old map.</param>
    /// <param name="newMap">The new map.</param>
    private void UpdateCoreMapOnMapPropertyChanged(Map oldMap, Map newMap)
    {
      // In the designer, the core view is left untouched.
      if (DesignTime.IsDesignMode)
        return;

      if (newMap != null)
      {
        try
        {
          CoreReference.Map = newMap.CoreMap;
        }
        catch
        {
          // The core refused the new map, so Map is put back to oldMap to keep the dependency
          // property and the core in agreement. The flag stops that restore from being pushed to
          // the core again, and the rethrow lets the caller of the setter see the failure.
          _mapChangedReentrancyFlag = true;
          Map = oldMap;
          _mapChangedReentrancyFlag = false;
          throw;
        }
      }
      else
      {
        CoreReference.Map = null;
      }

      // Collect garbage objects from the old map.
      if (oldMap != null)
        GCHelper.Collect();
    }

    /// <summary>
    /// Called when [location display property changed].
    /// </summary>
    /// <param name="d">The d.</param>
    /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
    private static void OnLocationDisplayPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var mv = (MapView)d;
      var locationDisplay = e.NewValue as LocationDisplay;
      // LocationDisplay is effectively read-only. Only the wrapper around the core's own location
      // display, which is set in Initialize, is accepted. Null or any other instance throws.
      if (locationDisplay == null || mv.CoreReference.LocationDisplay.InstanceId != locationDisplay.CoreLocationDisplay.InstanceId)
        throw new NotSupportedException("Location Display is not settable");
    }

    /// <summary>
    /// Called when [background grid property changed].
    /// </summary>
    /// <param name="d">The d.</param>
    /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
    private static void OnBackgroundGridPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var mv = (MapView)d;
      mv.UpdateBackgroundGrid(e.OldValue as BackgroundGrid, e.NewValue as BackgroundGrid);
    }

    /// <summary>
    /// Updates the background grid.
    /// </summary>
    /// <param name="oldValue">The old value.</param>
    /// <param name="newValue">The new value.</param>
    private void UpdateBackgroundGrid(BackgroundGrid oldValue, BackgroundGrid newValue)
    {
      var coreBackgroundGrid = newValue?.CoreBackgroundGrid;
      if (coreBackgroundGrid == null)
      {
        // With no BackgroundGrid, the core gets a hidden placeholder grid rather than null.
        coreBackgroundGrid = new CoreBackgroundGrid(GraphicUtils.FromColorToCore(System.Drawing.Color.Black), GraphicUtils.FromColorToCore(System.Drawing.Color.Black), 0, 10);
        coreBackgroundGrid.IsVisible = false;
      }

      CoreReference.BackgroundGrid = coreBackgroundGrid;

      // The old grid's listener is detached before the new one is attached, so at most one grid
      // feeds BackgroundGrid_PropertyChanged.
      if (oldValue != null)
      {
        _backgroundGridWeakEventListener?.Detach();
        _backgroundGridWeakEventListener = null;
      }

      if (newValue != null)
      {
        _backgroundGridWeakEventListener = new WeakEventListener<MapView, System.ComponentModel.INotifyPropertyChanged, object, PropertyChangedEventArgs>(this, newValue)
        {
          OnEventAction = (instance, sender, e) => instance.BackgroundGrid_PropertyChanged(sender),
          OnDetachAction = (instance, originalSource, weakEventListener) => originalSource.PropertyChanged -= new PropertyChangedEventHandler(weakEventListener.OnEvent)
        };
        // The grid's handler points at the listener rather than directly at this MapView.
        newValue.PropertyChanged += new PropertyChangedEventHandler(_backgroundGridWeakEventListener.OnEvent);
      }
    }

    /// <summary>
    /// Called when [grid property changed].
    /// </summary>
    /// <param name="d">The d.</param>
    /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
    private static void OnGridPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var mv = (MapView)d;
      mv.UpdateGrid(e.OldValue as Grid, e.NewValue as Grid);
    }

    /// <summary>
    /// Updates the grid.
    /// </summary>
    /// <param name="oldValue">The old value.</param>
    /// <param name="newValue">The new value.</param>
    private void UpdateGrid(Grid oldValue, Grid newValue)
    {
      // A null grid clears the core grid.
      CoreReference.Grid = newValue?.CoreGrid;
    }

    /// <summary>
    /// Called when [sketch editor property changed].
    /// </summary>
    /// <param name="d">The d.</param>
    /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
    private static void OnSketchEditorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // The previous editor is detached before the new one is attached, so only the current editor
      // points at this view.
      var mapView = d as MapView;
      var old = e.OldValue as SketchEditor;
      if (old != null)
        old.MapView = null;

      var newValue = e.NewValue as SketchEditor;
      if (newValue != null)
        newValue.MapView = mapView;
    }

    /// <summary>
    /// Called when [geometry editor property changed].
    /// </summary>
    /// <param name="d">The d.</param>
    /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
    private static void OnGeometryEditorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var mapView = d as MapView;
      if (mapView != null)
      {
        var newValue = e.NewValue as GeometryEditor;
        // A null editor clears the core's editor.
        mapView.CoreReference.GeometryEditor = newValue?.CoreGeometryEditor;
      }
    }

    #endregion DependencyProperty

    #region CoreMapView interop
    internal CoreMapView CoreReference => (CoreMapView)CoreGeoView;

    private static CoreMapView CreateCoreMapView()
    {
      // Used for calculating units per pixel to make it more consistent across displays.
      const double baseDpi = 96;

      float initialDpi = GetInitialDpi();

      int mapCount = 1;
      // The DPI is normalized to 96. For example, 144 DPI gives 1.5 units per DIP, and 96 gives
      // 1.0.
      float unitsPerDip = initialDpi / (float)baseDpi;
      // The switch chooses whether the core pulses on the main UI thread or on its own internal
      // thread.
      CorePulseThread pulseType = Switches.DisableSecondaryUIThread ? CorePulseThread.MainUI : CorePulseThread.Internal;
      return new CoreMapView(mapCount, mapCount, unitsPerDip, pulseType);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MapView" /> class.
    /// </summary>
    /// <since>100.0</since>
    public MapView() : base(CreateCoreMapView())
    {
      // Runs after the base constructor, so CoreReference already wraps the core view created by
      // CreateCoreMapView.
      Initialize();
    }

    /// <summary>
    /// Invoked whenever application code or internal processes call ApplyTemplate.
    /// </summary>
    public override void OnApplyTemplate()
    {
      // Only a Rectangle is picked up. If the template has no ZoomBox, or a different element
      // type, this is null, and every zoom-box use checks for that.
      _zoomBoxPart = GetTemplateChild("ZoomBox") as System.Windows.Shapes.Rectangle;
      base.OnApplyTemplate();
    }

    /// <summary>
    /// Creates the automation peer for this control.
    /// </summary>
    /// <returns>The automation peer.</returns>
    protected override AutomationPeer OnCreateAutomationPeer()
    {
      return new MapViewAutomationPeer(this);
    }

    /// <summary>
    /// Called by the core view when the rotation has changed.
    /// </summary>
    void ICoreCallback_MapView_RotationChanged.RotationChanged()
    {
      OnPropertyChanged("MapRotation");
    }

    /// <summary>
    /// Called by the core view when the scale has changed.
    /// </summary>
    void ICoreCallback_MapView_ScaleChanged.ScaleChanged()
    {
      // A scale change also changes units per pixel, so both properties are notified.
      OnPropertyChanged("MapScale");
      OnPropertyChanged("UnitsPerPixel");
    }

    /// <summary>
    /// Initializes the core objects.
    /// </summary>
    private void Initialize()
    {
      InitializeMagnifier();

      BackgroundGrid = new BackgroundGrid(System.Drawing.Color.FromArgb(255, 192, 192, 192), System.Drawing.Color.FromArgb(255, 0, 0, 0), 0.1f, 12);

      // Set read-only MapView properties
      SetValue(LocationDisplayProperty, LocationDisplay.CreateFromCore(CoreReference.LocationDisplay));

      CoreReference.SetScaleChangedCallback(this);
      CoreReference.SetRotationChangedCallback(this);

      SketchOverlay = new GraphicsOverlay();

#pragma warning disable 618
      // Assigning this also sets the editor's MapView back-reference through
      // OnSketchEditorPropertyChanged.
      SketchEditor = new SketchEditor();
#pragma warning restore 618
      // The core's existing geometry editor is reused if it has one. A new editor is created only
      // when CreateFromCore returns null.
      GeometryEditor = (GeometryEditor.CreateFromCore(CoreReference.GeometryEditor) ?? new GeometryEditor());
    }

    /// <summary>
    /// Initializes the magnifier.
    /// </summary>
    private void InitializeMagnifier()
    {
      // Nothing is loaded when there is no core view.
      if (CoreReference == null)
        return;

      // Load the magnifier and
      // its mask. The mask allows custom clipping.
      using (Stream memoryStream = typeof(MapView).GetTypeInfo().Assembly.GetManifestResourceStream("Esri.ArcGISRuntime.Esri.ArcGISRuntime.Magnifier.scale-200.png")
        ?? throw new InvalidOperationException("Magnifier resource missing"))
      {
        Byte[] data = new Byte[memoryStream.Length];
        memoryStream.Read(data, 0, data.Length);

        var coreImage = new CoreImage(data);

        using (Stream memoryStream2 = typeof(MapView).GetTypeInfo().Assembly.GetManifestResourceStream("Esri.ArcGISRuntime.Esri.ArcGISRuntime.MagnifierMask.scale-200.png")
          ?? throw new InvalidOperationException("Magnifier mask resource missing"))
        {
          Byte[] data2 = new Byte[memoryStream2.Length];
          memoryStream2.Read(data2, 0, data2.Length);

          var coreMagnifierMaskImage = new CoreImage(data2);

          // The mask comes first and the magnifier image second.
          CoreReference.SetMagnifierImages(coreMagnifierMaskImage, coreImage, 141f, 141f);

          // The wrappers are disposed once SetMagnifierImages has returned.
          coreMagnifierMaskImage.Dispose();
        }

        coreImage.Dispose();
      }
    }
    #endregion CoreMapView interop

    #region geoview manipulations

    /// <summary>
    /// The zoom box template part
    /// </summary>
    private FrameworkElement _zoomBoxPart;

    /// <summary>
    /// The total rotation
    /// </summary>
    private double _totalRotation;

    /// <summary>
    /// The has exceeded rotation threshold
    /// </summary>
    private bool _hasExceededRotationThreshold;

    /// <summary>
    /// The has exceeded scale threshold
    /// </summary>
    private bool _hasExceededScaleThreshold;

    /// <summary>
    /// The is magnifier visible
    /// </summary>
    private bool _isMagnifierVisible;

    /// <summary>
    /// Internal description of a threshold representing under what pointer-induced rotation allowed to drag-rotate the MapView.
    /// </summary>
    private const double ROTATIONTHRESHOLD = 5.0;

    /// <summary>
    /// Input scale threshold to consider rotation input. If delta scale is outside this range we will not consider rotations for this run.
    /// </summary>
    private const double SCALEROTATIONTHRESHOLD = 1.1;

    /// <summary>
    /// Pan speed of continuous keyboard navigation, in DIPs per second.
    /// </summary>
    private const double ContinuousTranslateSpeed = 300;

    /// <summary>
    /// Zoom factor per second of continuous keyboard navigation.
    /// </summary>
    private const double ContinuousZoomSpeed = 2;

    /// <summary>
    /// Gets the current interaction options.
    /// </summary>
    internal MapViewInteractionOptions CurrentInteractionOptions { get; set; } = new MapViewInteractionOptions();

    /// <summary>
    /// Resizes the core view.
    /// </summary>
    /// <param name="width">The width.</param>
    /// <param name="height">The height.</param>
    internal override void ResizeCoreView(int width, int height)
    {
      CoreReference?.Resize(width, height);
    }

    /// <summary>
    /// Get the size of the core view.
    /// </summary>
    internal override Size GetCoreViewSize()
    {
      return new Size(CoreReference.Width, CoreReference.Height);
    }

    /// <summary>
    /// Finds the layer by core layer.
    /// </summary>
    /// <param name="coreLayer">The core layer.</param>
    /// <returns></returns>
    internal override Layer FindLayerByCoreLayer(CoreLayer coreLayer)
    {
      if (coreLayer == null)
        return null;

      var m = Map;
      if (m == null)
        return null;

      // Layers are matched by core instance id across AllLayers. The result is null if no layer
      // matches or there is no map.
      return m.AllLayers.FirstOrDefault(l => l.CoreLayer.InstanceId == coreLayer.InstanceId);
    }

    #region Process Mouse/Touch Input
    /// <summary>
    /// Converts a screen coordinate to a <see cref="Geometry.MapPoint" />.
    /// </summary>
    /// <param name="screenPoint">The point to convert in screen coordinates.</param>
    /// <returns>The corresponding location in map coordinates.</returns>
    public MapPoint ScreenToLocation(Point screenPoint)
    {
      return MapPoint.CreateFromCore(CoreReference.ScreenToLocation(TransformToDrawSurface(screenPoint)), false, null);
    }

    /// <summary>
    /// Converts a <see cref="Geometry.MapPoint" /> to a screen coordinate.
    /// </summary>
    /// <param name="location">The location in map coordinates.</param>
    /// <returns>Corresponding screen point.</returns>
    public Point LocationToScreen(MapPoint location)
    {
      if (location == null)
        throw new ArgumentNullException(nameof(location));

      var coreResult = CoreReference.LocationToScreen(location.CorePoint);
      return TransformFromDrawSurface(coreResult);
    }

    /// <summary>
    /// Input is ignored until a map is set, loaded and the core view has a size.
    /// </summary>
    private bool IsMapActive => Map != null && Map.LoadStatus == LoadStatus.Loaded && CoreViewHasSize;

    /// <summary>
    /// Called when geo view is double-tapped.
    /// </summary>
    /// <param name="screenLocation">The screen location.</param>
    /// <param name="device"></param>
    /// <returns></returns>
    internal override bool OnGeoViewDoubleTapped(Point screenLocation, DeviceIndependentPointingDevice device)
    {
      if (!IsMapActive)
        return false;

      bool handled = base.OnGeoViewDoubleTapped(screenLocation, device);
      if (!handled)
      {
        // An Unknown button is treated like the left button.
        if (device.PointingDeviceButton == DeviceIndependentPointingDevice.Button.Unknown ||
          device.PointingDeviceButton == DeviceIndependentPointingDevice.Button.Left)
        {
          if (CurrentInteractionOptions.CanZoom)
          {
            // Ctrl with a double tap zooms out instead of in.
            if (DeviceInteractionHandler.IsModifierKeyPressed(UserInteractionHandler.ControlKeyName))
            {
              CoreReference.InteractionZoomOutAnimated(TransformToDrawSurface(screenLocation), CurrentInteractionOptions.ZoomFactor);
            }
            else
            {
              CoreReference.InteractionZoomInAnimated(TransformToDrawSurface(screenLocation), CurrentInteractionOptions.ZoomFactor);
            }

            handled = true;
          }
        }
      }

      return handled;
    }

    /// <summary>
    /// Called when geo view is two-finger tapped.
    /// </summary>
    /// <param name="screenLocation">The screen location.</param>
    /// <returns></returns>
    internal override bool OnGeoViewTwoFingerTap(Point screenLocation)
    {
      if (!IsMapActive || !CurrentInteractionOptions.CanZoom)
        return false;

      CoreReference.InteractionZoomOutAnimated(TransformToDrawSurface(screenLocation), CurrentInteractionOptions.ZoomFactor);
      return true;
    }


    /// <summary>
    /// Called when geo view was mouse-wheeled.
    /// </summary>
    /// <param name="screenLocation">The position of the mouse cursor.</param>
    /// <param name="rollAmount">The roll value.</param>
    /// <param name="device"></param>
    /// <returns></returns>
    internal override bool OnGeoViewPointerWheel(Point screenLocation, double rollAmount, DeviceIndependentPointingDevice device)
    {
      // A zero roll is ignored. The inverted setting flips the sign before the thresholds below
      // are applied.
      if (!IsMapActive || !CurrentInteractionOptions.CanMouseWheelZoom || rollAmount == 0)
        return false;

      if (CurrentInteractionOptions.WheelZoomDirection == WheelZoomDirection.Inverted)
      {
        rollAmount = -rollAmount;
      }

      // Whole wheel notches use the animated zoom by ZoomFactor. Fractional amounts zoom
      // continuously instead.
      if (rollAmount >= 1)
      {
        CoreReference.InteractionZoomInAnimated(TransformToDrawSurface(screenLocation), CurrentInteractionOptions.ZoomFactor);
      }
      else if (rollAmount <= -1)
      {
        CoreReference.InteractionZoomOutAnimated(TransformToDrawSurface(screenLocation), CurrentInteractionOptions.ZoomFactor);
      }
      else
      {
        // Calculate scale from desired zoom factor.
        var scaleChange = CoreReference.Scale / Math.Pow(CurrentInteractionOptions.ZoomFactor, rollAmount);
        SetIsInteracting(true, true);
        CoreReference.InteractionZoomToScale(scaleChange, TransformToDrawSurface(screenLocation));
      }

      return true;
    }

    /// <summary>
    /// Called when manipulation occurs.
    /// </summary>
    /// <param name="origin">The origin.</param>
    /// <param name="screenLocation">The screen location.</param>
    /// <param name="translateX">The translate X.</param>
    /// <param name="translateY">The translate Y.</param>
    /// <param name="scale">The scale.</param>
    /// <param name="rotation">The rotation.</param>
    /// <param name="isFlick">if set to <c>true</c> [is flick].</param>
    /// <param name="device"></param>
    /// <returns></returns>
    internal override bool OnGeoViewManipulationDelta(Point origin, Point screenLocation, double translateX, double translateY, double scale, double rotation, bool isFlick, DeviceIndependentPointingDevice device)
    {
      if (!IsMapActive)
        return false;

#pragma warning disable CS0618 // Type or member is obsolete
      // Raised before the magnifier and navigation handling, so subscribers see every delta,
      // including ones that are later ignored.
      _mapViewPointerMoving?.Invoke(this,new GeoViewManipulationInputEventArgs(
        screenLocation,
        this.ScreenToLocation(screenLocation),
        device,
        translateX,
        translateY,
        scale,
        rotation,
        isFlick));
#pragma warning restore CS0618 // Type or member is obsolete

      // While the magnifier is shown, finger movement moves the magnifier instead of the map. A
      // flick hides it and reports the move as unhandled.
      if (_isMagnifierVisible)
      {
        // If a finger is down and magnifier is visible then update
        // magnifier and return.
        if (0 != translateX || 0 != translateY)
        {
          // UpdateMagnifier
          if (isFlick)
          {
            CoreReference.HideMagnifier();
            _isMagnifierVisible = false;
            return false;
          }
          else
          {
            // Changing the magnifier position
            CoreReference.ShowMagnifier(TransformToDrawSurface(screenLocation));

            // The event is consumed here unless a GeometryEditor session is started. In that case
            // it falls through so base handling still sees the move.
            if (this.GeometryEditor?.IsStarted != true)
              return true;
          }
        }
      }

      // The base class gets the first chance, and if it handles the delta, no navigation happens.
      if (base.OnGeoViewManipulationDelta(origin, screenLocation, translateX, translateY, scale, rotation, isFlick, device))
        return true;

      // If the magnifier is still showing (there was no translation in this delta), the map is not
      // navigated.
      if (_isMagnifierVisible)
        return true;

#pragma warning disable 618
      // The sketch editor can suppress navigation during its pointer moves.
      if (this.SketchEditor != null && this.SketchEditor.DisableNavigationOnPointerMove)
        return false;
#pragma warning restore 618

      // A scale of 1.0, 0.0 or NaN means there is no scale change. Nothing counts as handled when
      // interaction is disabled.
      bool isManipulationHandled = (translateX != 0 || translateY != 0 || rotation != 0 ||
                                   (scale != 1.0 && scale != 0.0 && !double.IsNaN(scale))) &&
                                  CurrentInteractionOptions.IsEnabled;

      if (isManipulationHandled)
      {
        // We don't want to start a manipulation until it has crossed a certain threshold. Otherwise, we might miss the "hold to activate
        // magnifier" behavior, which requires that only a single touch remains in place while the other touch might move slightly around
        // it.
        if (!CoreReference.IsInteracting && ActiveManipulation == CurrentManipulation.None)
        {
          // A zoom box needs the template part, a spatial reference, a positive scale, Shift held
          // and zooming allowed. A pen qualifies only with the left button.
          if (_zoomBoxPart != null && SpatialReference != null && CoreReference.Scale > 0 &&
            DeviceInteractionHandler.IsModifierKeyPressed(UserInteractionHandler.ShiftKeyName) && CurrentInteractionOptions.CanZoom &&
            (device.Type != DeviceType.Pen || device.PointingDeviceButton == DeviceIndependentPointingDevice.Button.Left))
          {
            // Set the manipulation to zoom box only if the pen is the pointing device and the pen is in the left
            // button state or no pen is involved at all. This is to avoid accidentally triggering zoom box when
            // panning with the pen in its right button state, which is usually the equivalent of a right click.
            ActiveManipulation = CurrentManipulation.ZoomBox;
            return true;
          }
          else
          {
            SetIsInteracting(true, false);
          }
        }

        if (ActiveManipulation == CurrentManipulation.ZoomBox)
        {
          // Don't do anything if the manipulation is flicking.
          if (isFlick)
            return false;

          // Show the ZoomBox.
          double left = Math.Min(origin.X, screenLocation.X);
          double right = Math.Max(origin.X, screenLocation.X);
          double top = Math.Min(origin.Y, screenLocation.Y);
          double bottom = Math.Max(origin.Y, screenLocation.Y);

          if (_zoomBoxPart != null)
          {
            _zoomBoxPart.Margin = new Thickness(left, top, (ActualWidth - right), (ActualHeight - bottom));
            _zoomBoxPart.Visibility = Visibility.Visible;
          }

          return true;
        }
        else if (ActiveManipulation == CurrentManipulation.None && !DeviceInteractionHandler.IsModifierKeyPressed(UserInteractionHandler.ControlKeyName)
                 && !DeviceInteractionHandler.IsModifierKeyPressed(UserInteractionHandler.AltKeyName) || ActiveManipulation == CurrentManipulation.PanZoomRotate)
        {
          // Pan and flick.
          if (0 != translateX || 0 != translateY)
          {
            if (CurrentInteractionOptions.CanPan)
            {
              // With flick disabled, a flick is reported unhandled rather than turned into a drag.
              if (isFlick && !CurrentInteractionOptions.IsFlickEnabled)
              {
                return false;
              }
              else if (isFlick && !DeviceInteractionHandler.SimulatesFlick)
              {
                CoreReference.InteractionFlingAnimated(translateX, translateY);
                ActiveManipulation = CurrentManipulation.PanZoomRotate;
              }
              else if (device.Type != DeviceType.Pen ||
                       device.PointingDeviceButton == DeviceIndependentPointingDevice.Button.Left)
              {
                // Set the manipulation to be a pan or flick only if the pen is the pointing device and the pen is in the left
                // button state or no pen is involved at all. This is to avoid accidentally panning or flicking when
                // panning with the pen in its right button state, which is usually the equivalent of a right click.
                CoreReference.InteractionDrag(translateX, translateY);
                ActiveManipulation = CurrentManipulation.PanZoomRotate;
              }
            }
          }
          // Zoom.
          if (scale != 0 && !double.IsNaN(scale))
          {
            // The running product of per-event scales for this gesture. For example, deltas of
            // 1.05 and 1.06 give 1.113. It is reset to 1.0 in OnGeoViewManipulationComplete.
            _totalScale *= scale;
          }
          // Mark this manipulation as a zoom manipulation if the total scale change has exceeded the thresholds.
          _hasExceededScaleThreshold = _hasExceededScaleThreshold || (_totalScale > SCALEROTATIONTHRESHOLD) || (_totalScale < 1 / SCALEROTATIONTHRESHOLD);

          // Rotation.
          if (rotation != 0 && (!_hasExceededScaleThreshold || _hasExceededRotationThreshold))
          {
            _totalRotation += rotation;
            // The threshold applies to the accumulated rotation of this gesture, not to one event.
            // For example, three deltas of 2 reach 6, which is above 5.
            _hasExceededRotationThreshold = _hasExceededRotationThreshold ||
                                            Math.Abs(_totalRotation) > ROTATIONTHRESHOLD;
            if (_hasExceededRotationThreshold && CurrentInteractionOptions.CanRotate)
            {
              // Gesture rotation is ignored while location display is enabled with Navigation or
              // CompassNavigation auto-pan.
              if (!((LocationDisplay != null && LocationDisplay.IsEnabled) && (LocationDisplay.AutoPanMode == Esri.ArcGISRuntime.UI.LocationDisplayAutoPanMode.Navigation ||
                      LocationDisplay.AutoPanMode == Esri.ArcGISRuntime.UI.LocationDisplayAutoPanMode.CompassNavigation)))
              {
                // The gesture delta is subtracted from the current rotation and applied about the
                // touch point.
                CoreReference.InteractionRotate(CoreReference.Rotation - rotation, TransformToDrawSurface(screenLocation));
                ActiveManipulation = CurrentManipulation.PanZoomRotate;
              }
            }

          }

          //Zoom with desktop touchpad gestures
          if (scale != 1.0 && scale != 0.0 && !double.IsNaN(scale) && CurrentInteractionOptions.CanZoom)
          {
            // Dividing the map scale by the gesture scale zooms in on a spread. For example,
            // 50,000 / 1.25 = 40,000. Unlike rotation, this is not gated by a threshold.
            CoreReference.InteractionZoomToScale(CoreReference.Scale / scale, TransformToDrawSurface(screenLocation));
            ActiveManipulation = CurrentManipulation.PanZoomRotate;
          }
        }
      }

      return isManipulationHandled;
    }

    /// <summary>
    /// Called when geo view has manipulation complete.
    /// </summary>
    /// <param name="screenLocation">The screen location.</param>
    /// <param name="device"></param>
    internal override void OnGeoViewManipulationComplete(Point screenLocation, DeviceIndependentPointingDevice device)
    {
      if (ActiveManipulation == CurrentManipulation.ZoomBox)
      {
        if (_zoomBoxPart != null)
        {
          //Move to the center of the ZoomBox, and zoom in to the scale factor
          double scaleFactor = Math.Min(this.ActualWidth / _zoomBoxPart.ActualWidth, this.ActualHeight / _zoomBoxPart.ActualHeight);
          if (!double.IsInfinity(scaleFactor) && !double.IsNaN(scaleFactor))
          {
            // Invert the scale factor if the Ctrl key is currently pressed.
            if (DeviceInteractionHandler.IsModifierKeyPressed(UserInteractionHandler.ControlKeyName))
              scaleFactor = 1 / scaleFactor;

            // Without panning, the zoom is about the view center. ZoomOut expects a factor above
            // 1, so the inverted factor is passed back as 1 / scaleFactor.
            if (!CurrentInteractionOptions.CanPan)
            {
              //allow zooming even if pan is not possible.
              if (scaleFactor > 1)
              {
                CoreReference.InteractionZoomInAnimated(TransformToDrawSurface(this.ActualWidth * .5, this.ActualHeight * .5), scaleFactor);
              }
              else
              {
                CoreReference.InteractionZoomOutAnimated(TransformToDrawSurface(this.ActualWidth * .5, this.ActualHeight * .5), 1 / scaleFactor);
              }
            }
            else if (_zoomBoxPart != null)
            {
              // The box center is converted from the box's own coordinates to MapView coordinates
              // before it is turned into a map location.
              Point zoomBoxCenter = _zoomBoxPart.TransformToVisual(this).Transform(
                new Point(_zoomBoxPart.ActualWidth * .5, _zoomBoxPart.ActualHeight * .5));
              MapPoint zoomBoxCenterLocation = ScreenToLocation(zoomBoxCenter);
              if (zoomBoxCenterLocation != null)
                SetViewpointCenterAsync(zoomBoxCenterLocation, CoreReference.Scale / scaleFactor);
            }
          }
        }
      }

      if (_zoomBoxPart != null)
        _zoomBoxPart.Visibility = Visibility.Collapsed;

      // Interacting ends for every gesture, not only for zoom-box gestures.
      SetIsInteracting(false, false);

      bool raiseMapViewTapped = false;
      if (_isMagnifierVisible)
      {
        CoreReference.HideMagnifier();

        // IMPORTANT: Only raise MapViewTapped AFTER HideMagnifier.
        // Otherwise, the magnifier will not actually hide.
        raiseMapViewTapped = true;

        _isMagnifierVisible = false;
      }

      // Snap-to-north only applies if this gesture actually rotated past the threshold. For
      // example, a SnapToNorthThreshold of 10 snaps rotations below 10 or above 350 back to 0.
      if (_hasExceededRotationThreshold && CurrentInteractionOptions.ResetRotation)
      {
        if (MapRotation < CurrentInteractionOptions.SnapToNorthThreshold ||
            MapRotation > (360 - CurrentInteractionOptions.SnapToNorthThreshold))
        {
          CoreReference.SetViewpointRotationAsync(0);
        }
      }

      // The per-gesture accumulators must return to their neutral values so the next gesture
      // starts its threshold checks from scratch.
      _totalRotation = 0;
      _totalScale = 1.0;
      _hasExceededScaleThreshold = _hasExceededRotationThreshold = false;

      if (raiseMapViewTapped)
      {
        // Raised only after HideMagnifier and the state reset above, as the ordering note
        // requires.
        RaiseDragCompleted(new GeoViewInputEventArgs(screenLocation, ScreenToLocation(screenLocation), device));
      }

#pragma warning disable CS0618 // Type or member is obsolete
      _mapViewPointerReleased?.Invoke(this,device);
#pragma warning restore CS0618 // Type or member is obsolete

      base.OnGeoViewManipulationComplete(screenLocation, device);
    }

    /// <summary>
    /// Called when geo view is double-tap-swiped.
    /// </summary>
    /// <param name="screenLocation">The position of the finger.</param>
    /// <param name="translateX">The delta translation in X of the slide.</param>
    /// <param name="translateY">The delta translation in Y of the slide. Positive translateY zooms out.</param>
    /// <returns></returns>
    internal override bool OnGeoViewDoubleTapSlideDrag(Point screenLocation, double translateX, double translateY)
    {
      if (0 != translateY && CurrentInteractionOptions.IsEnabled && CurrentInteractionOptions.CanZoom)
      {
        // One doubling for every 150 DIPs of vertical slide. For example, translateY 150 gives a
        // factor of 2, and the map scale is divided by 2. A translateY of −150 multiplies it by 2.
        double scale = Math.Pow(2, translateY / 150.0);
        SetIsInteracting(true, false);
        CoreReference.InteractionZoomToScale(CoreReference.Scale / scale, TransformToDrawSurface(screenLocation));
        return true;
      }

      return base.OnGeoViewDoubleTapSlideDrag(screenLocation, translateX, translateY);
    }

    /// <summary>
    /// Called when geo view is double-tap-swipe has ended.
    /// </summary>
    /// <param name="screenLocation">The screen location.</param>
    /// <param name="translateX">The translate X.</param>
    /// <param name="translateY">The translate Y.</param>
    /// <returns></returns>
    internal override bool OnGeoViewDoubleTapSlideEnd(Point screenLocation, double translateX, double translateY)
    {
      SetIsInteracting(false, false);
      return base.OnGeoViewDoubleTapSlideEnd(screenLocation, translateX, translateY);
    }

    /// <summary>
    /// Called when geo view is holding.
    /// </summary>
    /// <param name="screenLocation">The screen location.</param>
    /// <param name="device"></param>
    /// <returns></returns>
    internal override bool OnGeoViewHolding(Point screenLocation, DeviceIndependentPointingDevice device)
    {
      if (!IsMapActive)
        return false;

      bool handled = base.OnGeoViewHolding(screenLocation, device);
      if (handled)
        return handled;

      CoreReference.MagnifierEnabled = CurrentInteractionOptions.IsMagnifierEnabled;
      // The magnifier only opens for touch devices. MagnifierEnabled above is still mirrored to
      // the core on every hold, whatever the device.
      if (CurrentInteractionOptions.IsMagnifierEnabled && CurrentInteractionOptions.IsEnabled && device != null && device.Type == DeviceType.Touch)
      {
        _isMagnifierVisible = true;
        // The magnifier may pan the map only when both the magnifier option and general panning
        // allow it.
        CoreReference.AllowMagnifierToPanMap = CurrentInteractionOptions.AllowMagnifierToPan && CurrentInteractionOptions.CanPan;
        CoreReference.ShowMagnifier(TransformToDrawSurface(screenLocation));

        handled = true;
      }

      return handled;
    }

    /// <summary>
    /// Called when geo view hold ended.
    /// </summary>
    /// <param name="screenLocation">The screen location.</param>
    /// <param name="device"></param>
    internal override bool OnGeoViewHoldEnded(Point screenLocation, DeviceIndependentPointingDevice device)
    {
      if (_isMagnifierVisible)
      {
        CoreReference.HideMagnifier();

        // As in OnGeoViewManipulationComplete, DragCompleted is raised after the magnifier is
        // hidden.
        RaiseDragCompleted(new GeoViewInputEventArgs(screenLocation, ScreenToLocation(screenLocation), device));
        _isMagnifierVisible = false;
      }
      return base.OnGeoViewHoldEnded(screenLocation, device);
    }

    // Keys that cause continuous panning 
    private static string[] s_ContinuousPanKeys = new string[] { UserInteractionHandler.LeftKeyName, UserInteractionHandler.RightKeyName, UserInteractionHandler.UpKeyName, UserInteractionHandler.DownKeyName };

    // Keys that cause continuous zooming
    private static string[] s_ContinuousZoomKeys = new string[] { UserInteractionHandler.AddKeyName, UserInteractionHandler.SubtractKeyName };
    /// <summary>
    /// Set once a repeated key event has moved the view. It is cleared in OnGeoViewKeyUp only when
    /// no continuous key remains pressed.
    /// </summary>
    private bool isRepeatNavigating = false;

    /// <summary>
    /// Called when geo view key down.
    /// </summary>
    /// <param name="keyName">The unique name of the key on which the key down event occurred.</param>
    /// <param name="isRepeat">Value indicating whether the event was reported as a repeated-event (i.e. user is pressing and holding the key.)</param>
    /// <param name="totalDuration">If this keypress is reported as keyrepeat event, the elapsed duration of the key down event.</param>
    /// <param name="timeSinceLastRepeat">If this keypress is reported as keyrepeat event, duration (in milliseconds) since last reported keyrepeat event for the same key down. </param>
    /// <param name="startTracking">Value (output) indicating whether the client expect to receive periodic key repeat events, until key is released (OnGeoViewKeyUp is called).</param>
    /// <returns>Value indicating whether the event was handled. This value is only meaningful for events that occurred only once (i.e. key down event) and not for repeated events</returns>
    internal override bool OnGeoViewKeyDown(string keyName, bool isRepeat, TimeSpan totalDuration, TimeSpan timeSinceLastRepeat, out bool startTracking)
    {
      startTracking = false;

      if (!IsMapActive)
        return false;

      // The first, non-repeat press of a continuous pan or zoom key only asks for key-repeat
      // tracking and returns true without moving the view. Movement comes from the later repeat
      // events.
      if (!isRepeat)
      {
        // If key belongs to the continuous key names and we are first time receiving this, return "request for startTracking = true "           
        if ((CurrentInteractionOptions.CanPan && s_ContinuousPanKeys.Contains(keyName))
          || (CurrentInteractionOptions.CanZoom && s_ContinuousZoomKeys.Contains(keyName)))
        {
          return startTracking = true;
        }
      }

      // Once repeat navigation is active, a fresh key down is treated as a repeat, so pressing a
      // second key keeps the motion going.
      isRepeat = isRepeat || isRepeatNavigating;
      double zoomRatio = 1;
      double panX = 0;
      double panY = 0;
      bool hadEffect = false;

      if (CurrentInteractionOptions.CanZoom)
      {
        // If both Add and Subtract are held, Add wins. A ratio below 1 shrinks the scale value, so
        // the map zooms in.
        if (DeviceInteractionHandler.IsKeyPressed(UserInteractionHandler.AddKeyName))
        {
          zoomRatio = 1 / ContinuousZoomSpeed;
          hadEffect = true;
        }
        else if (DeviceInteractionHandler.IsKeyPressed(UserInteractionHandler.SubtractKeyName))
        {
          zoomRatio = ContinuousZoomSpeed;
          hadEffect = true;
        }
      }

      if (CurrentInteractionOptions.CanPan)
      {
        // Opposite keys cancel out (for example, Up with Down gives panY 0), but hadEffect is
        // still true, so the event is reported handled.
        if (DeviceInteractionHandler.IsKeyPressed(UserInteractionHandler.UpKeyName))
        {
          panY += 1;
          hadEffect = true;
        }

        if (DeviceInteractionHandler.IsKeyPressed(UserInteractionHandler.DownKeyName))
        {
          panY -= 1;
          hadEffect = true;
        }

        if (DeviceInteractionHandler.IsKeyPressed(UserInteractionHandler.LeftKeyName))
        {
          panX += 1;
          hadEffect = true;
        }

        if (DeviceInteractionHandler.IsKeyPressed(UserInteractionHandler.RightKeyName))
        {
          panX -= 1;
          hadEffect = true;
        }
      }

      // Only repeat events with a positive interval move the view, so the step size depends on
      // time, not on the key repeat rate.
      if (hadEffect && isRepeat && timeSinceLastRepeat.Ticks > 0)
      {
        double elapsedTime = timeSinceLastRepeat.TotalMilliseconds;

        if (elapsedTime > 0)
        {
          if (panX != 0 || panY != 0)
          {
            // 300 DIPs per second times the interval. For example, 50 ms gives 15 DIPs on each
            // pressed axis.
            double panAmount = ContinuousTranslateSpeed / 1000.0 * elapsedTime;
            CoreReference.InteractionDrag(panX * panAmount, panY * panAmount);
          }

          if (zoomRatio != 1)
          {
            // The per-second zoom ratio is raised to the elapsed seconds. For example, a ratio of
            // 0.5 over 50 ms gives 0.5^0.05 ≈ 0.966, so a scale of 10,000 becomes about 9,659.
            double zoomChange = Math.Pow(zoomRatio, elapsedTime / 1000.0 /*convert ms->seconds*/ );
            CoreReference.InteractionZoomToScale(zoomChange * CoreReference.Scale, GetCenterOfView());
          }

          isRepeatNavigating = true;
          SetIsInteracting(true, false);
        }
      }

      // True whenever a navigation key is held, even if this event moved nothing.
      return hadEffect;
    }

    internal override bool OnGeoViewKeyUp(string keyName)
    {
      if (!IsMapActive)
        return false;

      var isContinuousZoomOrPanKey = (CurrentInteractionOptions.CanPan && s_ContinuousPanKeys.Contains(keyName))
                                    || (CurrentInteractionOptions.CanZoom && s_ContinuousZoomKeys.Contains(keyName));
      // The interaction only ends when no continuous key that the current options allow is still
      // pressed. Releasing one of two held arrows keeps navigating.
      if (isContinuousZoomOrPanKey && isRepeatNavigating)
      {
        // Check to see if we need to turn isInteracting flag off
        if (!(CurrentInteractionOptions.CanZoom && s_ContinuousZoomKeys.Where(s => DeviceInteractionHandler.IsKeyPressed(s)).Any() ||
              CurrentInteractionOptions.CanPan && s_ContinuousPanKeys.Where(s => DeviceInteractionHandler.IsKeyPressed(s)).Any()) && isRepeatNavigating)
        {
          isRepeatNavigating = false;
          SetIsInteracting(false, false);
        }

        return isContinuousZoomOrPanKey;
      }
      else
      {
        // Keys that are not continuous navigation keys, or key ups when no repeat navigation ran,
        // go to the base handler.
        return base.OnGeoViewKeyUp(keyName);
      }

    }

    /// <summary>
    /// Return the location of the MapViewCenter in terms of pixel position relative
    /// to MapView.0,0.
    /// </summary>
    /// <returns>MapViewCenter</returns>
    private CoreCoordinate2D GetCenterOfView()
    {
      return new CoreCoordinate2D() { X = this.ActualWidth * 0.5, Y = this.ActualHeight * 0.5 };
    }

    #endregion Process Mouse/Touch Input
    #endregion geoview manipulations

    #region view animation

    /// <summary>
    /// Sets the viewpoint of the <see cref="MapView" />, manipulating its view onto the Map.
    /// </summary>
    /// <param name="viewpoint">The parameters that define the viewpoint.</param>
    /// <param name="duration">The duration to animate the viewpoint change, if desired.</param>
    /// <param name="animationCurve">The <see cref="Esri.ArcGISRuntime.UI.AnimationCurve" /> used in the animation sequence.</param>
    /// <returns>Task that indicates the success/failure of the operation.</returns>
    /// <since>100.0</since>
    public Task<bool> SetViewpointAsync(Viewpoint viewpoint, TimeSpan duration, AnimationCurve animationCurve)
    {
      if (viewpoint == null)
        throw new System.ArgumentNullException(nameof(viewpoint));
      if (CoreReference == null)
        throw new System.InvalidOperationException("Cannot set viewpoint before view has initialized.");

      // The duration goes to the core as seconds, in single precision.
      return SetViewpoint_Internal(() => CoreReference.SetViewpointAsync(viewpoint.CoreViewpoint, (float)duration.TotalSeconds, animationCurve));
    }

    /// <summary>
    /// Sets the viewpoint center of the <see cref="MapView" />, manipulating its view onto the Map.
    /// </summary>
    /// <param name="center">The <see cref="Geometry.MapPoint" /> at the center of the view.</param>
    /// <returns>Task that indicates the success/failure of the operation.</returns>
    /// <remarks>
    /// This method does not change the <see cref="MapScale" />.
    /// </remarks>
    /// <since>100.0</since>
    public Task<bool> SetViewpointCenterAsync(MapPoint center)
    {
      if (center == null)
        throw new System.ArgumentNullException(nameof(center));
      if (CoreReference == null)
        throw new System.InvalidOperationException("Cannot set viewpoint before view has initialized.");

      return SetViewpoint_Internal(() => CoreReference.SetViewpointCenterAsync(center.CorePoint));
    }

    /// <summary>
    /// Sets the viewpoint center of the <see cref="MapView" />, manipulating its view onto the Map.
    /// </summary>
    /// <param name="latitude">The latitude of the center in the WGS84 coordinate system, ranging from -90 to 90 degrees.</param>
    /// <param name="longitude">The longitude of the center in the WGS84 coordinate system, ranging from -180 to 180 degrees.</param>
    /// <returns>Task that indicates the success/failure of the operation.</returns>
    /// <remarks>
    /// This method does not change the <see cref="MapScale" />.
    /// </remarks>
    /// <since>100.0</since>
    public Task<bool> SetViewpointCenterAsync(double latitude, double longitude)
    {
      // MapPoint takes x first, so longitude is passed before latitude.
      return SetViewpointCenterAsync(new MapPoint(longitude, latitude, SpatialReferences.Wgs84));
    }

    /// <summary>
    /// Sets the viewpoint center of the <see cref="MapView" />, manipulating its view onto the Map.
    /// </summary>
    /// <param name="center">The <see cref="Geometry.MapPoint" /> at the center of the view.</param>
    /// <param name="scale">The <see cref="MapScale" />.</param>
    /// <returns>Task that indicates the success/failure of the operation.</returns>
    /// <since>100.0</since>
    public Task<bool> SetViewpointCenterAsync(MapPoint center, double scale)
    {
      if (center == null)
        throw new System.ArgumentNullException(nameof(center));
      if (CoreReference == null)
        throw new System.InvalidOperationException("Cannot set viewpoint before view has initialized.");

      return SetViewpoint_Internal(() => CoreReference.SetViewpointCenterAsync(center.CorePoint, scale));
    }

    /// <summary>
    /// Sets the viewpoint center of the <see cref="MapView" />, manipulating its view onto the Map.
    /// </summary>
    /// <param name="latitude">The latitude of the center in the WGS84 coordinate system, ranging from -90 to 90 degrees.</param>
    /// <param name="longitude">The longitude of the center in the WGS84 coordinate system, ranging from -180 to 180 degrees.</param>
    /// <param name="scale">The <see cref="MapScale" />.</param>
    /// <returns>Task that indicates the success/failure of the operation.</returns>
    /// <since>100.0</since>
    public Task<bool> SetViewpointCenterAsync(double latitude, double longitude, double scale)
    {
      return SetViewpointCenterAsync(new MapPoint(longitude, latitude, SpatialReferences.Wgs84), scale);
    }

    /// <summary>
    /// Sets the viewpoint scale of the <see cref="MapView" />, manipulating its view onto the Map.
    /// </summary>
    /// <param name="scale">The <see cref="MapScale" />.</param>
    /// <returns>Task that indicates the success/failure of the operation.</returns>
    /// <since>100.0</since>
    public Task<bool> SetViewpointScaleAsync(double scale)
    {
      if (CoreReference == null)
        throw new System.InvalidOperationException("Cannot set viewpoint before view has initialized.");

      return SetViewpoint_Internal(() => CoreReference.SetViewpointScaleAsync(scale));
    }

    /// <summary>
    /// Sets the viewpoint rotation of the <see cref="MapView" />, manipulating its view onto the Map.
    /// </summary>
    /// <param name="angleDegrees">The angle in degrees from North. Values will be normalized to the range [0, 360].</param>
    /// <returns>Task that indicates the success/failure of the operation.</returns>
    /// <since>100.0</since>
    public Task<bool> SetViewpointRotationAsync(double angleDegrees)
    {
      if (CoreReference == null)
        throw new System.InvalidOperationException("Cannot set viewpoint before view has initialized.");

      return SetViewpoint_Internal(() => CoreReference.SetViewpointRotationAsync(angleDegrees));
    }

    /// <summary>
    /// Sets the viewpoint geometry of the <see cref="MapView" />, manipulating its view onto the Map.
    /// </summary>
    /// <param name="boundingGeometry">
    /// A <see cref="Geometry.Geometry" /> that represents the geographic extent to
    /// encompass with the new viewpoint.</param>
    /// <returns>
    /// Task that indicates the success/failure of the operation.
    /// Task will also fail if the provided viewpoint bounding geometry is null, empty, or invalid.
    /// </returns>
    /// <since>100.4</since>
    public Task<bool> SetViewpointGeometryAsync(Esri.ArcGISRuntime.Geometry.Geometry boundingGeometry)
    {
      if (boundingGeometry == null) { throw new ArgumentNullException(nameof(boundingGeometry)); }
      if (CoreReference == null) { throw new InvalidOperationException("Cannot set viewpoint before view has initialized."); }

      return SetViewpoint_Internal(() => CoreReference.SetViewpointGeometryAsync(boundingGeometry.CoreGeometry));
    }

    /// <summary>
    /// Sets the viewpoint geometry of the <see cref="MapView" />, manipulating its view onto the Map.
    /// </summary>
    /// <param name="boundingGeometry">
    /// A <see cref="Geometry.Geometry" /> that represents the geographic extent to
    /// encompass with the new viewpoint.</param>
    /// <param name="padding">Distance (in DIPs) to pad the viewable area by on all sides.</param>
    /// <returns>
    /// Task that indicates the success/failure of the operation.
    /// Task will also fail if the provided viewpoint bounding geometry is null, empty, or invalid.
    /// </returns>
    /// <since>100.4</since>
    public Task<bool> SetViewpointGeometryAsync(Esri.ArcGISRuntime.Geometry.Geometry boundingGeometry, double padding)
    {
      if (boundingGeometry == null) { throw new ArgumentNullException(nameof(boundingGeometry)); }
      if (CoreReference == null) { throw new InvalidOperationException("Cannot set viewpoint before view has initialized."); }

      return SetViewpoint_Internal(() => CoreReference.SetViewpointGeometryAsync(boundingGeometry.CoreGeometry, padding));
    }

    /// <summary>
    /// Cancels any current SetViewpoint operations.
    /// </summary>
    /// <since>100.0</since>
    public override void CancelSetViewpointOperations()
    {
      CoreReference?.StopAnimations();

      // An in-progress flick is stopped as well as the core's viewpoint animations.
      DeviceInteractionHandler?.CancelFlick();
    }
    #endregion view animation


    #region viewpoint

    /// <summary>
    /// Fires the OnRaiseViewpointChanged event.
    /// </summary>
    internal override void OnRaiseViewpointChanged()
    {
      base.OnRaiseViewpointChanged();
      // A viewpoint change also changes the visible area.
      OnPropertyChanged("VisibleArea");
    }
    #endregion viewpoint

    #region properties

    /// <summary>
    /// Gets or sets the map.
    /// </summary>
    /// <value>
    /// <see cref="Mapping.Map" />
    /// </value>
    /// <since>100.0</since>
    [TypeConverter(typeof(MapConverter))]
    public Map Map
    {
      get { return (Map)GetValue(MapProperty); }
      set { SetValue(MapProperty, value); }
    }

    /// <summary>
    /// Returns the map scale.
    /// </summary>
    /// <value>
    /// <see cref="Double" />
    /// </value>
    /// <since>100.0</since>
    public double MapScale
    {
      get
      {
        return CoreReference.Scale;
      }
    }

    /// <summary>
    /// Returns the map rotation in degrees clockwise from north.
    /// </summary>
    /// <value>
    /// <see cref="Double" />
    /// </value>
    /// <since>100.0</since>
    public double MapRotation
    {
      get
      {
        return CoreReference.Rotation;
      }
    }

    /// <summary>
    /// Returns the number of map units per device-independent pixel.
    /// </summary>
    /// <value>
    /// <see cref="Double" />
    /// </value>
    /// <since>100.0</since>
    public double UnitsPerPixel
    {
      get
      {
        return CoreReference.UnitsPerDIP;
      }
    }

    /// <summary>
    /// Gets the polygon representing the area of the map shown in the MapView.
    /// </summary>
    /// <value>
    /// <see cref="Geometry.Polygon" />
    /// </value>
    /// <since>100.0</since>
    public Polygon VisibleArea
    {
      get
      {
        return Polygon.CreateFromCore(CoreReference?.VisibleArea, false, null);
      }
    }

    /// <summary>
    /// Gets or sets the wrap around mode.
    /// </summary>
    /// <value>
    /// <see cref="UI.WrapAroundMode" />
    /// </value>
    /// <since>100.0</since>
    public WrapAroundMode WrapAroundMode
    {
      get
      {
        return CoreReference.WrapAroundMode;
      }
      set
      {
        CoreReference.WrapAroundMode = value;
      }
    }

    /// <summary>
    /// Gets the location display.
    /// </summary>
    /// <value>
    /// <see cref="UI.LocationDisplay" />
    /// </value>
    /// <since>100.0</since>
    public LocationDisplay LocationDisplay
    {
      get { return (LocationDisplay)GetValue(LocationDisplayProperty); }
    }

    /// <summary>
    /// Gets or sets the background grid.
    /// </summary>
    /// <value>
    /// <see cref="UI.BackgroundGrid" />
    /// </value>
    /// <since>100.0</since>
    public BackgroundGrid BackgroundGrid
    {
      get { return GetValue(BackgroundGridProperty) as BackgroundGrid; }
      set { SetValue(BackgroundGridProperty, value); }
    }

    /// <summary>
    /// Gets or sets the grid.
    /// </summary>
    /// <value>
    /// <see cref="UI.Grid" />
    /// </value>
    /// <since>100.0</since>
    public Grid Grid
    {
      get { return GetValue(GridProperty) as Grid; }
      set { SetValue(GridProperty, value); }
    }

    /// <summary>
    /// Gets or sets the sketch editor.
    /// </summary>
    /// <value>
    /// <see cref="UI.SketchEditor" />
    /// </value>
    /// <since>100.0</since>
    [Obsolete("Use GeometryEditor instead")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public SketchEditor SketchEditor
    {
      get { return GetValue(SketchEditorProperty) as SketchEditor; }
      set { SetValue(SketchEditorProperty, value); }
    }

    /// <summary>
    /// Gets or sets the geometry editor.
    /// </summary>
    /// <value>
    /// <see cref="UI.Editing.GeometryEditor" />
    /// </value>
    /// <since>100.11</since>
    public GeometryEditor GeometryEditor
    {
      get { return GetValue(GeometryEditorProperty) as GeometryEditor; }
      set { SetValue(GeometryEditorProperty, value); }
    }

    /// <summary>
    /// Gets or sets the interaction options.
    /// </summary>
    /// <value>
    /// <see cref="UI.MapViewInteractionOptions" />
    /// </value>
    /// <since>100.0</since>
    public MapViewInteractionOptions InteractionOptions
    {
      get { return GetValue(InteractionOptionsProperty) as MapViewInteractionOptions; }
      set { SetValue(InteractionOptionsProperty, value); }
    }

    /// <summary>
    /// Called when [interaction options property changed].
    /// </summary>
    /// <param name="d">The dependency object.</param>
    /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
    private static void OnInteractionOptionsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((MapView)d).CurrentInteractionOptions = e.NewValue as MapViewInteractionOptions ?? new MapViewInteractionOptions();
    }
    #endregion properties

    #region misc

    /// <summary>
    /// Refreshes the sketch overlay.
    /// </summary>
    void IMapView.RefreshSketchOverlay()
    {
      RefreshSketchOverlay();
    }

    /// <summary>
    /// Returns the scale factor of the MapView.
    /// </summary>
    double IMapView.GetScaleFactor()
    {
      return GetScaleFactor();
    }

    /// <summary>
    /// Converts a screen coordinate to a <see cref="Esri.ArcGISRuntime.Geometry.MapPoint" />.
    /// </summary>
    /// <param name="x">x in screen point.</param>
    /// <param name="y">y in screen point.</param>
    /// <returns>The corresponding location.</returns>
    MapPoint IMapView.ScreenToLocation(double x, double y)
    {
      return this.ScreenToLocation(new Point(x,y));
    }

    /// <summary>
    /// Identifies the GraphicsOverlay.
    /// </summary>
    /// <param name="overlay">overlay to identify.</param>
    /// <param name="x">x coordinate in pixels.</param>
    /// <param name="y">y coordinate in pixels.</param>
    /// <param name="tolerance">tolerence in pixels.</param>
    /// <param name="popups">Should return popups.</param>
    /// <param name="count">count of graphics to retrun.</param>
    /// <returns></returns>
    Task<IdentifyGraphicsOverlayResult> IMapView.IdentifyGraphicsOverlayAsync(GraphicsOverlay overlay, double x, double y, double tolerance, bool popups, int count)
    {
      return this.IdentifyGraphicsOverlayAsync(overlay, new Point(x, y), tolerance, popups, count);
    }

    /// <summary>
    /// Gets the sketch overlay.
    /// </summary>
    GraphicsOverlay IMapView.SketchOverlay => SketchOverlay;

    /// <summary>
    /// Gets the spatial reference.
    /// </summary>
    SpatialReference IMapView.SpatialReference => SpatialReference;

    /// <summary>
    /// Returns the map rotation in degrees clockwise from north.
    /// </summary>
    double IMapView.MapRotation => MapRotation;

    /// <summary>
    /// Returns whether wrap around is enabled.
    /// </summary>
    bool IMapView.IsWrapAroundEnabled => IsWrapAroundEnabled;

    /// <summary>
    /// Returns whether the process is per-monitor DPI aware.
    /// </summary>
    /// <since>200.4</since>
    bool IMapViewWPF.IsProcessPerMonitorDpiAware => DpiHelper.IsProcessPerMonitorDpiAware;

#pragma warning disable CS0618 // Type or member is obsolete
    event EventHandler<IGeoViewManipulationInputEventArgs> IMapView.MapViewPointerMoving
    {
      add { _mapViewPointerMoving += value; }
      remove { _mapViewPointerMoving -= value; }
    }

    event EventHandler<IDeviceIndependentPointingDevice> IMapView.MapViewPointerReleased
    {
      add { _mapViewPointerReleased += value; }
      remove { _mapViewPointerReleased -= value; }
    }
#pragma warning restore CS0618 // Type or member is obsolete
    event EventHandler<ITouchEventArgs> IMapViewWPF.TouchMove
    {
      add { _mapViewTouchMove += value; }
      remove { _mapViewTouchMove -= value; }
    }

    protected override void OnTouchMove(TouchEventArgs e)
    {
      base.OnTouchMove(e);
#pragma warning disable CS0618 // Type or member is obsolete
      // Raised after the base handling.
      _mapViewTouchMove?.Invoke(this,new TouchArgs(e));
#pragma warning restore CS0618 // Type or member is obsolete
    }

    private EventHandler<IGeoViewManipulationInputEventArgs> _mapViewPointerMoving;
    private EventHandler<IDeviceIndependentPointingDevice> _mapViewPointerReleased;
    private EventHandler<ITouchEventArgs> _mapViewTouchMove;

    private struct TouchArgs : ITouchEventArgs
    {
      private TouchEventArgs touchargs;

      internal TouchArgs(TouchEventArgs args) { touchargs = args; }

      /// <summary>
      /// Lazily turns each intermediate touch point into a map location. The sequence is empty when
      /// the view is not a MapView.
      /// </summary>
      public IEnumerable<MapPoint> GetIntermediateTouchPoints(IMapViewWPF view)
      {
        MapView myview = view as MapView;

        if (myview != null)
          foreach (var tp in touchargs.GetIntermediateTouchPoints(myview))
            yield return myview.ScreenToLocation(tp.Position);
      }
    }

    #endregion misc

    /// <summary>
    /// True only while a rejected Map is being restored.
    /// </summary>
    private bool _mapChangedReentrancyFlag;

    private WeakEventListener<MapView, System.ComponentModel.INotifyPropertyChanged, object, PropertyChangedEventArgs> _backgroundGridWeakEventListener;

    /// <summary>
    /// The _total scale
    /// </summary>
    private double _totalScale = 1.0;

    /// <summary>
    /// Fires the BackgroundGrid.PropertyChanged event.
    /// </summary>
    /// <param name="sender">The origin of the event.</param>
    private void BackgroundGrid_PropertyChanged(object sender)
    {
      // Only grid changes that arrive while a core view exists are forwarded.
      var backgroundGrid = sender as BackgroundGrid;
      if (backgroundGrid != null && CoreReference != null)
      {
        // The same grid's core object is assigned again so the core picks up the changed grid
        // properties.
        CoreReference.BackgroundGrid = backgroundGrid.CoreBackgroundGrid;
      }
    }
  }
}
