/*
 * Manages the list of user overlay files (GeoTIFF, JPEG or mobile map packages) for the map views.
 * Import, removal and centering all go through the shared UserOverlaysManager. Selecting a layer
 * moves both the 2D map view and the 3D scene view to that layer's extent. Removing a single file
 * also moves it to the recycle bin after a delay, while removing all files only takes them out of
 * the manager.
 */
using BRAVEBEX.Definitions.Dialog;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Definitions.Infrastructure;
using BRAVEBEX.Maps.ESRI;
using BRAVEBEX.Maps.Manager;
using Esri.ArcGISRuntime.Mapping;
using GenericViews.GenericMessageBox;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO.Abstractions;
using System.Windows;
using GenericViews.Dialogs;
using log4net;

namespace BRAVEBEX.Maps.MapManagement.ViewModels
{
    /// <summary>
    /// Holds two selections: SelectedFile is the file the user has chosen, and SelectedFileLayer
    /// triggers a one-time recenter.
    /// </summary>
    internal class MapUserOverlayVM : QSINotifyPropertyChanged
    {
        private Prism.Commands.DelegateCommand _importFileCommand;
        public Prism.Commands.DelegateCommand ImportFileCommand
        {
            get
            {
                return _importFileCommand ?? (_importFileCommand = new Prism.Commands.DelegateCommand(OnImportFile));
            }
        }

        private Prism.Commands.DelegateCommand _removeSelectedFileCommand;
        public Prism.Commands.DelegateCommand RemoveSelectedFileCommand
        {
            get
            {
                return _removeSelectedFileCommand ?? (_removeSelectedFileCommand = new Prism.Commands.DelegateCommand(OnRemoveSelectedFile));
            }
        }

        private Prism.Commands.DelegateCommand _removeAllFilesCommand;
        public Prism.Commands.DelegateCommand RemoveAllFilesCommand
        {
            get
            {
                return _removeAllFilesCommand ?? (_removeAllFilesCommand = new Prism.Commands.DelegateCommand(OnRemoveAllFiles));
            }
        }
        private readonly UserOverlaysManager _userOverlaysManager;
        public UserOverlaysManager UserOverlaysManager { get => _userOverlaysManager; }

        private readonly EsriViews _mainMapViews;

        private UserOverlayFile _selectedFile;
        public UserOverlayFile SelectedFile
        {
            get
            {
                return _selectedFile;
            }
            set
            {
                SetProperty(ref _selectedFile, value);
            }
        }

        /// <summary>
        /// Guards OnImportFile so that only one file dialog and import can run at a time.
        /// </summary>
        private bool _isImporting = false;

        private UserOverlayLayer _selectedFileLayer;
        public UserOverlayLayer SelectedFileLayer
        {
            get
            {
                return _selectedFileLayer;
            }
            set
            {
                SetProperty(ref _selectedFileLayer, value);
            }
        }

        public bool IsImporting
        {
            get => _isImporting;
            private set => SetProperty(ref _isImporting, value);
        }

        private readonly IOperatingSystemAccessService _osAccessService;
        private readonly IMessageBoxService _messageBoxService;
        private readonly IFileSystem _fileSystem;
        private readonly IDialogService _dialogService;

        public MapUserOverlayVM(
            EsriViews mainMapContext,
            UserOverlaysManager userOverlaysManager,
            IOperatingSystemAccessService osAccessService,
            IMessageBoxService messageBoxService,
            IFileSystem fileSystem,
            IDialogService dialogService)
        {
            _userOverlaysManager = userOverlaysManager;
            _mainMapViews = mainMapContext;
            _osAccessService = osAccessService;
            _messageBoxService = messageBoxService;
            _fileSystem = fileSystem;
            _dialogService = dialogService;
        }

        private bool _isInitialized;
        /// <summary>
        /// Can be called repeatedly, but it only has an effect once: the manager's LastError is
        /// shown the first time and never again.
        /// </summary>
        public void Init()
        {
            if (_isInitialized)
                return;
            _isInitialized = true;

            if (!string.IsNullOrEmpty(_userOverlaysManager.LastError))
                _messageBoxService.Notify(QSMessageBoxType.Error, _userOverlaysManager.LastError);

        }

        /// <summary>
        /// Each chosen layer centers the views once, and the property is then cleared so it does
        /// not stay selected.
        /// </summary>
        public void OnSelectionChanged()
        {
            if(SelectedFileLayer != null)
            {
                OnCenterView(SelectedFileLayer);
                SelectedFileLayer = null;
            }
        }

        private void OnCenterView(UserOverlayLayer layer)
        {
            // Both extents must be available. If either is null, neither view moves, so the 2D and
            // 3D views never end up out of step.
            var mapExtent = _userOverlaysManager.GetMapExtent(layer);
            var sceneExtent = _userOverlaysManager.GetSceneExtent(layer);
            if (mapExtent != null && sceneExtent != null)
            {
                // This call is not awaited. The scene view is updated without waiting for the map
                // view's animation to finish.
                _mainMapViews.MapView.SetViewpointGeometryAsync(mapExtent);
                _mainMapViews.SceneView.SetViewpoint(new Viewpoint(sceneExtent));
            }
        }

        // RemoveSelectedFile
        public async void OnRemoveSelectedFile()
        {
            // The selection is cleared before removal so that the bound view no longer points at a
            // file that is being removed.
            var removedFile = SelectedFile;
            SelectedFile = null;
            SelectedFileLayer = null;
            if (removedFile != null)
            {
                _userOverlaysManager.RemoveFile(removedFile);

                // Force GC to collect overlays
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // The file is moved to the recycle bin only after the manager has dropped it, a
                // collection has run and ten seconds have passed. Because this method is async
                // void, the command returns before the move happens, and any exception from it
                // does not reach the caller.
                await Task.Delay(10000);

                _osAccessService.MoveToRecycleBin(removedFile.FilePath);
            }
        }

        // RemoveAllFiles
        public async void OnRemoveAllFiles()
        {
            SelectedFile = null;
            SelectedFileLayer = null;
            // Files are removed from the end of the list, one at a time, until the list is empty.
            // The files themselves stay on disk.
            while (_userOverlaysManager.UserFiles.Any())
            {
                var file = _userOverlaysManager.UserFiles.Last();
                _userOverlaysManager.RemoveFile(file);
            }
        }


        private static readonly ILog _log = LogManager.GetLogger(typeof(MapUserOverlayVM));
        public async void OnImportFile()
        {
            if (IsImporting)
                return;
            IsImporting = true;

            // Item1 of the result is true when the user cancels the dialog, and Item2 holds the
            // chosen path.
            var dialogRes = _dialogService.GetFilePathFromUser("Import GeoTIFF, JPEG or ESRI Mobile Map Package", "GeoTIFF|*.tif|MMPK|*.mmpk|JPEG|*.jpg");
            var isAborted = dialogRes.Item1;
            var filePath = dialogRes.Item2;
            if (isAborted)
            {
                _log.Info("Aborted overlay import");
            }
            else
            {
                // Import file
                (bool wasSuccess, string errorMessage) = await _userOverlaysManager.ImportOverlayFile(filePath);
                // The error message and the success flag are checked separately, so a message can
                // be shown even for an import that still succeeded.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    _log.Info("Error encountered during import: " + errorMessage);
                    _messageBoxService.Notify(QSMessageBoxType.Error, errorMessage);
                }
                if (wasSuccess)
                {
                    // Select newly added file
                    var newFile = _userOverlaysManager.UserFiles.Last();
                    SelectedFile = newFile;
                    SelectedFileLayer = newFile.Layers.First();
                }
            }
            IsImporting = false;
        }
    }
}
