using GenericViews.Dialogs;
using log4net;
using Prism.Commands;
using System;
using System.IO;
using System.Linq;
using BRAVEBEX.Definitions.Elevation;
using BRAVEBEX.Definitions.Localization;
using BRAVEBEX.Definitions.Workspace;
using BRAVEBEX.Maps.ESRI;
using BRAVEBEX.Maps.Elevation;
using Esri.ArcGISRuntime.Mapping;
using BRAVEBEX.Definitions.Dialog;
using BRAVEBEX.Definitions.General;

#nullable enable

namespace BRAVEBEX.Maps.MapManagement.ViewModels
{
    /// <summary>
    /// Backs the list of user elevation files. It supports importing a file, centering both views
    /// on a file, toggling its visualization and moving it to the recycle bin.
    /// </summary>
    class MapUserElevationVM : QSINotifyPropertyChanged
	{
		private IElevationManager _elevationManager;
		private readonly IMessageBoxService _messageBoxService;
        private readonly IDialogService _dialogService;

		private readonly EsriViews _mainMapViews;

        #region Statics

        private static readonly ILog log = LogManager.GetLogger(typeof(MapUserElevationVM));

        #endregion Statics

		#region statuses
		public ElevationSceneLayerManager ElevationSceneLayerManager { get; }

		#endregion statuses

		#region Commands

		DelegateCommand? _importElevationFileCommand;
        /// <summary>
        /// Commands are created on first access and then reused, so every binding gets the same
        /// instance.
        /// </summary>
        public DelegateCommand ImportElevationFileCommand => _importElevationFileCommand ?? (_importElevationFileCommand = new DelegateCommand(ImportElevationFileAsync));

		DelegateCommand<object>? _selectFileCommand;
		public DelegateCommand<object> SelectFileCommand => _selectFileCommand ?? (_selectFileCommand = new DelegateCommand<object>(OnFileSelected));

		DelegateCommand<ElevationSceneRasterFile>? _toggleVisibleCommand;
		public DelegateCommand<ElevationSceneRasterFile> ToggleVisibleCommand => _toggleVisibleCommand ?? (_toggleVisibleCommand = new DelegateCommand<ElevationSceneRasterFile>(OnToggleFileVisible));

		DelegateCommand<ElevationSceneRasterFile>? _removeFileCmd;
		public DelegateCommand<ElevationSceneRasterFile> RemoveFileCmd => _removeFileCmd ?? (_removeFileCmd = new DelegateCommand<ElevationSceneRasterFile>(OnRemoveFile));

		#endregion Commands

		#region .ctor



		public MapUserElevationVM(EsriViews mainMapContext, IElevationManager elevationManager,
			ElevationSceneLayerManager elevationSceneLayerManager, IMessageBoxService messageBoxService,
            IDialogService dialogService)
        {
            ElevationSceneLayerManager = elevationSceneLayerManager;
			_elevationManager = elevationManager;
			_messageBoxService = messageBoxService;
            _dialogService = dialogService;
			_mainMapViews = mainMapContext;
		}

		private bool _isInitialized = false;
		/// <summary>
		/// Shows the elevation manager's last error at most once per instance. Later calls do
		/// nothing.
		/// </summary>
		public void Init()
		{
			if (!_isInitialized)
			{
				if (!string.IsNullOrEmpty(_elevationManager.LastError))
				{
					// alert about errors
					_messageBoxService.Notify(GenericViews.GenericMessageBox.QSMessageBoxType.Important, _elevationManager.LastError);
				}

				_isInitialized = true;
			}
		}

		#endregion .ctor

		#region user area
		#region commands methods
		/// <summary>
		/// Command that imports a file
		/// </summary>
		private void ImportElevationFileAsync()
		{
			// get File Path from User
			var (result, filePath) = _dialogService.GetFilePathFromUser("Open Elevation file:", "", "", false);

			if (result)
			{
				return;
			}

			// try to add File to Database
			(var success, var status) = _elevationManager.ImportElevationFile(filePath);
			

			// The localized text is a format string; status fills its placeholder, and the
			// existing comment treats it as the conflicting file name.
			string alreadyExistsQuestion = Language.GenericDialog_FilenameAlreadyExistsDoYouWantToImportAs;

			// if not added to database cause File with this name already exists ask User if he want to import it as other
			if (!success)
			{
				// check if filename enought for User to make decision what to do with file;
				string loc_Question = string.Format(@alreadyExistsQuestion, status);

				_messageBoxService.Notify(
					GenericViews.GenericMessageBox.QSMessageBoxType.Question, // type of ButtonBox
					loc_Question, // question
					Language.Generic_Yes, "", Language.Generic_No, (result) => // if Yes than import file one more time but in "Add" AddMode
					{
						if (result == GenericViews.GenericMessageBox.QSMessageBoxResult.Yes)
						{
							(success, status) = _elevationManager.ImportElevationFile(filePath, true);
							if (!string.IsNullOrEmpty(status))
								_messageBoxService.Notify(GenericViews.GenericMessageBox.QSMessageBoxType.Important, status);
						}
					});
			}
			
			// if not added because error show alert
			else if (!string.IsNullOrEmpty(status))
            {
				_messageBoxService.Notify(GenericViews.GenericMessageBox.QSMessageBoxType.Important, status);
            }
		}

		/// <summary>
		/// Command that centers the map and scene views on the extent of an elevation file
		/// </summary>
		/// <param name="file">File whose extent is navigated to</param>


		private void OnCenterView(ElevationSceneRasterFile file)
		{
            try
            {
                // The map view goes to the full extent of the file's map bounds layer. The scene
                // view goes to the full extent of the matching scene bounds layer.
                _mainMapViews.MapView.SetViewpointGeometryAsync(file.BoundsVisualizingMapLayer.FullExtent);

                _mainMapViews.SceneView.SetViewpoint(new Viewpoint(file.BoundsVisualizingSceneLayer.FullExtent));
            }
            catch (Exception)
            {
            }
		}

		/// <summary>
		/// The parameter is untyped, so anything other than an ElevationSceneRasterFile is ignored.
		/// </summary>
		public void OnFileSelected(object parameter)
		{
			if (parameter is ElevationSceneRasterFile file)
			{
				OnCenterView(file);
			}
        }

		/// <summary>
		/// Command that hides and shows imagery in EsriMap
		/// </summary>
		/// <param name="file">File to show or hide</param>
		private void OnToggleFileVisible(ElevationSceneRasterFile file)
		{
			// Only the flag is flipped; showing or hiding the imagery is left to the IsVisualized
			// setter.
			file.IsVisualized = !file.IsVisualized;
		}

		private void OnRemoveFile(ElevationSceneRasterFile file)
		{
			_messageBoxService.Notify(GenericViews.GenericMessageBox.QSMessageBoxType.YesNo, $"Do you really want to move '{Path.GetFileNameWithoutExtension(file.FilePath)}' to the recycle bin?", Language.Generic_Yes, "", Language.Generic_No, result =>
			{
				if (result == GenericViews.GenericMessageBox.QSMessageBoxResult.Yes)
				{
					// The manager's own entry is found by FilePath rather than passing the bound
					// item. First throws if no user file has that path.
					_elevationManager.MoveFileToRecycleBin(_elevationManager.UserFiles.First(f => f.FilePath == file.FilePath));
				}
			});
		}
        #endregion
		#endregion user area
	}
}
