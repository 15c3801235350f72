/*
 * Answers elevation queries from the SRTM tile set of 1°×1° cells. A sorted array of every tile in
 * `SRTMFileList` backs membership checks. `DetermineRequiredTileFiles` turns a bounding box into
 * tile ids. `DownloadTile` and `DownloadTilesIfNotYetDownloadedAsync` fetch through
 * `TileDownloader` whatever `LocalElevationFiles` does not already hold. `FetchElevation` then
 * hands tile names to `SRTMFileHandler`, which reads the local files. Download progress from
 * `TileDownloader` is re-raised as `FileLoaded` and published on the Prism event aggregator.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GenericViews.Dialogs;
using log4net;
using BRAVEBEX.Definitions.Web;
using BRAVEBEX.Definitions.Elevation;
using Prism.Events;

namespace BRAVEBEX.Maps.Elevation.DataProviders.SRTM {
	internal class SRTMDataProvider : ITiledElevationDataProvider {
		private readonly IHttpClient _httpClient;
		private readonly IEventAggregator _eventAggregator;
		private static readonly ILog log = LogManager.GetLogger(typeof(SRTMDataProvider));

		public LocalElevationFiles LocalElevationFiles { get; private set; }
		public SRTMFileHandler SRTMFileHandler { get; private set; }
		public TileDownloader TileDownloader { get; set; }

		public event System.Action<string, string> FileLoaded;
		private readonly TileId[] _allPossibleTilesSorted;

		public string Name => "SRTM";

		public string Description => "Shuttle Radar Topography Mission (SRTM GL1) Global 30m";

		public string Url => "https://lpdaac.usgs.gov/products/srtmgl1v003/";

		public SRTMDataProvider(ElevationSettings settings, SRTMChecksumValidator srtmChecksumValidator, IMessageBoxService messageBoxService, IHttpClient httpClient, IEventAggregator eventAggregator)
		{
			_httpClient = httpClient;
			_eventAggregator = eventAggregator;
			LocalElevationFiles = new LocalElevationFiles(settings.DefaultDemDirectory);
			SRTMFileHandler = new SRTMFileHandler(settings.DefaultDemDirectory, srtmChecksumValidator);
			TileDownloader = new TileDownloader(LocalElevationFiles, srtmChecksumValidator, messageBoxService, httpClient);
			TileDownloader.FileLoaded += OnFileLoaded;
			Task.Run(() => SRTMFileList.SRTMDictionary.Count());
			_allPossibleTilesSorted = InitPossibleTiles();
		}

		/// <summary>
		/// Parses each known tile name into a `TileId` and sorts the result with `TileIdComparer`,
		/// the order `IsTileIdInDataset` depends on for its binary search.
		/// </summary>
		private TileId[] InitPossibleTiles()
		{
			var tiles = new TileId[SRTMFileList.SRTMDictionary.Length];
			for(int i = 0; i < SRTMFileList.SRTMDictionary.Length; i++) {
				var (lat, lon) = TileNameToCoordinates(SRTMFileList.SRTMDictionary[i]);
				tiles[i] = new TileId((short)lat, (short)lon);
			}
			var comparer = new TileIdComparer();
			System.Array.Sort(tiles, comparer);
			return tiles;
		}

		/// <summary>
		/// Re-raises the downloader event, then publishes it with the second argument parsed as a
		/// `TileDownloadStatus` name (`Enum.Parse` throws on any other text). The progress value is
		/// 0 for "Waiting" or "Downloading" and 1 for every other status.
		/// </summary>
		private void OnFileLoaded(string arg1, string arg2)
		{
			FileLoaded?.Invoke(arg1, arg2);
			_eventAggregator.GetEvent<TileDownloadStatusChangedEvent>().Publish((arg1, System.Enum.Parse<TileDownloadStatus>(arg2), arg2 is "Waiting" or "Downloading" ? 0 : 1));
		}

		/// <summary>
		/// Walks rows from north to south and columns from west to east. For example, lonLeft 8.5,
		/// lonRight 10.2, latUp 53.4, latDown 52.1 gives xCount |11−8| = 3 and yCount |54−52| = 2,
		/// so the tiles are lat 53 then 52, each with lon 8, 9, 10. The first tile outside the data
		/// set aborts the whole call with `OutsideSRTMRangeException`.
		/// </summary>
		public TileId[] DetermineRequiredTileFiles(double lonLeft, double lonRight, double latUp, double latDown)
		{
			var xCount = System.Math.Abs((int)System.Math.Ceiling(lonRight) - (int)System.Math.Floor(lonLeft));
			var yCount = System.Math.Abs((int)System.Math.Ceiling(latUp) - (int)System.Math.Floor(latDown));
			List<TileId> fileList = new List<TileId>();
			for(int lat = 0; lat < yCount; lat++) {
				var latCoord = (int)(System.Math.Ceiling(latUp) - 1 - lat);
				for(int lon = 0; lon < xCount; lon++) {
					var lonCoord = (int)(System.Math.Floor(lonLeft) + lon);
					TileId tile = TileId.FromCoordinates(latCoord, lonCoord);
					if(IsTileIdInDataset(tile)) {
						fileList.Add(tile);
					} else {
						throw new OutsideSRTMRangeException("The area contains parts which are not available in the SRTM data set");
					}
				}
			}
			return fileList.ToArray();
		}

		private string NorthSouthSRTM(int Latitude)
		{
			// Zero counts as north, and the degrees are padded to two digits, so -5 becomes "S05".
			return (Latitude >= 0.0 ? "N" : "S") + System.Math.Abs(Latitude).ToString("D2");
		}

		private string WestEastSRTM(int Longitude)
		{
			// Longitude is padded to three digits, so 9 becomes "E009" and -73 becomes "W073".
			return (Longitude >= 0.0 ? "E" : "W") + System.Math.Abs(Longitude).ToString("D3");
		}

		public bool IsKnownSRTM(int Latitude, int Longitude)
		{
			string str = NorthSouthSRTM(Latitude);
			string str1 = WestEastSRTM(Longitude);
			// Joins the two parts into a tile name such as "N52E009" and searches the name list
			// linearly.
			return SRTMFileList.SRTMDictionary.Contains(str + str1);
		}

		public List<string> GetFilesToDownload(List<string> neededSRTMFiles)
		{
			// remove downloaded
			for(int i = neededSRTMFiles.Count - 1; i >= 0; i--) {
				if(LocalElevationFiles.CheckIfFileExists(neededSRTMFiles[i])) {
					neededSRTMFiles.RemoveAt(i);
				}
			}
			return neededSRTMFiles;
		}

		public (ElevationTileFileStatus status, double elevation) FetchElevation(TileId tileId, TileId tileIdN, TileId tileIdE, TileId tileIdNE, double lat, double lon)
		{
			var status = (ElevationTileFileStatus.NOT_FOUND, 0.0);
			// The floored coordinates must name a listed tile; otherwise the result stays
			// NOT_FOUND with elevation 0.
			if(IsKnownSRTM((int)System.Math.Floor(lat), (int)System.Math.Floor(lon))) {
				string tileName = tileId.ToTileName();
				string tileNameN = tileIdN.ToTileName();
				string tileNameE = tileIdE.ToTileName();
				string tileNameNE = tileIdNE.ToTileName();
				status = SRTMFileHandler.FetchElevation(tileName, tileNameN, tileNameE, tileNameNE, lat, lon);
			}
			return status;
		}

		public bool HasLocalFile(TileId tileId)
		{
			var tileName = tileId.ToTileName();
			return LocalElevationFiles.CheckIfFileExists(tileName);
		}

		public IReadOnlyCollection<string> GetDownloadedFiles()
		{
			var knownFiles = new List<string>();
			foreach(System.IO.FileInfo file in LocalElevationFiles.GetFilesFromDirectory()) {
				knownFiles.Add(file.FullName);
			}
			return knownFiles;
		}

		public string CoordinatesToFileName(double lat, double lon)
		{
			return SRTMFileHandler.CoordinatesToFileName(lat, lon);
		}

		public bool IsTileIdInDataset(TileId tileId)
		{
			// Correct only because `_allPossibleTilesSorted` was sorted with this same
			// latitude-then-longitude ordering.
			return System.Array.BinarySearch(_allPossibleTilesSorted, tileId, new TileIdComparer()) >= 0;
		}

		public bool RequiresInterpolationWithNTile(double lat, double lon)
		{
			return false;
		}

		public bool RequiresInterpolationWithETile(double lat, double lon)
		{
			return false;
		}

		public bool RequiresInterpolationWithNETile(double lat, double lon)
		{
			return false;
		}

		public string GetLocalDirectory()
		{
			return SRTMFileHandler.GetSRTMDirectory();
		}

		public IReadOnlyCollection<TileId> GetTileIds()
		{
			return _allPossibleTilesSorted;
		}

		public (double, double) TileNameToCoordinates(string tileName)
		{
			// Expects "S05W073"-style names, which give (-5, -73). A wrong prefix letter, a name
			// that is too short or non-numeric digits are logged and yield (-999, -999).
			try {
				int latSign;
				switch(tileName[0]) {
				case 'S':
					latSign = -1;
					break;
				case 'N':
					latSign = 1;
					break;
				default:
					throw new System.ArgumentOutOfRangeException(tileName);
				}

				double latitude = double.Parse(tileName.Substring(1, 2));
				int lonSign;
				switch(tileName[3]) {
				case 'W':
					lonSign = -1;
					break;
				case 'E':
					lonSign = 1;
					break;
				default:
					throw new System.ArgumentOutOfRangeException(tileName);
				}
				double longtitude = double.Parse(tileName.Substring(4, 3));

				return (latitude * latSign, longtitude * lonSign);
			} catch(System.Exception) {
				log.Error("Could not parse" + tileName);
				return (-999, -999);
			}
		}

		public async Task<bool> DownloadTilesIfNotYetDownloadedAsync(IReadOnlyCollection<TileId> neededSRTMFiles)
		{
			// Downloads run one after another with no cancellation, and a failure does not stop
			// the rest. The result is the AND of all attempts, so an empty list or all-local tiles
			// return true.
			var result = true;
			var allTileNames = new List<string>();
			foreach(var tile in neededSRTMFiles) {
				allTileNames.Add(tile.ToTileName());
			}
			var neededFiles = GetFilesToDownload(allTileNames);
			if(neededFiles.Count > 0) {
				foreach(var hgt_file in neededFiles) {
					result &= await TileDownloader.DownloadFile(hgt_file, default(CancellationToken));
				}
			}
			return result;
		}

		public Task<bool> DownloadTile(TileId tileId, CancellationToken token)
		{
			var tileName = tileId.ToTileName();
			// A tile already on disk completes at once as success without contacting the
			// downloader.
			if(LocalElevationFiles.CheckIfFileExists(tileName)) {
				return Task.FromResult(true);
			}

			return TileDownloader.DownloadFile(tileName, token);
		}

		public Task<(ElevationTileFileStatus status, double elevation)> FetchElevationAsync(TileId tileName, TileId tileNameN, TileId tileNameE, TileId tileNameNE, bool requiresN, bool requiresE, bool requiresNE, double lat, double lon)
		{
			// Runs synchronously and ignores the requires flags; the neighbour names are passed
			// through unchanged.
			return Task.FromResult(FetchElevation(tileName, tileNameN, tileNameE, tileNameNE, lat, lon));
		}

		private class TileIdComparer : System.Collections.Generic.Comparer<TileId>
		{
			/// <summary>
			/// Orders by latitude first and then longitude.
			/// </summary>
			public override int Compare(TileId a, TileId b)
			{
				if(a.Lat != b.Lat) {
					return a.Lat.CompareTo(b.Lat);
				}
				return a.Lon.CompareTo(b.Lon);
			}
		}
	}
}
