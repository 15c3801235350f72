/*
 * Represents one user elevation file whose bounds are drawn by a map raster layer and a scene
 * raster layer. IsVisualized sets both layers' visibility together. Changing IsActive publishes an
 * activation request with the file path, and switching it on also turns visualization on.
 */
using System.IO;
using System.IO.Abstractions;
using Esri.ArcGISRuntime.Mapping;
using Prism.Events;
using Prism.Mvvm;
using BRAVEBEX.Definitions.Elevation;
using BRAVEBEX.Maps.Abstractions;

namespace BRAVEBEX.Maps.Elevation
{
    internal class ElevationSceneRasterFile : BindableBase, IElevationRasterFile
    {
        bool _isActive;
        readonly IEventAggregator _eventAggregator;

        string _filePath;
        /// <summary>
        /// Only a real change raises notifications and the request event. Going from inactive to
        /// active shows the bounds before the flag changes, while deactivating leaves visibility as
        /// it is.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (value != _isActive)
                {
                    if (!_isActive && value)
                    {
                        IsVisualized = true;
                    }
                    _isActive = value;
                    this.RaisePropertyChanged(nameof(IsActive));
                    _eventAggregator.GetEvent<CustomElevationFileActiveChangeRequested>()
                        .Publish((_filePath, value));
                }
            }
        }
        public string FilePath => _filePath;

        public string FileName => Path.GetFileName(_filePath);

        private bool _isVisualized;
        /// <summary>
        /// The layers' visibility is assigned even when SetProperty finds the value unchanged.
        /// </summary>
        public bool IsVisualized
        {
            get => _isVisualized;
            set
            {
                SetProperty(ref _isVisualized, value);
                if (BoundsVisualizingMapLayer is not null)
                {
                    BoundsVisualizingMapLayer.IsVisible = value;
                }
                if (BoundsVisualizingSceneLayer is not null)
                {
                    BoundsVisualizingSceneLayer.IsVisible = value;
                }
            }
        }

        private RasterLayer _boundsVisualizingMapLayer;
        public RasterLayer BoundsVisualizingMapLayer => _boundsVisualizingMapLayer;

        private RasterLayer _boundsVisualizingSceneLayer;
        public RasterLayer BoundsVisualizingSceneLayer => _boundsVisualizingSceneLayer;

        /// <summary>
        /// Both layers are dereferenced here, so neither may be null. They start hidden because the
        /// visualized flag defaults to false.
        /// </summary>
        public ElevationSceneRasterFile(string filePath, RasterLayer elevationBoundsMapLayer, RasterLayer elevationBoundsSceneLayer,  IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _filePath = filePath;
            _boundsVisualizingMapLayer = elevationBoundsMapLayer;
            _boundsVisualizingSceneLayer = elevationBoundsSceneLayer;  
            _boundsVisualizingMapLayer.IsVisible = _isVisualized;
            _boundsVisualizingSceneLayer.IsVisible = _isVisualized;
        }
    }
}
