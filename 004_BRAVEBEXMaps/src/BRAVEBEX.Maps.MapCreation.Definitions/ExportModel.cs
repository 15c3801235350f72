/*
 * Holds the bindable state of the export dialog: the selected basemap, its levels of detail, the
 * chosen maximum level, tile counts, the size text and the orientation. Most setters raise a
 * change notification only when the value actually changes, so bound views are not refreshed
 * needlessly.
 */
using Esri.ArcGISRuntime.ArcGISServices;
using Esri.ArcGISRuntime.Geometry;
using BRAVEBEX.Maps.Basemaps;
using System;
using System.Collections.Generic;
using BRAVEBEX.Definitions.General;

namespace BRAVEBEX.Maps.MapCreation.Definitions
{
	internal class ExportModel : QSINotifyPropertyChanged
	{
		private BasemapDescriptor _showntExportMap;
		/// <summary>
		/// Notifies only for a non-null basemap; assigning null stores it silently.
		/// </summary>
		public BasemapDescriptor ShownExportMap { get { return _showntExportMap; } set { _showntExportMap = value; if (value != null) OnPropertyChanged("ShownExportMap"); } }

		private List<LevelOfDetail> _shownLodList;
		/// <summary>
		/// Always notifies, even when the same list reference is assigned again.
		/// </summary>
		public List<LevelOfDetail> ShownLODList { get { return _shownLodList; } set { _shownLodList = value; OnPropertyChanged("ShownLODList"); } }

		/// <summary>
		/// Starts at -1, which is below any valid list index.
		/// </summary>
		private int _maxLodIndex = -1;
		public int MaxLODIndex { get { return _maxLodIndex; } set { if (_maxLodIndex != value) { _maxLodIndex = value; OnPropertyChanged("MaxLODIndex"); } } }

		private int _tilesCount;
		public int TilesCount { get { return _tilesCount; } set { if (_tilesCount != value) { _tilesCount = value; OnPropertyChanged("TilesCount"); } } }

		private string _mapSize = string.Empty;

		public string MapSize { get { return _mapSize; } set { if (_mapSize == null || !_mapSize.Equals(value)) { _mapSize = value; OnPropertyChanged("MapSize"); } } }
		

		private long _estTileCount;
		public long EstTileCount { get { return _estTileCount; } set { if (_estTileCount != value) { _estTileCount = value; OnPropertyChanged("EstTileCount"); } } }

		private bool _landscape = true;
		public bool Landscape { get { return _landscape; } set { if (_landscape != value) { _landscape = value; OnPropertyChanged("Landscape"); } } }



	}
}
