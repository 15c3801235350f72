using System.IO;

namespace BRAVEBEX.Definitions.Files
{
    public class FilePath
    {
        /// <summary>The path with its extension replaced; false when the path has no file name.</summary>
        public static (bool success, string newFilePath) ReplaceExtension(string filePath, string newExtension)
        {
            if (string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(filePath)))
            {
                return (false, filePath);
            }
            return (true, Path.ChangeExtension(filePath, newExtension));
        }

        /// <summary>
        /// Whether a file with the name of <paramref name="filePath"/> exists in <paramref name="targetFolder"/>.
        /// <paramref name="fileName"/> is that name if it is free, otherwise the first free "name (n).ext".
        /// </summary>
        public bool CheckIfFileExists(string filePath, string targetFolder, out string fileName)
        {
            fileName = Path.GetFileName(filePath);
            if (!File.Exists(Path.Combine(targetFolder, fileName)))
            {
                return false;
            }
            string name = Path.GetFileNameWithoutExtension(filePath);
            string extension = Path.GetExtension(filePath);
            int n = 1;
            while (File.Exists(Path.Combine(targetFolder, $"{name} ({n}){extension}")))
            {
                n++;
            }
            fileName = $"{name} ({n}){extension}";
            return true;
        }
    }
}
