/*
 * Holds the map mode selector and a ScaleBarVM built from the injected services, and turns the
 * scale bar's measurement-state changes into the MeasurementStateChanged event. Listeners receive
 * true when measuring is Idle and false for any other state. ToolsPanelVM is only a settable slot;
 * nothing here assigns it.
 */
using BRAVEBEX.Definitions.Elevation;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Definitions.Input;
using BRAVEBEX.Definitions.SystemOfUnits;
using BRAVEBEX.Definitions.WindowProxy;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.Abstractions.Viewing;
using BRAVEBEX.Maps.ESRI;
using BRAVEBEX.Maps.MapManagement.Definitions;
using Prism.Events;
using GenericViews.Tools;
using System;

#nullable enable

namespace BRAVEBEX.Maps.MapManagement.ViewModels
{
    class MapToolsVM : QSINotifyPropertyChanged, IMapToolsVM
    {
        public IMapModeSelector MapModeSelector { get; }

        public event Action<bool>? MeasurementStateChanged;

		ScaleBarVM? _scaleBarVM;
        public ScaleBarVM? ScaleBarVM
        {
            get => _scaleBarVM;
            set => SetProperty(ref _scaleBarVM, value);
        }

        public ToolsPanelVM? ToolsPanelVM { get; set; }

		#region c-tor

		public MapToolsVM(IMainWindow parentWindow, EsriViews mapContext, IMapModeSelector mapModeSelector,
            IElevationManager elevationManager, PositionFormatVM positionFormatVM, IMapEventsDispatcher mapEventsDispatcher, IPositionConverter positionConverter, IEventAggregator eventAggregator)
        {
            MapModeSelector = mapModeSelector;

            ScaleBarVM = new ScaleBarVM(parentWindow, mapContext, elevationManager, positionFormatVM, mapEventsDispatcher, positionConverter, eventAggregator);
            // The handler is attached only to the instance created here, not to any ScaleBarVM
            // assigned later through the setter.
            ScaleBarVM.PropertyChanged += OnScaleBarPropertyChanged;
        }

		#endregion c-tor


		private void OnScaleBarPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Other scale bar property changes are ignored; the event fires whenever a MeasState
			// change is reported, even if the idle/non-idle result stays the same.
			if (e.PropertyName == nameof(ScaleBarVM.MeasState))
			{
				MeasurementStateChanged?.Invoke(ScaleBarVM.MeasState == BRAVEBEX.Maps.MapManagement.ViewModels.ScaleBarVM.CurrentMeasureState.Idle);
			}
		}
    }
}
