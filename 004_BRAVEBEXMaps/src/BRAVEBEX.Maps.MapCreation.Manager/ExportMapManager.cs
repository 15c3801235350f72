/*
 * Manages where offline tile packages live and how they are downloaded. StartDownloadingOfflineMap
 * builds an export job for a map service and an area, optionally fetching elevation tiles first,
 * and writes to a unique temporary file. The caller awaits the job and then uses MoveDownloadFile
 * to place the result at GetMapFullPath. Separately, DecryptFile and ParseXML turn an RSA-wrapped
 * encrypted file into an XML file and read client credentials from it, with the RSA key coming
 * from GetOfflineMapTempKey.
 */
using Esri.ArcGISRuntime.ArcGISServices;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Tasks;
using Esri.ArcGISRuntime.Tasks.Offline;
using log4net;
using BRAVEBEX.Definitions.Elevation;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Maps.Extensions;
using BRAVEBEX.Maps.MapCreation.Definitions;
using BRAVEBEX.Maps.Basemaps;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml;

namespace BRAVEBEX.Maps.MapCreation.Manager
{
	internal class ExportMapManager
	{
		private static readonly ILog logger= LogManager.GetLogger(typeof(ExportMapManager));
		private IElevationManager _elevationManager;
		
		public ExportMapManager(IElevationManager elevationManager)
		{
			_elevationManager= elevationManager;
		}

		public string GetMapFolder()
		{
			return QSDirectory.GetWorkspace(@"\Maps");
		}
		public string GetMapFullPath(string mapName)
		{
			// For example, "Alps" yields the workspace Maps folder followed by \Alps.tpk.
			return GetMapFolder() + @"\" + mapName + ".tpk";
		}

		/// <summary>
		/// Opens or creates a named key container and keeps the key persisted in the crypto service
		/// provider, so the same RSA key pair is returned on later calls.
		/// </summary>
		private static RSACryptoServiceProvider GetOfflineMapTempKey()
		{
			CspParameters cspParams = new CspParameters();
			cspParams.KeyContainerName = "QSOfflineMapKey";
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspParams);
			rsa.PersistKeyInCsp = true;
			return rsa;
		}

		/// <summary>
		/// Expects a file laid out as the key length at offset 0, the IV length at offset 4, then
		/// the RSA-encrypted symmetric key, the IV and the ciphertext. Both inFile and the output
		/// are resolved against DecrFolder by plain concatenation, so DecrFolder must end with a
		/// separator. Returns the path of the decrypted XML, or an empty string after logging any
		/// failure.
		/// </summary>
		private static string DecryptFile(string inFile, string DecrFolder, RSACryptoServiceProvider rsa)
		{
			String actkeyXML;
			try
			{
				RijndaelManaged aes = new RijndaelManaged();
				aes.KeySize = 256;
				aes.BlockSize = 256;
				aes.Mode = CipherMode.CBC;

				byte[] LenK = new byte[4];
				byte[] LenIV = new byte[4];

				// For inFile "key.dat" this gives DecrFolder + "key.xml"; a name without a dot
				// makes Substring throw, so the method returns empty.
				actkeyXML = DecrFolder + inFile.Substring(0, inFile.LastIndexOf(".")) + ".xml";
				using (FileStream inFs = new FileStream(DecrFolder + inFile, FileMode.Open))
				{
					inFs.Seek(0, SeekOrigin.Begin);
					inFs.Seek(0, SeekOrigin.Begin);
					inFs.Read(LenK, 0, 3);
					inFs.Seek(4, SeekOrigin.Begin);
					inFs.Read(LenIV, 0, 3);

					int lenK = BitConverter.ToInt32(LenK, 0);
					int lenIV = BitConverter.ToInt32(LenIV, 0);
					// Ciphertext starts after the two length fields and the key and IV bytes; with
					// a 256-byte key and a 32-byte IV, startC is 296.
					int startC = lenK + lenIV + 8;

					byte[] KeyEncrypted = new byte[lenK];
					byte[] IV = new byte[lenIV];

					inFs.Seek(8, SeekOrigin.Begin);
					inFs.Read(KeyEncrypted, 0, lenK);
					inFs.Seek(8 + lenK, SeekOrigin.Begin);
					inFs.Read(IV, 0, lenIV);

					if (!Directory.Exists(DecrFolder))
					{
						Directory.CreateDirectory(DecrFolder);
					}

					// Passing false selects PKCS#1 v1.5 padding rather than OAEP.
					byte[] KeyDecrypted = rsa.Decrypt(KeyEncrypted, false);

					ICryptoTransform transform = aes.CreateDecryptor(KeyDecrypted, IV);

					using (FileStream outFs = new FileStream(actkeyXML, FileMode.Create))
					{
						int count = 0;
						int offset = 0;

						// A 256-bit block gives 32-byte read chunks.
						int blockSizeBytes = aes.BlockSize / 8;
						byte[] data = new byte[blockSizeBytes];


						inFs.Seek(startC, SeekOrigin.Begin);
						using (CryptoStream outStreamDecrypted = new CryptoStream(outFs, transform, CryptoStreamMode.Write))
						{
							// Copies chunks until Read returns 0; FlushFinalBlock then processes
							// the last block and removes the padding.
							do
							{
								count = inFs.Read(data, 0, blockSizeBytes);
								offset += count;

								outStreamDecrypted.Write(data, 0, count);

							} while (count > 0);
							outStreamDecrypted.FlushFinalBlock();
							outStreamDecrypted.Close();
						}
						outFs.Close();
					}
					inFs.Close();
				}

			}
			catch (Exception e)
			{
				actkeyXML = "";
				logger.Error("Error decrypting file: " + e.Message);
			}

			return actkeyXML;
		}

		/// <summary>
		/// Reads ClientId and ClientSecret from the children of the root's Application element and
		/// ignores other children. IsSuggest becomes true only when both values are longer than one
		/// character. Returns null if loading fails or the Application element is absent, because
		/// then ChildNodes throws inside the try.
		/// </summary>
		private static ClientInfo ParseXML(string path)
		{
			ClientInfo mapConfig= null;
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load(path);
				XmlNodeList xmlApplication = xmlDoc.DocumentElement.SelectSingleNode("Application").ChildNodes;
				mapConfig = new ClientInfo();
				foreach (XmlNode node in xmlApplication)
				{
					if (node.Name == "ClientId") mapConfig.ClientID = node.InnerText.ToString();
					if (node.Name == "ClientSecret") mapConfig.ClientSecret = node.InnerText.ToString();
				}
				if (mapConfig.ClientID.Length > 1 && mapConfig.ClientSecret.Length > 1) mapConfig.IsSuggest = true;
			}			
			catch (Exception e)
			{
				logger.Error("Error parsing decrypted XML: " + e.Message);
				mapConfig = null;
			}
			return mapConfig;		
		}
		
		/// <summary>
		/// Moves the temporary package to its final path. A failure, such as a file already
		/// existing at newPath, is logged and rethrown so the caller's download fails.
		/// </summary>
		public void MoveDownloadFile(string resultOutputPath, string newPath)
		{
			try
			{
				File.Move(Path.GetFullPath(resultOutputPath), Path.GetFullPath(newPath));
			}
			catch(Exception e)
			{
                logger.Error("Error storing offline map: " + e.Message);
				throw;
			}
		}

		/// <summary>
		/// Output goes to a new GUID-named .tpk in the temp folder, so repeated exports do not
		/// collide. Export parameters come from the area and the scales of the two levels of
		/// detail. When requested, elevation tiles for the area's extent are awaited before the
		/// export job is created, so a failure there stops the export.
		/// </summary>
		public async Task<ExportTileCacheJob> StartDownloadingOfflineMap(string sourceURI, Geometry areaOfInterest, LevelOfDetail lodMin, LevelOfDetail lodMax, bool shouldDownloadSrtmFiles = true)
		{
			string tilePath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.tpk");
			ExportTileCacheTask exportTilesTask;
			exportTilesTask = await ExportTileCacheTask.CreateAsync(new Uri(sourceURI));
			ExportTileCacheParameters genOptions = await exportTilesTask.CreateDefaultExportTileCacheParametersAsync(areaOfInterest, lodMin.Scale, lodMax.Scale);
			if(shouldDownloadSrtmFiles) await _elevationManager.DownloadTilesIfNotYetDownloaded(areaOfInterest.ToGeoExtent());
			return exportTilesTask.ExportTileCache(genOptions, tilePath);
		}

	}
}
