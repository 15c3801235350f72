/*
 * Both runs use the same start values and the same simulator instance, which using var disposes
 * when the program ends. Print reports the step count and only the last step of each run.
 */
using Cpp;
using Cpp.CLI;
using System;
using System.Collections.Generic;

// Runs a three-waypoint v3 mission and a v2 mission through the simulation interop and prints the steps and last state of each.
var init = new FCS_Init_Values_Managed { AircraftType = FCS_ACType.AC_TRINITY, InitLat = 48.0f, InitLon = 11.0f, InitAltMsl = 600f, InitPsi = 0f };

// wp_count matches the three entries of wp_list.
var v3 = new FCS_WPv3_LIST_Managed
{
    wp_count = 3, va_default = 17f,
    wp_list =
    [
        new FCS_WPv3_Managed { WpId = 1, Type = FCS_EWPType.FLY_BY, Lat = 48.004f, Lon = 11.0f, AltMslAto = 700f },
        new FCS_WPv3_Managed { WpId = 2, Type = FCS_EWPType.FLY_OVER, Lat = 48.004f, Lon = 11.006f, AltMslAto = 700f, Speed = 20f },
        new FCS_WPv3_Managed { WpId = 3, Type = FCS_EWPType.LOITER, SubType = FCS_EWPSubType.LOITER_TIME, Lat = 48.0f, Lon = 11.006f, AltMslAto = 650f },
    ],
};
// wp_count matches the two entries of wp_list.
var v2 = new FCS_WP_LIST_Managed
{
    wp_count = 2,
    wp_list =
    [
        new FCS_WP_Managed { WpId = 1, Type = FCS_EWPType.FLY_BY, Lat = 48.003f, Lon = 11.003f, AltMslAto = 650f, Speed = 15f },
        new FCS_WP_Managed { WpId = 2, Type = FCS_EWPType.FLY_OVER, Lat = 48.0f, Lon = 11.0f, AltMslAto = 620f },
    ],
};

using var sim = new CSimInterface();
Print("v3", sim.RunSimulation(v3, init, 0));
Print("v2", sim.RunSimulation(v2, init, 0));

static void Print(string name, List<SimResultManaged> steps)
{
    // An empty list would throw ArgumentOutOfRangeException here.
    SimResultManaged s = steps[^1];
    // Psi is printed converted from radians to degrees: a Psi of π/2 prints as 90.0.
    Console.WriteLine($"{name}: {steps.Count} steps; last: lat {s.Lat:F6} lon {s.Lon:F6} alt {s.AltMsl:F1} m psi {s.Psi * 180 / MathF.PI:F1} deg "
        + $"V_N {s.V_N:F2} V_E {s.V_E:F2} V_D {s.V_D:F2} m/s, wp {s.WpIndex} {s.wp_type}/{s.wp_subtype_original}");
}
