/*
 * Drives the basemap picker: it exposes the manager's basemap list through a filtered view that
 * hides label-only entries, tracks the selected descriptor, and renders that descriptor in a small
 * non-interactive Web Mercator preview. Selecting a basemap only updates the preview;
 * ApplyBasemapCommand is what asks BasemapManager to make it current. When the manager reports
 * changed stored basemaps, the selection is reset to the manager's current descriptor and the
 * preview is reloaded. Failures fall back to the descriptor named "Default".
 */
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using log4net;
using Prism.Commands;
using Prism.Mvvm;
using BRAVEBEX.Definitions.Dialog;
using BRAVEBEX.Maps.Basemaps;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;

namespace BRAVEBEX.Maps.MapManagement.ViewModels
{
    class MapSelectionVM : BindableBase
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MapSelectionVM));

        private readonly IDialogService _dialogService;
        private readonly BasemapManager _basemapManager;
        private readonly Map _previewMap;

        public ObservableCollection<BasemapDescriptor> BasemapDescriptors => _basemapManager.BasemapDescriptors;

        public CollectionViewSource FilteredBasemapDescriptors { get; }

        private BasemapDescriptor _selectedBasemapDescriptor;
        public BasemapDescriptor SelectedBasemapDescriptor
        {
            get { return _selectedBasemapDescriptor; }
            set { SetProperty(ref _selectedBasemapDescriptor, value); }
        }

        public DelegateCommand ApplyBasemapCommand { get; }

        public MapView PreviewMapView { get; }

        public MapSelectionVM(BasemapManager basemapManager, IDialogService dialogService)
        {
            _dialogService = dialogService;
            _basemapManager = basemapManager;

            FilteredBasemapDescriptors = new CollectionViewSource();
            FilteredBasemapDescriptors.Source = BasemapDescriptors;
            // Filtering is by name suffix only, e.g. "Streets_Labels" is hidden while "Streets"
            // stays listed; items that are not a BasemapDescriptor keep the default acceptance.
            FilteredBasemapDescriptors.Filter += IgnoreLabels;

            basemapManager.StoredBasemapsChanged += SelectCurrentBasemap;
            ApplyBasemapCommand = new DelegateCommand(OnApplyBasemapCommand);
            _previewMap = new Map(SpatialReferences.WebMercator);

            // Interaction is disabled and wrap-around is off, so the preview only moves through
            // SetViewpoint in LoadSelectedBasemap.
            PreviewMapView = new MapView
            {
                InteractionOptions = new MapViewInteractionOptions { IsEnabled = false },
                Map = _previewMap,
                WrapAroundMode = WrapAroundMode.Disabled,
            };
        }

        private void IgnoreLabels(object sender, FilterEventArgs e)
        {
            if (e.Item is BasemapDescriptor descriptor)
            {
                e.Accepted = !descriptor.Name.EndsWith("_Labels");
            }
        }

        /// <summary>
        /// A null selection is ignored. If making the selection current throws, the selection
        /// switches to the first descriptor named "Default" and that one is applied instead.
        /// </summary>
        private async void OnApplyBasemapCommand()
        {
            try
            {
                if (SelectedBasemapDescriptor != null)
                {
                    await _basemapManager.SetCurrentBasemapDescriptor(SelectedBasemapDescriptor);
                }
            }
            catch (Exception ex)
            {
                SelectedBasemapDescriptor = BasemapDescriptors.Where(x => x.Name == "Default").First();
                await _basemapManager.SetCurrentBasemapDescriptor(SelectedBasemapDescriptor);
            }
        }   

        /// <summary>
        /// Always sets the selection to the current descriptor. Returns that descriptor's position
        /// in the unfiltered BasemapDescriptors, or -1 when there is no current descriptor or it is
        /// not in the list.
        /// </summary>
        public int InitializeBasemaps()
        {
            SelectedBasemapDescriptor = _basemapManager.CurrentBasemapDescriptor;
            var basemapIndex = -1;
            if (_basemapManager.CurrentBasemapDescriptor != null)
            {
                basemapIndex = BasemapDescriptors.IndexOf(_basemapManager.CurrentBasemapDescriptor);
            }

            return basemapIndex;
        }

        private async void SelectCurrentBasemap()
        {
            SelectedBasemapDescriptor = _basemapManager.CurrentBasemapDescriptor;
            // Preview view is not refreshed on map file/directory changes.
            // To see the updates we refresh manually.
            await LoadSelectedBasemap();
        }

        /// <summary>
        /// Applies the selection to the preview map, then zooms to its extents when GetExtents
        /// returns any. On an exception the selection becomes "Default" and the method calls itself
        /// again; if the failing descriptor already was "Default" it stops, so each failure chain
        /// retries at most once.
        /// </summary>
        private async Task LoadSelectedBasemap()
        {
            if (SelectedBasemapDescriptor != null)
            {
                try
                {
                    await _basemapManager.ApplyBasemap(PreviewMapView.Map, SelectedBasemapDescriptor);

                    var extents = BasemapManager.GetExtents(PreviewMapView.Map, SelectedBasemapDescriptor);
                    if (extents is not null)
                    {
                        PreviewMapView.SetViewpoint(new Viewpoint(extents));
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Error loading basemap preview: " + ex.Message);
                    bool defaultFailed = SelectedBasemapDescriptor.Name == "Default";
                    // Reset basemap to default and show it, unless the default itself failed.
                    SelectedBasemapDescriptor = _basemapManager.BasemapDescriptors.Where(x => x.Name == "Default").First();
                    if (!defaultFailed)
                        await LoadSelectedBasemap();
                }
            }
        }
        /// <summary>
        /// Called when the user picks an entry; only the preview changes, the manager's current
        /// basemap does not.
        /// </summary>
        internal async void OnBasemapSelectedByUser(BasemapDescriptor basemapDescriptor)
        {
            SelectedBasemapDescriptor = basemapDescriptor;

            await LoadSelectedBasemap();
        }
    }
}
