/*
 * Downloads one SRTM tile archive over HTTP, unpacks it into the local elevation directory and
 * verifies its checksum. Each stage is reported through FileLoaded as a tile name and a status
 * string (Waiting, Downloading, Error or Downloaded), and errors also go to the message box
 * service. srtmFiles holds the tiles in progress: a second request for the same name returns true
 * at once without waiting for the first. Local elevation files are rescanned only after a
 * successful unzip and checksum check.
 */
using GenericViews.Dialogs;
using GenericViews.GenericMessageBox;
using log4net;
using BRAVEBEX.Definitions.Localization;
using BRAVEBEX.Definitions.Web;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace BRAVEBEX.Maps.Elevation.DataProviders.SRTM
{
	/// <summary>
	/// Tile downloader.
	/// </summary>
	internal class TileDownloader 
	{
		private static ILog log = LogManager.GetLogger(typeof(TileDownloader));
		
		/// <summary>
		/// Event if file is loaded or has loading error.
		/// </summary>
		public event Action<string, string> FileLoaded;

		SRTMChecksumValidator _checksumValidator;
		LocalElevationFiles _localElevationFiles;
		private readonly IMessageBoxService _messageBoxService;
		private readonly IHttpClient _httpClient;

		/// <summary>
		/// Names of the tiles that DownloadFile is processing; a name is added at the start and
		/// removed at the end, whatever the outcome.
		/// </summary>
		public List<string> srtmFiles { get; } = new List<string>();		

		/// <summary>
		/// Initializes a new instance of the <see cref="TileDownloader"/> class.
		/// </summary>
		/// <param name="localElevationFiles">Local elevation files.</param>
		/// <param name="srtmChecksumValidator">SRTM checksum validator.</param>
		public TileDownloader(LocalElevationFiles localElevationFiles, SRTMChecksumValidator srtmChecksumValidator, IMessageBoxService messageBoxService, IHttpClient httpClient)
		{
			_checksumValidator = srtmChecksumValidator;
			_messageBoxService = messageBoxService;
			this._httpClient = httpClient;
			_localElevationFiles = localElevationFiles;
		}

		/// <summary>
		/// Downloads the file.
		/// </summary>
		/// <returns>True on success, false on failure</returns>
		/// <param name="srtmFile">Filename.</param>
		public async Task<bool> DownloadFile(string srtmFile, CancellationToken token = default)
		{
			bool success = true;

			// A duplicate request reports success immediately, even if the running download later
			// fails.
			if(srtmFiles.Contains(srtmFile))
				return true;
			
			srtmFiles.Add (srtmFile);

			FileLoaded?.Invoke (srtmFile, "Waiting");
			//Downloadpath
			string downloadFile = SRTMFileList.ServerDirectoryPath + srtmFile + SRTMFileList.FileExtension;
			//Tempfile
			string tempFile = Path.GetTempPath ();
			// The archive is saved in the system temp folder under the tile name plus the server
			// file extension.
			tempFile += srtmFile + SRTMFileList.FileExtension;
			FileLoaded?.Invoke (srtmFile, "Downloading");


			(DownloadStatus statusCode, string error) result = await _httpClient.DownloadFile(downloadFile, tempFile, token);

			// A failed download skips unzipping and the checksum check; the temp file is still
			// deleted below.
			if (result.statusCode == DownloadStatus.ERROR)
			{
				var msg = $"Downloading file {srtmFile} failed. " + result.error;
				_messageBoxService.Notify(QSMessageBoxType.Error, msg);
				FileLoaded?.Invoke(srtmFile, "Error");
				success = false;
			}
			else
			{
				//unzip file
				try
				{
					// Extraction overwrites existing files of the same name in the elevation
					// directory.
					ZipFile.ExtractToDirectory(tempFile, _localElevationFiles.ElevationFileDirectory, true);
				}
				catch(Exception e)
				{
					success = false;
					log.Debug("Error on unzipping tile: " + e.ToString());
					_messageBoxService.Notify(QSMessageBoxType.Error, String.Format(Language.TileDownloader_UnzippingFileFailed, srtmFile));
					FileLoaded?.Invoke(srtmFile, "Error");
				}

				if (success)
				{
					//validate md5
					try
					{
						// The checksum is computed on the extracted .hgt file, which is deleted
						// again when it does not match.
						string filename = Path.Combine(_localElevationFiles.ElevationFileDirectory, srtmFile + ".hgt");
						var checksumResult = _checksumValidator.Validate(srtmFile, filename);

						if (!checksumResult)
						{
							success = false;
							_messageBoxService.Notify(QSMessageBoxType.Error, String.Format(Language.TileDownloader_MD5ChecksumInfo, srtmFile));
							File.Delete(filename);
							FileLoaded?.Invoke(srtmFile, "Error");
						}
					}
					catch(Exception)
					{
						// An exception while validating also fails the download, but leaves the
						// extracted file in place.
						success = false;
						_messageBoxService.Notify(QSMessageBoxType.Error, String.Format(Language.TileDownloader_ComputingMD5ChecksumInfo, srtmFile));
						FileLoaded?.Invoke(srtmFile, "Error");
					}

					if (success)
					{
						// The local files are rescanned only for a verified tile, before
						// Downloaded is reported.
						_localElevationFiles.CheckCurrentElevationFiles ();
						FileLoaded?.Invoke(srtmFile, "Downloaded");
					}
				}
			}
			//delete temp file, also when a step failed
			DeleteFile (tempFile);
			// Removing the name lets a later request download the tile again.
			srtmFiles.Remove (srtmFile);
			return success;
		}

		/// <summary>
		/// Deletes the file only if it exists, so a download that never created it causes no error.
		/// </summary>
		private void DeleteFile(string filePath)
		{
			if (File.Exists(filePath))
			{
				File.Delete(filePath);
			}
		}
	}
}
