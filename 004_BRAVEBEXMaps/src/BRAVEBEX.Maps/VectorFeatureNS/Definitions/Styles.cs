/*
 * Defines the fixed KML styles for waypoints, flight paths, flight areas and fly and no-fly zones,
 * and maps a StyleTypes value to the style reference string a placemark can point at. The
 * constructor builds the five Style objects and gathers those same instances in StyleList.
 * GetStyle builds a fresh Styles on each call and reads only the Id, so its result always matches
 * the Ids set in the constructor.
 */
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.Geometries;
using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Dom.GX;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace BRAVEBEX.Maps.VectorFeatureNS.Definitions
{
    public class Styles
    {


        /// <summary>
        /// Holds the same instances as the named fields below, in the order waypoint, flight path,
        /// flight area, fly zone, no-fly zone; assigning a field later does not change this list.
        /// </summary>
        public List<Style> StyleList;

        public Style WaypointPLM;
        public Style FlightPath;
        public Style FlightArea;

        public Style FlyZone;
        public Style NoFlyZone;


        public Styles()
        {

            WaypointPLM = new Style
            {

                Id = "WaypointPLMStyle",
                Icon = new IconStyle
                {
                    Color = new Color32(255, 0, 255, 0),
                    Icon = new IconStyle.IconLink(
                        new Uri(@"http://maps.google.com/mapfiles/kml/pushpin/ylw-pushpin.png")

                   ),
                    Scale = 1
                }

            };

            FlightPath = new Style
            {
                Id = "FlightPath",
                Line = new LineStyle
                {
                    Color = new Color32(255, 255, 255, 255),
                    Width = 2

                }

            };


            FlightArea = new Style
            {
                Id = "FlightArea",
                Polygon = new PolygonStyle
                {

                    Color = new Color32(120, 255, 255, 255),
                    Outline = true

                }

            };

            FlyZone = new Style
            {
                Id = "FlyZone",
                Line = new LineStyle
                {
                    Color = new Color32(255, 0, 255, 0),
                    Width = 5

                },
                Polygon = new PolygonStyle
                {

                    Color = new Color32(0, 0, 0, 0),
                    Outline = true

                }

            };


            NoFlyZone = new Style
            {
                Id = "NoFlyZone",
                Line = new LineStyle
                {
                    Color = new Color32(255, 0, 0, 255),
                    Width = 5
                },
                Polygon = new PolygonStyle
                {
                    Color = new Color32(100, 0, 0, 255),
                    Outline = true
                }
            };

            // Gathers the instances just built, so a document that registers every entry defines
            // all five Ids that GetStyle can return.
            StyleList = new List<Style> { WaypointPLM, FlightPath, FlightArea, FlyZone, NoFlyZone };


        }

        public static string GetStyle(StyleTypes styleTypes)
        {
            // Prefixes the Id with "#", the KML form for referring to a style defined in the same
            // document; for example FlightPath gives "#FlightPath". A value outside the five cases
            // falls back to "#NoFlyZone".
            switch (styleTypes)
            {
                case StyleTypes.Waypoint: return "#" + (new Styles().WaypointPLM.Id).ToString();
                case StyleTypes.FlightPath: return "#" + (new Styles().FlightPath.Id).ToString();
                case StyleTypes.FlightArea: return "#" + (new Styles().FlightArea.Id).ToString();
                case StyleTypes.FlyZone: return "#" + (new Styles().FlyZone.Id).ToString();
                case StyleTypes.NoFlyZone: return "#" + (new Styles().NoFlyZone.Id).ToString();
                default: return "#" + (new Styles().NoFlyZone.Id).ToString();

            }

        }



    }
}
