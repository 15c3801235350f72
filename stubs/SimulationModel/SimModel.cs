// Stand-in for the native flight model of the simulation DLL (the Simulink-generated SIL_3DOF_DLLModelClass behind Cpp::CSim),
// which is generated C++ for Windows and can't be had: a plain kinematic model. It starts at the init position, altitude and
// heading and flies straight to each waypoint in turn at the waypoint's speed (else the list's default, else CruiseSpeed),
// with a fixed time step, climbing or sinking evenly to the waypoint's altitude. It keeps no state in CSim.
using System;
using System.Collections.Generic;

namespace Cpp {
   internal readonly record struct SimWaypoint(float Lat, float Lon, float AltMsl, float Speed, FCS_EWPType Type, FCS_EWPSubType SubType);

   internal static class SimModel
   {
        public const float Dt = 0.1f;          // s
        public const float CruiseSpeed = 17f;  // m/s
        private const double MetresPerDegree = Math.PI / 180 * 6378137.0;

        // One state per step, the start state first, the last one at the last waypoint; the first stepsToSkip states are left out.
        public static unsafe List<SimResultManaged> Run(CSim* sim, SimWaypoint[] wps, float defaultSpeed, FCS_Init_Values_Managed init, int stepsToSkip)
        {
            var result = new List<SimResultManaged>();
            double lat = init.InitLat, lon = init.InitLon;
            float alt = init.InitAltMsl, psi = init.InitPsi;
            int step = 0;
            void Add(SimResultManaged s) { if (step++ >= stepsToSkip) result.Add(s); }

            if (wps.Length == 0) return result;
            float v0 = SpeedTo(wps[0], defaultSpeed);
            Add(State(lat, lon, alt, psi, v0 * MathF.Cos(psi), v0 * MathF.Sin(psi), 0f, 0, wps[0]));
            for (int i = 0; i < wps.Length; i++)
            {
                SimWaypoint wp = wps[i];
                float travel = SpeedTo(wp, defaultSpeed) * Dt;
                bool reached = false;
                while (!reached)
                {
                    double dN = (wp.Lat - lat) * MetresPerDegree;
                    double dE = (wp.Lon - lon) * MetresPerDegree * Math.Cos(lat * Math.PI / 180);
                    double dist = Math.Sqrt(dN * dN + dE * dE);
                    reached = dist <= travel;
                    double f = reached ? 1 : travel / dist;
                    if (dist > 0) psi = (float)Math.Atan2(dE, dN);
                    float dAlt = (float)((wp.AltMsl - alt) * f);
                    if (reached) { lat = wp.Lat; lon = wp.Lon; alt = wp.AltMsl; }
                    else { lat += (wp.Lat - lat) * f; lon += (wp.Lon - lon) * f; alt += dAlt; }
                    Add(State(lat, lon, alt, psi, (float)(dN * f / Dt), (float)(dE * f / Dt), -dAlt / Dt, (ushort)i, wp));
                }
            }
            return result;
        }

        private static float SpeedTo(SimWaypoint wp, float defaultSpeed) =>
            wp.Speed > 0 ? wp.Speed : defaultSpeed > 0 ? defaultSpeed : CruiseSpeed;

        private static SimResultManaged State(double lat, double lon, float alt, float psi, float vN, float vE, float vD, ushort wpIndex, SimWaypoint wp)
        {
            float gamma = MathF.Atan2(-vD, MathF.Sqrt(vN * vN + vE * vE));
            return new SimResultManaged
            {
                Lat = lat, Lon = lon, AltMsl = alt, Psi = psi, Gamma = gamma, Theta = gamma,
                V_N = vN, V_E = vE, V_D = vD, WpIndex = wpIndex,
                wp_type = wp.Type, wp_subtype_original = wp.SubType, wp_subtype_dubin = wp.SubType,
            };
        }
   }
}
