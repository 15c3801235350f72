/*
 * Names the three image adjustments: brightness, contrast and gamma.
 */
namespace BRAVEBEX.Maps.ESRI
{
    public enum ImageAdjustmentType
    {
        Brightness,
        Contrast,
        Gamma
    }
}
