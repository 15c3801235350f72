/*
 * Supplies elevation data from a tiled dataset, one tile per whole-degree cell of latitude and
 * longitude. Requested areas are mapped to tile ids and checked against a sorted list of every
 * tile in the dataset. Missing tiles are downloaded as lzip-compressed files into the temp
 * directory, unpacked, verified and moved into the local directory. FetchElevationAsync parses the
 * tile holding a point, plus any required north, east and northeast neighbours, on background
 * tasks and interpolates the height across them. Lists guarded by _loadedTilesLock track tiles
 * being parsed and cache up to four parsed tiles, and a separate list makes concurrent downloads
 * of one tile wait for each other.
 */
using System.IO.Abstractions;
using GenericViews.Dialogs;
using log4net;
using Prism.Events;
using BRAVEBEX.Definitions.Elevation;
using BRAVEBEX.Definitions.Localization;
using BRAVEBEX.Definitions.Web;
using BRAVEBEX.Maps.Abstractions;
using SharpCompress.Compressors;
using SharpCompress.Compressors.LZMA;

namespace BRAVEBEX.Maps.Elevation.DataProviders.ALOS
{
	internal class AlosDataProvider : ITiledElevationDataProvider, IDisposable
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(AlosDataProvider));

		readonly IEventAggregator _eventAggregator;
		readonly IMessageBoxService? _messageBoxService;
		readonly IFileSystem _fileSystem;  
		readonly IElevationTileVerifier _tileVerifier;
		/// <summary>
		/// Directory holding the unpacked tile files, taken from the settings; it is created on
		/// demand by UpdateLocalElevationFiles.
		/// </summary>
		readonly string _localDirPath;
		readonly IHttpClient _httpClient;

		/// <summary>
		/// Guards _loadedTiles and _loadingTileIds, which FetchElevationAsync reads and changes
		/// from concurrent calls.
		/// </summary>
		private readonly object _loadedTilesLock = new object();
		/// <summary>
		/// Cache of tile ids with an unpacked file on disk. UpdateLocalElevationFiles rebuilds it
		/// from a directory scan, CheckIfDownloaded appends to it, and HasLocalFile reads only this
		/// list, never the disk.
		/// </summary>
		private readonly List<TileId> _localTileIds = new List<TileId>();
		/// <summary>
		/// Parsed tiles kept between FetchElevationAsync calls, ordered from least to most recently
		/// used and trimmed to four entries.
		/// </summary>
		private readonly List<TileImage> _loadedTiles = new List<TileImage>();
		/// <summary>
		/// Tiles that a DownloadTile call is currently fetching; other calls for the same tile wait
		/// while the id is listed.
		/// </summary>
		private readonly List<TileId> _downloadingTileIds = new List<TileId>();
		/// <summary>
		/// Tiles that one FetchElevationAsync call has claimed for parsing, so that other calls
		/// wait instead of parsing them again.
		/// </summary>
		private readonly List<TileId> _loadingTileIds = new List<TileId>();

		public string Name => "ALOS";
		public string Description => "ALOS World 3D - 30m (AW3D30), Version 4.0";
		public string Url => "https://www.eorc.jaxa.jp/ALOS/en/dataset/aw3d30/aw3d30_e.htm";

		/// <summary>
		/// Packed files use the lzip format and are decompressed with SharpCompress's LZipStream.
		/// </summary>
		private readonly string _tileFileExtensionPacked = ".lz";
		private readonly string _tileFileExtensionUnpacked = ".tif";
		/// <summary>
		/// Concatenated directly with the tile name and packed extension to form the download URL,
		/// with no separator added.
		/// </summary>
		private readonly string _remoteDirPath = AlosTileNames.ServerDirectory;
		/// <summary>
		/// Sorted with TileIdComparer so that IsTileIdInDataset can binary-search it.
		/// </summary>
		private readonly TileId[] _allPossibleTilesSorted;

		public AlosDataProvider(
			ElevationSettings settings, 
			IElevationTileVerifier tileVerifier, 
			IEventAggregator eventAggregator, 
			IMessageBoxService messageBoxService,
			IHttpClient httpClient,
			IFileSystem fileSystem)
		{
			_eventAggregator = eventAggregator;
			_messageBoxService = messageBoxService;
			_fileSystem = fileSystem;
			_tileVerifier = tileVerifier;
			_localDirPath = settings.DefaultDemDirectory;
			_httpClient = httpClient;

			// Built once here; every dataset membership check depends on it.
			_allPossibleTilesSorted = InitPossibleTiles();
		}

		/// <summary>
		/// Converts every tile name of the dataset into a TileId and returns them in
		/// latitude-then-longitude order.
		/// </summary>
		private TileId[] InitPossibleTiles()
		{
			TileId[] tilesSorted = new TileId[AlosTileNames.AllPossibleTiles.Length];
            for (int i = 0; i < AlosTileNames.AllPossibleTiles.Length; i++)
            {
                tilesSorted[i] = TileId.FromTileName(AlosTileNames.AllPossibleTiles[i]);
            }
            //sortiert Kachelnamen nach Lat und Lon
            Array.Sort(tilesSorted, new TileIdComparer());
			return tilesSorted;
        }

        /// <summary>
        /// Updates the tile filename cache.
        /// </summary>
        private void UpdateLocalElevationFiles()
		{
			// Creating the directory first keeps the scan below from failing on a first run with
			// no data directory.
			if (!_fileSystem.Directory.Exists(_localDirPath))
			{
				_fileSystem.Directory.CreateDirectory(_localDirPath);

			}
			var info = _fileSystem.DirectoryInfo.New(_localDirPath);
			var fileInfoArr = info?.GetFiles("*" + _tileFileExtensionUnpacked);
			// Full rebuild from disk: ids whose files have since vanished are dropped, and only
			// files with the unpacked extension are counted.
			_localTileIds.Clear();
			if (fileInfoArr != null)
			{
				foreach (var fileInfo in fileInfoArr)
				{
                    string tileName = _fileSystem.Path.GetFileNameWithoutExtension(fileInfo.FullName);
                    _localTileIds.Add(TileId.FromTileName(tileName));
				}
			}
		}

        /// <summary>
        /// Checks whether a file for the given tile has already been downloaded.
        /// </summary>
        private bool CheckIfDownloaded(TileId tileId)
        {
			// Besides answering, this records a found tile in _localTileIds, so a later
			// HasLocalFile sees it without a rescan.
			if(_fileSystem.Directory.Exists(_localDirPath))
			{
                string unpackedFileName = tileId.ToTileName() + _tileFileExtensionUnpacked;
                string unpackedFilePath = _fileSystem.Path.Combine(_localDirPath, unpackedFileName);
                if (_fileSystem.File.Exists(unpackedFilePath))
                {
                    // Prevents duplicate ids when the same tile is checked repeatedly.
                    if (!_localTileIds.Contains(tileId))
                    {
                        _localTileIds.Add(tileId);
                    }
                    return true;
                }
            }
			return false;
        }

        /// <summary>
        /// Determine which tile files are required to cover the requested rectangle
        /// </summary>
        public TileId[] DetermineRequiredTileFiles(double lonLeft, double lonRight, double latUp, double latDown)
		{
			// Counts whole-degree columns touched by the range, e.g. left 7.3 and right 9.1 give
			// ceil 10 minus floor 7 = 3 columns (7, 8, 9), while right exactly 9.0 gives only 2
			// columns (7, 8).
			int GetWidthOfGridInDegree(double left, double right)
			{
				int widthCeiling = (int)Math.Ceiling(right);
				int widthFloor = (int)Math.Floor(left);
				int width = Math.Abs(widthCeiling - widthFloor);
				return width;
			}

			int GetHeightOfGridInDegree(double down, double up)
			{
				int heightCeiling = (int)Math.Ceiling(up);
				int heightFloor = (int)Math.Floor(down);
				int height = Math.Abs(heightCeiling - heightFloor);
				return height;
			}

			var width = GetWidthOfGridInDegree(lonLeft, lonRight);
			var height = GetHeightOfGridInDegree(latDown, latUp);

			// The grid starts at the floored southern and western edges; each integer (lat, lon)
			// pair becomes a tile id, and ids absent from the dataset list are skipped.
			var startLat = (int)Math.Floor(latDown);
			var startLon = (int)Math.Floor(lonLeft);
			var tileFileList = new List<TileId>();
			for(var i = startLat; i < startLat + height; i++)
			{
                for (var j = startLon; j < startLon + width; j++)
                {
					var tileId = TileId.FromCoordinates(i, j);
					if (IsTileIdInDataset(tileId))
					{
						tileFileList.Add(tileId);
					}
                }
            }

			return tileFileList.ToArray();
		}

		/// <summary>
		/// Check if tile is available
		/// </summary>
		/// <param name="tileId">Tile id</param>
		/// <returns></returns>
		public bool HasLocalFile(TileId tileId)
		{
			// Reflects only the cache, so it stays false for a file on disk until
			// UpdateLocalElevationFiles or CheckIfDownloaded has recorded it.
			return _localTileIds.Contains(tileId);
		}

		/// <summary>
		/// Downloads all given tiles and additionally neighbors if they have
		/// not yet been downloaded.
		/// </summary>
		public async Task<bool> DownloadTilesIfNotYetDownloadedAsync(
			IReadOnlyCollection<TileId> tileIds)
        {
			// Results are AND-combined, so a single failure makes the whole call return false, but
			// the remaining tiles are still attempted, one after another.
			bool success = true;
			
            foreach (var tileId in tileIds)
            {
				success &= await DownloadTile(tileId);

				// Neighbours are fetched too because the Requires… methods below can ask for the
				// north, east or northeast tile when a point lies in an edge pixel.
				var (tileN, tileE, tileNE) = tileId.GetNeighboringTiles();

				if (IsTileIdInDataset(tileN)) success &= await DownloadTile(tileN);
				if (IsTileIdInDataset(tileE)) success &= await DownloadTile(tileE);
                if (IsTileIdInDataset(tileNE)) success &= await DownloadTile(tileNE);
            }
			return success;
        }

        public IReadOnlyCollection<string> GetDownloadedFiles()
		{
			// Rescans the disk first, then returns full paths of the unpacked files in the local
			// directory.
			UpdateLocalElevationFiles();
			var list = new List<string>();
			foreach(TileId tileId in _localTileIds)
			{
				string name = tileId.ToTileName();
				list.Add(_fileSystem.Path.Combine(_localDirPath, name + _tileFileExtensionUnpacked));
			}
			return list;
		}

		public string GetLocalDirectory() => _localDirPath;

		/// <summary>
		/// Checks existence, then the verifier, then parses, opening the file separately for the
		/// check and for parsing. The status stays ERROR when the parser returns null. It runs on a
		/// pool thread from FetchElevationAsync.
		/// </summary>
		private (ElevationTileFileStatus status, TileImage? tileImage) LoadTile(TileId tileId)
		{
			ElevationTileFileStatus status = ElevationTileFileStatus.ERROR;

            string tileName = tileId.ToTileName();
            string unpackedFileName = tileName + _tileFileExtensionUnpacked;
            string unpackedFilePath = _fileSystem.Path.Combine(_localDirPath, unpackedFileName);

            if (!_fileSystem.File.Exists(unpackedFilePath))
			{
				status = ElevationTileFileStatus.NOT_FOUND;
				return (status, null);
			}

			if (!ValidateChecksum(tileName, unpackedFilePath))
			{
				status = ElevationTileFileStatus.CORRUPTED;
				return (status, null);
            }

			TileImage? tileImage = null;
			using(FileSystemStream unpackedFs = _fileSystem.File.OpenRead(unpackedFilePath))
			{
				tileImage = AlosTileParser.ParseTileFile(tileId, tileName, unpackedFs);
			}

			if (tileImage != null)
			{
				status = ElevationTileFileStatus.AVAILABLE;
			}

			return (status, tileImage);
		}

        /// <summary>
        /// Determines Tile file name based on WGS84 geo coordinats (ETRS89).
        /// </summary>
        public string CoordinatesToFileName(double lat, double lon)
		{
			// Returns a bare file name, not a path, built the same way as the names stored in the
			// local directory.
			var tileId = TileId.FromCoordinates(lat, lon);
			string tileName = tileId.ToTileName();
			return tileName + _tileFileExtensionUnpacked;
		}

		public bool IsTileIdInDataset(TileId tileId)
		{
            // BinarySearch returns a non-negative index only when an equal id is found.
            var idx = Array.BinarySearch(_allPossibleTilesSorted, tileId, new TileIdComparer());
			bool hasTileId = idx >= 0;

			return hasTileId;
		}

        /// <summary>
        /// Returns the number of pixels of a JAXA map tile in x (longitude) direction.
        /// </summary>
		/// <remarks>
		/// In the JAXA data set, the northernmost tiles are also divided
		/// into 1800 and 1200 pixels. This makes the calculations quite complicated.
		/// </remarks>
		/// <param name="lat">Latitude</param>
		/// <returns>Number of pixels</returns>
        public int PixelWidthByLatitude(double lat)
        {
			// Example: lat −65.2 gives absLat 65.2, which falls in the 60–70 band and returns
			// 1800; exactly 60 also returns 1800. Absolute latitudes of 90 or more reach the final
			// return of 0.
			double absLat = Math.Abs(lat);

			if (absLat >= 0 && absLat < 60)
			{
                return 3600;
			}
			else if (absLat >= 60 && absLat < 70)
			{
                return 1800;
            }
			else if (absLat >= 70 && absLat < 80)
			{
                return 1200;
            }
			else if (absLat >= 80 && absLat < 90)
            {
                return 600;
            }
			return 0;
		}
        /// <summary>
        /// Returns the number of pixels of a JAXA map tile in y (latitude) direction.
        /// </summary>
        public int PixelHeight()
        {
            // Rows per tile are the same in every latitude band; only the column count varies.
            return 3600;
        }

		/// <summary>
		/// True only when CoordToPixelY puts the point in the last row (index 3599), where
		/// interpolation needs data from the north tile.
		/// </summary>
		public bool RequiresInterpolationWithNTile(double lat, double lon)
		{
            int height = PixelHeight();
            int iy = AlosTileReader.CoordToPixelY(height, lat);
			return iy == height - 1;
        }
        public bool RequiresInterpolationWithETile(double lat, double lon)
        {
            // The column count depends on the latitude band, so the edge test compares against
            // width − 1 of that band, e.g. 1799 at 65°.
            int width = PixelWidthByLatitude(lat);
            int ix = AlosTileReader.CoordToPixelX(width, lon);
            return ix == width - 1;
        }
        /// <summary>
        /// Needs both edges at once: last column and last row.
        /// </summary>
        public bool RequiresInterpolationWithNETile(double lat, double lon)
        {
            int width = PixelWidthByLatitude(lat);
            int height = PixelHeight();

            int ix = AlosTileReader.CoordToPixelX(width, lon);
            int iy = AlosTileReader.CoordToPixelY(height, lat);

            return ix == width - 1 && iy == height - 1;
        }

		/// <summary>
		/// Linear scan; the cache is tiny. Callers in this class call it while holding
		/// _loadedTilesLock.
		/// </summary>
		private bool HasLoadedTile(TileId tileId)
		{
			foreach(var tile in _loadedTiles)
			{
				if(tile.TileId == tileId)
				{
					return true;
				}
			}
			return false;
		}

		private TileImage? GetLoadedTile(TileId tileId)
		{
            foreach (var tile in _loadedTiles)
            {
                if (tile.TileId == tileId)
                {
                    return tile;
                }
            }
            return null;
        }


        /// <summary>
        /// Acts as "a implies b": a slot that is not required always counts as satisfied, whatever
        /// b is.
        /// </summary>
        bool CondEvaluate(bool a, bool b)
		{
			if(!a)
			{
				return !a; //a == false, we don't need to evaluate b
			}
			return b;
		}

		/// <summary>
		/// True when every required slot holds a non-null image; slot 0 is always required by
		/// FetchElevationAsync.
		/// </summary>
		bool AllAvailable(TileImage[] tileImages, bool[] requires)
		{
			bool res = true;
			for(int i = 0; i < tileImages.Length; i++)
			{
				res &= CondEvaluate(requires[i], tileImages[i] != null);
			}
			return res;
        }

        /// <summary>
        /// Each pass takes cached images and claims required tiles that nobody else is parsing, all
        /// under the lock. It then parses the claimed tiles in parallel outside the lock and
        /// releases the claims. If a claimed tile yields no image, the call returns that status at
        /// once with elevation 0. Tiles parsed by another call appear in the cache only when that
        /// call finishes, so the loop polls until they do.
        /// </summary>
        public async Task<(ElevationTileFileStatus status, double elevation)> FetchElevationAsync(
            TileId tileId, TileId tileIdN, TileId tileIdE, TileId tileIdNE, bool requiresN, bool requiresE, bool requiresNE,
            double lat, double lon)
        {
			double elevation = 0;
			//We assume that we don't have the data, we were able to get it later
			ElevationTileFileStatus status = ElevationTileFileStatus.NOT_FOUND;
			// Slot order 0 = tile, 1 = N, 2 = E, 3 = NE matches the argument order of
			// GetHeightInterpolated below.
			TileId[] tileIds = new TileId[] { tileId, tileIdN, tileIdE, tileIdNE};
			TileImage[] tileImages = new TileImage[4];
			// The point's own tile is always required; neighbours only as the caller says.
			bool[] requireds = new bool[] { true, requiresN, requiresE, requiresNE };
			bool[] needsLoading = new bool[4];

			while(!AllAvailable(tileImages, requireds))
			{
                lock (_loadedTilesLock)
                {
					for(int i = 0; i < tileImages.Length; i++)
					{
						tileImages[i] = GetLoadedTile(tileIds[i]);
						// Claim rule: required, not cached and not claimed by a concurrent call; a
						// tile claimed elsewhere is awaited by polling, not parsed twice.
						needsLoading[i] = requireds[i] && !HasLoadedTile(tileIds[i]) && !_loadingTileIds.Contains(tileIds[i]);
						if (needsLoading[i])
						{
							_loadingTileIds.Add(tileIds[i]);
						}
					}

					// When everything is already cached, the loop condition ends the loop right
					// after this pass, with no parsing.
					if(AllAvailable(tileImages, requireds))
					{
						status = ElevationTileFileStatus.AVAILABLE;
					}
                }

				List<Task<(ElevationTileFileStatus, TileImage?)>> tasks = new();
                for (int i = 0; i < tileIds.Length; i++)
                {
					if (needsLoading[i])
					{
                        TileId myTileId = tileIds[i];
                        // Copying the id into a per-iteration local makes each lambda capture its
                        // own tile; capturing i would share one variable across all iterations.
                        tasks.Add(Task.Run(() => LoadTile(myTileId)));
					}
				}

				if(tasks.Any())
				{
					ElevationTileFileStatus? failedStatus = null;
					try
					{
						// If any LoadTile throws, WhenAll rethrows; the finally block still
						// releases the claims before the exception reaches the caller.
						await Task.WhenAll(tasks);
						foreach (var task in tasks)
						{
							var (taskStatus, tileImage) = await task;
							if (tileImage != null)
							{
								//find the new tile and add it to the loaded list
								for (int i = 0; i < tileIds.Length; i++)
								{
									// Results are matched back to slots by the TileId stored in
									// the parsed image. Only the point's own tile sets the
									// returned status.
									if (tileImage.TileId == tileIds[i])
									{
										tileImages[i] = tileImage;
										if(i == 0)
										{
											//only for original tile set status
											status = taskStatus;
										}
										break;
									}
								}
							}
							else
							{
								//a required tile that gave no image (missing, corrupt or unparsable file) won't give one on a retry either
								failedStatus ??= taskStatus;
							}
						}
					}
					finally
					{
						lock (_loadedTilesLock)
						{
							//only the tiles this call marked as loading; the others are loaded by another call
							for (int i = 0; i < tileIds.Length; i++)
							{
								if (needsLoading[i])
								{
									_loadingTileIds.Remove(tileIds[i]);
								}
							}
						}
					}
					if (failedStatus != null)
					{
						// This early return skips the cache update at the end, so images parsed in
						// this pass are not kept.
						return (failedStatus.Value, elevation);
					}
				}
				if(!AllAvailable(tileImages, requireds))
				{
					// Waits for tiles claimed by other calls to reach the cache before the next
					// pass.
					await Task.Delay(100);
				}
            }

			if(AllAvailable(tileImages, requireds))
			{
				status = ElevationTileFileStatus.AVAILABLE;
				// Slots that were not required may pass null here.
				elevation = AlosTileReader.GetHeightInterpolated(
					tileImages[0], tileImages[1], tileImages[2], tileImages[3],
					lat, lon);
			}

			//update the loaded tils list
			lock(_loadedTilesLock)
			{
                // Remove outdated elements first
                for (int i = 0; i < tileIds.Length; i++)
                {
					//only change the tileImage lists for required data
                    if (requireds[i])
                    {
                        // Removing and re-adding moves each used image to the end of the list, so
                        // eviction from index 0 drops the least recently used tile. Example:
                        // [A,B,C,D] with B and E used becomes [A,C,D,B,E], then A is evicted,
                        // leaving [C,D,B,E].
                        _loadedTiles.Remove(tileImages[i]);
                    }
                }

                // Add new elements
                for (int i = 0; i < tileIds.Length; i++)
				{
                    //only change the tileImage lists for required data
                    if (requireds[i])
					{
                        _loadedTiles.Add(tileImages[i]);
                    }
				}

				// Delete until max size is matched
                while (_loadedTiles.Count > 4)
                {
                    // Four is the most tiles a single call can need.
                    _loadedTiles.RemoveAt(0);
                }
            }

            return (status, elevation);
        }

		private void DeleteFile(string filePath)
		{
			// The existence check lets callers delete leftovers without handling a missing file.
			if (_fileSystem.File.Exists(filePath))
			{
				_fileSystem.File.Delete(filePath);
			}
		}

		public IReadOnlyCollection<TileId> GetTileIds()
		{
			// Returns the sorted array itself, typed as a read-only collection.
			return _allPossibleTilesSorted;
		}

        private bool ValidateChecksum(string tileName, string filePath)
		{
			bool result = false;
			// The stream is disposed right after verification, so the file can be moved or deleted
			// afterwards.
			using (FileSystemStream fsToCheck = _fileSystem.File.OpenRead(filePath))
			{
				result = _tileVerifier.IsValidTile(tileName, fsToCheck);
			}
            return result;
        }

        /// <summary>
        /// Downloads the packed file of the given tile, unpacks and verifies it and
        /// stores the unpacked file in the local elevation directory.
        /// </summary>
        /// <param name="tileId">Tile id</param>
        /// <param name="token">Cancellation token</param>
        public async Task<bool> DownloadTile(TileId tileId, CancellationToken token = default)
		{
            if (CheckIfDownloaded(tileId))
            {
                return true;
            }

			// Another call is fetching this tile: poll every 20 ms until the cache shows the file,
			// which means success, or the id leaves the list. Then pause one second and check
			// again; if the other download failed, this call downloads the tile itself.
			while (_downloadingTileIds.Contains(tileId))
            {
				do
				{
					await Task.Delay(20);
					if (HasLocalFile(tileId))
					{
						return true;
					}
				}
				while(_downloadingTileIds.Contains(tileId));
				await Task.Delay(1000); //wait a bit for filesystem access
            }
			// Claims the tile; the claim is released near the end of this method.
			_downloadingTileIds.Add(tileId);

            // Both temp files are named after the tile, and only a file that passes verification
            // is moved into the local directory.
            string tmpDir = _fileSystem.Path.GetTempPath();
            string tileName = tileId.ToTileName();
            string packedFilePath = _fileSystem.Path.Combine(tmpDir, tileName + _tileFileExtensionPacked);
            string unpackedFilePath = _fileSystem.Path.Combine(tmpDir, tileName + _tileFileExtensionUnpacked);
            string localStoragePath = _fileSystem.Path.Combine(_localDirPath, tileName + _tileFileExtensionUnpacked);

			//Ensure that downloads are started from a well-defined starting point
			string errorMsg = "";
            DeleteFile(packedFilePath);

            // Publishes progress 0 at the start; the final state below is published with 1.
            _eventAggregator
				.GetEvent<TileDownloadStatusChangedEvent>()
				?.Publish((tileName, TileDownloadStatus.Downloading, 0));

			string urlStr = _remoteDirPath + tileName + _tileFileExtensionPacked;

			DownloadStatus downloadStatus = DownloadStatus.ERROR;

			// Up to three attempts with a one-second pause after each failure; cancellation ends
			// the loop at once. Example: fail, fail, success stops after the third attempt with
			// SUCCESS. errorMsg keeps the last failure text.
			int maxAttempts = 3;
			int attempt = 0;
            while (attempt < maxAttempts && 
				downloadStatus != DownloadStatus.SUCCESS &&
				downloadStatus != DownloadStatus.CANCELLED)
            {

                // A fresh progress reporter is made for each attempt, tagged with the tile name.
                TileDownloadProgress progress = new TileDownloadProgress(
					_eventAggregator, tileName);

				(downloadStatus, string msg) = await _httpClient.DownloadFile(
					urlStr, packedFilePath, token, progress);

				if (downloadStatus != DownloadStatus.SUCCESS)
				{
					errorMsg = $"Downloading file {tileName} failed. " + msg;
					attempt++;
					await Task.Delay(1000);
				}
			}

			bool success = (downloadStatus == DownloadStatus.SUCCESS);

			//unpack
			if (success)
			{
                try
				{
					// Decompression runs on a pool thread because CopyTo is synchronous; the
					// streams are disposed innermost first.
					await Task.Run(async () =>
					{
                        await using (FileSystemStream packedFs = _fileSystem.File.OpenRead(packedFilePath))
                        {
                            await using(FileSystemStream unpackedFs = _fileSystem.File.Create(unpackedFilePath))
                            {
                                await using (LZipStream stream = new LZipStream(packedFs, CompressionMode.Decompress))
                                {
                                    stream.CopyTo(unpackedFs);
                                }
                            }
                        }
                    });
				}
				catch (Exception ex)
				{
					success = false;
					errorMsg = string.Format(Language.TileDownloader_UnzippingFileFailed, tileName) + "(" + ex.Message + ")";
				}
                // The packed file is removed whether or not unpacking succeeded.
                DeleteFile(packedFilePath);
            }

			//do the md5 test
			if (success)
			{
				try
				{
					// A tile that fails verification is deleted from the temp directory and never
					// reaches the local directory. An exception from the move, like one from
					// verification, is handled by the catch below.
					if(!ValidateChecksum(tileName, unpackedFilePath))
					{
						success = false;
						errorMsg = string.Format(Language.TileDownloader_MD5ChecksumInfo, tileName);
						_fileSystem.File.Delete(unpackedFilePath);
                    }
					else
					{
						//move unpacked content of file to local storage path
						_fileSystem.File.Move(unpackedFilePath, localStoragePath);
					}
				}
				catch (Exception)
				{
					success = false;
					errorMsg = string.Format(Language.TileDownloader_ComputingMD5ChecksumInfo, tileName);
					_fileSystem.File.Delete(unpackedFilePath);
				}
			}

			if(success)
			{
				// Records the new file in the cache, which ends the wait of any concurrent call
				// polling HasLocalFile.
				CheckIfDownloaded(tileId);

                _eventAggregator
					.GetEvent<TileDownloadStatusChangedEvent>()
					?.Publish((tileName, TileDownloadStatus.Downloaded, 1));
            }
			else
			{
				_log.Error(errorMsg);
				// Cancellation is reported separately from other failures.
				_eventAggregator
					.GetEvent<TileDownloadStatusChangedEvent>()
					?.Publish((tileName, downloadStatus == DownloadStatus.CANCELLED ? TileDownloadStatus.Cancelled : TileDownloadStatus.Error, 1));
            }
			
			// Releasing the claim lets waiting calls go on; they find the file on success or
			// download it themselves after a failure.
			if (_downloadingTileIds.Contains(tileId))
			{
				_downloadingTileIds.Remove(tileId);
			}
			return success;
		}

		public void Dispose()
		{
			// Disposes the injected HTTP client, which this provider uses for every download.
			_httpClient.Dispose();
		}

		private class TileIdComparer : Comparer<TileId>
		{
			/// <summary>
			/// Orders by latitude, then longitude, e.g. (10,5) &lt; (10,7) &lt; (11,−3).
			/// </summary>
			public override int Compare(TileId a, TileId b)
			{
				if(a.Lat != b.Lat)
				{
					return a.Lat.CompareTo(b.Lat);
				}
				return a.Lon.CompareTo(b.Lon);
			}
		}
	}
}
