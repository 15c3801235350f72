/*
 * Checks a downloaded elevation tile by hashing its contents with MD5 and comparing the hash with
 * the reference value stored for that tile name.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using System.IO;
using log4net;

namespace BRAVEBEX.Maps.Elevation.DataProviders.ALOS
{
	class AlosTileVerifier : IElevationTileVerifier
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(AlosDataProvider));

		public bool IsValidTile(string tileName, Stream tileFileContents)
		{
			string hash;

			using (MD5 md5 = MD5.Create())
			{
				// Hashing reads the stream from its current position to the end. The bytes become
				// lowercase hex without dashes, the same form as the lookup values.
				var hash2 = md5.ComputeHash(tileFileContents);
				hash = BitConverter.ToString(hash2).Replace("-", "").ToLowerInvariant();
			}

			// A tile name with no reference entry is logged and rejected. A present name passes
			// only on an exact string match of the hash.
			if (!AlosMD5.TileNameToHash.ContainsKey(tileName))
			{
				_log.Error("MD5 checksum for " + tileName + " not present in reference file.");
				return false;
			}

			return AlosMD5.TileNameToHash[tileName] == hash;
		}
	}
}
