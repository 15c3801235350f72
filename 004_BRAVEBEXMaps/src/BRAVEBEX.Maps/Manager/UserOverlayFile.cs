/*
 * Bindable description of one loaded overlay file, holding its path, its type and the layers read
 * from it. The path and layers are set by the constructor and the type by a required initializer,
 * so none of them change afterwards.
 */
using Prism.Mvvm;
using System.Collections.Generic;
using System.IO;

namespace BRAVEBEX.Maps.Manager
{
	class UserOverlayFile : BindableBase
	{
		private FileType _fileType;
		public required FileType FileType
		{
			get => _fileType;
			init => SetProperty(ref _fileType, value);
		}

		private string _filePath;
		public string FilePath => _filePath;

		/// <summary>
		/// If the path is null, Path.GetFileName returns null here.
		/// </summary>
		public string FileName => Path.GetFileName(_filePath);

		private IReadOnlyList<UserOverlayLayer> _layers;
		public IReadOnlyList<UserOverlayLayer> Layers
		{
			get => _layers;
			init => SetProperty(ref _layers, value);
		}

		public UserOverlayFile(string filePath, IReadOnlyList<UserOverlayLayer> layers)
		{
			this._filePath = filePath;
			this._layers = layers;
		}
	}
}
