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

    /// <summary>A position entered by the user.</summary>
    public class PositionVM : QSINotifyPropertyChanged
    {
        public PositionVM(InputSystemTypeVM inputSystemTypeVM, PositionFormatVM positionFormatVM, IPositionConverter positionConverter)
        {
            InputSystemTypeVM = inputSystemTypeVM;
            PositionFormatVM = positionFormatVM;
            PositionConverter = positionConverter;
        }

        public InputSystemTypeVM InputSystemTypeVM { get; }
        public PositionFormatVM PositionFormatVM { get; }
        public IPositionConverter PositionConverter { get; }
        public CoordinateParamVM LatitudeWGS84Param { get; } = new();
        public CoordinateParamVM LongitudeWGS84Param { get; } = new();
    }

    /// <summary>Shows a position (e.g. the one under the cursor) as text.</summary>
    public class PositionDisplayVM : QSINotifyPropertyChanged
    {
        GeoPosition _position;
        string _positionText = "";

        public PositionDisplayVM(PositionFormatVM positionFormatVM, IPositionConverter positionConverter)
        {
            PositionFormatVM = positionFormatVM;
            PositionConverter = positionConverter;
        }

        public PositionFormatVM PositionFormatVM { get; }
        public IPositionConverter PositionConverter { get; }
        public GeoPosition Position { get => _position; private set => SetProperty(ref _position, value); }
        public string PositionText { get => _positionText; private set => SetProperty(ref _positionText, value); }

        public void SetPosition(GeoPosition position)
        {
            Position = position;
            PositionText = string.Format(CultureInfo.InvariantCulture, "{0:0.00000}° {1}  {2:0.00000}° {3}",
                System.Math.Abs(position.Latitude), position.Latitude < 0 ? "S" : "N",
                System.Math.Abs(position.Longitude), position.Longitude < 0 ? "W" : "E");
        }
    }
}
