namespace BRAVEBEX.Maps.Abstractions
{
    /// <summary>The program's position converter; callers only hand it on.</summary>
    public class PositionConverter : IPositionConverter
    {
    }
}
