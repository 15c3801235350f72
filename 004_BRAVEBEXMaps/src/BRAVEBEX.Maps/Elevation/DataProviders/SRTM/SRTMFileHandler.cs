/*
 * Reads SRTM .hgt files from one directory and answers point elevations from them. Parsed files
 * are held in `_hgtFiles`, a list of at most four entries that is shared across threads under a
 * lock. `FetchElevation` first looks for the tile in that list. On a miss it loads the file on the
 * main dispatcher thread, checking the checksum and the size before parsing. Once the list grows
 * past four, the entry added earliest is dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using log4net;
using BRAVEBEX.Definitions.General;

namespace BRAVEBEX.Maps.Elevation.DataProviders.SRTM {
	internal class SRTMFileHandler {
		private SRTMChecksumValidator _srtmChecksumValidator;
		private List<HGTFile> _hgtFiles = new List<HGTFile>();
		private string _srtmDirectory = "";
		private const int MAXHGTFILESINMEMORY = 4;
		private static readonly ILog log = LogManager.GetLogger(typeof(SRTMFileHandler));

		public SRTMFileHandler(string srtmDirectory, SRTMChecksumValidator srtmChecksumValidator)
		{
			_srtmDirectory = srtmDirectory;
			_srtmChecksumValidator = srtmChecksumValidator;
		}

		public string GetSRTMDirectory()
		{
			return _srtmDirectory;
		}

		/// <summary>
		/// Eviction is first-in-first-out. A cache hit in `FetchElevation` does not move an entry,
		/// so a frequently used file can still be removed once four newer files have loaded.
		/// </summary>
		private ElevationTileFileStatus AddHGTFileToList(string filePath, string hgtFileName, out HGTFile file)
		{
			var result = LoadHGTFile(filePath, hgtFileName, out file);
			if(file != null) {
				lock(_hgtFiles) {
					_hgtFiles.Add(file);
					log.Info("AddHGTFileToList adding " + file.FileName);
					if(_hgtFiles.Count > MAXHGTFILESINMEMORY) {
						log.Info("AddHGTFileToList removing " + _hgtFiles[0].FileName);
						_hgtFiles.RemoveAt(0);
					}
				}
			}
			return result;
		}

		private ElevationTileFileStatus LoadHGTFile(string filepath, string hgtFileName, out HGTFile file)
		{
			file = null;
			try {
				if(!System.IO.File.Exists(filepath)) {
					return ElevationTileFileStatus.NOT_FOUND;
				}

				if(String.Compare(".hgt", System.IO.Path.GetExtension(filepath), StringComparison.CurrentCultureIgnoreCase) != 0) {
					return ElevationTileFileStatus.NOT_FOUND;
				}

				//.hgt-Filename: N52E009 ->  52.0 / 9.0
				//.hgt-Filename: n52e009 ->  52.0 / 9.0
				//.hgt-Filename: n52w009 ->  52.0 / -9.0
				var latlon = System.IO.Path.GetFileNameWithoutExtension(filepath).ToLower();
				// Splitting "n52e009" on 'e' or 'w' yields "n52" and "009"; any other shape is
				// treated as not found.
				var sa = latlon.Split(new char[] { 'e', 'w' });
				if(sa.Length != 2) {
					return ElevationTileFileStatus.NOT_FOUND;
				}

				// The checksum key is the name before the first dot, e.g. "N52E009" from
				// "N52E009.hgt". Names with no dot, or a dot at position 0, skip validation.
				int index = hgtFileName.IndexOf(".");
				if(index > 0) {
					string zip = hgtFileName.Substring(0, index);
					if(!_srtmChecksumValidator.Validate(zip, filepath)) {
						return ElevationTileFileStatus.CORRUPTED;
					}
				}

				sa[0] = sa[0].TrimStart('n', 's');
				double latitude = Int32.Parse(sa[0]);
				if(latlon.Contains("s"))
					latitude *= -1;

				double longitude = Int32.Parse(sa[1]);
				if(latlon.Contains("w"))
					longitude *= -1;

				var data = System.IO.File.ReadAllBytes(filepath);

				int dimension = 0;
				bool read = false;
				// The grid size comes only from the byte count, at 2 bytes per sample: 1201×1201
				// is the 3 arc-second layout and 3601×3601 the 1 arc-second one. Any other length
				// is reported as CORRUPTED.
				switch(data.Length) {
				case (1201 * 1201 * 2)://1,442,401 * 2 = 2,884,802
					dimension = 1201;
					break;
				case (3601 * 3601 * 2)://12,967,201 * 2 = 25,934,402
					dimension = 3601;
					break;
				default:
					read = true;
					break;
				}

				if(read) {
					return ElevationTileFileStatus.CORRUPTED;
				}

				file = new HGTFile(hgtFileName, latitude, longitude, dimension, data);
				return ElevationTileFileStatus.AVAILABLE;
			} catch(Exception e) {
				log.Error("LoadHGTFile " + e.Message);
			}
			return ElevationTileFileStatus.ERROR;
		}

		public string CoordinatesToFileName(double latitude, double longitude)
		{
			string tileName = CoordinatesToTileName(latitude, longitude);

			return tileName + ".hgt";
		}

		public string CoordinatesToTileName(double latitude, double longitude)
		{
			// Rounds toward the south-west corner. For example, -0.5 truncates to 0, stays 0 after
			// the sign flip, then has a fraction, so it becomes -1 and "S01". Exactly -9.0 has no
			// fraction and stays -9, giving "W009", while 52.7 gives "N52".
			int tileLat = (int)Math.Abs(latitude);
			if(latitude < 0) {
				tileLat *= -1;

				if(Math.Abs(latitude) - Math.Floor(Math.Abs(latitude)) > 0) {
					tileLat--;
				}
			}

			int tileLon = (int)Math.Abs(longitude);
			if(longitude < 0) {
				tileLon *= -1;

				if(Math.Abs(longitude) - Math.Floor(Math.Abs(longitude)) > 0) {
					tileLon--;
				}
			}

			return String.Format("{0}{1:D2}{2}{3:D3}",
				tileLat < 0 ? "S" : "N", Math.Abs(tileLat),
				tileLon < 0 ? "W" : "E", Math.Abs(tileLon));
		}

		public (ElevationTileFileStatus status, double elevation) FetchElevation(string tileName, string tileNameN, string tileNameE, string tileNameNE, double lat, double lon)
		{
			double elevation = 0;
			// Starts as AVAILABLE so a cache hit goes straight to reading the elevation.
			ElevationTileFileStatus hgtStatus = ElevationTileFileStatus.AVAILABLE;
			string hgtFileName = tileName + ".hgt";

			HGTFile file;
			lock(_hgtFiles) {
				file = _hgtFiles.Where(x => x != null && x.FileName.Equals(hgtFileName)).FirstOrDefault();
			}
			if(file == null) {
				string hgtFile = System.IO.Path.Combine(_srtmDirectory, hgtFileName);
				// Loads always run on the main dispatcher thread; other threads block in `Invoke`
				// until it has finished.
				if(QSDispatcher.MainDispatcher.Thread == Thread.CurrentThread) {
					try {
						hgtStatus = AddHGTFileToList(hgtFile, hgtFileName, out file);
					} catch(Exception e) {
						log.Error("GetElevationFromCoord (Lat: " + lat + " Lon: " + lon + ") " + e.ToString());
						hgtStatus = ElevationTileFileStatus.ERROR;
					}
				} else {
					QSDispatcher.MainDispatcher.Invoke
						(() => {
							try {
								hgtStatus = AddHGTFileToList(hgtFile, hgtFileName, out file);
							} catch(Exception e) {
								log.Error("GetElevationFromCoord (Lat: " + lat + " Lon: " + lon + ") " + e.ToString());
								hgtStatus = ElevationTileFileStatus.ERROR;
							}
						});
				}
			}
			//fetch from the file found or loaded above (a later load may have evicted it from the list since)
			if(hgtStatus == ElevationTileFileStatus.AVAILABLE) {
				if(file != null) {
					elevation = file.ReturnElevationFromCoord(lat, lon);
				}
			}

			return (hgtStatus, elevation);
		}
	}
}
