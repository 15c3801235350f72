namespace BRAVEBEX.Definitions.Geodesy
{
    /// <summary>WGS84 position in degrees with altitude above mean sea level in metres.</summary>
    public record struct GeoPosition(double Latitude, double Longitude, double AltitudeMSL);

    /// <summary>WGS84 position in degrees without altitude.</summary>
    public readonly record struct GeoPosition2D(double Latitude, double Longitude);
}
