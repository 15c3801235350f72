/*
 * Holds a KML file, its source path, a root Kml element and a Document as public mutable fields.
 */
using BRAVEBEX.Missions.Elements.Definitions;
using SharpKml.Dom;
using SharpKml.Dom.Atom;
using SharpKml.Dom.GX;
using SharpKml.Engine;
using System.IO;

namespace BRAVEBEX.Maps.VectorFeatureNS.Definitions
{
    public class KMLDefinition
    {
        public KmlFile kmlFile;
        public string Path = "";
        public Kml kmlRoot = new Kml();
        public Document document = new Document();
    }
}
