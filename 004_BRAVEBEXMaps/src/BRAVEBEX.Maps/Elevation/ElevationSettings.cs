/*
 * Holds the default and custom elevation data directories, both required at initialization.
 */
namespace BRAVEBEX.Maps.Elevation;

public record struct ElevationSettings
{
    public required string DefaultDemDirectory { get; init; }

    public required string CustomDemDirectory { get; init; }
}
