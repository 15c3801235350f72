using BRAVEBEX.Definitions.General;

namespace BRAVEBEX.Definitions.SystemOfUnits
{
    /// <summary>The format in which positions are shown to the user.</summary>
    public class PositionFormatVM : QSINotifyPropertyChanged
    {
    }
}
