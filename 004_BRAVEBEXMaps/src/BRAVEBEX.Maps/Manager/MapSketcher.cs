/*
 * Wraps the map view's SketchEditor so a user can draw or reshape a point, line or polygon. The
 * geometry type fixes a creation mode once, at construction. StartSketcher seeds the editor with
 * existing positions, projected to Mercator, and awaits the editing session. While the session
 * runs, each geometry change is relayed as a position list through BaseGeometryChanged.
 * TriggerSketcherCMD ends the session. The getters copy the editor's current geometry into
 * _lastGeometry, which LastGeometryExists and SetViewPointToSketcher then use.
 */
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using log4net;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Definitions.Maps;
using BRAVEBEX.Maps.Abstractions.Graphics;
using BRAVEBEX.Maps.Definitions;
using BRAVEBEX.Maps.Extensions;
using System;
using System.Collections.Generic;

namespace BRAVEBEX.Maps.Manager;

class MapSketcher : IMapSketcher
{
    private static readonly ILog log = LogManager.GetLogger(typeof(MapSketcher));
    private readonly SketchCreationMode _sketchCreationMode;
    private readonly SketchEditConfiguration _sketchEditConfiguration;
    private readonly MapView _mapView;
    private Geometry _lastGeometry;
    public event Action<List<GeoPosition>> BaseGeometryChanged;

    public MapSketcher(MapView mapView, QSGeometryType geometryType)
    {
        _mapView = mapView;
        _sketchCreationMode = ParseSketcherCreationMode(geometryType);
        _sketchEditConfiguration = GetSketchEditConfiguration();
    }

    /// <summary>
    /// Konwertuje typ geometrii BRAVEBEX na odpowiedni enum SketchCreationMode.
    /// </summary>
    /// <param name="geometryType"></param>
    /// <returns></returns>
    private SketchCreationMode ParseSketcherCreationMode(QSGeometryType geometryType)
    {
        // Any type other than point or polygon falls back to Polyline, as TypeLine does.
        return geometryType switch
        {
            QSGeometryType.TypePoint => SketchCreationMode.Point,
            QSGeometryType.TypePolygon => SketchCreationMode.Polygon,
            QSGeometryType.TypeLine => SketchCreationMode.Polyline,
            _ => SketchCreationMode.Polyline
        };
    }

    /// <summary>
    /// Definiuje konfigurację edycji sketcha.
    /// </summary>
    /// <returns></returns>
    private SketchEditConfiguration GetSketchEditConfiguration()
    {
        // Vertices can be edited and the whole shape dragged without selecting it first, while
        // rotating and resizing are turned off.
        return new SketchEditConfiguration()
        {
            AllowMove = true,
            AllowRotate = false,
            AllowVertexEditing = true,
            ResizeMode = SketchResizeMode.None,
            RequireSelectionBeforeDrag = false,
            VertexEditMode = SketchVertexEditMode.InteractionEdit,
        };
    }

    /// <summary>
    /// Because this is async void, the caller regains control at the first await and cannot observe
    /// when the session ends or whether it fails.
    /// </summary>
    public async void StartSketcher(IReadOnlyCollection<GeoPosition> geoPoints)
    {
        // The handler is attached only for the duration of this session and is removed once
        // StartAsync finishes.
        _mapView.SketchEditor.GeometryChanged += OnSketcherGeometryChanged;

        PointCollection points = new PointCollection(QSSpatialReferences.Wgs84);

        foreach (var point in geoPoints)
        {
            // MapPoint takes x then y, so longitude is passed first.
            points.Add(new MapPoint(point.Longitude, point.Latitude));
        }

        // Point mode builds no seed, so the session starts from whatever _lastGeometry already
        // holds, which is null on the first call.
        if (_sketchCreationMode == SketchCreationMode.Polygon)
        {
            _lastGeometry = GeometryEngine.Project(new Esri.ArcGISRuntime.Geometry.Polygon(points), QSSpatialReferences.Mercator);
        }
        else if (_sketchCreationMode == SketchCreationMode.Polyline)
        {
            _lastGeometry = GeometryEngine.Project(new Polyline(points), QSSpatialReferences.Mercator);
        }

        try
        {
            // The geometry the session returns replaces the seed, and any exception is ignored so
            // that the unsubscribe below still runs.
            _lastGeometry = await _mapView.SketchEditor.StartAsync(_lastGeometry, _sketchCreationMode, _sketchEditConfiguration);
        }
        catch (Exception)
        {}
            
        _mapView.SketchEditor.GeometryChanged -= OnSketcherGeometryChanged;
    }

    /// <summary>
    /// Zamyka sketch.
    /// </summary>
    public void TriggerSketcherCMD()
    {
        // Completing is tried first and cancelling second, and either one ends the await in
        // StartSketcher; if neither command can execute, nothing happens.
        if(_mapView.SketchEditor.CompleteCommand.CanExecute(null))
        {
            _mapView.SketchEditor.CompleteCommand.Execute(null);
        }
        else if(_mapView.SketchEditor.CancelCommand.CanExecute(null))
        {
            _mapView.SketchEditor.CancelCommand.Execute(null);
        }
    }
        
    /// <summary>
    /// Zwraca wierzchołki geometrii narysowanej w trybie edycji rysowania w postaci skrajnych geopunktów
    /// </summary>
    private void OnSketcherGeometryChanged(object sender, GeometryChangedEventArgs e)
    {
        // In point mode no conversion runs, so listeners receive an empty list.
        var editor = sender as SketchEditor;
        var geoPoints = new List<GeoPosition>();

        if (_sketchCreationMode == SketchCreationMode.Polyline)
        {
            geoPoints = (editor.Geometry as Polyline).ToGeoPoints();
        }
        else if (_sketchCreationMode == SketchCreationMode.Polygon)
        {
            geoPoints = (editor.Geometry as Esri.ArcGISRuntime.Geometry.Polygon).ToGeoPoints();
        }

        BaseGeometryChanged?.Invoke(geoPoints);
    }

    /// <summary>
    /// Zwraca punkty geometrii będące otoczką wypukłą
    /// </summary>
    public List<GeoPosition> GetConvexHull()
    {
        try
        {
            // This overwrites _lastGeometry with the live editor geometry, even when no session is
            // running.
            _lastGeometry = _mapView.SketchEditor.Geometry;

            // If the hull is not a polygon, the as cast yields null before ToGeoPoints runs.
            return (GeometryEngine.ConvexHull(_lastGeometry) as Esri.ArcGISRuntime.Geometry.Polygon).ToGeoPoints();
        }
        catch (Exception exc)
        {
            // Any exception is logged by its message only, and the caller gets an empty list.
            log.Error(exc.Message);
            return new List<GeoPosition>();
        }
    }

    public List<GeoPosition> GetGeoPoints()
    {
        try
        {
            _lastGeometry = _mapView.SketchEditor.Geometry;

            // A point geometry is not Multipart, so in point mode the cast yields null.
            return (_lastGeometry as Multipart).ToGeoPoints();
        }
        catch (Exception exc)
        {
            log.Error(exc.Message);
            return new List<GeoPosition>();
        }
    }

    /// <summary>
    /// Czyści rysunek ze sketchera.
    /// </summary>
    public void ClearSketcherGeometry()
    {
        // Only the editor's drawing is cleared; _lastGeometry is kept, so LastGeometryExists can
        // still return true.
        _mapView.SketchEditor.ClearGeometry();
    }

    public bool LastGeometryExists()
    {
        if (_lastGeometry != null)
            return true;
        else
            return false;
    }

    public void SetViewPointToSketcher()
    {
        if (LastGeometryExists())
        {
            // 400 is the padding around the geometry, and the returned task is not awaited.
            _mapView.SetViewpointGeometryAsync(_lastGeometry, 400);
        }
    }
}
