/*
 * Keeps each graphic model paired with the 2D map graphic and/or 3D scene graphic built for it by
 * GraphicsOverlayManager, and keeps those graphics in step with the model. Every Create method
 * rejects a null or already registered model and asks the overlay manager to build the graphic. It
 * then stores the pair in the dictionary and subscribes handlers to the model's change events.
 * Each handler looks the model up and copies the new value onto whichever of MapGraphic and
 * SceneGraphic is non-null. DeleteGraphic overloads detach the handlers for their model type, then
 * CommonDeleteGraphic clears the overlay, symbol and dictionary entry. Viewpoint changes on the
 * MapView pass the map rotation to every registered model.
 */
using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI.Controls;
using log4net;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Maps.Abstractions.Graphics;
using BRAVEBEX.Maps.Graphics;
using BRAVEBEX.Maps.Manager;
using BRAVEBEX.Maps.MapManagement.Manager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace BRAVEBEX.Maps.MapManagement.ViewModels;

internal class GraphicsService : IGraphicsService
{
    protected static readonly ILog log =
        LogManager.GetLogger(typeof(GraphicsService));
    
    /// <summary>
    /// Builds graphics, symbols and geometries, exposes the MapView whose viewpoint is watched, and
    /// holds the SymbolListMap and SymbolListScene lookup tables that the name handlers clone
    /// symbols from.
    /// </summary>
    public BRAVEBEX.Maps.Manager.GraphicsOverlayManager GraphicsOverlayManager;
    /// <summary>
    /// A key here means the model is registered. GraphicExists tests this, so one model has at most
    /// one graphic pair. Every handler returns early for models without an entry, and either
    /// graphic in a pair may be null.
    /// </summary>
    private readonly Dictionary<QSGraphicModel, QSMapSceneGraphic> _graphicsCollection = new();
    /// <summary>
    /// Receives a snapshot of all registered models and the current map rotation on every viewpoint
    /// change.
    /// </summary>
    private readonly GraphicsRotationManager _graphicsRotationManager;

    public GraphicsService(GraphicsOverlayManager graphicsOverlayManager)
    {
        GraphicsOverlayManager = graphicsOverlayManager;

        _graphicsRotationManager = new();

        // Removing the handler before adding it is harmless when nothing is attached, and it keeps
        // OnViewpointChanged attached only once.
        GraphicsOverlayManager.MapView.ViewpointChanged -= OnViewpointChanged;
        GraphicsOverlayManager.MapView.ViewpointChanged += OnViewpointChanged;
    }

    /// <summary>
    /// Returns false on a null model, an already registered model, or a null graphic from the
    /// overlay manager, and true once the model is stored and subscribed. Symbol style, active
    /// state and prominence changes all route to the same symbol rebuild.
    /// </summary>
    public bool CreateGraphic(ShapeGraphicModel graphicModel, object refObject = null)
    {
        if (graphicModel == null)
            return false;

        if (GraphicExists(graphicModel))
        {
            return false;
        }

        var graphic = GraphicsOverlayManager.CreateGraphic(graphicModel, refObject);
        if (graphic == null)
            return false; // Якщо не вдалося створити графічний об'єкт

        // Deletes any existing entry first so its handlers and overlay graphic are gone before the
        // new pair is stored.
        if (_graphicsCollection.ContainsKey(graphicModel))
        {
            DeleteGraphic(graphicModel);
        }

        // Handlers find the graphic through this entry, so they act only after the model is stored
        // here.
        _graphicsCollection[graphicModel] = graphic;
        graphicModel.GeometryChanged += OnGraphicsGeometryChanged;
        graphicModel.IsVisibleChanged += OnGraphicsIsVisibleChanged;
        graphicModel.IsSelectedChanged += OnGraphicsIsSelectedChanged;
        graphicModel.SymbolStyleChanged += OnGraphicsSymbolChanged;
        graphicModel.IsActiveChanged += OnGraphicsSymbolChanged;
        graphicModel.ProminenceChanged += OnGraphicsSymbolChanged;

        return true;
    }

    /// <summary>
    /// Calls CreateSymbol once for each graphic that exists, so the 2D and 3D graphics get separate
    /// symbol objects from the overlay manager.
    /// </summary>
    private void OnGraphicsSymbolChanged(ShapeGraphicModel model)
    {
        if (model == null || !_graphicsCollection.TryGetValue(model, out var graphic))
        {
            return;
        }

        if (graphic.MapGraphic != null)
        {
            graphic.MapGraphic.Symbol = GraphicsOverlayManager.CreateSymbol(model);
        }

        if (graphic.SceneGraphic != null)
        {
            graphic.SceneGraphic.Symbol = GraphicsOverlayManager.CreateSymbol(model);
        }
    }

    /// <summary>
    /// Mirrors the model's selection flag onto both graphics.
    /// </summary>
    private void OnGraphicsIsSelectedChanged(QSGraphicModel model)
    {
        if (model == null || !_graphicsCollection.TryGetValue(model, out var graphic))
        {
            return;
        }

        if (graphic.MapGraphic != null) graphic.MapGraphic.IsSelected = model.IsSelected;
        if (graphic.SceneGraphic != null) graphic.SceneGraphic.IsSelected = model.IsSelected;
    }

    private void OnGraphicsIsVisibleChanged(QSGraphicModel model)
    {
        if (model == null || !_graphicsCollection.TryGetValue(model, out var graphic))
        {
            return;
        }

        if (graphic.MapGraphic != null)        graphic.MapGraphic.IsVisible = model.IsVisible;
        if (graphic.SceneGraphic != null)      graphic.SceneGraphic.IsVisible = model.IsVisible;
    }

    /// <summary>
    /// Rebuilds the geometry from the model for each graphic. An ArcGISRuntimeException is logged
    /// and swallowed; if the map update throws, the scene graphic is left unchanged, and if the
    /// scene update throws, the map graphic keeps its new geometry.
    /// </summary>
    private void OnGraphicsGeometryChanged(QSGraphicModel model)
    {
        if (model == null || !_graphicsCollection.TryGetValue(model, out var graphic))
        {
            return;
        }

        try
        {
            if (graphic.MapGraphic != null)
            {
                graphic.MapGraphic.Geometry = GraphicsOverlayManager.CreateGeometry(model);
            }

            if (graphic.SceneGraphic != null)
            {
                graphic.SceneGraphic.Geometry = GraphicsOverlayManager.CreateGeometry(model);
            }
        }
        catch (ArcGISRuntimeException e)
        {
            log.Error(e);
        }
    }

    /// <summary>
    /// Mirrors CreateGraphic but awaits the overlay manager. It subscribes image-specific name,
    /// orientation and opacity handlers instead of symbol handlers.
    /// </summary>
    public async Task<bool> CreateImageGraphicAsync(ImageGraphicModel graphicModel, object refObject)
    {
        if (graphicModel == null)
            return false;

        if (GraphicExists(graphicModel))
        {
            return false;
        }

        var graphic = await GraphicsOverlayManager.CreateImageGraphicAsync(graphicModel, refObject);
        if (graphic == null)
            return false; // Якщо не вдалося створити графічний об'єкт

        if (_graphicsCollection.ContainsKey(graphicModel))
        {
            DeleteGraphic(graphicModel);
        }

        _graphicsCollection[graphicModel] = graphic;
        graphicModel.GeometryChanged += OnGraphicsGeometryChanged;
        graphicModel.IsVisibleChanged += OnGraphicsIsVisibleChanged;
        graphicModel.IsSelectedChanged += OnGraphicsIsSelectedChanged; 
        graphicModel.NameChanged += OnImageGraphicsNameChanged; 
        graphicModel.HeadingChanged += OnImageGraphicsHeadingChanged; 
        graphicModel.PitchChanged += OnImageGraphicsPitchChanged; 
        graphicModel.RollChanged += OnImageGraphicsRollChanged;
        graphicModel.OpacityChanged += OnImageGraphicsOpacityChanged;

        return true;
    }

    /// <summary>
    /// Both symbol tables are keyed by the model's Image value, not its name. The cached symbol is
    /// cloned so the shared table entry is never edited. The 2D clone is cast to
    /// PictureMarkerSymbol to reapply the model's opacity.
    /// </summary>
    private void OnImageGraphicsNameChanged(ImageGraphicModel model)
    {
        if (model == null || !_graphicsCollection.TryGetValue(model, out var graphic))
        {
            return;
        }

        if (GraphicsOverlayManager.SymbolListMap.TryGetValue(model.Image, out var symbolMap) && graphic.MapGraphic != null)
        {
            graphic.MapGraphic.Symbol = symbolMap.Clone();
            ((PictureMarkerSymbol)graphic.MapGraphic.Symbol).Opacity = model.Opacity;
        }

        if (GraphicsOverlayManager.SymbolListScene.TryGetValue(model.Image, out var symbol3d) && graphic.SceneGraphic != null)
        {
            graphic.SceneGraphic.Symbol = symbol3d.Clone();
        }
    }

    /// <summary>
    /// Opacity is applied to the 2D picture marker only; the scene symbol is not touched.
    /// </summary>
    private void OnImageGraphicsOpacityChanged(ImageGraphicModel model)
    {
        if (model == null || !_graphicsCollection.TryGetValue(model, out var graphic))
        {
            return;
        }

        if (graphic.MapGraphic != null) ((PictureMarkerSymbol)graphic.MapGraphic.Symbol).Opacity = model.Opacity;
    }

    /// <summary>
    /// Roll is written into the scene graphic's "ROLL" attribute rather than onto its symbol; the
    /// 2D graphic has no roll.
    /// </summary>
    private void OnImageGraphicsRollChanged(ImageGraphicModel model)
    {
        if (model == null || !_graphicsCollection.TryGetValue(model, out var graphic))
        {
            return;
        }

        if (graphic.SceneGraphic != null) graphic.SceneGraphic.Attributes["ROLL"] = model.Roll;
    }

    /// <summary>
    /// Pitch goes into the scene graphic's "PITCH" attribute only.
    /// </summary>
    private void OnImageGraphicsPitchChanged(ImageGraphicModel model)
    {
        if (model == null || !_graphicsCollection.TryGetValue(model, out var graphic))
        {
            return;
        }

        if (graphic.SceneGraphic != null) graphic.SceneGraphic.Attributes["PITCH"] = model.Pitch;
    }

    /// <summary>
    /// Heading rotates the 2D picture marker through its Angle and is also stored in the scene
    /// graphic's "HEADING" attribute.
    /// </summary>
    private void OnImageGraphicsHeadingChanged(ImageGraphicModel model)
    {
        if (model == null || !_graphicsCollection.TryGetValue(model, out var graphic))
        {
            return;
        }

        ((PictureMarkerSymbol)graphic.MapGraphic.Symbol).Angle = model.Heading;

        if (graphic.SceneGraphic != null) graphic.SceneGraphic.Attributes["HEADING"] = model.Heading;
    }
    
    /// <summary>
    /// Same registration flow as the image graphic. The orientation handlers here write directly
    /// onto the scene graphic's ModelSceneSymbol instead of into attributes.
    /// </summary>
    public async Task<bool> Create3DGraphicAsync(Scene3DGraphicModel graphicModel, object refObject = null)
    {
        if (graphicModel == null) 
            return false;

        if (GraphicExists(graphicModel))
        {
            return false;
        }

        var graphic = await GraphicsOverlayManager.Create3DGraphicAsync(graphicModel, refObject);
        if (graphic == null)
            return false; // Якщо не вдалося створити графічний об'єкт

        if (_graphicsCollection.ContainsKey(graphicModel))
        {
            DeleteGraphic(graphicModel);
        }

        _graphicsCollection[graphicModel] = graphic;
        graphicModel.GeometryChanged += OnGraphicsGeometryChanged;
        graphicModel.IsVisibleChanged += OnGraphicsIsVisibleChanged;
        graphicModel.IsSelectedChanged += OnGraphicsIsSelectedChanged;
        graphicModel.NameChanged += On3DGraphicsNameChanged;
        graphicModel.HeadingChanged += On3DGraphicsHeadingChanged;
        graphicModel.PitchChanged += On3DGraphicsPitchChanged;
        graphicModel.RollChanged += On3DGraphicsRollChanged;

        return true;
    }

    /// <summary>
    /// The scene symbol table is looked up by the model's Name here, unlike image graphics, which
    /// use Image. Only the scene graphic is updated.
    /// </summary>
    private void On3DGraphicsNameChanged(Scene3DGraphicModel model)
    {
        if (model == null || !_graphicsCollection.TryGetValue(model, out var graphic))
        {
            return;
        }

        if (GraphicsOverlayManager.SymbolListScene.TryGetValue(model.Name, out var symbol3d) && graphic.SceneGraphic != null)
        {
            graphic.SceneGraphic.Symbol = symbol3d.Clone();
        }
    }

    /// <summary>
    /// Roll, pitch and heading are set on the scene symbol, which is cast to ModelSceneSymbol.
    /// </summary>
    private void On3DGraphicsRollChanged(Scene3DGraphicModel model)
    {
        if (model == null || !_graphicsCollection.TryGetValue(model, out var graphic))
        {
            return;
        }

        ((ModelSceneSymbol)graphic.SceneGraphic.Symbol).Roll = model.Roll;
    }

    private void On3DGraphicsPitchChanged(Scene3DGraphicModel model)
    {
        if (model == null || !_graphicsCollection.TryGetValue(model, out var graphic))
        {
            return;
        }

        ((ModelSceneSymbol)graphic.SceneGraphic.Symbol).Pitch = model.Pitch;
    }

    private void On3DGraphicsHeadingChanged(Scene3DGraphicModel model)
    {
        if (model == null || !_graphicsCollection.TryGetValue(model, out var graphic))
        {
            return;
        }

        ((ModelSceneSymbol)graphic.SceneGraphic.Symbol).Heading = model.Heading;
    }
    
    /// <summary>
    /// Text graphics subscribe only to geometry, visibility and selection changes; no symbol or
    /// orientation handlers are attached.
    /// </summary>
    public bool CreateText(TextGraphicModel graphicModel, object refObject = null)
    {
        if (graphicModel == null)
            return false;

        if (GraphicExists(graphicModel))
        {
            return false;
        }

        var graphic = GraphicsOverlayManager.CreateTextGraphic(refObject, graphicModel);
        if (graphic == null)
            return false; // Якщо не вдалося створити графічний об'єкт

        _graphicsCollection[graphicModel] = graphic;
        graphicModel.GeometryChanged += OnGraphicsGeometryChanged;
        graphicModel.IsVisibleChanged += OnGraphicsIsVisibleChanged;
        graphicModel.IsSelectedChanged += OnGraphicsIsSelectedChanged;

        return true;
    }

    /// <summary>
    /// Detaches the three subscriptions every model type shares, then removes the graphic and the
    /// model's symbol through the overlay manager. The dictionary entry is removed last.
    /// Type-specific handlers must be detached by the DeleteGraphic overload before it calls this.
    /// </summary>
    private void CommonDeleteGraphic(QSGraphicModel graphicModel, QSMapSceneGraphic graphic)
    {
        if (graphicModel == null)
        {
            return;
        }

        graphicModel.GeometryChanged -= OnGraphicsGeometryChanged;
        graphicModel.IsVisibleChanged -= OnGraphicsIsVisibleChanged;
        graphicModel.IsSelectedChanged -= OnGraphicsIsSelectedChanged;

        GraphicsOverlayManager.RemoveGraphic(graphic);
        GraphicsOverlayManager.RemoveSymbol(graphicModel);
        
        _graphicsCollection.Remove(graphicModel);
    }
    
    /// <summary>
    /// Null counts as not registered, so every Create and Delete method treats a null model as a
    /// refusal.
    /// </summary>
    private bool GraphicExists(QSGraphicModel model)
    {
        return model != null && _graphicsCollection.ContainsKey(model); 
    }

    /// <summary>
    /// Clears IsSelected on every registered model. Any exception is logged by message only and
    /// stops the loop, so the remaining models keep their selection.
    /// </summary>
    public void DeselectAllGraphics()
    {
        try
        {
            foreach (var graphic in _graphicsCollection)
            {
                graphic.Key.IsSelected = false;
            }
        }
        catch (Exception e)
        {
            log.Error(e.Message);
        }
    }

    /// <summary>
    /// Acts only when the event comes from a MapView. The work runs synchronously on the main
    /// dispatcher. Keys are copied to an array so the rotation manager works on a snapshot, not the
    /// live dictionary.
    /// </summary>
    private void OnViewpointChanged(object sender, EventArgs e)
    {
        if (sender is MapView mapView)
        {
            QSDispatcher.MainDispatcher.Invoke((Action)(() =>
            {
                try
                {
                    var arr = _graphicsCollection.Keys.ToArray();
                    _graphicsRotationManager.UpdateRotation(arr, mapView.MapRotation);
                }
                catch (Exception ex)
                {
                    log.Error("Error updating graphics rotation: " + ex.Message);
                }
            }));
        }
    }

    /// <summary>
    /// Uses the same overlay-manager CreateGraphic call as shape graphics and additionally listens
    /// for UI element changes.
    /// </summary>
    public bool CreateUIElementGraphic(UserControlGraphicModel graphicModel, object refObject = null)
    {
        if (graphicModel == null)
            return false;

        if (GraphicExists(graphicModel))
        {
            return false;
        }

        var graphic = GraphicsOverlayManager.CreateGraphic(graphicModel, refObject);
        if (graphic == null)
            return false; // Якщо не вдалося створити графічний об'єкт

        if (_graphicsCollection.ContainsKey(graphicModel))
        {
            DeleteGraphic(graphicModel);
        }

        _graphicsCollection[graphicModel] = graphic;
        graphicModel.GeometryChanged += OnGraphicsGeometryChanged;
        graphicModel.IsVisibleChanged += OnGraphicsIsVisibleChanged;
        graphicModel.IsSelectedChanged += OnGraphicsIsSelectedChanged;
        graphicModel.UIElementChanged += OnUIElementGraphicsChanged;

        return true;
    }

    /// <summary>
    /// Builds a new picture marker from the model's offsets, size and heading and assigns it to the
    /// 2D graphic. The scene graphic gets a clone with doubled offsets; for example, OffsetX 5 and
    /// OffsetY -3 become 10 and -6. RenderUserControl is reset to false only after both graphics
    /// are updated.
    /// </summary>
    private async void OnUIElementGraphicsChanged(UserControlGraphicModel model)
    {
        if (model == null || !_graphicsCollection.TryGetValue(model, out var graphic))
        {
            return;
        }

        var symbol = await PictureMarkerSymbol.CreateAsync(model.FS);
        symbol.OffsetX = model.OffsetX;
        symbol.OffsetY = model.OffsetY;
        symbol.Width = model.Width;
        symbol.Height = model.Height;
        symbol.Angle = model.Heading;

        if (graphic.MapGraphic != null)
        {
            graphic.MapGraphic.Symbol = symbol;
        }

        if (graphic.SceneGraphic != null)
        {
            var symbol3d = symbol.Clone() as PictureMarkerSymbol;
            symbol3d.OffsetX = model.OffsetX * 2;
            symbol3d.OffsetY = model.OffsetY * 2;
            graphic.SceneGraphic.Symbol = symbol3d;
        }

        model.RenderUserControl = false;
    }

    /// <summary>
    /// Each overload returns false when the model is not registered and true otherwise. The shape
    /// overload detaches its three symbol subscriptions before the shared cleanup.
    /// </summary>
    public bool DeleteGraphic(ShapeGraphicModel graphicModel)
    {
        if (!GraphicExists(graphicModel))
        {
            return false;
        }

        if (_graphicsCollection.TryGetValue(graphicModel, out var graphic))
        {
            graphicModel.SymbolStyleChanged -= OnGraphicsSymbolChanged;
            graphicModel.IsActiveChanged -= OnGraphicsSymbolChanged;
            graphicModel.ProminenceChanged -= OnGraphicsSymbolChanged;
            CommonDeleteGraphic(graphicModel, graphic);
        }
        return true;
    }

    /// <summary>
    /// Detaches the UI element handler before the shared cleanup.
    /// </summary>
    public bool DeleteGraphic(UserControlGraphicModel graphicModel)
    {
        if (!GraphicExists(graphicModel))
        {
            return false;
        }

        if (_graphicsCollection.TryGetValue(graphicModel, out var graphic))
        {
            graphicModel.UIElementChanged -= OnUIElementGraphicsChanged;
            CommonDeleteGraphic(graphicModel, graphic);
        }
        return true;
    }

    /// <summary>
    /// Text graphics have no extra handlers, so only the shared cleanup runs.
    /// </summary>
    public bool DeleteGraphic(TextGraphicModel graphicModel)
    {
        if (!GraphicExists(graphicModel))
        {
            return false;
        }

        if (_graphicsCollection.TryGetValue(graphicModel, out var graphic))
        {
            CommonDeleteGraphic(graphicModel, graphic);
        }
        return true;
    }

    /// <summary>
    /// Detaches the five image-specific handlers before the shared cleanup.
    /// </summary>
    public bool DeleteGraphic(ImageGraphicModel graphicModel)
    {
        if (!GraphicExists(graphicModel))
        {
            return false;
        }
        if (_graphicsCollection.TryGetValue(graphicModel, out var graphic))
        {
            graphicModel.HeadingChanged -= OnImageGraphicsHeadingChanged;
            graphicModel.PitchChanged -= OnImageGraphicsPitchChanged;
            graphicModel.RollChanged -= OnImageGraphicsRollChanged;
            graphicModel.NameChanged -= OnImageGraphicsNameChanged; 
            graphicModel.OpacityChanged -= OnImageGraphicsOpacityChanged;
            CommonDeleteGraphic(graphicModel, graphic);
        }

        return true;
    }
    /// <summary>
    /// Detaches the four 3D-model handlers before the shared cleanup.
    /// </summary>
    public bool DeleteGraphic(Scene3DGraphicModel graphicModel)
    { 
        if (!GraphicExists(graphicModel))
         { 
             return false;
         }
        if (_graphicsCollection.TryGetValue(graphicModel, out var graphic))
         {
             graphicModel.HeadingChanged -= On3DGraphicsHeadingChanged;
             graphicModel.PitchChanged -= On3DGraphicsPitchChanged;
             graphicModel.RollChanged -= On3DGraphicsRollChanged;
             graphicModel.NameChanged -= On3DGraphicsNameChanged; CommonDeleteGraphic(graphicModel, graphic);
         }

         return true;
    }
}
