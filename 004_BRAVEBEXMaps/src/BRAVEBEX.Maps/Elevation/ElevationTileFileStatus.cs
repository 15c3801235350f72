/*
 * Result of checking an elevation tile file: available, missing, corrupted, or error.
 */
namespace BRAVEBEX.Maps.Elevation
{
    public enum ElevationTileFileStatus
    {
        AVAILABLE,
        NOT_FOUND,
        CORRUPTED,
        ERROR
    }
}
