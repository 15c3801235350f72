/*
 * Builds and tracks the graphics drawn on a 2D map view and a 3D scene view from graphic models
 * that hold WGS84 positions, symbol styles and a target surface. The constructor adds one named
 * overlay per category to each available view; the create methods then turn a model into one or
 * two graphics (map, scene or both), give each a symbol and place them in the overlay matching the
 * model's type. Positions are projected from WGS84 into the shared Mercator reference before any
 * geometry is built. Picture and 3D model symbols are cached per image or model name in two
 * dictionaries and cloned onto each graphic.
 */
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI.Controls;
using log4net;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Maps.Abstractions.Graphics;
using BRAVEBEX.Maps.Definitions;
using BRAVEBEX.Maps.ESRI;
using BRAVEBEX.Maps.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BRAVEBEX.Maps.Manager
{
    internal class GraphicsOverlayManager
    {
        /// <summary>
        /// Shared by all instances; used only to record failures while building box geometry.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(GraphicsOverlayManager));
        /// <summary>
        /// Folder under the application base directory where CreateModelSymbol looks for .dae model
        /// files; it ends with a separator because file names are appended by plain concatenation.
        /// </summary>
        private readonly string _modelBaseDirPath;
        /// <summary>
        /// Null when no map view was supplied; graphics meant for the map are then not placed
        /// anywhere, because the overlay lookup finds nothing.
        /// </summary>
        public MapView MapView { get; set; }
        public SceneView SceneView { get; set; }
        /// <summary>
        /// Cache of picture symbols for map graphics, keyed by the model's image object; graphics
        /// get clones, so changing a cached entry does not restyle graphics already drawn.
        /// </summary>
        public Dictionary<object, Symbol> SymbolListMap { get; }
        /// <summary>
        /// Cache of scene symbols, shared by picture symbols keyed by image and 3D model symbols
        /// keyed by model name.
        /// </summary>
        public Dictionary<object, Symbol> SymbolListScene { get; }
        /// <summary>
        /// Solid green line of width 3 used by the aircraft overlay's renderer as both its
        /// unique-value symbol and its default symbol.
        /// </summary>
        public SimpleLineSymbol simUAVPath;

        public GraphicsOverlayManager(EsriViews mainMapContext)
        {
            SymbolListMap = new Dictionary<object, Symbol>();
            SymbolListScene = new Dictionary<object, Symbol>();
            // Must be created before CreateGraphicsOverlays runs, because SetAircraftRenderer
            // reads this field while building the aircraft overlay.
            simUAVPath = new SimpleLineSymbol()
            {
                Color = Color.FromArgb(255, 0, 255, 0),
                Style = SimpleLineSymbolStyle.Solid,
                Width = 3.0
            };
            _modelBaseDirPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Graphics\Aircraft\");
            // Each view is optional; overlays are created only for the views present, so a caller
            // with only a scene view still gets a working manager.
            if (mainMapContext.MapView != null)
            {
                MapView = mainMapContext.MapView;
                CreateGraphicsOverlays(MapView);
            }
            if (mainMapContext.SceneView != null)
            {
                SceneView = mainMapContext.SceneView;
                CreateGraphicsOverlays(SceneView);
            }
        }

        /// <summary>
        /// Adds the same ten overlays, in a fixed order, to the given view, each with an Id equal
        /// to its overlay type's enum name so FindGraphicsOverlay can find it later by that string.
        /// Overlays added later are drawn above earlier ones, so photo locations draw on top and
        /// the scratch pad at the bottom. Surface placement only affects scene views; where it
        /// depends on isMap, scene graphics use their z values (Absolute) while map graphics are
        /// draped.
        /// </summary>
        private void CreateGraphicsOverlays(GeoView view)
        {
            // True only for a MapView; any other GeoView, such as a SceneView, is treated as a
            // scene.
            bool isMap = view is MapView;

            // Create a new GraphicsOverlay for "smartScratchPad"
            GraphicsOverlay overlay = new GraphicsOverlay();
            overlay.Id = QSOverlayType.SmartScratchPad.ToString();
            // Dynamic rendering is used for every overlay here, which suits graphics that are
            // moved and restyled often.
            overlay.RenderingMode = GraphicsRenderingMode.Dynamic;
            overlay.SceneProperties.SurfacePlacement = SurfacePlacement.DrapedFlat;
            view.GraphicsOverlays.Add(overlay);

            // Create a new GraphicsOverlay for "ReferencedLocation"
            overlay = new GraphicsOverlay();
            overlay.Id = QSOverlayType.ReferencedLocation.ToString();
            overlay.RenderingMode = GraphicsRenderingMode.Dynamic;
            overlay.SceneProperties.SurfacePlacement = isMap ? SurfacePlacement.DrapedFlat : SurfacePlacement.Absolute;
            view.GraphicsOverlays.Add(overlay);

            // Create a new GraphicsOverlay for "CursorPosition"
            overlay = new GraphicsOverlay();
            overlay.Id = QSOverlayType.CursorPosition.ToString();
            overlay.RenderingMode = GraphicsRenderingMode.Dynamic;
            overlay.SceneProperties.SurfacePlacement = isMap ? SurfacePlacement.DrapedFlat : SurfacePlacement.Absolute;
            view.GraphicsOverlays.Add(overlay);

            // Create a new GraphicsOverlay for "SpatialAnchor"
            overlay = new GraphicsOverlay();
            overlay.Id = QSOverlayType.SpatialAnchor.ToString();
            overlay.RenderingMode = GraphicsRenderingMode.Dynamic;
            overlay.SceneProperties.SurfacePlacement = SurfacePlacement.DrapedFlat;
            view.GraphicsOverlays.Add(overlay);

            // Create a new GraphicsOverlay for "Text"
            overlay = new GraphicsOverlay();
            overlay.Id = QSOverlayType.Text.ToString();
            overlay.RenderingMode = GraphicsRenderingMode.Dynamic;
            overlay.SceneProperties.SurfacePlacement = isMap ? SurfacePlacement.DrapedFlat : SurfacePlacement.Absolute;
            view.GraphicsOverlays.Add(overlay);

            // Create a new GraphicsOverlay for "DualMeasuring"
            overlay = new GraphicsOverlay();
            overlay.Id = QSOverlayType.DualMeasuring.ToString();
            overlay.RenderingMode = GraphicsRenderingMode.Dynamic;
            // Always Absolute, even on the map, so measurement graphics in a scene keep their
            // altitude.
            overlay.SceneProperties.SurfacePlacement = SurfacePlacement.Absolute;
            view.GraphicsOverlays.Add(overlay);

            // Create a new GraphicsOverlay for "FlightPath"
            overlay = new GraphicsOverlay();
            overlay.Id = QSOverlayType.FlightPath.ToString();
            overlay.RenderingMode = GraphicsRenderingMode.Dynamic;
            overlay.SceneProperties.SurfacePlacement = isMap ? SurfacePlacement.DrapedFlat : SurfacePlacement.Absolute;
            view.GraphicsOverlays.Add(overlay);

            // Create a new GraphicsOverlay for "Aircraft"
            overlay = new GraphicsOverlay();
            overlay.Id = QSOverlayType.Aircraft.ToString();
            overlay.RenderingMode = GraphicsRenderingMode.Dynamic;
            // Only this overlay has a renderer; graphics placed here without their own symbol are
            // drawn with the green path line.
            overlay.Renderer = SetAircraftRenderer();
            overlay.SceneProperties.SurfacePlacement = isMap ? SurfacePlacement.DrapedFlat : SurfacePlacement.Absolute;
            view.GraphicsOverlays.Add(overlay);

            // Create a new GraphicsOverlay for "AOI"
            overlay = new GraphicsOverlay();
            overlay.Id = QSOverlayType.AOI.ToString();
            overlay.RenderingMode = GraphicsRenderingMode.Dynamic;
            overlay.SceneProperties.SurfacePlacement = isMap ? SurfacePlacement.DrapedFlat : SurfacePlacement.Absolute;
            view.GraphicsOverlays.Add(overlay);

            // Create a new GraphicsOverlay for "PhotoLocation"
            overlay = new GraphicsOverlay();
            overlay.Id = QSOverlayType.PhotoLocation.ToString();
            overlay.RenderingMode = GraphicsRenderingMode.Dynamic;
            overlay.SceneProperties.SurfacePlacement = SurfacePlacement.DrapedFlat;
            view.GraphicsOverlays.Add(overlay);
        }

        /// <summary>
        /// Builds a renderer that reads the attribute named after the aircraft overlay type; a
        /// graphic whose value there is "AircraftPath" is labelled "UAV Path", and any other value
        /// falls back to the default symbol, which is the same green line, so every symbol-less
        /// graphic here looks alike.
        /// </summary>
        private UniqueValueRenderer SetAircraftRenderer()
        {
            UniqueValueRenderer r = new UniqueValueRenderer();
            r.FieldNames.Add(QSOverlayType.Aircraft.ToString());
            r.UniqueValues.Add(new UniqueValue("AircraftPath", "UAV Path", this.simUAVPath, "AircraftPath"));
            r.DefaultSymbol = this.simUAVPath;
            r.DefaultLabel = "unknown";
            return r;
        }

        /// <summary>
        /// Stores back-references on a graphic so that code handling a picked graphic can reach its
        /// owning feature, owner and model. The three fixed keys are set first with the indexer;
        /// the model's own attributes are then added with Add, which throws if a key is already
        /// present, so model attributes must not use "Feature", "Owner" or "Model".
        /// </summary>
        private void AddAttributesToGraphic(QSGraphic graphic, QSGraphicModel graphicModel, object refOwner)
        {
            graphic.Attributes["Feature"] = refOwner;
            graphic.Attributes["Owner"] = graphicModel.Owner;
            graphic.Attributes["Model"] = graphicModel;
            foreach (var item in graphicModel.Attributes)
            {
                graphic.Attributes.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Creates the map graphic, the scene graphic or both according to the model's surface,
        /// each with its own geometry built by CreateGeometry from the model's positions. A surface
        /// value outside the three handled cases leaves both graphics null, so the result places
        /// nothing. Symbols are not set here; each create method adds them afterwards.
        /// </summary>
        private QSMapSceneGraphic InstantiateGraphic(QSGraphicModel graphicModel, object refOwner)
        {
            QSMapSceneGraphic qsMapSceneGraphic = new QSMapSceneGraphic();
            switch (graphicModel.Surface)
            {
                case QSGraphicSurface.SurfaceMap:
                    qsMapSceneGraphic.MapGraphic = new QSGraphic()
                    {
                        Geometry = CreateGeometry(graphicModel),
                        IsVisible = graphicModel.IsVisible,
                        IsSelected = graphicModel.IsSelected
                    };
                    break;
                case QSGraphicSurface.SurfaceScene:
                    qsMapSceneGraphic.SceneGraphic = new QSGraphic()
                    {
                        Geometry = CreateGeometry(graphicModel),
                        IsVisible = graphicModel.IsVisible,
                        IsSelected = graphicModel.IsSelected
                    };
                    break;
                case QSGraphicSurface.SurfaceMapAndScene:
                    qsMapSceneGraphic.MapGraphic = new QSGraphic()
                    {
                        Geometry = CreateGeometry(graphicModel),
                        IsVisible = graphicModel.IsVisible,
                        IsSelected = graphicModel.IsSelected
                    };
                    qsMapSceneGraphic.SceneGraphic = new QSGraphic()
                    {
                        Geometry = CreateGeometry(graphicModel),
                        IsVisible = graphicModel.IsVisible,
                        IsSelected = graphicModel.IsSelected
                    };
                    break;
            }
            if (qsMapSceneGraphic.MapGraphic != null)
            {
                // A ZIndex of -1 means the model does not request an order, so the graphic keeps
                // the library's default; any other value, for example 5, is copied as is.
                if (graphicModel.ZIndex != -1)
                {
                    qsMapSceneGraphic.MapGraphic.ZIndex = graphicModel.ZIndex;
                }
                AddAttributesToGraphic(qsMapSceneGraphic.MapGraphic, graphicModel, refOwner);
            }
            if (qsMapSceneGraphic.SceneGraphic != null)
            {
                if (graphicModel.ZIndex != -1)
                {
                    qsMapSceneGraphic.SceneGraphic.ZIndex = graphicModel.ZIndex;
                }
                AddAttributesToGraphic(qsMapSceneGraphic.SceneGraphic, graphicModel, refOwner);
            }
            return qsMapSceneGraphic;
        }

        /// <summary>
        /// Builds graphics for a shape model and gives each its own symbol from CreateSymbol, so
        /// map and scene graphics can be restyled separately. CreateSymbol returns null when the
        /// model has no symbol style, which leaves the graphic to its overlay's renderer.
        /// </summary>
        public QSMapSceneGraphic? CreateGraphic(ShapeGraphicModel graphicModel, object refOwner)
        {
            // instanciate the graphic and the geometry
            QSMapSceneGraphic graphic = InstantiateGraphic(graphicModel, refOwner);
            if (graphic.MapGraphic != null)
            {
                graphic.MapGraphic.Symbol = CreateSymbol(graphicModel);
            }
            if (graphic.SceneGraphic != null)
            {
                graphic.SceneGraphic.Symbol = CreateSymbol(graphicModel);
            }
            if (!AddGraphicToOverlay(graphic, graphicModel.Type))
            {
                return null;
            }
            return graphic;
        }

        /// <summary>
        /// Builds a picture-marker graphic from an image that the model renders from a user
        /// control. When the model has no image yet it renders one first. The scene graphic gets a
        /// clone with both offsets doubled, so an OffsetX of 10 becomes 20 in the scene and 10 on
        /// the map. RenderUserControl is cleared once the symbol exists.
        /// </summary>
        public QSMapSceneGraphic? CreateGraphic(UserControlGraphicModel graphicModel, object refOwner)
        {
            // instanciate the graphic and the geometry
            QSMapSceneGraphic graphic = InstantiateGraphic(graphicModel, refOwner);

            // create the symbol and add it to the graphic
            if (graphicModel.FS == null)
            {
                graphicModel.RenderView();
            }
            // Blocks the calling thread until the symbol is created from the rendered image.
            PictureMarkerSymbol symbol = PictureMarkerSymbol.CreateAsync(graphicModel.FS).Result;
            symbol.OffsetX = graphicModel.OffsetX;
            symbol.OffsetY = graphicModel.OffsetY;
            symbol.Width = graphicModel.Width;
            symbol.Height = graphicModel.Height;
            symbol.Angle = graphicModel.Heading;

            if (graphic.MapGraphic != null)
            {
                graphic.MapGraphic.Symbol = symbol;
            }
            if (graphic.SceneGraphic != null)
            {
                PictureMarkerSymbol clone = symbol.Clone() as PictureMarkerSymbol;
                clone.OffsetX = graphicModel.OffsetX * 2;
                clone.OffsetY = graphicModel.OffsetY * 2;
                graphic.SceneGraphic.Symbol = clone;
            }
            graphicModel.RenderUserControl = false;

            // add the graphic to the correct graphic overlay
            if (!AddGraphicToOverlay(graphic, graphicModel.Type))
            {
                return null;
            }
            return graphic;
        }

        /// <summary>
        /// Builds a picture-marker graphic, reusing one cached symbol per image. When either cache
        /// lacks the image a new symbol is made and stored in the map cache, and in the scene cache
        /// unless the model is map-only. Offsets, angle and size come from the first model that
        /// used the image; later models with the same image reuse them until RemoveSymbol drops the
        /// entry. Each graphic receives a clone, and only the map clone takes the model's opacity.
        /// </summary>
        public async Task<QSMapSceneGraphic?> CreateImageGraphicAsync(ImageGraphicModel graphicModel, object refOwner)
        {
            // check if we have already created a symbol for this image
            var iconName = graphicModel.Image;
            PictureMarkerSymbol pms = null;
            // One symbol is built when either cache is missing the image, and the same instance
            // then fills whichever caches lack it.
            if (!SymbolListMap.ContainsKey(iconName) || !SymbolListScene.ContainsKey(iconName))
            {
                pms = await CreatePictureMarkerSymbol(iconName, graphicModel.Width, graphicModel.Height);
                pms.OffsetX = graphicModel.OffsetX;
                pms.OffsetY = graphicModel.OffsetY;
                pms.Angle = graphicModel.Heading;
            }
            if (!SymbolListMap.ContainsKey(iconName))
            {
                SymbolListMap.Add(iconName, pms);
            }
            if (!SymbolListScene.ContainsKey(iconName) && graphicModel.Surface != QSGraphicSurface.SurfaceMap)
            {
                SymbolListScene.Add(iconName, pms);
            }

            // instanciate the graphic and the geometry
            QSMapSceneGraphic graphic = InstantiateGraphic(graphicModel, refOwner);

            // create the symbol and add it to the graphic
            if (graphic.MapGraphic != null && SymbolListMap.TryGetValue(graphicModel.Image, out Symbol symbol))
            {
                graphic.MapGraphic.Symbol = symbol.Clone();
                ((PictureMarkerSymbol)(graphic.MapGraphic.Symbol)).Opacity = graphicModel.Opacity;
            }
            if (graphic.SceneGraphic != null && SymbolListScene.TryGetValue(graphicModel.Image, out symbol))
            {
                graphic.SceneGraphic.Symbol = symbol.Clone();
            }

            // add the graphic to the correct graphic overlay
            return AddGraphicToOverlay(graphic, graphicModel.Type) ? graphic : null;
        }

        /// <summary>
        /// Builds a 3D model graphic for the scene only; the map graphic, if the model asks for
        /// one, stays without a symbol. The model symbol is loaded once per model name, oriented by
        /// the first model's heading, pitch and roll and coloured lime, then cached unless the
        /// model is map-only, in which case it is built but not kept. Each scene graphic receives a
        /// clone of the cached symbol.
        /// </summary>
        public async Task<QSMapSceneGraphic?> Create3DGraphicAsync(Scene3DGraphicModel graphicModel, object refOwner)
        {
            // check if we have already created a symbol for this model
            string modelName = graphicModel.Name;
            ModelSceneSymbol symbol3D = null;
            if (!SymbolListScene.ContainsKey(modelName))
            {
                symbol3D = await CreateModelSymbol(modelName, graphicModel.Scale);
                symbol3D.Heading = graphicModel.Heading;
                symbol3D.Pitch = graphicModel.Pitch;
                symbol3D.Roll = graphicModel.Roll;
                symbol3D.Color = Color.Lime;
            }
            if (!SymbolListScene.ContainsKey(modelName) && graphicModel.Surface != QSGraphicSurface.SurfaceMap)
            {
                SymbolListScene.Add(modelName, symbol3D);
            }

            // instanciate the graphic and the geometry
            QSMapSceneGraphic gr = InstantiateGraphic(graphicModel, refOwner);
            if (gr.SceneGraphic != null && SymbolListScene.TryGetValue(graphicModel.Name, out Symbol symbol))
            {
                gr.SceneGraphic.Symbol = symbol.Clone();
            }
            // add the graphic to the correct graphic overlay
            return AddGraphicToOverlay(gr, graphicModel.Type) ? gr : null;
        }

        /// <summary>
        /// Drops the cached picture symbol for an image model so the next graphic using that image
        /// is built afresh with the new model's size, offsets and angle. Graphics already drawn
        /// keep their clones and are not changed. Other model kinds are ignored.
        /// </summary>
        public void RemoveSymbol(QSGraphicModel graphicModel)
        {
            if (graphicModel is ImageGraphicModel imgGraphicModel)
            {
                var iconName = imgGraphicModel.Image;
                if (SymbolListMap.ContainsKey(iconName))
                {
                    SymbolListMap.Remove(iconName);
                }
                if (SymbolListScene.ContainsKey(iconName))
                {
                    SymbolListScene.Remove(iconName);
                }
            }
        }

        /// <summary>
        /// Maps the abstraction's three alignments one to one onto the library's; any other value
        /// throws, since the switch has no default arm.
        /// </summary>
        private Esri.ArcGISRuntime.Symbology.HorizontalAlignment ConvertHorizontalAlignment(Maps.Abstractions.Graphics.HorizontalAlignment alignment)
        {
            return alignment switch
            {
                Abstractions.Graphics.HorizontalAlignment.Left => Esri.ArcGISRuntime.Symbology.HorizontalAlignment.Left,
                Abstractions.Graphics.HorizontalAlignment.Center => Esri.ArcGISRuntime.Symbology.HorizontalAlignment.Center,
                Abstractions.Graphics.HorizontalAlignment.Right => Esri.ArcGISRuntime.Symbology.HorizontalAlignment.Right
            };
        }

        /// <summary>
        /// Builds a text graphic whose single symbol and geometry are shared by the map and scene
        /// graphics, so they cannot be styled apart. Colours are copied channel by channel from the
        /// model's SkiaSharp colours. Unlike the other create methods it sets no z-index or
        /// selection state and copies none of the model's own attributes, only the three
        /// back-reference keys. A font weight other than Normal or Bold falls back to Bold.
        /// </summary>
        public QSMapSceneGraphic? CreateTextGraphic(object? refOwner, TextGraphicModel model)
        {
            // instanciate the geometry
            Esri.ArcGISRuntime.Geometry.Geometry geometry = CreateGeometry(model);

            // create and instantiate the optional MapGraphic/SceneGraphic objects
            QSMapSceneGraphic graphic = new QSMapSceneGraphic();

            // instanciate the symbol
            TextSymbol symbol = new TextSymbol()
            {
                BackgroundColor = Color.FromArgb(model.BackgroundColor.Alpha, model.BackgroundColor.Red, model.BackgroundColor.Green, model.BackgroundColor.Blue),
                OffsetX = model.OffsetX,
                OffsetY = model.OffsetY,
                HorizontalAlignment = ConvertHorizontalAlignment(model.HorizontalAligment),
                Text = model.Text,
                Color = Color.FromArgb(model.Color.Alpha, model.Color.Red, model.Color.Green, model.Color.Blue),
                Size = model.FontSize,
                OutlineColor = Color.FromArgb(model.OutlineColor.Alpha, model.OutlineColor.Red, model.OutlineColor.Green, model.OutlineColor.Blue),
                OutlineWidth = model.OutlineWidth,
                FontWeight = model.FontWeight switch
                {
                    Abstractions.Graphics.FontWeight.Normal => Esri.ArcGISRuntime.Symbology.FontWeight.Normal,
                    Abstractions.Graphics.FontWeight.Bold => Esri.ArcGISRuntime.Symbology.FontWeight.Bold,
                    _ => Esri.ArcGISRuntime.Symbology.FontWeight.Bold
                }
            };

            // instanciate the MapGraphic/SceneGraphic objects
            switch (model.Surface)
            {
                case QSGraphicSurface.SurfaceMap:
                    graphic.MapGraphic = new QSGraphic()
                    {
                        Geometry = geometry,
                        Symbol = symbol,
                        IsVisible = model.IsVisible
                    };
                    break;
                case QSGraphicSurface.SurfaceScene:
                    graphic.SceneGraphic = new QSGraphic()
                    {
                        Geometry = geometry,
                        Symbol = symbol,
                        IsVisible = model.IsVisible
                    };
                    break;
                case QSGraphicSurface.SurfaceMapAndScene:
                    graphic.MapGraphic = new QSGraphic()
                    {
                        Geometry = geometry,
                        Symbol = symbol,
                        IsVisible = model.IsVisible
                    };
                    graphic.SceneGraphic = new QSGraphic()
                    {
                        Geometry = geometry,
                        Symbol = symbol,
                        IsVisible = model.IsVisible
                    };
                    break;
            }

            // instanciate a dictionary keeping the attributes if available
            if (graphic.MapGraphic != null)
            {
                graphic.MapGraphic.Attributes["Feature"] = refOwner;
                graphic.MapGraphic.Attributes["Owner"] = model.Owner;
                graphic.MapGraphic.Attributes["Model"] = model;
            }
            if (graphic.SceneGraphic != null)
            {
                graphic.SceneGraphic.Attributes["Feature"] = refOwner;
                graphic.SceneGraphic.Attributes["Owner"] = model.Owner;
                graphic.SceneGraphic.Attributes["Model"] = model;
            }
            // The graphic is returned whether or not a matching overlay was found in each view.
            return AddGraphicToOverlay(graphic, model.Type) ? graphic : null;
        }

        /// <summary>
        /// Takes each graphic out of whatever overlay holds it; graphics never placed in an overlay
        /// are skipped.
        /// </summary>
        public void RemoveGraphic(QSMapSceneGraphic graphic)
        {
            RemoveGraphicFromOverlay(graphic);
        }

        /// <summary>
        /// Places each present graphic into the overlay of the given type in its own view, found by
        /// the enum name set in CreateGraphicsOverlays. If the view is null or lacks that overlay
        /// the graphic is not placed, and the method still returns true.
        /// </summary>
        private bool AddGraphicToOverlay(QSMapSceneGraphic graphic, QSOverlayType overlayType)
        {
            if (graphic.MapGraphic != null)
            {
                var overlay = FindGraphicsOverlay(MapView, overlayType);
                overlay?.Graphics.Add(graphic.MapGraphic);
            }
            if (graphic.SceneGraphic != null)
            {
                var overlay = FindGraphicsOverlay(SceneView, overlayType);
                overlay?.Graphics.Add(graphic.SceneGraphic);
            }
            return true;
        }

        /// <summary>
        /// Uses each graphic's own overlay reference rather than a lookup, so it works no matter
        /// which overlay type the graphic was added under.
        /// </summary>
        private static void RemoveGraphicFromOverlay(QSMapSceneGraphic graphic)
        {
            if (graphic.MapGraphic != null)
            {
                graphic.MapGraphic?.GraphicsOverlay?.Graphics.Remove(graphic.MapGraphic);
            }
            if (graphic.SceneGraphic != null)
            {
                graphic.SceneGraphic?.GraphicsOverlay?.Graphics.Remove(graphic.SceneGraphic);
            }
        }

        /// <summary>
        /// Chooses the geometry builder by the model's geometry type; any type not listed,
        /// including those added later to the enum, is built as a polygon.
        /// </summary>
        public Esri.ArcGISRuntime.Geometry.Geometry CreateGeometry(QSGraphicModel model)
        {
            Esri.ArcGISRuntime.Geometry.Geometry geometry;
            switch (model.GeometryType)
            {
                case QSGeometryType.TypePoint:
                    geometry = CreatePoint(model.Geometry);
                    break;
                case QSGeometryType.TypeLine:
                    geometry = CreateLine(model.Geometry);
                    break;
                case QSGeometryType.TypePolygon:
                    geometry = CreatePolygon(model.Geometry);
                    break;
                case QSGeometryType.TypeMultiLine:
                    geometry = CreateMultiLine(model.Geometry);
                    break;
                case QSGeometryType.TypeBox:
                    geometry = CreateBox(model.Geometry);
                    break;
                default:
                    geometry = CreatePolygon(model.Geometry);
                    break;
            }
            return geometry;
        }

        /// <summary>
        /// Returns null for no positions, a single Mercator point for one position, and a Mercator
        /// multipoint for two or more; for example three positions give a multipoint of three
        /// points.
        /// </summary>
        private Esri.ArcGISRuntime.Geometry.Geometry CreatePoint(List<GeoPosition> geoPointList)
        {
            if (geoPointList.Count == 0)
            {
                return null;
            }
            if (geoPointList.Count == 1)
            {
                return CreateMapPointFromGeoPoint(geoPointList.First());
            }
            Esri.ArcGISRuntime.Geometry.MultipointBuilder mpb = new Esri.ArcGISRuntime.Geometry.MultipointBuilder(QSSpatialReferences.Mercator);
            foreach (GeoPosition entry in geoPointList)
            {
                mpb.Points.Add(CreateMapPointFromGeoPoint(entry));
            }
            return mpb.ToGeometry();
        }

        /// <summary>
        /// Builds a polyline through all projected positions in order, skipping any that fail to
        /// project; the polyline takes its spatial reference from the points.
        /// </summary>
        private Esri.ArcGISRuntime.Geometry.Geometry CreateLine(List<GeoPosition> geoPointList)
        {
            List<Esri.ArcGISRuntime.Geometry.MapPoint> mapPoints = new List<Esri.ArcGISRuntime.Geometry.MapPoint>();
            geoPointList.ForEach(entry => { var mp = CreateMapPointFromGeoPoint(entry); if (mp != null) mapPoints.Add(mp); });
            return new Esri.ArcGISRuntime.Geometry.Polyline(mapPoints);
        }

        /// <summary>
        /// Same as CreateLine but as a polygon ring; the ring is passed as given and no closing
        /// point is added.
        /// </summary>
        private Esri.ArcGISRuntime.Geometry.Geometry CreatePolygon(List<GeoPosition> geoPointList)
        {
            List<Esri.ArcGISRuntime.Geometry.MapPoint> mapPoints = new List<Esri.ArcGISRuntime.Geometry.MapPoint>();
            geoPointList.ForEach(entry => { var mp = CreateMapPointFromGeoPoint(entry); if (mp != null) mapPoints.Add(mp); });
            return new Esri.ArcGISRuntime.Geometry.Polygon(mapPoints);
        }

        /// <summary>
        /// Treats positions as independent segment pairs, one part per pair; for example four
        /// positions give two segments, 0 to 1 and 2 to 3. An odd count gives an empty polyline
        /// rather than dropping the last position.
        /// </summary>
        private Esri.ArcGISRuntime.Geometry.Geometry CreateMultiLine(List<GeoPosition> geoPointList)
        {
            Esri.ArcGISRuntime.Geometry.PolylineBuilder plb = new Esri.ArcGISRuntime.Geometry.PolylineBuilder(QSSpatialReferences.Mercator);
            if (geoPointList.Count % 2 == 0)
            {
                List<Esri.ArcGISRuntime.Geometry.Part> parts = new List<Esri.ArcGISRuntime.Geometry.Part>();
                for (int i = 0; i < geoPointList.Count; i += 2)
                {
                    Esri.ArcGISRuntime.Geometry.Part part = new Esri.ArcGISRuntime.Geometry.Part(plb.SpatialReference);
                    part.AddPoint(CreateMapPointFromGeoPoint(geoPointList[i]));
                    part.AddPoint(CreateMapPointFromGeoPoint(geoPointList[i + 1]));
                    parts.Add(part);
                }
                plb.AddParts(parts);
            }
            return plb.ToGeometry();
        }

        /// <summary>
        /// Builds a wire box from two rings of corner positions: the first half of the list is one
        /// ring, the second half the other, each closed by repeating its first point, then one
        /// two-point part joins each corner to its partner in the other ring. With eight positions
        /// the rings are 0 to 3 and 4 to 7 and the joining parts are 0 to 4, 1 to 5, 2 to 6 and 3
        /// to 7. Fewer than four positions, or any failure while building, returns null.
        /// </summary>
        private Esri.ArcGISRuntime.Geometry.Geometry CreateBox(List<GeoPosition> geoPointList)
        {
            Esri.ArcGISRuntime.Geometry.PolylineBuilder plb = new Esri.ArcGISRuntime.Geometry.PolylineBuilder(QSSpatialReferences.Mercator);
            int numPoint = geoPointList.Count;
            if (numPoint >= 4)
            {
                try
                {
                    List<Esri.ArcGISRuntime.Geometry.MapPoint> mapPoints = new List<Esri.ArcGISRuntime.Geometry.MapPoint>();
                    // Integer division splits the list; with five positions the first ring is 0 to
                    // 1, the second 2 to 4, and the joins are 0 to 2 and 1 to 3, so the last
                    // position is never joined.
                    for (int i = 0; i < numPoint / 2; i++)
                    {
                        var mp = CreateMapPointFromGeoPoint(geoPointList[i]);
                        if (mp != null) mapPoints.Add(mp);
                    }
                    if (mapPoints.Count > 0)
                    {
                        mapPoints.Add(mapPoints.First());
                    }
                    plb.AddPoints(mapPoints);
                    mapPoints = new List<Esri.ArcGISRuntime.Geometry.MapPoint>();
                    for (int i = numPoint / 2; i < numPoint; i++)
                    {
                        var mp = CreateMapPointFromGeoPoint(geoPointList[i]);
                        if (mp != null) mapPoints.Add(mp);
                    }
                    if (mapPoints.Count > 0)
                    {
                        mapPoints.Add(mapPoints.First());
                    }
                    plb.AddPoints(mapPoints);
                    List<Esri.ArcGISRuntime.Geometry.Part> parts = new List<Esri.ArcGISRuntime.Geometry.Part>();
                    for (int i = 0; i < numPoint / 2; i++)
                    {
                        Esri.ArcGISRuntime.Geometry.MapPoint mpa = CreateMapPointFromGeoPoint(geoPointList[i]);
                        Esri.ArcGISRuntime.Geometry.MapPoint mpb = CreateMapPointFromGeoPoint(geoPointList[i + numPoint / 2]);
                        Esri.ArcGISRuntime.Geometry.Part part = new Esri.ArcGISRuntime.Geometry.Part(QSSpatialReferences.Mercator);
                        part.AddPoint(mpa);
                        part.AddPoint(mpb);
                        parts.Add(part);
                    }
                    plb.AddParts(parts);
                    return plb.ToGeometry();
                }
                catch (Exception ex)
                {
                    log.Error("Error creating box - " + ex.Message);
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the symbol matching the style's geometry type: a marker for points, a line for
        /// lines, and a fill for polygons and multi-lines. With isOutline true it always returns a
        /// line symbol in the outline colour and width; the marker and fill branches call it that
        /// way to build their outline when one is defined. Both colours are faded by the model's
        /// prominence. A null style or an unhandled geometry type returns null.
        /// </summary>
        public Symbol CreateSymbol(ShapeGraphicModel model, bool isOutline = false)
        {
            if (model.SymbolStyle == null)
            {
                return null;
            }
            QSSymbolStyle symbolStyle = model.SymbolStyle;
            // Computed once and applied to fill, line and outline colours alike so the whole
            // symbol fades together.
            int prominence = GetProminence(model);
            if (symbolStyle.GeometryType == QSGeometryType.TypePoint && !isOutline)
            {
                SimpleMarkerSymbol sms = new SimpleMarkerSymbol();
                sms.Color = GetColor(symbolStyle.Color, prominence);
                sms.Style = GetSimpleMarkerSymbol(symbolStyle.Style);
                sms.Size = symbolStyle.Width;
                sms.Outline = symbolStyle.IsOutlineDefined ? (SimpleLineSymbol)CreateSymbol(model, true) : null;
                sms.Angle = symbolStyle.Angle;
                return sms;
            }
            if (symbolStyle.GeometryType == QSGeometryType.TypeLine || isOutline)
            {
                SimpleLineSymbol sls = new SimpleLineSymbol();
                sls.Color = isOutline ? GetColor(symbolStyle.OutlineColor, prominence) : GetColor(symbolStyle.Color, prominence);
                sls.Style = GetSimpleLineSymbol(symbolStyle.Style);
                sls.Width = isOutline ? symbolStyle.OutlineWith : symbolStyle.Width;
                return sls;
            }
            if (symbolStyle.GeometryType == QSGeometryType.TypePolygon)
            {
                SimpleFillSymbol sfs = new SimpleFillSymbol();
                sfs.Color = GetColor(symbolStyle.Color, prominence);
                sfs.Style = GetSimpleFillSymbol(symbolStyle.Style);
                sfs.Outline = symbolStyle.IsOutlineDefined ? (SimpleLineSymbol)CreateSymbol(model, true) : null;
                return sfs;
            }
            if (symbolStyle.GeometryType == QSGeometryType.TypeMultiLine)
            {
                SimpleFillSymbol sfs = new SimpleFillSymbol();
                sfs.Color = GetColor(symbolStyle.Color, prominence);
                sfs.Style = GetSimpleFillSymbol(symbolStyle.Style);
                sfs.Outline = symbolStyle.IsOutlineDefined ? (SimpleLineSymbol)CreateSymbol(model, true) : null;
                return sfs;
            }
            return null;
        }

        private SimpleMarkerSymbolStyle GetSimpleMarkerSymbol(SymbolStyle symbolStyle)
        {
            SimpleMarkerSymbolStyle sms;
            switch (symbolStyle)
            {
                case SymbolStyle.Circle:
                    sms = SimpleMarkerSymbolStyle.Circle;
                    break;
                case SymbolStyle.Cross:
                    sms = SimpleMarkerSymbolStyle.Cross;
                    break;
                case SymbolStyle.Diamond:
                    sms = SimpleMarkerSymbolStyle.Diamond;
                    break;
                case SymbolStyle.Pentagon:
                    sms = SimpleMarkerSymbolStyle.Triangle;
                    break;
                case SymbolStyle.Square:
                    sms = SimpleMarkerSymbolStyle.Square;
                    break;
                default:
                    sms = SimpleMarkerSymbolStyle.Circle;
                    break;
            }
            return sms;
        }

        /// <summary>
        /// A prominence below 1.0 is scaled into an alpha value, for example 0.5 gives 255 × 0.5 =
        /// 127.5, rounded to 128. At 1.0 or above the value is ignored and the active flag decides:
        /// 255 when active, 50 when not.
        /// </summary>
        private int GetProminence(ShapeGraphicModel model)
        {
            int prominence;
            if (model.Prominence < 1.0)
            {
                prominence = (int)Math.Round(255f * model.Prominence);
            }
            else
            {
                prominence = model.IsActive ? 255 : 50;
            }
            return prominence;
        }

        /// <summary>
        /// Transparent colours are passed through unchanged so fading never makes them visible.
        /// Otherwise a prominence below 255 replaces the colour's own alpha, so an opaque red with
        /// prominence 128 becomes half-transparent red; at 255 the colour keeps its own alpha, for
        /// example 200.
        /// </summary>
        private Color GetColor(SkiaSharp.SKColor defColor, int prominence)
        {
            if (defColor == SkiaSharp.SKColors.Transparent)
            {
                return Color.FromArgb(defColor.Alpha, defColor.Red, defColor.Green, defColor.Blue);
            }
            else
            {
                return Color.FromArgb(prominence < 255 ? (byte)prominence : defColor.Alpha, defColor.Red, defColor.Green, defColor.Blue);
            }
        }

        private SimpleLineSymbolStyle GetSimpleLineSymbol(SymbolStyle symbolStyle)
        {
            SimpleLineSymbolStyle ret;
            switch (symbolStyle)
            {
                case SymbolStyle.Solid:
                    ret = SimpleLineSymbolStyle.Solid;
                    break;
                case SymbolStyle.Dash:
                    ret = SimpleLineSymbolStyle.Dash;
                    break;
                case SymbolStyle.DashDot:
                    ret = SimpleLineSymbolStyle.DashDot;
                    break;
                case SymbolStyle.DashDotDot:
                    ret = SimpleLineSymbolStyle.DashDotDot;
                    break;
                case SymbolStyle.Dot:
                    ret = SimpleLineSymbolStyle.Dot;
                    break;
                default:
                    ret = SimpleLineSymbolStyle.Solid;
                    break;
            }
            return ret;
        }

        private SimpleFillSymbolStyle GetSimpleFillSymbol(SymbolStyle symbolStyle)
        {
            return SimpleFillSymbolStyle.Solid;
        }

        /// <summary>
        /// Longitude goes to x and latitude to y, the axis order the library uses for WGS84 points;
        /// the altitude above mean sea level becomes z.
        /// </summary>
        private Esri.ArcGISRuntime.Geometry.MapPoint MPWGS84FromGeoPoint(GeoPosition geoPoint)
        {
            return new Esri.ArcGISRuntime.Geometry.MapPoint(geoPoint.Longitude, geoPoint.Latitude, geoPoint.AltitudeMSL, QSSpatialReferences.Wgs84);
        }

        private Esri.ArcGISRuntime.Geometry.MapPoint MPMercatorFromWGS84(Esri.ArcGISRuntime.Geometry.MapPoint mpWGS84)
        {
            return (Esri.ArcGISRuntime.Geometry.MapPoint)Esri.ArcGISRuntime.Geometry.GeometryEngine.Project(mpWGS84, QSSpatialReferences.Mercator);
        }

        /// <summary>
        /// All geometry built here goes through this method, so every shape ends up in the Mercator
        /// reference used by the builders above.
        /// </summary>
        private Esri.ArcGISRuntime.Geometry.MapPoint CreateMapPointFromGeoPoint(GeoPosition geoPoint)
        {
            Esri.ArcGISRuntime.Geometry.MapPoint mp = MPWGS84FromGeoPoint(geoPoint);
            mp = MPMercatorFromWGS84(mp);
            return mp;
        }

        /// <summary>
        /// Encodes the image into a stream and builds the marker from it, with the given size in
        /// device-independent units. The stream is disposed only after the symbol has been created,
        /// since the using declaration ends with the method.
        /// </summary>
        private async Task<PictureMarkerSymbol> CreatePictureMarkerSymbol(SkiaSharp.SKImage image, double width, double height)
        {
            using var stream = image.Encode().AsStream(true);
            var pms = await PictureMarkerSymbol.CreateAsync(stream);
            pms.Width = width;
            pms.Height = height;
            return pms;
        }

        /// <summary>
        /// Loads a .dae model named after the model from the aircraft folder, falling back to a
        /// fixed default file when the named one does not exist; the fallback's own existence is
        /// not checked. The symbol is anchored at its centre so the graphic's point sits in the
        /// middle of the model rather than under it.
        /// </summary>
        public async Task<ModelSceneSymbol> CreateModelSymbol(string modelFilename, double scale)
        {
            string fullModelFilename = _modelBaseDirPath + modelFilename + ".dae";
            if (!File.Exists(fullModelFilename))
            {
                fullModelFilename = _modelBaseDirPath + "Trinity.dae";
            }
            var modelSymbol = await ModelSceneSymbol.CreateAsync(new Uri(fullModelFilename), scale);
            modelSymbol.AnchorPosition = SceneSymbolAnchorPosition.Center;
            return modelSymbol;
        }

        /// <summary>
        /// Returns the first overlay whose Id equals the overlay type's enum name, or null when the
        /// view is null or has no such overlay; because ids are compared as strings, they must
        /// match the names set in CreateGraphicsOverlays.
        /// </summary>
        private static GraphicsOverlay FindGraphicsOverlay(GeoView view, QSOverlayType layerID)
        {
            var overlays = view?.GraphicsOverlays;
            if (overlays == null)
            {
                return null;
            }
            return overlays.FirstOrDefault(overlay => overlay.Id != null && overlay.Id.Equals(layerID.ToString()));
        }
    }
}
