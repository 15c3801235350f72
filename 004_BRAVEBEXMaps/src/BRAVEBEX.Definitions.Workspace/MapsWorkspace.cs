using BRAVEBEX.Definitions.General;

namespace BRAVEBEX.Definitions.Workspace
{
    /// <summary>Where offline maps (tile packages) are kept.</summary>
    public class MapsWorkspace
    {
        /// <summary>
        /// Evaluated on every read; nothing is cached in this class.
        /// </summary>
        public string Path => QSDirectory.GetWorkspace(@"\Maps");
        public string SearchPattern => "*.tpk";
    }
}
