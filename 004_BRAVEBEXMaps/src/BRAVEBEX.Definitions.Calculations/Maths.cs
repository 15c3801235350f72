namespace BRAVEBEX.Definitions.Calculations
{
    public static class Maths
    {
        /// <summary>
        /// Bilinear interpolation inside a grid cell: zA at (0,0), zB at (1,0), zC at (0,1), zD at (1,1);
        /// x and y are the fractions (0..1) of the point within the cell.
        /// </summary>
        public static double BilinearInterpolation(double x, double y, short zA, short zB, short zC, short zD)
        {
            return zA * (1 - x) * (1 - y) + zB * x * (1 - y) + zC * (1 - x) * y + zD * x * y;
        }
    }
}
