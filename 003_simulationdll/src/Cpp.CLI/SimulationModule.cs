using System;
using System.Collections.Generic;
using System.Linq;

namespace Cpp.CLI {
   // The C++/CLI module functions: turn a managed mission into the flight model's waypoints and run it.
   internal static class SimulationModule
   {
        // The last argument's meaning is not known from the callers (the v3 overload passes 0); the model does not use it.
        public static unsafe List<SimResultManaged> RunSimulation(CSim* sim, FCS_WPv3_LIST_Managed waypoints, FCS_Init_Values_Managed initValues, int stepsToSkip, float unused)
        {
            SimWaypoint[] wps = waypoints.wp_list.Take(waypoints.wp_count)
                .Select(w => new SimWaypoint(w.Lat, w.Lon, w.AltMslAto, w.Speed, w.Type, w.SubType)).ToArray();
            return SimModel.Run(sim, wps, waypoints.va_default, initValues, stepsToSkip);
        }

        public static unsafe List<SimResultManaged> RunSimulation(CSim* sim, FCS_WP_LIST_Managed waypoints, FCS_Init_Values_Managed initValues, int stepsToSkip)
        {
            SimWaypoint[] wps = waypoints.wp_list.Take(waypoints.wp_count)
                .Select(w => new SimWaypoint(w.Lat, w.Lon, w.AltMslAto, w.Speed, w.Type, w.SubType)).ToArray();
            return SimModel.Run(sim, wps, 0f, initValues, stepsToSkip);
        }
   }
}
