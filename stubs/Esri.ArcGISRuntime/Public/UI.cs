// Plain stand-in for the ArcGIS Runtime API (Esri.ArcGISRuntime.UI, UI.Editing): graphics, overlays, grids and view options keep their values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Symbology;
using Color = System.Drawing.Color;

namespace Esri.ArcGISRuntime.UI
{
    public enum AnimationCurve { Linear }
    public enum AtmosphereEffect { None, HorizonOnly }
    public enum DrawStatus { InProgress, Completed }
    public enum WrapAroundMode { EnabledWhenSupported, Disabled }
    public enum DeviceType { Mouse, Touch, Stylus, Pen }
    public enum WheelZoomDirection { Default, Inverted }
    public enum LocationDisplayAutoPanMode { Off, Navigation, CompassNavigation }
    public enum LocationVisibility { None, Visible, NotOnScreen, HiddenByElevation, HiddenByBaseSurface, Occluded, Invisible }
    public enum GraphicsRenderingMode { Dynamic }
    public enum GridLabelPosition { Geographic }
    public enum LatitudeLongitudeGridLabelFormat { DecimalDegrees }
    public enum SketchCreationMode { Point, Polyline, Polygon }
    public enum SketchResizeMode { None }
    public enum SketchVertexEditMode { InteractionEdit }

    [Flags]
    public enum CalloutLeaderPosition { None = 0, Upper = 1, Lower = 2, Left = 4, Right = 8, Automatic = Upper | Lower | Left | Right }

    public partial class DrawStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Never assigned, so it always reads InProgress; the runtime's event arguments carry the
        /// status the view actually reached.
        /// </summary>
        public DrawStatus Status { get; }
    }

    public partial class GeometryChangedEventArgs : EventArgs { }

    public partial interface INotifyAttributeChanged
    {
        event EventHandler AttributeChanged;
    }

    public partial interface IDeviceIndependentPointingDevice { }

    public partial interface IGeoViewInputEventArgs
    {
        DeviceType DeviceType { get; }
        System.Drawing.Point Position { get; }
        int PointerID { get; }
        int PointerCount { get; }
    }

    public partial interface IGeoViewManipulationInputEventArgs : IGeoViewInputEventArgs
    {
        double TranslationX { get; }
        double TranslationY { get; }
        double Scale { get; }
        double Rotation { get; }
        bool IsFlick { get; }
    }

    public partial interface IGeoView
    {
        event EventHandler<IGeoViewInputEventArgs> GeoViewTapped;
        event EventHandler<IGeoViewInputEventArgs> GeoViewDoubleTapped;
        event EventHandler<IGeoViewInputEventArgs> DragCompleted;
    }

    public partial interface IMapView
    {
        void RefreshSketchOverlay();
        double GetScaleFactor();
        MapPoint ScreenToLocation(double x, double y);
        Task<IdentifyGraphicsOverlayResult> IdentifyGraphicsOverlayAsync(GraphicsOverlay overlay, double x, double y, double tolerance, bool returnPopupsOnly, int maximumResults);
        GraphicsOverlay SketchOverlay { get; }
        SpatialReference SpatialReference { get; }
        double MapRotation { get; }
        bool IsWrapAroundEnabled { get; }
        event EventHandler<IGeoViewManipulationInputEventArgs> MapViewPointerMoving;
        event EventHandler<IDeviceIndependentPointingDevice> MapViewPointerReleased;
    }

    public partial interface IMapViewWPF
    {
        bool IsProcessPerMonitorDpiAware { get; }
        event EventHandler<ITouchEventArgs> TouchMove;
    }

    public partial interface ITouchEventArgs
    {
        IEnumerable<MapPoint> GetIntermediateTouchPoints(IMapViewWPF view);
    }

    public partial class Graphic : GeoElement
    {
        public Graphic() { }
        public Graphic(Geometry.Geometry geometry) { Geometry = geometry; }
        public Graphic(Geometry.Geometry geometry, IEnumerable<KeyValuePair<string, object>> attributes, Symbol symbol) : this(geometry)
        {
            foreach (var a in attributes) Attributes[a.Key] = a.Value;
            Symbol = symbol;
        }
        public Geometry.Geometry Geometry { get; set; }
        public Symbol Symbol { get; set; }
        public IDictionary<string, object> Attributes { get; } = new Dictionary<string, object>();
        public bool IsVisible { get; set; } = true;
        public bool IsSelected { get; set; }
        public int ZIndex { get; set; }
        public GraphicsOverlay GraphicsOverlay { get; internal set; }
    }

    // Keeps each graphic's GraphicsOverlay pointing at the overlay that holds it.
    public partial class GraphicCollection : ObservableCollection<Graphic>
    {
        private readonly GraphicsOverlay _owner;
        internal GraphicCollection(GraphicsOverlay owner) { _owner = owner; }
        /// <summary>
        /// A graphic still held by another overlay is simply moved to this one here, whereas the
        /// runtime refuses to add a graphic that already belongs to an overlay.
        /// </summary>
        protected override void InsertItem(int index, Graphic item) { base.InsertItem(index, item); item.GraphicsOverlay = _owner; }
        protected override void SetItem(int index, Graphic item) { this[index].GraphicsOverlay = null; base.SetItem(index, item); item.GraphicsOverlay = _owner; }
        protected override void RemoveItem(int index) { this[index].GraphicsOverlay = null; base.RemoveItem(index); }
        protected override void ClearItems() { foreach (var g in this) g.GraphicsOverlay = null; base.ClearItems(); }
    }

    public partial class GraphicsOverlay
    {
        public GraphicsOverlay() { Graphics = new GraphicCollection(this); }
        public string Id { get; set; }
        public GraphicCollection Graphics { get; }
        public bool IsVisible { get; set; } = true;
        public Renderer Renderer { get; set; }
        public GraphicsRenderingMode RenderingMode { get; set; }
        public LayerSceneProperties SceneProperties { get; } = new LayerSceneProperties();
    }

    public partial class GraphicsOverlayCollection : ObservableCollection<GraphicsOverlay> { }

    public partial class SelectionProperties
    {
        public Color Color { get; set; }
    }

    public partial class ViewLabelProperties { }

    // Nothing draws the grid, and no caller changes it after it is built: it never reports a change.
    public partial class BackgroundGrid : INotifyPropertyChanged
    {
        /// <summary>
        /// All four arguments are dropped and no property keeps them, unlike the runtime's
        /// BackgroundGrid, which exposes them as Color, GridLineColor, GridLineWidth and GridSize.
        /// </summary>
        public BackgroundGrid(Color color, Color gridLineColor, double gridLineWidth, double gridSize) { }
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
    }

    public partial class Grid
    {
        public bool IsLabelVisible { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        /// <summary>
        /// Nothing sets it, so it stays 0, while the runtime's grids report how many levels they
        /// draw.
        /// </summary>
        public long LevelCount { get; }
        public GridLabelPosition LabelPosition { get; set; }
        /// <summary>
        /// Both setters discard the symbol; the runtime uses it for the lines or labels of that
        /// level.
        /// </summary>
        public void SetLineSymbol(long level, Symbol lineSymbol) { }
        public void SetTextSymbol(long level, Symbol textSymbol) { }
    }

    public partial class LatitudeLongitudeGrid : Grid
    {
        public LatitudeLongitudeGridLabelFormat LabelFormat { get; set; }
    }

    public partial class MgrsGrid : Grid { }

    public partial class MapViewInteractionOptions
    {
        public bool IsEnabled { get; set; } = true;
        public bool IsFlickEnabled { get; set; } = true;
        public bool IsMagnifierEnabled { get; set; } = true;
        public bool AllowMagnifierToPan { get; set; } = true;
        public bool IsRotateEnabled { get; set; } = true;
        public bool IsZoomEnabled { get; set; } = true;
        public double ZoomFactor { get; set; } = 2;
        public WheelZoomDirection WheelZoomDirection { get; set; }
        public double SnapToNorthThreshold { get; set; }
    }

    public partial class SceneViewInteractionOptions
    {
        public bool IsEnabled { get; set; } = true;
        public bool IsFlickEnabled { get; set; } = true;
    }

    public partial class LocationDisplay
    {
        public bool IsEnabled { get; set; }
        public LocationDisplayAutoPanMode AutoPanMode { get; set; }
    }

    public partial class RuntimeImage
    {
        internal RuntimeImage() { }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        internal byte[] Buffer { get; set; } = Array.Empty<byte>();
        public LoadStatus LoadStatus { get; private set; } = LoadStatus.NotLoaded;
        /// <summary>
        /// Marks the image loaded without reading anything, so Width and Height stay 0 unless set
        /// internally; the runtime reads the source and fills in the size.
        /// </summary>
        public Task LoadAsync() { LoadStatus = LoadStatus.Loaded; return Task.CompletedTask; }
        public Task<Stream> GetRawBufferAsync() => Task.FromResult<Stream>(new MemoryStream(Buffer, false));
    }

    public partial class CalloutDefinition
    {
        public CalloutDefinition(string text, string detailText) { Text = text; DetailText = detailText; }
        public string Text { get; set; }
        public string DetailText { get; set; }
        public string TextExpression { get; set; }
        public string DetailTextExpression { get; set; }
        public RuntimeImage Icon { get; set; }
        public RuntimeImage ButtonImage { get; set; }
        public double MaxWidth { get; set; } = double.NaN;
        public Action<object> OnButtonClick { get; set; }
        public object Tag { get; set; }
        public double LeaderOffsetX { get; set; }
        public double LeaderOffsetY { get; set; }
        /// <summary>
        /// Completes at once and leaves Icon as it was; the runtime draws the symbol into an image
        /// and sets it as the icon.
        /// </summary>
        public Task SetIconFromSymbolAsync(Symbol symbol, float scaleFactor) => Task.CompletedTask;
    }

    public partial class SketchStyle
    {
        public bool ShowNumbersForVertices { get; set; }
        public Symbol MidVertexSymbol { get; set; }
        public Symbol SelectedVertexSymbol { get; set; }
        public Symbol VertexSymbol { get; set; }
        public Symbol LineSymbol { get; set; }
        public Symbol FeedbackFillSymbol { get; set; }
    }

    public partial class SketchEditConfiguration
    {
        public bool AllowMove { get; set; } = true;
        public bool AllowRotate { get; set; } = true;
        public bool AllowVertexEditing { get; set; } = true;
        public bool RequireSelectionBeforeDrag { get; set; }
        public SketchResizeMode ResizeMode { get; set; }
        public SketchVertexEditMode VertexEditMode { get; set; }
    }

    // Holds the sketch geometry; StartAsync ends when CompleteCommand (gives the geometry) or CancelCommand (cancels) runs.
    public partial class SketchEditor
    {
        private TaskCompletionSource<Geometry.Geometry> _sketch;
        private Geometry.Geometry _geometry;

        public SketchEditor()
        {
            CompleteCommand = new SketchCommand(this, () => _sketch.TrySetResult(_geometry));
            CancelCommand = new SketchCommand(this, () => _sketch.TrySetCanceled());
        }

        public SketchStyle Style { get; set; } = new SketchStyle();
        public bool DisableNavigationOnPointerMove { get; set; }
        public ICommand CompleteCommand { get; }
        public ICommand CancelCommand { get; }
        public event EventHandler<GeometryChangedEventArgs> GeometryChanged;
        public Geometry.Geometry Geometry { get => _geometry; private set { _geometry = value; GeometryChanged?.Invoke(this, new GeometryChangedEventArgs()); } }

        /// <summary>
        /// No user input reaches the sketch: Geometry changes only here and in ClearGeometry, so
        /// CompleteCommand yields the starting geometry (null after ClearGeometry), where the
        /// runtime yields what was drawn.
        /// </summary>
        public Task<Geometry.Geometry> StartAsync(Geometry.Geometry geometry, SketchCreationMode creationMode, SketchEditConfiguration editConfiguration)
        {
            _sketch?.TrySetCanceled();
            _sketch = new TaskCompletionSource<Geometry.Geometry>();
            Geometry = geometry;
            SketchCommand.Refresh(this);
            return _sketch.Task;
        }

        public void ClearGeometry() => Geometry = null;

        private bool IsStarted => _sketch != null && !_sketch.Task.IsCompleted;

        private sealed class SketchCommand : ICommand
        {
            private readonly SketchEditor _editor;
            private readonly Action _run;
            public SketchCommand(SketchEditor editor, Action run) { _editor = editor; _run = run; }
            public event EventHandler CanExecuteChanged;
            public bool CanExecute(object parameter) => _editor.IsStarted;
            public void Execute(object parameter) { if (!CanExecute(parameter)) return; _run(); Refresh(_editor); }
            internal static void Refresh(SketchEditor editor)
            {
                foreach (var c in new[] { editor.CompleteCommand, editor.CancelCommand }) ((SketchCommand)c).CanExecuteChanged?.Invoke(c, EventArgs.Empty);
            }
        }
    }
}

namespace Esri.ArcGISRuntime.UI.Editing
{
    public partial class GeometryEditor
    {
        public bool IsStarted { get; internal set; }
    }
}
