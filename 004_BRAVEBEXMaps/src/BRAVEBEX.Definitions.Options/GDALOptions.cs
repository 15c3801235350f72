using BRAVEBEX.Definitions.Geodesy;

namespace BRAVEBEX.Definitions.Options
{
    /// <summary>Range of elevations (m) accepted from user elevation files.</summary>
    public class GDALOptions
    {
        public double MinElevation { get; set; } = ElevationConstants.MinValidElevation;
        public double MaxElevation { get; set; } = ElevationConstants.MaxValidElevation;
    }
}
