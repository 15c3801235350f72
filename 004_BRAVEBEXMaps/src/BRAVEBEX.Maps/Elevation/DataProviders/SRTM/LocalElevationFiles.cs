/*
 * Keeps a name-sorted snapshot of the .hgt files in one directory and creates the directory if it
 * is absent; GetFilesFromDirectory rescans before returning, while CheckIfFileExists searches the
 * last snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BRAVEBEX.Maps.Elevation.DataProviders.SRTM
{
    class LocalElevationFiles
    {
        public string ElevationFileDirectory { get; }
        private List<FileInfo> _files = new();

        public LocalElevationFiles(string elevationFileDirectory)
        {
            ElevationFileDirectory = elevationFileDirectory;
            CheckCurrentElevationFiles();
        }

        public void CheckCurrentElevationFiles()
        {
            DirectoryInfo directory = new DirectoryInfo(ElevationFileDirectory);
            if (!Directory.Exists(directory.FullName))
            {
                Directory.CreateDirectory(directory.FullName);
            }
            FileInfo[] files = directory.GetFiles("*.hgt");
            // Sorting by name keeps the returned order stable between scans.
            _files = files.OrderBy(fileInfo => fileInfo.Name).ToList();
        }

        public bool CheckIfFileExists(string fileName)
        {
            foreach (var fileInfo in _files)
            {
                // Compares the name with its extension removed, so "N45E006" matches
                // "N45E006.hgt"; the comparison is case-sensitive.
                if (fileInfo.Name.Replace(fileInfo.Extension, "").Equals(fileName))
                {
                    return true;
                }
            }
            return false;
        }

        public List<FileInfo> GetFilesFromDirectory()
        {
            CheckCurrentElevationFiles();
            return _files;
        }
    }
}
