/*
 * Defines the placemark record read from KML, with its type, name, description, coordinates and
 * outline and fill styles. It also declares the contract for creating a KML file, reading
 * placemarks back and adding points, polylines and polygons.
 */
using System.Collections.Generic;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Maps.Abstractions.Graphics;
using BRAVEBEX.Maps.VectorFeatureNS.Definitions;

namespace BRAVEBEX.Missions.Elements.KML
{
    /// <summary>A placemark read from a KML file.</summary>
    public class QSGeometry
    {
        public QSGeoType Type { get; set; }
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        /// <summary>
        /// Coordinates is get-only, so fill the existing list rather than assigning a new one.
        /// </summary>
        public List<GeoPosition> Coordinates { get; } = new List<GeoPosition>();
        public QSSymbolStyle OutlineStyle { get; set; } = new QSSymbolStyle();
        public QSSymbolStyle FillStyle { get; set; } = new QSSymbolStyle();
    }

    public interface IKmlFileHandler
    {
        bool CreateKMLFile(string path);
        List<QSGeometry> GetGeometriesFromKmlFile(string path);
        void AddPoint(GeoPosition geoPt, StyleTypes styleType);
        void AddPolyline(List<GeoPosition> listGeo, StyleTypes styleType, string description);
        void AddPolygon(List<GeoPosition> listGeo, StyleTypes styleType, string description = "");
    }
}
