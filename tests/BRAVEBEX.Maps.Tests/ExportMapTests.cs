/*
 * Checks that MoveDownloadFile throws IOException when the target already exists and that the
 * downloaded file is left in place.
 */
using BRAVEBEX.Maps.MapCreation.Manager;
using Xunit;

namespace BRAVEBEX.Maps.Tests;

public class ExportMapTests
{
    [Fact]
    public void MovingTheDownloadedMap_OntoAnExistingFile_IsReportedToTheCaller()
    {
        using var dir = new TempDir();
        string download = Path.Combine(dir.Path, "download.tpk"), stored = Path.Combine(dir.Path, "map.tpk");
        File.WriteAllText(download, "new");
        File.WriteAllText(stored, "old");

        Assert.Throws<IOException>(() => new ExportMapManager(null!).MoveDownloadFile(download, stored));
        Assert.True(File.Exists(download));
    }
}
