/*
 * Checks a file against a stored MD5 digest: it hashes the file, renders the hash as lowercase hex
 * without dashes, and compares it with the entry for fileId in a JSON file under the application's
 * base directory. The JSON is reread on every call.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace BRAVEBEX.Maps.Elevation.DataProviders.SRTM
{
    class SRTMChecksumValidator
    {
        public string ChecksumsPath { get; set; }

        public SRTMChecksumValidator()
        {
            ChecksumsPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Elevation\\Definitions\\md5sums.json");
        }

        public bool Validate(string fileId, string hgtFile)
        {
            if (hgtFile == null || hgtFile == "")
            {
                throw new ArgumentNullException("Null or empty path to SRTM file.");
            }

            string hash;
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(hgtFile))
                {
                    hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                }
            }

            MD5SumsModel model = JsonConvert.DeserializeObject<MD5SumsModel>(File.ReadAllText(ChecksumsPath));
            Dictionary<string, string> md5sums = model.MD5Sums;
            // A missing id throws instead of returning false, so false always means a digest
            // mismatch.
            if (!md5sums.ContainsKey(fileId))
            {
                throw new ArgumentException("MD5 checksum for " + fileId + " no present in reference file.");
            }
            return md5sums[fileId] == hash ? true : false;
        }
    }
}
