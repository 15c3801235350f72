/*
 * Holds the bindable state for a map scale bar and a distance-measurement readout: the label text,
 * the bar length, the visibility of the bar and of the distance box, and the altitude and distance
 * strings. Each property setter raises OnPropertyChanged from the base class only when the stored
 * value actually changes. The yellow marker and line symbols are plain public fields, so replacing
 * them raises no notification.
 */
using Esri.ArcGISRuntime.Symbology;
using BRAVEBEX.Definitions.General;
using System.Drawing;
using System.Windows;

namespace BRAVEBEX.Maps.MapManagement.Definitions
{
	public class ScaleBar : QSINotifyPropertyChanged
	{
        /// <summary>
        /// Three fixed, read-only step values of 0.5, 1 and 2 that callers can choose between.
        /// </summary>
        public double stepA { get; } = 0.50;
        public double stepB { get; } = 1;
        public double stepC { get; } = 2;

		private string _scaleBarValueLabel;
		public string ScaleBarValueLabel 
		{
			get => _scaleBarValueLabel;
			set
			{
				// This always stores and notifies while the current value is null, even if the new
				// value is also null. Once a value is set, a differing value or null replaces it,
				// and setting an equal string does nothing.
				if ((_scaleBarValueLabel == null) || 
					(_scaleBarValueLabel != null && !_scaleBarValueLabel.Equals(value)))
				{
					_scaleBarValueLabel = value;
					OnPropertyChanged(nameof(ScaleBarValueLabel));
				}
			} 
		}
		
		private double _scaleBarExtension;
		public double ScaleBarExtension
		{
			get => _scaleBarExtension;
			set
			{
				if (_scaleBarExtension != value)
				{
					_scaleBarExtension = value;
					OnPropertyChanged(nameof(ScaleBarExtension));
				}
			}
		}
		private Visibility _scaleBarVisibility;
		public Visibility ScaleBarVisibility
		{
			get => _scaleBarVisibility;
			set
			{
				if (_scaleBarVisibility != value)
				{
					_scaleBarVisibility = value;
					OnPropertyChanged(nameof(ScaleBarVisibility));
				}
			}
		}
		
		/// <summary>
		/// The constructor writes the backing fields directly, so it raises no change events. The
		/// label starts at "500m", and both the scale bar and the distance box start collapsed.
		/// </summary>
		public ScaleBar()
		{
			_scaleBarValueLabel = "500m";
			_scaleBarVisibility = Visibility.Collapsed;
			_distanceBoxVisibility = Visibility.Collapsed;
			_measurementAltitude = string.Empty;
			_measurementValue = string.Empty;
			SymbolInsertion = new SimpleMarkerSymbol
			{
				Color = Color.Yellow,
				Style = SimpleMarkerSymbolStyle.Circle,
				Size = 15,
			};
			MeasureLine = new SimpleLineSymbol
			{
				Color = Color.Yellow,
				Style = SimpleLineSymbolStyle.Solid,
				Width = 2,
			};
		}
		private Visibility _distanceBoxVisibility;
		public Visibility DistanceBoxVisibility
		{
			get => _distanceBoxVisibility;
			set
			{
                if (_distanceBoxVisibility != value)
                {
					_distanceBoxVisibility = value;
					OnPropertyChanged(nameof(DistanceBoxVisibility));
				}
			}
		}

		private string _measurementAltitude;

		public string MeasurementAltitude
		{
			get => _measurementAltitude;
			set
			{
				if ((_measurementAltitude == null) ||
					(_measurementAltitude != null && !_measurementAltitude.Equals(value)))
				{
					_measurementAltitude = value;
					OnPropertyChanged(nameof(MeasurementAltitude));
				}
			}
		}

		private string _measurementValue;
		public SimpleMarkerSymbol SymbolInsertion;
		public SimpleLineSymbol MeasureLine;

		public string MeasurementValue
		{
			get => _measurementValue;
			set
			{
				if ((_measurementValue == null) ||
					(_measurementValue != null && !_measurementValue.Equals(value)))
				{
					_measurementValue = value;
					OnPropertyChanged(nameof(MeasurementValue));
				}
			}
		}
	}
}
