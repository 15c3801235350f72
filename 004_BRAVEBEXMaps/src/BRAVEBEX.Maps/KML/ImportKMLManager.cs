/*
 * Imports KML geometries onto the map and scene. When the KML editor feature is enabled, it
 * switches the UI to the map actions tool instead. The import path asks the dialog service for a
 * file, parses it with a fresh KmlFileHandler, turns each point, polyline and polygon into a
 * ShapeGraphicModel and hands it to the graphics service. Models that were created are remembered,
 * so a later import can offer to delete them first. That memory lives in this instance, so only
 * imports made through the same manager are offered for clearing.
 */
using GenericViews.Dialogs;
using GenericViews.GenericMessageBox;
using GenericViews.Tools;
using log4net;
using Microsoft.Win32;
using Prism.Events;
using BRAVEBEX.Definitions.Dialog;
using BRAVEBEX.Definitions.Events;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Definitions.Localization;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.Abstractions.Graphics;
using BRAVEBEX.Maps.VectorFeatureNS;
using BRAVEBEX.Missions.Elements;
using BRAVEBEX.Missions.Elements.KML;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRAVEBEX.Maps.KML
{
    public class ImportKMLManager
    {
        private IGraphicsService _graphicsService = null;
        private readonly KMLEditorFeatureStatus _kmlEditorFeatureStatus = null;
        private readonly IEventAggregator _eventAggregator = null;
        private IOperationLayerNavigator _operationLayerNavigator = null;
        private readonly IToggleTool _mapActionsTool;
        private readonly IMessageBoxService _messageBoxService;
        private readonly IDialogService _dialogService;
        private static readonly ILog log = LogManager.GetLogger(typeof(ImportKMLManager));

        /// <summary>
        /// Holds the models whose graphics the graphics service reported as created.
        /// ClearAllKMLGeometries deletes exactly these and then empties the list.
        /// </summary>
        private List<ShapeGraphicModel> _kmlGraphics = new List<ShapeGraphicModel>();

        public ImportKMLManager(IGraphicsService graphicsService,
            KMLEditorFeatureStatus kmlEditorFeatureStatus,
            IEventAggregator eventAggregator,
            IOperationLayerNavigator operationLayerNavigator,
            IToolsAccessor toolsAccessor,
            IMessageBoxService messageBoxService,
            IDialogService dialogService)
        {
            _mapActionsTool = toolsAccessor?.MapActionsTool;
            _graphicsService = graphicsService;
            _kmlEditorFeatureStatus = kmlEditorFeatureStatus;
            _eventAggregator = eventAggregator;
            _operationLayerNavigator = operationLayerNavigator;
            _messageBoxService = messageBoxService;
            _dialogService = dialogService;
        }

        public void ImportKmlFile()
        {
            // With the editor feature on, no file is read. Instead the operation layer is toggled,
            // the map actions tool is switched on and the value 3 is published on the tab event.
            if (_kmlEditorFeatureStatus.IsEnabled)
            {
                _operationLayerNavigator.ToggleOperationLayer();
                _mapActionsTool.Toggle(true);
                _eventAggregator.GetEvent<SetTabFromMapActionTabsEvent>().Publish(3);
            }
            else
            {
                // The dialog returns a cancel flag along with the path, and the filter limits the
                // picker to .kml files.
                var (cancelled, kmlFilePath) = _dialogService.GetFilePathFromUser(
                    "Open KML file:",
                    "KML File|*.kml",
                    string.Empty,
                    false);

                if (cancelled) return;

                KmlFileHandler kmlFileHandler = new KmlFileHandler();
                // Parsing errors are logged inside the handler, which then returns an empty or
                // partial list. An empty result draws nothing and asks nothing.
                var geometries = kmlFileHandler.GetGeometriesFromKmlFile(kmlFilePath);

                if (geometries.Any())
                {
                    try
                    {
                        // The user is asked only when graphics from earlier imports are still
                        // tracked. Yes deletes them before drawing, and No draws the new
                        // geometries alongside them. Drawing happens inside the button callback,
                        // so it runs once an answer is given.
                        if(_kmlGraphics.Count > 0)
                        {
                            _messageBoxService.Notify(
                                QSMessageBoxType.YesNo,
                                Language.ImportKMLManager_ClearKMLGeometriesInfo,
                                Language.Generic_Yes,
                                string.Empty,
                                Language.Generic_No,
                                onButtonClicked: result =>
                                {
                                    if (result == QSMessageBoxResult.Yes)
                                    {
                                        ClearAllKMLGeometries();
                                        DrawKMLGeometries(geometries);
                                    }
                                    else
                                    {
                                        DrawKMLGeometries(geometries);
                                    }
                                }
                            );
                        }
                        else
                        {
                            DrawKMLGeometries(geometries);
                        }
                    }
                    catch (Exception ex)
                    {
                        // If the prompt or the drawing throws, drawing is attempted again without
                        // the prompt and the error message is logged.
                        DrawKMLGeometries(geometries);
                        log.Error("Error importing KML - " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Converts each parsed geometry by matching its type name against QSGeoType member names,
        /// and skips any other type. Every model targets both map and scene in the SmartScratchPad
        /// overlay and takes its colour and width from the parsed outline style. Each model goes
        /// through CreateKMLGraphic, so only the ones that were created are tracked.
        /// </summary>
        private void DrawKMLGeometries(List<QSGeometry> geometries)
        {
            foreach (var item in geometries)
            {
                ShapeGraphicModel graphicModel = null;
                switch (item.Type.ToString())
                {
                    case nameof(QSGeoType.Point):
                        // A point keeps only its first coordinate and is drawn as a circle.
                        // ElementAt(0) throws if the item has no coordinates.
                        graphicModel = new ShapeGraphicModel
                        {
                            GeometryType = QSGeometryType.TypePoint,
                            Surface = QSGraphicSurface.SurfaceMapAndScene,
                            Type = QSOverlayType.SmartScratchPad,
                            Geometry = new List<GeoPosition>() { item.Coordinates.ElementAt(0) },
                            SymbolStyle = new QSSymbolStyle
                            {
                                GeometryType = QSGeometryType.TypePoint,
                                Color = item.OutlineStyle.Color,
                                Width = item.OutlineStyle.Width,
                                Style = SymbolStyle.Circle,
                            }
                        };
                        CreateKMLGraphic(graphicModel);
                        break;
                    case nameof(QSGeoType.Polyline):
                        // A polyline passes its whole coordinate list, in file order, and is drawn
                        // as a solid line.
                        graphicModel = new ShapeGraphicModel
                        {
                            GeometryType = QSGeometryType.TypeLine,
                            Surface = QSGraphicSurface.SurfaceMapAndScene,
                            Type = QSOverlayType.SmartScratchPad,
                            Geometry = item.Coordinates,
                            SymbolStyle = new QSSymbolStyle
                            {
                                GeometryType = QSGeometryType.TypeLine,
                                Color = item.OutlineStyle.Color,
                                Width = item.OutlineStyle.Width,
                                Style = SymbolStyle.Solid
                            }
                        };
                        CreateKMLGraphic(graphicModel);
                        break;
                    case nameof(QSGeoType.Polygon):
                        // A polygon uses the parsed outer ring as it is and marks its outline as
                        // defined. The fill style parsed from the file is not passed on here.
                        graphicModel = new ShapeGraphicModel
                        {
                            GeometryType = QSGeometryType.TypePolygon,
                            Surface = QSGraphicSurface.SurfaceMapAndScene,
                            Type = QSOverlayType.SmartScratchPad,
                            Geometry = item.Coordinates,
                            SymbolStyle = new QSSymbolStyle
                            {
                                GeometryType = QSGeometryType.TypeLine,
                                Color = item.OutlineStyle.Color,
                                Width = item.OutlineStyle.Width,
                                Style = SymbolStyle.Solid,
                                IsOutlineDefined = true,
                            }
                        };
                        CreateKMLGraphic(graphicModel);
                        break;
                }
            }
        }

        /// <summary>
        /// Only models the graphics service confirms as created are tracked, so
        /// ClearAllKMLGeometries asks to delete only graphics that were added. This method is
        /// public, so models drawn by other callers are tracked the same way.
        /// </summary>
        public void CreateKMLGraphic(ShapeGraphicModel model)
        {
            var graphicCreated = _graphicsService.CreateGraphic(model);
            if(graphicCreated)
            {
                _kmlGraphics.Add(model);
            }
        }

        /// <summary>
        /// Deletes every tracked graphic and then empties the list, so calling it again does
        /// nothing. The list is not changed during the loop, which keeps the foreach valid.
        /// </summary>
        private void ClearAllKMLGeometries()
        {
            foreach(var graphicItem in _kmlGraphics)
            {
                _graphicsService.DeleteGraphic(graphicItem);
            }
            _kmlGraphics.Clear();
        }
    }
}
