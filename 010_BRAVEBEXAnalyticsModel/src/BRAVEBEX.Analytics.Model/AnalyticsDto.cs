/*
 * Record types describing one analytics event: a flight identifier, a timestamp kept as text, and
 * optional position, autopilot and payload sub-records, with the event's text form given as JSON.
 */
#nullable enable

using System;
using System.Text.Json;

namespace BRAVEBEX.Analytics.Model;

public record PositionDto
{
    public double Latitude { get; set; } = default!;
    public double Longitude { get; set; } = default!;
    public double AltitudeMsl { get; set; } = default!;
}

public record AutopilotDto
{
    public string? UavType { get; set; } = default!;
    /// <summary>
    /// default! leaves non-nullable strings null until set.
    /// </summary>
    public string Version { get; set; } = default!;
    public UInt64 SerialNumber { get; set; } = default!;
    public UInt32 FlightCount { get; set; } = default!;
    public UInt32 FlightTime { get; set; } = default!;
}

public record PayloadDto
{
    public string Version { get; set; } = default!;
    public uint? CamId0 { get; set; } = default!;
    public uint? CamId1 { get; set; } = default!;
}

public record AnalyticsEventDto
{
    public string FlightGuid { get; set; } = default!;
    public string DateTime { get; set; } = default!;
    public PositionDto? Position { get; set; } = default!;
    public AutopilotDto? AutopilotEntry { get; set; } = default!;
    public PayloadDto? Payload { get; set; } = default!;

    public override string ToString()
    {
        // Default serializer options keep the declared property names and write unset sub-records
        // as null.
        return JsonSerializer.Serialize(this);
    }
}
