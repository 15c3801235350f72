using System;
using System.IO;

namespace BRAVEBEX.Definitions.General
{
    public static class QSDirectory
    {
        /// <summary>Root of the user's BRAVEBEX workspace (in the user's documents).</summary>
        static string WorkspaceRoot =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "BRAVEBEX", "Workspace");

        /// <summary>
        /// Folder of the workspace given relative to its root (e.g. <c>\Maps\Layer</c>); it is created if missing.
        /// </summary>
        public static string GetWorkspace(string subFolder)
        {
            string relative = subFolder.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar)
                .Trim(Path.DirectorySeparatorChar);
            string path = Path.Combine(WorkspaceRoot, relative);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
