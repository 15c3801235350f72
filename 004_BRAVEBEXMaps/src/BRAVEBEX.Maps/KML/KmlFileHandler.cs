/*
 * Reads and writes KML through SharpKml around one KMLDefinition held per instance. For reading,
 * GetGeometriesFromKmlFile loads a file, collects every placemark in its feature tree, sorts them
 * by name and converts points, line strings and polygons into QSGeometry objects. For writing,
 * CreateKMLFile sets the target path and saves the document with its predefined styles. Each later
 * AddPoint, AddPolyline or AddPolygon adds a placemark and saves the whole document again, so
 * CreateKMLFile must come first. Failures are logged and swallowed, showing up as false, an empty
 * or partial list, or no change.
 */
using log4net;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Maps.VectorFeatureNS.Definitions;
using BRAVEBEX.Missions.Elements;
using BRAVEBEX.Missions.Elements.KML;
using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Dom.GX;
using SharpKml.Engine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Point = SharpKml.Dom.Point;

namespace BRAVEBEX.Maps.KML
{
    public partial class KmlFileHandler : IKmlFileHandler
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(KmlFileHandler));
        /// <summary>
        /// Holds the document, the root element, the current KmlFile and the output path. Reading
        /// replaces kmlFile, and writing rebuilds it from kmlRoot before every save.
        /// </summary>
        private KMLDefinition _file;

        public KmlFileHandler()
        {
            _file = new KMLDefinition();

            // The styles are registered on the document up front, so placemarks added later can
            // point at them by style URL.
            AddStylesToDocument();
        }

        private void AddStylesToDocument()
        {
            Styles styles = new Styles();
            styles.StyleList.ForEach(style => _file.document.AddStyle(style));
        }

        /// <summary>
        /// Attaches the document to the root, wraps the root in a new KmlFile and writes it with
        /// FileMode.Create, which replaces any existing file. It returns false after logging any
        /// failure, in which case the path is already set.
        /// </summary>
        public bool CreateKMLFile(string path)
        {
            try
            {
                _file.Path = path;
                _file.kmlRoot.Feature = _file.document;
                _file.kmlFile = KmlFile.Create(_file.kmlRoot, false);
                using (var stream = File.Open(_file.Path, FileMode.Create))
                {
                    _file.kmlFile.Save(stream);
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("Error creating KML - " + ex.Message);
                return false;
            }
        }

        public List<QSGeometry> GetGeometriesFromKmlFile(string path)
        {
            List<QSGeometry> geometriesToReturn = new List<QSGeometry>();
            try
            {
                using (var stream = File.Open(path, FileMode.Open, FileAccess.Read))
                {
                    // The stream is closed right after parsing, and the later steps work only on
                    // the parsed object.
                    _file.kmlFile = KmlFile.Load(stream);
                }

                // A file whose root is not a kml element yields an empty list.
                if (_file.kmlFile.Root is Kml root)
                {
                    var placemarks = new List<Placemark>();
                    // Placemarks are gathered depth-first through nested containers and then
                    // sorted with the culture-aware string.Compare. Null names sort first, so
                    // names "B", null and "A" end up in the order null, "A", "B".
                    ExtractPlacemarks(root.Feature, placemarks);
                    placemarks.Sort((a, b) => string.Compare(a.Name, b.Name));

                    foreach (var placemark in placemarks)
                    {
                        // Dispatch uses the runtime class name, so other geometry types are
                        // skipped. A placemark without geometry throws here, and the catch below
                        // then returns the geometries converted so far.
                        switch (placemark.Geometry.GetType().Name)
                        {
                            case nameof(SharpKml.Dom.Point):
                                Point point = (Point)placemark.Geometry;
                                QSGeometry pt = new QSGeometry
                                {
                                    Type = QSGeoType.Point,
                                    Name = placemark.Name != null ? placemark.Name.ToString() : "Unkown Name",
                                    Description = placemark.Description == null ? "No Description" : placemark.Description.Text.ToString(),
                                    OutlineStyle = GetColorFromStyleID(placemark.StyleUrl, false)
                                };
                                // A missing name or description gets placeholder text, and a
                                // missing altitude becomes 0.
                                pt.Coordinates.Add(new GeoPosition(point.Coordinate.Latitude, point.Coordinate.Longitude, point.Coordinate.Altitude ?? 0.0));
                                geometriesToReturn.Add(pt);
                                break;
                            case nameof(SharpKml.Dom.LineString):
                                LineString lstring = (LineString)placemark.Geometry;
                                QSGeometry polyline = new QSGeometry
                                {
                                    Type = QSGeoType.Polyline,
                                    Name = placemark.Name != null ? placemark.Name.ToString() : "Unkown Name",
                                    Description = placemark.Description == null ? "No Description" : placemark.Description.Text.ToString(),
                                    OutlineStyle = GetColorFromStyleID(placemark.StyleUrl, false)
                                };
                                // Vertices are copied in file order, and each missing altitude
                                // becomes 0.
                                lstring.Coordinates
                                       .ToList()
                                       .ForEach(geoPt => polyline.Coordinates.Add(new GeoPosition(geoPt.Latitude, geoPt.Longitude, geoPt.Altitude ?? 0)));

                                geometriesToReturn.Add(polyline);

                                break;
                            case nameof(SharpKml.Dom.Polygon):
                                Polygon polygon = (Polygon)placemark.Geometry;
                                QSGeometry area = new QSGeometry
                                {
                                    Type = QSGeoType.Polygon,
                                    Name = placemark.Name != null ? placemark.Name.ToString() : "No Name",
                                    Description = placemark.Description == null ? "No Description" : placemark.Description.Text.ToString(),
                                    OutlineStyle = GetColorFromStyleID(placemark.StyleUrl, false),
                                    FillStyle = GetColorFromStyleID(placemark.StyleUrl, true),
                                };
                                    // Only the outer ring is read, so any inner boundaries are
                                    // ignored, and the ring keeps whatever closing point the file
                                    // stores. Outline and fill are both looked up from the same
                                    // style URL, with the flag choosing which one.
                                    polygon.OuterBoundary.LinearRing.Coordinates
                                    .ToList()
                                    .ForEach(geoPt => area.Coordinates.Add(new GeoPosition(geoPt.Latitude, geoPt.Longitude, geoPt.Altitude ?? 0)));

                                geometriesToReturn.Add(area);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether opening, parsing or converting, is logged here and is not
                // rethrown.
                logger.Error("Error extracting geometries - " + ex.Message);
            }

            return geometriesToReturn;
        }

        /// <summary>
        /// Recursion stops at a placemark and descends into a container's child features. Features
        /// that are neither are dropped.
        /// </summary>
        private static void ExtractPlacemarks(Feature feature, List<Placemark> placemarks)
        {
            Placemark placemark = feature as Placemark;
            if (placemark != null)
            {
                placemarks.Add(placemark);
                return;
            }

            Container container = feature as Container;
            if (container != null)
            {
                foreach (Feature item in container.Features)
                {
                    ExtractPlacemarks(item, placemarks);
                }
            }
        }

        /// <summary>
        /// The style URL is made relative from the name Styles returns for the chosen style type.
        /// Every added feature rewrites the whole file, so n additions write it n times.
        /// </summary>
        private void AddFeature(SharpKml.Dom.Geometry geometry, string description, StyleTypes styleTypes)
        {
            Placemark placemark = new Placemark
            {
                Geometry = geometry,
                Name = description,
                StyleUrl = new Uri(Styles.GetStyle(styleTypes), UriKind.Relative)
            };
            _file.document.AddFeature(placemark);
            AppendKMLFile();
        }

        /// <summary>
        /// Rebuilds the KmlFile from the root (with the second argument true, unlike CreateKMLFile)
        /// and saves it to _file.Path opened with OpenOrCreate. In this code Path is set only by
        /// CreateKMLFile; without it File.Open throws, which is logged and reported as false.
        /// </summary>
        private bool AppendKMLFile()
        {
            try
            {
                _file.kmlFile = KmlFile.Create(_file.kmlRoot, true);
                using (var stream = System.IO.File.Open(_file.Path, System.IO.FileMode.OpenOrCreate))
                {
                    _file.kmlFile.Save(stream);
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("Error exporting KML - " + ex.Message);
                return false;
            }
        }

        public void AddPoint(GeoPosition geoPt, StyleTypes styleType)
        {
            try
            {
                // The point is clamped to ground, so under KML's clampToGround mode the written
                // AltitudeMSL is ignored when the point is displayed.
                Point point = new Point
                {
                    AltitudeMode = AltitudeMode.ClampToGround,
                    Coordinate = new Vector(geoPt.Latitude, geoPt.Longitude, geoPt.AltitudeMSL)
                };

                // Points are added with an empty name.
                AddFeature(point, "", styleType);
            }
            catch (Exception ex)
            {
                logger.Error("Error inserting point - " + ex.Message);
            }
        }

        public void AddPolyline(List<GeoPosition> listGeo, StyleTypes styleType, string description)
        {
            try
            {
                LineString lineString = new LineString
                {
                    AltitudeMode = AltitudeMode.ClampToGround,
                    Coordinates = new CoordinateCollection()
                };

                // Positions are written in list order and clamped to ground. An empty list yields
                // a line string with no coordinates.
                foreach (GeoPosition geoPt in listGeo)
                {
                    Vector vector = new Vector(geoPt.Latitude, geoPt.Longitude, geoPt.AltitudeMSL);
                    lineString.Coordinates.Add(vector);
                }

                AddFeature(lineString, description, styleType);

            }
            catch (Exception ex)
            {
                logger.Error("Error inserting polyline - " + ex.Message);
            }
        }

        public void AddPolygon(List<GeoPosition> listGeo, StyleTypes styleType, string description = "")
        {
            try
            {
                Polygon polygon = new Polygon
                {
                    AltitudeMode = AltitudeMode.ClampToGround,
                    OuterBoundary = new OuterBoundary()
                };
                polygon.OuterBoundary.LinearRing = new LinearRing
                {
                    Coordinates = new SharpKml.Dom.CoordinateCollection()
                };
                // Enumerable.Append closes the ring without changing the caller's list, so A, B, C
                // is written as A, B, C, A. An empty list makes First throw, which is logged, and
                // nothing is added.
                foreach (GeoPosition geoPt in listGeo.Append(listGeo.First()))
                {
                    Vector vector = new Vector
                    {
                        Latitude = geoPt.Latitude,
                        Longitude = geoPt.Longitude,
                        Altitude = geoPt.AltitudeMSL
                    };
                    polygon.OuterBoundary.LinearRing.Coordinates.Add(vector);
                }

                AddFeature(polygon, description, styleType);

            }
            catch (Exception ex)
            {
                logger.Error("Error inserting polygon" + ex.Message);
            }
        }
    }
}
