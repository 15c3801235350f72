/*
 * Records one debug geometry: a description, optional argument text, the time it was created, and
 * private copies of the flight legs and positions it was given.
 */
using BRAVEBEX.Missions.Elements;
using System;
using System.Collections.Generic;
using BRAVEBEX.Definitions.Geodesy;
using Prism.Events;
using BRAVEBEX.Definitions.Maps;

namespace BRAVEBEX.Maps.GeometryDebugger
{
    public class DebugGeometry
    {
        /// <summary>
        /// Joins the description with the time of day, so a description of "Route" registered at
        /// 10:15:30.5 gives "Route10:15:30.5000000". Entries with the same description differ only
        /// by their registration time.
        /// </summary>
        public string ID => Description + RegisteredTime.TimeOfDay.ToString();
        public string Description { get; set; }
        public string OptionalArgs { get; set; }
        public DateTime RegisteredTime { get; set; }
        public List<FlightLeg> Paths { get; set; } = new List<FlightLeg>();
        public List<GeoPosition> Nodes { get; set; } = new List<GeoPosition>();
        public DebugGeometry(string desc, string optionalArgs = "", List<FlightLeg> paths = null, List<GeoPosition> nodes = null)
        {
            RegisteredTime = DateTime.Now;
            // A null argument leaves the empty default list in place. A list that is passed in is
            // copied, so later adds or removes on the caller's list do not reach this object.
            if(paths != null) { Paths = new List<FlightLeg>(paths); }
            if(nodes != null) { Nodes = new List<GeoPosition>(nodes); }
            Description = desc;
            OptionalArgs = optionalArgs;
        }
    }
}
