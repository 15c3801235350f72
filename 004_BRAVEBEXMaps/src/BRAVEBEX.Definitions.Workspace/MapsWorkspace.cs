using BRAVEBEX.Definitions.General;

namespace BRAVEBEX.Definitions.Workspace
{
    /// <summary>Where offline maps (tile packages) are kept.</summary>
    public class MapsWorkspace
    {
        string? _path;

        public string Path { get => _path ??= QSDirectory.GetWorkspace(@"\Maps"); init => _path = value; }
        public string SearchPattern { get; init; } = "*.tpk";
    }
}
