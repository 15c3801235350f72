namespace BRAVEBEX.Maps.Elevation.Definitions
{
    /// <summary>Where a queried elevation came from; Invalid when none was found.</summary>
    public enum ElevationSourceType
    {
        Invalid,
        CustomDEMFile,
        SrtmFile
    }
}
