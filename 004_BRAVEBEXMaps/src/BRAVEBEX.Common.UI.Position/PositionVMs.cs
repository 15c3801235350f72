using System.Globalization;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Definitions.SystemOfUnits;
using BRAVEBEX.Maps.Abstractions;

namespace BRAVEBEX.Common.UI.Position
{
    /// <summary>The coordinate system in which the user types positions.</summary>
    public class InputSystemTypeVM : QSINotifyPropertyChanged
    {
    }

    /// <summary>One coordinate the user enters, in WGS84 degrees.</summary>
    public class CoordinateParamVM : QSINotifyPropertyChanged
    {
        double _currentValue;

        public double CurrentValue { get => _currentValue; set => SetProperty(ref _currentValue, value); }
    }

    /// <summary>A position entered by the user (in WGS84 whatever system and format are chosen).</summary>
    public class PositionVM : QSINotifyPropertyChanged
    {
        public PositionVM(InputSystemTypeVM inputSystemTypeVM, PositionFormatVM positionFormatVM, IPositionConverter positionConverter)
        {
        }

        public CoordinateParamVM LatitudeWGS84Param { get; } = new();
        public CoordinateParamVM LongitudeWGS84Param { get; } = new();
    }

    /// <summary>Shows a position (e.g. the one under the cursor) as text, in WGS84 degrees whatever format is chosen.</summary>
    public class PositionDisplayVM : QSINotifyPropertyChanged
    {
        string _positionText = "";

        public PositionDisplayVM(PositionFormatVM positionFormatVM, IPositionConverter positionConverter)
        {
        }

        public string PositionText { get => _positionText; private set => SetProperty(ref _positionText, value); }

        public void SetPosition(GeoPosition position)
        {
            PositionText = string.Format(CultureInfo.InvariantCulture, "{0:0.00000}° {1}  {2:0.00000}° {3}",
                System.Math.Abs(position.Latitude), position.Latitude < 0 ? "S" : "N",
                System.Math.Abs(position.Longitude), position.Longitude < 0 ? "W" : "E");
        }
    }
}
