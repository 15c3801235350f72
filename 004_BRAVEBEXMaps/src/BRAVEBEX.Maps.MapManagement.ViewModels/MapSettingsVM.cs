/*
 * Backs the map settings panel: brightness, contrast and gamma sliders for the basemap, a rotation
 * slider for the 2D map view, and a choice of coordinate grid. Adjustment setters forward each
 * changed value to EsriModels, the angle setter rotates the map view, and reset commands set
 * values back to zero. Stored adjustments are pushed to the basemap again when EsriModels reports
 * completed basemap layers and when MapReRenderedByEsriEvent arrives after a map/scene switch.
 * Initialize copies the map's current rotation into the angle slider.
 */
using GenericViews.Dialogs;
using log4net;
using Prism.Commands;
using Esri.ArcGISRuntime.UI;
using Prism.Events;
using BRAVEBEX.Definitions.Input;
using BRAVEBEX.Maps.ESRI;
using BRAVEBEX.Maps.MapManagement.Definitions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using BRAVEBEX.Definitions.Dialog;
using BRAVEBEX.Definitions.General;

namespace BRAVEBEX.Maps.MapManagement.ViewModels
{
    class MapSettingsVM : QSINotifyPropertyChanged
    {
        protected static readonly log4net.ILog log = LogManager.GetLogger(typeof(MapSettingsVM));

        EsriViews _mainMapViews;
        EsriModels _mainMapModels;

        #region ctor

        public MapSettingsVM(EsriViews mainMapContext, EsriModels mainMapModels, IEventAggregator eventAggregator)
        {
            _mainMapViews = mainMapContext;
            _mainMapModels = mainMapModels;
            // Completed basemap layers trigger OnBasemapChanged, which resends the stored
            // adjustments to the new layers.
            mainMapModels.BasemapLayersCompleted += OnBasemapChanged;

            // Every GridType value, in declaration order, feeds the grid selector.
            GridTypes = Enum.GetValues(typeof(GridType))
                                .OfType<GridType>()
                                .ToList();

            // Each reset command is enabled only while its value is non-zero; the rotation check
            // reads the live map rotation.
            ResetBrightnessCommand = new DelegateCommand(OnResetBrightnessCommand, CommandResetMapBrightness_CanExecute);
            ResetContrastCommand = new DelegateCommand(OnResetContrastCommand, CanResetContrast);
            ResetGammaCommand = new DelegateCommand(OnResetGammaCommand, CanResetGamma);
            ResetAngleCommand = new DelegateCommand(OnResetAngleCommand, CanResetAngle);

            eventAggregator.GetEvent<MapReRenderedByEsriEvent>().Subscribe(OnMapReRendered);
        }

        private async void OnMapReRendered()
        {
            await ReapplyImageAdjustments();
        }

        /// <summary>
        /// Writes straight to EsriModels without touching the backing fields or raising property
        /// changes. All three adjustments go to 0, then the stored values are written again after
        /// 500 ms; rotation is not touched.
        /// </summary>
        private async Task ReapplyImageAdjustments()
        {
            _mainMapModels.SetBasemapImageAdjustment(ImageAdjustmentType.Brightness, 0);
            _mainMapModels.SetBasemapImageAdjustment(ImageAdjustmentType.Contrast, 0);
            _mainMapModels.SetBasemapImageAdjustment(ImageAdjustmentType.Gamma, 0);

            await Task.Delay(500);
            // reset
            _mainMapModels.SetBasemapImageAdjustment(ImageAdjustmentType.Brightness, _brightness);
            _mainMapModels.SetBasemapImageAdjustment(ImageAdjustmentType.Contrast, _contrast);
            _mainMapModels.SetBasemapImageAdjustment(ImageAdjustmentType.Gamma, _gamma);
        }
        #endregion

        #region settings


        /// <summary>
        /// Setting each property to 0 and then back gets past the setters' equality guard, so each
        /// setter sends its value to EsriModels again. A value already at 0 makes both assignments
        /// no-ops. For example, brightness 30 with gamma 0 resends brightness 0 and then 30, but
        /// sends nothing for gamma.
        /// </summary>
        void OnBasemapChanged()
        {
            var gamma = _gamma;
            var brghtnss = _brightness;
            var cntrst = _contrast;

            CurrentGamma = 0;
            CurrentBrightness = 0;
            CurrentContrast = 0;

            CurrentGamma = gamma;
            CurrentBrightness = brghtnss;
            CurrentContrast = cntrst;
        }

        public void Initialize()
        {
            // A rotation above 180 is shifted into the slider's -180..180 range, e.g. 270 becomes
            // -90; 180 and below are copied unchanged.
            if(_mainMapViews.MapView.MapRotation > 180)
            {
                CurrentAngle = _mainMapViews.MapView.MapRotation - 360;
            }
            else
            {
                CurrentAngle = _mainMapViews.MapView.MapRotation;
            }
        }



        /// <summary>
        /// Brightness, contrast and gamma all start at 0 with slider bounds of -100 to 100; the
        /// setters themselves do not clamp.
        /// </summary>
        private double _brightness = 0;
        public double maximumBrightness => 100;
        public double minimumBrightness => -100;
        public double CurrentBrightness
        {
            get => _brightness;
            set
            {
                // Because of the equality guard, assigning the current value sends nothing to the
                // map and raises no change notification.
                if (_brightness != value)
                {
                    _brightness = value;
                    SetMapImageAdjustment(ImageAdjustmentType.Brightness, _brightness);
                    OnPropertyChanged(nameof(CurrentBrightness));
                }
            }
        }
        private double _contrast = 0;
        public double maximumContrast => 100;
        public double minimumContrast => -100;
        public double CurrentContrast
        {
            get => _contrast;
            set
            {
                if (_contrast != value)
                {
                    _contrast = value;
                    SetMapImageAdjustment(ImageAdjustmentType.Contrast, _contrast);
                    OnPropertyChanged(nameof(CurrentContrast));
                }
            }
        }
        private double _gamma = 0;
        public double maximumGamma => 100;
        public double minimumGamma => -100;
        public double CurrentGamma
        {
            get => _gamma;
            set
            {
                if (_gamma != value)
                {
                    _gamma = value;
                    SetMapImageAdjustment(ImageAdjustmentType.Gamma, _gamma);
                    OnPropertyChanged(nameof(CurrentGamma));
                }
            }
        }

        private double _currentAngle = 0;
        public double maximumAngle => 180;
        public double minimumAngle => -180;
        public double CurrentAngle
        {
            get => _currentAngle;
            set
            {
                if(_currentAngle != value)
                {
                    _currentAngle = value;
                    // The rotation is requested without awaiting it, so the stored angle and the
                    // notification change immediately.
                    _mainMapViews.MapView.SetViewpointRotationAsync(value);
                    OnPropertyChanged(nameof(CurrentAngle));
                }
            }
        }

        public List<GridType> GridTypes { get; }

		GridType _currentGridType;
		public GridType CurrentGridType
		{
			get => _currentGridType;
			set
			{
				// The grid is rebuilt only when the type actually changes, after listeners have
				// been notified.
				if (_currentGridType != value)
				{
					_currentGridType = value;
					OnPropertyChanged(nameof(CurrentGridType));
					ChangeMapGrid();
				}
			}
		}
		#endregion

        #region BrightnessReset

        public DelegateCommand ResetBrightnessCommand { get; }
        public DelegateCommand ResetContrastCommand { get; }
        public DelegateCommand ResetGammaCommand { get; }
        public DelegateCommand ResetAngleCommand { get; }

        private void SetMapImageAdjustment(ImageAdjustmentType type, double value) =>
            _mainMapModels.SetBasemapImageAdjustment(type, value);

        #region ResetOftheValues

        bool CommandResetMapBrightness_CanExecute() => CurrentBrightness != 0;

        /// <summary>
        /// Assigning 0 goes through the setter, so the basemap is updated as well;
        /// CanExecuteChanged is raised afterwards so the zero value disables the button.
        /// </summary>
        void OnResetBrightnessCommand()
        {
            CurrentBrightness = 0;
            ResetBrightnessCommand.RaiseCanExecuteChanged();
        }



        bool CanResetContrast() => CurrentContrast != 0;

        void OnResetContrastCommand()
        {
            CurrentContrast = 0;
            ResetContrastCommand.RaiseCanExecuteChanged();
        }



        bool CanResetGamma() => CurrentGamma != 0;

        void OnResetGammaCommand()
        {
            CurrentGamma = 0;
            ResetGammaCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Unlike the other reset checks, this reads the map view's live MapRotation rather than
        /// the stored CurrentAngle.
        /// </summary>
        bool CanResetAngle() => _mainMapViews.MapView.MapRotation != 0;
        /// <summary>
        /// The view rotation is awaited first. Setting CurrentAngle to 0 then issues another
        /// rotation request to 0 through the setter if the stored angle was non-zero.
        /// </summary>
        async void OnResetAngleCommand()
        {
            await _mainMapViews.MapView.SetViewpointRotationAsync(0);
            CurrentAngle = 0;
            ResetAngleCommand.RaiseCanExecuteChanged();
        }
        #endregion ResetOftheValues

        #endregion BrightnessReset

        #region MapGrid


        /// <summary>
        /// None, and any unrecognized type, yield null, which removes the grid when it is assigned.
        /// WGS84 gives a latitude/longitude grid labelled in decimal degrees, and MGRS gives an
        /// MGRS grid. Each level of either grid gets a white dashed line of width 1 and white
        /// 16-point text with a black halo, and labels are placed geographically.
        /// </summary>
        private void ChangeMapGrid()
        {
            Esri.ArcGISRuntime.UI.Grid newGrid = CurrentGridType switch
            {
                GridType.None => null,
                GridType.WGS84 => new LatitudeLongitudeGrid() { LabelFormat = LatitudeLongitudeGridLabelFormat.DecimalDegrees },
                GridType.MGRS => new MgrsGrid(),
                _ => null,
            };

            if(newGrid != null)
            {
                newGrid.IsLabelVisible = true;
                newGrid.IsVisible = true;

                for (long i = 0; i < newGrid.LevelCount; i++)
                {
                    Esri.ArcGISRuntime.Symbology.Symbol lineSymbol = new Esri.ArcGISRuntime.Symbology.SimpleLineSymbol
                        (Esri.ArcGISRuntime.Symbology.SimpleLineSymbolStyle.Dash, Color.White, 1);
                    newGrid.SetLineSymbol(i, lineSymbol);

                    // Add text formatting.
                    Esri.ArcGISRuntime.Symbology.Symbol textFormat = new Esri.ArcGISRuntime.Symbology.TextSymbol
                    {
                        Color = Color.White,
                        OutlineColor = Color.White,
                        Size = 16,
                        HaloColor = Color.Black,
                        HaloWidth = 1,
                    };
                    newGrid.SetTextSymbol(i, textFormat);
                }

                // Set text position.
                newGrid.LabelPosition = GridLabelPosition.Geographic;
            }

            // Without a map view the new grid is built but not attached.
            if (_mainMapViews.MapView is not null)
                _mainMapViews.MapView.Grid = newGrid;
        }
		#endregion

	}
}
