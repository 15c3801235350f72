/*
 * Runs the panel for loaded vector datasets (KML, KMZ and shapefiles) and turns their geometries
 * into mission elements. A file picked by the user goes to the manager's AddDataset. A TreeVM
 * result joins Datasets and becomes the selected dataset. Item selections arrive through the
 * ItemSelected event, which pans the map to the item. CreateElementCommand then fetches the
 * selected item's geometry nodes and publishes one creation request per node that matches the
 * chosen element type. The manager keeps its own selection per dataset, so this class clears that
 * selection whenever the selected dataset changes.
 */
using GenericViews.Tree;
using Prism.Commands;
using Prism.Events;
using BRAVEBEX.Definitions.Dialog;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Definitions.Localization;
using BRAVEBEX.Definitions.Tree;
using BRAVEBEX.Maps.Abstractions.Viewing;
using BRAVEBEX.Missions.Elements;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BRAVEBEX.Maps.MapManagement.Definitions;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Maps.Abstractions;

namespace BRAVEBEX.Maps.VectorFeatureNS
{
    class VectorDatasetVM : QSINotifyPropertyChanged
    {
        private bool _isLoadingDataset;
        private ITreeItemVM _selectedDatasetItem;
        private ITreeVM _selectedDataset;
        private VectorDataElementType _selectedElementType;

        private readonly IDialogService _dialogService;
        private readonly IViewpointService _viewpointService;
        private readonly IEventAggregator _eventAggregator;

        public IVectorDatasetManager VectorDatasetManager { get; }
        public DelegateCommand AddVectorDatasetCommand { get; }
        public DelegateCommand RemoveAllVectorDatasetsCommand { get; }
        public bool IsLoadingDataset
        {
            get => _isLoadingDataset;
            set => SetProperty(ref _isLoadingDataset, value);
        }
        public ITreeItemVM SelectedDatasetItem
        {
            get => _selectedDatasetItem;
            set => SetProperty(ref _selectedDatasetItem, value);
        }
        /// <summary>
        /// Before switching, the old dataset's selection is cleared in the manager, and the item
        /// selection is reset because it belonged to the old dataset.
        /// </summary>
        public ITreeVM SelectedDataset
        {
            get => _selectedDataset;
            set
            {
                if (_selectedDataset != null)
                    VectorDatasetManager.SelectItem(_selectedDataset, null);
                SetProperty(ref _selectedDataset, value);
                SelectedDatasetItem = null;
            }
        }
        public DelegateCommand<TreeVM> RemoveVectorDatasetCommand { get; }
        public DelegateCommand CreateElementCommand { get; }
        public VectorDataElementType SelectedKmlElementType
        {
            get => _selectedElementType;
            set => SetProperty(ref _selectedElementType, value);
        }
        public ObservableCollection<ITreeVM> Datasets { get; } = new ObservableCollection<ITreeVM>();

        public VectorDatasetVM(IVectorDatasetManager vectorDatasetManager, IDialogService dialogService, IViewpointService viewpointService, IEventAggregator eventAggregator)
        {
            VectorDatasetManager = vectorDatasetManager;
            _dialogService = dialogService;
            _viewpointService = viewpointService;
            _eventAggregator = eventAggregator;
            AddVectorDatasetCommand = new DelegateCommand(OnAddDatasetCommand);
            RemoveVectorDatasetCommand = new DelegateCommand<TreeVM>(OnRemoveDatasetCommand);
            // The remove-all command re-evaluates when loading starts or stops and, through the
            // handler below, whenever the dataset list changes.
            RemoveAllVectorDatasetsCommand = new DelegateCommand(OnRemoveAllVectorDatasetsCommand, CanRemoveAllVectorDatasets).ObservesProperty(() => IsLoadingDataset);
            Datasets.CollectionChanged += (sender, args) => RemoveAllVectorDatasetsCommand.RaiseCanExecuteChanged();

            // CanCreateElement only looks at the selected item, but the command also re-evaluates
            // when the element type changes.
            CreateElementCommand = new DelegateCommand(OnCreateElementCommand, CanCreateElement)
                .ObservesProperty(() => SelectedDatasetItem)
                .ObservesProperty(() => SelectedKmlElementType);
            _eventAggregator.GetEvent<ItemSelected>().Subscribe(OnItemSelected);
        }

        /// <summary>
        /// Records the selected item and pans to it. A null item clears the selection and leaves
        /// the view where it is.
        /// </summary>
        private void OnItemSelected((ITreeVM Dataset, ITreeItemVM ItemVM) tuple)
        {
            SelectedDatasetItem = tuple.ItemVM;
            if (tuple.ItemVM != null)
                NavigateToNode(tuple.ItemVM);
        }

        private bool CanCreateElement() =>
            SelectedDatasetItem != null &&
            (VectorDatasetManager.HasGeometry(SelectedDatasetItem));

        private async void OnAddDatasetCommand()
        {
            await LoadVectorDataFile();
        }

        /// <summary>
        /// The loading check comes after the dialog, so a second load started while one is running
        /// opens the dialog and then returns without loading. IsLoadingDataset stays true only
        /// across the AddDataset await.
        /// </summary>
        public async Task LoadVectorDataFile()
        {
            (bool Cancelled, string FilePath) result = _dialogService.GetFilePathFromUser("Open Vector data file (KML/KMZ, SHP)", "KML File|*.kml|KMZ Files|*.kmz|ShapeFiles|*.shp");
            if (result.Cancelled)
                return;
            if (IsLoadingDataset)
                return;

            IsLoadingDataset = true;
            var (dataset, isSucced) = await VectorDatasetManager.AddDataset(result.FilePath);

            IsLoadingDataset = false;

            // Only a successful result that is a TreeVM is added and selected. A failure, or any
            // other dataset type, produces the warning.
            if (isSucced)
            {
                if (dataset is TreeVM treeVM)
                {
                    Datasets.Add(treeVM);
                    SelectedDataset = treeVM;
                    return;
                }
            }

            _dialogService.WarnUser(Language.KmlFileCouldNotBeLoaded);
        }

        private void OnRemoveAllVectorDatasetsCommand()
        {
            // A snapshot is iterated because OnRemoveDatasetCommand removes items from Datasets.
            // LoadVectorDataFile only adds TreeVM items, so the cast holds for them.
            foreach (TreeVM dataset in Datasets.ToList())
                OnRemoveDatasetCommand(dataset);
        }

        private bool CanRemoveAllVectorDatasets() => !IsLoadingDataset && Datasets.Any();

        /// <summary>
        /// Prefers the node's own viewpoint and pans to that latitude and longitude. It falls back
        /// to the node's extent, and does nothing if neither exists.
        /// </summary>
        public void NavigateToNode(ITreeItemVM node)
        {
            GeoPosition? position = VectorDatasetManager.GetViewpoint(node);
            if (position.HasValue)
            {
                _viewpointService.PanToPoint(position.Value.Latitude, position.Value.Longitude);
                return;
            }

            GeoExtent geoExtent = VectorDatasetManager.GetExtent(node);
            if (geoExtent != null)
                _viewpointService.PanToExtentAsync(geoExtent);
        }

        /// <summary>
        /// Clearing SelectedDataset first makes its setter clear the manager's selection while the
        /// dataset is still registered, before the manager removes it.
        /// </summary>
        private void OnRemoveDatasetCommand(ITreeVM dataset)
        {
            SelectedDatasetItem = null;
            SelectedDataset = null;
            VectorDatasetManager.RemoveDataset(dataset);
            Datasets.Remove(dataset);
        }

        /// <summary>
        /// The envelope spans latitudes -90 to 90 and longitudes -180 to 180, so no node is left
        /// out for its position. A failed result creates nothing.
        /// </summary>
        private async void OnCreateElementCommand()
        {
            ElementType elementType = ConvertVectorDataElementTypeToElementType(SelectedKmlElementType);
            Geo.Envelope envelope = new Geo.Envelope(-90, -180, 90, 180);
            var result = await VectorDatasetManager.GetGeometryNodes(SelectedDataset, SelectedDatasetItem, envelope);
            if (result.IsSuccess)
                RequestCreateElements(result.Value, elementType, true);
        }

        /// <summary>
        /// Started and finished are always published as a pair, even when no node matches. Nodes
        /// whose geometry does not fit the element type are skipped without notice.
        /// </summary>
        public void RequestCreateElements(IReadOnlyList<GeoNode> geoNodes, ElementType elementType, bool editable)
        {
            _eventAggregator.GetEvent<ElementEvents.ElementsCreationStarted>().Publish();

            for(int i = 0; i < geoNodes.Count; i ++)
            {
                var geoNode = geoNodes[i];

                if (!IsGeometryCorrespondingToElement(geoNode.GeoType, elementType))
                    continue;
                ElementDescription elementDescription = new ElementDescription
                {
                    Editable = editable,
                    ElementType = elementType,
                    ElementName = geoNode.Name,
                    GeoPoints = geoNode.Geometry
                };

                _eventAggregator.GetEvent<ElementEvents.CreateElementRequested>().Publish(elementDescription);
            }

            _eventAggregator.GetEvent<ElementEvents.ElementsCreationFinished>().Publish();
        }

        /// <summary>
        /// Polygons can become Area, WorkingZone or NoFlyZone elements, and polylines can only
        /// become Corridor elements. For example, a polyline with Area returns false.
        /// </summary>
        private bool IsGeometryCorrespondingToElement(QSGeoType geoType, ElementType elementType)
        {
            if (geoType == QSGeoType.Polygon && (
                    elementType == ElementType.Area ||
                    elementType == ElementType.WorkingZone ||
                    elementType == ElementType.NoFlyZone))
                return true;

            if (geoType == QSGeoType.Polyline && elementType == ElementType.Corridor)
                return true;

            return false;
        }

        /// <summary>
        /// Any value not listed, including ones added to VectorDataElementType later, maps to Area.
        /// </summary>
        private ElementType ConvertVectorDataElementTypeToElementType(VectorDataElementType elementType)
        {
            switch (elementType)
            {
                case VectorDataElementType.Area:
                    return ElementType.Area;
                case VectorDataElementType.Corridor:
                    return ElementType.Corridor;
                case VectorDataElementType.WorkingZone:
                    return ElementType.WorkingZone;
                case VectorDataElementType.NoFlyZone:
                    return ElementType.NoFlyZone;
                default: return ElementType.Area;
            }
        }
    }
}
