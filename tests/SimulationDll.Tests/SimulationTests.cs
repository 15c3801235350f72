/*
 * Runs the flight simulation for a v3 and a v2 waypoint list from the same start state and checks
 * where each run ends. AssertEndsAt requires the first step to equal the start state. It also
 * requires the last step to be the first one that sits on the final waypoint, so the run must stop
 * on arrival.
 */
using System.Collections.Generic;
using System.Linq;
using Cpp;
using Cpp.CLI;
using Xunit;

public class SimulationTests
{
    /// <summary>
    /// The start state shared by both tests; AssertEndsAt compares the first step against it.
    /// </summary>
    private static readonly FCS_Init_Values_Managed Init = new() { InitLat = 48.0f, InitLon = 11.0f, InitAltMsl = 500f, InitPsi = 1f };

    private static readonly FCS_WPv3_LIST_Managed V3 = new()
    {
        wp_count = 3, va_default = 20f,
        wp_list =
        [
            new() { Type = FCS_EWPType.FLY_BY, Lat = 48.001f, Lon = 11.0f, AltMslAto = 520f },
            new() { Type = FCS_EWPType.FLY_BY, Lat = 48.001f, Lon = 11.001f, AltMslAto = 540f, Speed = 10f },
            new() { Type = FCS_EWPType.LOITER, SubType = FCS_EWPSubType.LOITER_TIME, Lat = 48.0f, Lon = 11.001f, AltMslAto = 530f },
            new() { Lat = 50f, Lon = 12f },  // beyond wp_count
        ],
    };

    private static void AssertEndsAt(List<SimResultManaged> steps, float lat, float lon, float alt, int wpIndex)
    {
        Assert.Equal((Init.InitLat, Init.InitLon, Init.InitAltMsl, Init.InitPsi), ((float)steps[0].Lat, (float)steps[0].Lon, steps[0].AltMsl, steps[0].Psi));
        SimResultManaged last = steps[^1];
        Assert.Equal((lat, lon, alt, wpIndex), ((float)last.Lat, (float)last.Lon, last.AltMsl, (int)last.WpIndex));
        // FindIndex returns the first step on the final waypoint, and that must be the last step,
        // so no steps follow arrival.
        Assert.Equal(steps.Count - 1, steps.FindIndex(s => s.WpIndex == wpIndex && (float)s.Lat == lat && (float)s.Lon == lon));
    }

    [Fact]
    public void V3MissionIsFlownToItsLastWaypoint()
    {
        using var sim = new CSimInterface();
        List<SimResultManaged> steps = sim.RunSimulation(V3, Init, 0);

        AssertEndsAt(steps, 48.0f, 11.001f, 530f, 2);
        Assert.Equal((FCS_EWPType.LOITER, FCS_EWPSubType.LOITER_TIME), (steps[^1].wp_type, steps[^1].wp_subtype_original));
        // Compared as a sequence, so the indexes must first appear in the order 0, 1, 2, with none
        // skipped.
        Assert.Equal(new ushort[] { 0, 1, 2 }, steps.Select(s => s.WpIndex).Distinct());
    }

    [Fact]
    public void V2MissionIsFlownToItsLastWaypoint()
    {
        var v2 = new FCS_WP_LIST_Managed
        {
            wp_count = 2,
            wp_list =
            [
                new() { Type = FCS_EWPType.FLY_BY, Lat = 48.0f, Lon = 11.002f, AltMslAto = 510f, Speed = 12f },
                new() { Type = FCS_EWPType.FLY_OVER, Lat = 47.999f, Lon = 11.002f, AltMslAto = 490f, Speed = 12f },
            ],
        };
        using var sim = new CSimInterface();
        List<SimResultManaged> steps = sim.RunSimulation(v2, Init, 0);

        AssertEndsAt(steps, 47.999f, 11.002f, 490f, 1);
        Assert.Equal(FCS_EWPType.FLY_OVER, steps[^1].wp_type);
    }
}
