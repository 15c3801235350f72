/*
 * Groups the child view models for the map window's tabs (preview, selection, pan-to, settings,
 * vector dataset, export, user overlay and elevation) and tracks which tab is open. The
 * constructor prepares the pan-to and settings models, stores all children and subscribes to an
 * aggregator event that switches tabs. SelectedTabChanged passes the export-tab flag to the export
 * model before updating IsExportTabSelected.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Events;
using BRAVEBEX.Maps.VectorFeatureNS;
using BRAVEBEX.Definitions.Events;
using SkiaSharp;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Definitions.Accounts;

namespace BRAVEBEX.Maps.MapManagement.ViewModels
{
    internal class MapActionTabsVM : QSINotifyPropertyChanged, IMapActionTabsVM
    {
        private PreviewMapVM _previewMapVM;
        private int _selectedTabIndex;
        private PanToVM _panToVM;
        private IProStatusProvider _proStatusProvider;
        /// <summary>
        /// Backs the VectorDatasetVM property.
        /// </summary>
        private QSINotifyPropertyChanged _kmlEditorVM;
        private QSINotifyPropertyChanged _mapSettingsVM;
        private QSINotifyPropertyChanged _mapExportVM;

        /// <summary>
        /// Changed only through SelectedTabChanged, since the property setter is private.
        /// </summary>
        private bool _isExportTabSelected;

        public PreviewMapVM PreviewMapVM => _previewMapVM;

        /// <summary>
        /// Индекс открытой вкладки для окна открытия карты со вкладками
        /// </summary>
        public int SelectedTabIndex 
        {
            get => _selectedTabIndex;
            set
            {
                // Notifies even when the index is unchanged.
                _selectedTabIndex = value;
                OnPropertyChanged("SelectedTabIndex");
            }
        }

        public MapSelectionVM MapSelectionVM { get; }

        public PanToVM PanToVM
        {
            get => _panToVM;
            set 
            { 
                _panToVM = value;
                OnPropertyChanged(nameof(PanToVM));
            }
        }

        public IProStatusProvider ProStatusProvider
        {
            get => _proStatusProvider;
            set
            {
                // Notifies only when a different provider reference is assigned.
                if (value != _proStatusProvider)
                {
                    _proStatusProvider = value;
                    OnPropertyChanged(nameof(ProStatusProvider));
                }
            }
        }

        /// <summary>
        /// Requires the stored export model to be a MapExportVM. Another type makes the cast throw
        /// InvalidCastException, and null throws NullReferenceException before the flag is updated.
        /// </summary>
        internal void SelectedTabChanged(bool isExportTabSelected)
        {
            ((MapExportVM)_mapExportVM).SelectedTabChanged(isExportTabSelected);
            // The export model receives the new state before bindings see IsExportTabSelected
            // change.
            IsExportTabSelected = isExportTabSelected;
        }

        public QSINotifyPropertyChanged VectorDatasetVM
        {
            get => _kmlEditorVM;
            set
            {
                _kmlEditorVM = value;
                OnPropertyChanged(nameof(VectorDatasetVM));
            }
        }

        public bool IsExportTabSelected
        {
            get => _isExportTabSelected;
            private set => SetProperty(ref _isExportTabSelected, value);
        }

        public QSINotifyPropertyChanged MapSettingsVM
        {
            get => _mapSettingsVM;
            set
            {
                _mapSettingsVM = value;
                OnPropertyChanged(nameof(MapSettingsVM));
            }
        }

        public QSINotifyPropertyChanged MapExportVM
        {
            get => _mapExportVM;
            set => SetProperty(ref _mapExportVM, value);
        }

        public MapUserOverlayVM MapUserOverlayVM { get; private set; }
        public MapUserElevationVM MapUserElevationVM { get; private set; }

        public MapActionTabsVM(
            PreviewMapVM previewMapVM, 
            MapSelectionVM mapSelectionVM,
            PanToVM panToVM,
            MapSettingsVM mapSettingsVM,
            VectorDatasetVM vectorDatasetVM,
            MapExportVM mapExportVM,
            MapUserOverlayVM mapUserOverlayVM,
            MapUserElevationVM mapUserElevationVM,
            IProStatusProvider proStatusProvider,
            IEventAggregator eventAggregator)
        {
            _previewMapVM = previewMapVM;
            MapSelectionVM = mapSelectionVM;
            // The address overlay is cleared before the model is exposed to bindings. The
            // null-conditional call allows a null pan-to model.
            panToVM?.ClearAddressOverlay();
            PanToVM = panToVM;
            // Settings are initialized before assignment, so bindings see an initialized model.
            mapSettingsVM?.Initialize();
            MapSettingsVM = mapSettingsVM;
            VectorDatasetVM = vectorDatasetVM;
            MapExportVM = mapExportVM;
            MapUserOverlayVM = mapUserOverlayVM;
            MapUserElevationVM = mapUserElevationVM;
            ProStatusProvider = proStatusProvider;


            // Without an aggregator, the tab index changes only through the SelectedTabIndex
            // setter.
            if (eventAggregator != null)
            {
                eventAggregator.GetEvent<SetTabFromMapActionTabsEvent>().Subscribe(OnSetTabFromMapActionTabsEvent);
            }
        }

        /// <summary>
        /// Handles SetTabFromMapActionTabsEvent. For example, publishing 2 sets SelectedTabIndex to
        /// 2 and raises its change notification.
        /// </summary>
        private void OnSetTabFromMapActionTabsEvent(int selectedTabIndex)
        {
            SelectedTabIndex = selectedTabIndex;
        }
    }
}
