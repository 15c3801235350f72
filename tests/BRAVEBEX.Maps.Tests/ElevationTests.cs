/*
 * Tests tile selection, ALOS and SRTM downloads, checksum checks and elevation lookups. Each test
 * works in its own temporary folder with "dem" and "custom" subfolders, its own EventAggregator
 * and, where it downloads, a local TileServer whose URL it writes into the process-wide server
 * settings. It also sets the process-wide ALOS hash table, which the constructor empties, so a
 * tile counts as valid only if that test gave it a hash. ElevationManager and the providers are
 * built with only the collaborators each test needs and null for the rest.
 */
using System.IO.Abstractions;
using System.IO.Compression;
using BRAVEBEX.Definitions.Elevation;
using BRAVEBEX.Definitions.Files;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Definitions.Infrastructure;
using BRAVEBEX.Definitions.Maps;
using BRAVEBEX.Definitions.Options;
using BRAVEBEX.Definitions.Web;
using BRAVEBEX.Maps.DataModels.Elevation;
using BRAVEBEX.Maps.Elevation;
using BRAVEBEX.Maps.Elevation.DataProviders.ALOS;
using BRAVEBEX.Maps.Elevation.DataProviders.GDAL;
using BRAVEBEX.Maps.Elevation.DataProviders.SRTM;
using BRAVEBEX.Maps.Elevation.Definitions;
using Prism.Events;
using SharpCompress.Compressors.LZMA;
using Xunit;

namespace BRAVEBEX.Maps.Tests;

public class ElevationTests : IDisposable
{
    readonly TempDir _dir = new();
    readonly ElevationSettings _settings;
    readonly EventAggregator _events = new();
    readonly IFileSystem _fs = new FileSystem();

    public ElevationTests()
    {
        _settings = new ElevationSettings { DefaultDemDirectory = _dir.Sub("dem"), CustomDemDirectory = _dir.Sub("custom") };
        // The table is static, so without this a hash set by an earlier test could make a tile
        // valid here.
        AlosMD5.TileNameToHash.Clear();
    }

    public void Dispose() => _dir.Dispose();

    /// <summary>
    /// Passing no client leaves the provider with a null HTTP client, which is enough for tests
    /// that never download.
    /// </summary>
    AlosDataProvider Alos(IHttpClient? http = null) =>
        new(_settings, new AlosTileVerifier(), _events, null!, http!, _fs);

    ElevationManager Manager(ITiledElevationDataProvider tiles, IMapsUserSettings? userSettings = null, RecycleBin? bin = null) =>
        new(_settings, tiles, new GDALDataProvider(new GDALOptions(), _fs), _events, userSettings!, _fs, bin!,
            new FilePath(), new Online(), new ElevationTileProviderVM());

    /// <summary>
    /// Sorting makes the comparisons independent of the order in which a provider lists its tiles.
    /// </summary>
    static string[] Names(IEnumerable<TileId> tiles) => tiles.Select(t => t.ToTileName()).Order().ToArray();

    /// <summary>
    /// Both ranges are inclusive; for example, Grid(46, 48, 8, 9) gives 3 × 2 = 6 names, N46E008 to
    /// N48E009.
    /// </summary>
    static string[] Grid(int latFrom, int latTo, int lonFrom, int lonTo) =>
        Names(from lat in Enumerable.Range(latFrom, latTo - latFrom + 1)
              from lon in Enumerable.Range(lonFrom, lonTo - lonFrom + 1)
              select new TileId((short)lat, (short)lon));

    /// <summary>4x4 tile, height = 100 + 10 * column + 100 * (pixel rows above the southern edge).</summary>
    static byte[] AlosTile()
    {
        // Row 0 is the northern edge, so data[0] = 100 + 0 + 300 = 400 and data[15], the
        // south-east pixel, = 100 + 30 + 0 = 130.
        var data = new short[16];
        for (int row = 0; row < 4; row++)
            for (int col = 0; col < 4; col++)
                data[row * 4 + col] = (short)(100 + 10 * col + 100 * (3 - row));
        return TestFiles.Tiff16(4, 4, data);
    }

    static byte[] LZip(byte[] content)
    {
        // ToArray is called only after the using block has disposed the compressor, so the
        // returned bytes include the end of the LZip stream; MemoryStream.ToArray works even on a
        // closed stream.
        var packed = new MemoryStream();
        using (var lzip = new LZipStream(packed, SharpCompress.Compressors.CompressionMode.Compress))
            lzip.Write(content);
        return packed.ToArray();
    }

    [Fact]
    public void TilesForAnArea_NorthEastAndSouthWest()
    {
        // Working out tile names needs none of the collaborators passed as null.
        var srtm = new SRTMDataProvider(_settings, new SRTMChecksumValidator(), null!, null!, _events);
        var alos = Alos();
        foreach (ITiledElevationDataProvider provider in new ITiledElevationDataProvider[] { srtm, alos })
        {
            // (lonLeft, lonRight, latUp, latDown)
            Assert.Equal(Grid(46, 48, 8, 9), Names(provider.DetermineRequiredTileFiles(8.5, 9.5, 48.5, 46.5)));
            // In the south and west the rounding goes away from zero: -10.5 gives -11 and -9.5
            // gives -10, so the tiles are S11/S10 by W011/W010.
            Assert.Equal(Grid(-11, -10, -11, -10), Names(provider.DetermineRequiredTileFiles(-10.5, -9.5, -9.5, -10.5)));
        }
    }

    [Fact]
    public async Task DownloadTilesForAnArea_FetchesUnpacksVerifiesAndStoresEachTile()
    {
        byte[] tile = AlosTile();
        byte[] packedTile = LZip(tile);
        // the area's tiles plus their N/E/NE neighbours; one neighbour arrives corrupt
        string[] expected = Grid(46, 49, 8, 10);
        // Grid(46, 49, 8, 10) is the area's 3 × 2 tiles plus the row and column beyond them, 12 in
        // all; N49E010 is the one given the wrong hash.
        foreach (string name in expected)
            AlosMD5.TileNameToHash[name] = name == "N49E010" ? new string('0', 32) : TestFiles.Md5(tile);
        // Every request gets the same packed tile, so only the hash table decides which tiles
        // pass.
        using var server = new TileServer(name => packedTile);
        AlosTileNames.ServerDirectory = server.Url;
        var finished = new List<(string, TileDownloadStatus)>();
        // The true argument keeps a strong reference to the lambda, which Prism would otherwise
        // hold weakly. The lock is there because statuses may be reported from several download
        // tasks at once.
        _events.GetEvent<TileDownloadStatusChangedEvent>().Subscribe(e =>
        {
            if (e.DownloadStatus != TileDownloadStatus.Downloading)
                lock (finished) finished.Add((e.TileName, e.DownloadStatus));
        }, true);

        await Manager(Alos(new QSHttpClient())).DownloadTilesIfNotYetDownloaded(new GeoExtent(46.5, 8.5, 48.5, 9.5));

        // Only tiles that passed their hash are stored, each as "<tile name>.tif".
        var stored = Directory.GetFiles(_settings.DefaultDemDirectory).Select(Path.GetFileName).Order().ToArray();
        Assert.Equal(expected.Where(n => n != "N49E010").Select(n => n + ".tif"), stored);
        // A stored tile must be the unpacked bytes, not the LZip data that was served.
        Assert.Equal(tile, File.ReadAllBytes(Path.Combine(_settings.DefaultDemDirectory, "N47E009.tif")));
        // Tiles may finish in any order, so the final statuses are sorted by name before being
        // compared with the expected list.
        Assert.Equal(expected.Select(n => (n, n == "N49E010" ? TileDownloadStatus.Error : TileDownloadStatus.Downloaded)),
            finished.OrderBy(f => f.Item1));
    }

    [Fact]
    public async Task SrtmTileDownload_FromTheTileMap_StoresTheTileAndReportsItsStatus()
    {
        byte[] hgt = [0, 1, 0, 2];
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
        using (var entry = archive.CreateEntry("N47E008.hgt").Open())
            entry.Write(hgt);
        byte[] zipped = zip.ToArray();
        // The server has only this one zip, so a request for any other tile name gets 404.
        using var server = new TileServer(name => name == "N47E008" + SRTMFileList.FileExtension ? zipped : null);
        SRTMFileList.ServerDirectoryPath = server.Url;
        var validator = new SRTMChecksumValidator { ChecksumsPath = Path.Combine(_dir.Path, "md5sums.json") };
        // The doubled braces produce literal braces, giving {"MD5Sums":{"N47E008":"<md5 of
        // hgt>"}}.
        File.WriteAllText(validator.ChecksumsPath, $"{{\"MD5Sums\":{{\"N47E008\":\"{TestFiles.Md5(hgt)}\"}}}}");
        var srtm = new SRTMDataProvider(_settings, validator, null!, new QSHttpClient(), _events);
        var statuses = new List<(string, TileDownloadStatus)>();
        _events.GetEvent<TileDownloadStatusChangedEvent>().Subscribe(e => statuses.Add((e.TileName, e.DownloadStatus)), true);

        Assert.True(await srtm.DownloadTilesIfNotYetDownloadedAsync([new TileId(47, 8)]));

        Assert.Equal(hgt, File.ReadAllBytes(Path.Combine(_settings.DefaultDemDirectory, "N47E008.hgt")));
        Assert.True(srtm.HasLocalFile(new TileId(47, 8)));
        // Every event is recorded here, including Waiting and Downloading, and they must come in
        // exactly this order.
        Assert.Equal([("N47E008", TileDownloadStatus.Waiting), ("N47E008", TileDownloadStatus.Downloading),
            ("N47E008", TileDownloadStatus.Downloaded)], statuses);
    }

    [Fact]
    public void ElevationFromHgtFile_IsBilinearBetweenTheFourPosts()
    {
        // A 3601 × 3601 grid has one post per arcsecond, with row 0 at the northern edge. That is
        // why the posts are placed at n - 1 minus their row from the south.
        const int n = 3601;
        var data = new byte[n * n * 2];
        void Post(int rowFromNorth, int col, short h)
        {
            // Each height is written as two bytes, high byte first.
            data[(rowFromNorth * n + col) * 2] = (byte)(h >> 8);
            data[(rowFromNorth * n + col) * 2 + 1] = (byte)h;
        }
        // around 1800.25" north and 900.5" east of the SW corner of N47E008
        Post(n - 1 - 1800, 900, 100);
        Post(n - 1 - 1801, 900, 200);
        Post(n - 1 - 1800, 901, 300);
        Post(n - 1 - 1801, 901, 400);
        var hgt = new HGTFile("N47E008.hgt", 47, 8, n, data);

        // The point lies 0.25 of a row north and 0.5 of a column east of post (1800, 900). The
        // weights are therefore 0.375 for 100 and 300, and 0.125 for 200 and 400, which gives 37.5
        // + 25 + 112.5 + 50 = 225.
        double elevation = hgt.ReturnElevationFromCoord(47 + 1800.25 / 3600, 8 + 900.5 / 3600);

        Assert.Equal(0.75 * 0.5 * 100 + 0.25 * 0.5 * 200 + 0.75 * 0.5 * 300 + 0.25 * 0.5 * 400, elevation, 6);
    }

    [Fact]
    public async Task QueryElevation_FromAWorkerThread_DownloadsTheMissingTileAndAnswersFromIt()
    {
        byte[] tile = AlosTile();
        // Hashes cover the queried tile N47E008 and its N, E and NE neighbours, the 2 × 2 grid of
        // 47 to 48 by 8 to 9.
        foreach (string name in Grid(47, 48, 8, 9))
            AlosMD5.TileNameToHash[name] = TestFiles.Md5(tile);
        byte[] packedTile = LZip(tile);
        using var server = new TileServer(name => packedTile);
        AlosTileNames.ServerDirectory = server.Url;
        var manager = Manager(Alos(new QSHttpClient()));
        // as at the program's start, the UI thread (here the test's) asks for the dispatcher first
        var context = SynchronizationContext.Current;
        // The dispatcher is first touched under a fresh SynchronizationContext, and then the test
        // thread's own context is put back before the query runs on a pool thread.
        SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
        _ = QSDispatcher.MainDispatcher;
        SynchronizationContext.SetSynchronizationContext(context);

        var (elevation, source) = await Task.Run(() => manager.QueryElevation(47.3, 8.6));
        // Waiting for the pending downloads means no download is still writing into the temporary
        // folder when Dispose deletes it.
        await Task.WhenAll(manager.PendingTileDownloads.Select(p => p.Item2));

        Assert.Equal(ElevationSourceType.SrtmFile, source);
        // 244 fits the tile's height formula at 0.6 × 4 = 2.4 columns and 0.3 × 4 = 1.2 rows above
        // the southern edge: 100 + 24 + 120.
        Assert.Equal(244, elevation, 6);
    }

    [Fact]
    public async Task QueryElevation_OnACorruptAlosTile_ReturnsAndReportsTheCorruptTile()
    {
        File.WriteAllBytes(Path.Combine(_settings.DefaultDemDirectory, "N47E008.tif"), AlosTile());
        AlosMD5.TileNameToHash["N47E008"] = new string('0', 32);
        var manager = Manager(Alos(), new UserSettings());
        await manager.Init();
        var statuses = new List<ElevationStatusType>();
        // The subscription starts only after Init, so only statuses raised by the query are
        // counted.
        _events.GetEvent<ElevationStatusEvent>().Subscribe(statuses.Add, true);

        // The ten-second limit makes a hanging query fail the test instead of blocking it.
        var (_, source) = await manager.QueryElevation(47.3, 8.6, preventDownloads: true).WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(ElevationSourceType.Invalid, source);
        Assert.Equal([ElevationStatusType.SrtmFileCorrupted], statuses);
    }

    [Fact]
    public async Task FetchElevation_WithTheMainTileLoadedAndTheNorthTileStillToLoad_IsAvailable()
    {
        byte[] tile = AlosTile();
        foreach (string name in new[] { "N47E008", "N48E008" })
        {
            File.WriteAllBytes(Path.Combine(_settings.DefaultDemDirectory, name + ".tif"), tile);
            AlosMD5.TileNameToHash[name] = TestFiles.Md5(tile);
        }
        var alos = Alos();
        TileId main = new(47, 8), north = new(48, 8);
        // The first call, at 47.3, passes false for all three flags; the second, at 47.9 near the
        // north tile, passes true for the first flag and must still report AVAILABLE.
        await alos.FetchElevationAsync(main, north, TileId.Invalid, TileId.Invalid, false, false, false, 47.3, 8.6);

        var (status, _) = await alos.FetchElevationAsync(main, north, TileId.Invalid, TileId.Invalid, true, false, false, 47.9, 8.6);

        Assert.Equal(ElevationTileFileStatus.AVAILABLE, status);
    }

    [Fact]
    public void TileChecksums_RejectACorruptTileAndATileWithoutAnEntry()
    {
        byte[] good = [1, 2, 3, 4];
        string hgt = Path.Combine(_dir.Path, "N47E008.hgt");
        File.WriteAllBytes(hgt, [1, 2, 3, 5]);
        var srtm = new SRTMChecksumValidator { ChecksumsPath = Path.Combine(_dir.Path, "md5sums.json") };
        File.WriteAllText(srtm.ChecksumsPath, $"{{\"MD5Sums\":{{\"N47E008\":\"{TestFiles.Md5(good)}\"}}}}");
        AlosMD5.TileNameToHash["N47E008"] = TestFiles.Md5(good);

        // The file's last byte is 5 where the checksummed bytes end in 4, so the MD5 differs.
        Assert.False(srtm.Validate("N47E008", hgt));
        // The bytes match N47E008's hash, but N48E008 has no entry, and that alone must fail the
        // check.
        Assert.False(new AlosTileVerifier().IsValidTile("N48E008", new MemoryStream(good)));
    }

    [Fact]
    public async Task UserDem_AnswersQueriesWhileActive_AndIsRecycledWhenRemoved()
    {
        // 4x4 pixels of 0.25 deg over N47E008, value = 1000 + index (row 0 = north)
        short[] data = Enumerable.Range(1000, 16).Select(i => (short)i).ToArray();
        string dem = Path.Combine(_settings.CustomDemDirectory, "dem.tif");
        // With 0.25° pixels from longitude 8 and latitude 48, the DEM covers tile N47E008 exactly.
        File.WriteAllBytes(dem, TestFiles.Tiff16(4, 4, data, (8, 48, 0.25)));
        var bin = new RecycleBin();
        var manager = Manager(Alos(), new UserSettings { CustomElevationFile = dem }, bin);
        await manager.Init();

        // Longitude 8.6 falls in column (8.6 - 8) / 0.25 = 2.4, that is column 2. Latitude 47.3
        // falls in row (48 - 47.3) / 0.25 = 2.8 from the north, that is row 2. The pixel there
        // holds 1000 + 2 × 4 + 2 = 1010.
        var (elevation, source) = await manager.QueryElevation(47.3, 8.6, preventDownloads: true);

        Assert.Equal(ElevationSourceType.CustomDEMFile, source);
        Assert.Equal(1000 + 2 * 4 + 2, elevation);
        // Opening "/vsimem/" plus the DEM path must throw, meaning no GDAL in-memory file is left
        // under that name.
        Assert.Throws<ApplicationException>(() => OSGeo.GDAL.Gdal.Open("/vsimem/" + dem, OSGeo.GDAL.Access.GA_ReadOnly));

        var removed = new List<string>();
        _events.GetEvent<CustomElevationFileRemoved>().Subscribe(removed.Add, true);
        // The removal event, the recycle bin, UserFiles and a later query must all reflect that
        // the DEM is gone.
        await manager.MoveFileToRecycleBin(manager.UserFiles.Single());

        Assert.Equal([dem], removed);
        Assert.Equal([dem], bin.Recycled);
        Assert.Empty(manager.UserFiles);
        Assert.Equal(ElevationSourceType.Invalid, (await manager.QueryElevation(47.3, 8.6, preventDownloads: true)).resultElevationSource);
    }

    sealed class RecycleBin : IOperatingSystemAccessService
    {
        /// <summary>
        /// Records the paths it is given and leaves the files where they are.
        /// </summary>
        public List<string> Recycled { get; } = new();
        public void MoveToRecycleBin(string filePath) => Recycled.Add(filePath);
    }

    sealed class Online : IInternetAvailabilityService
    {
        /// <summary>
        /// Always reports that the internet is available.
        /// </summary>
        public bool IsAvailable => true;
    }

    sealed class UserSettings : IMapsUserSettings
    {
        /// <summary>
        /// Both settings live only in memory, and Save does nothing.
        /// </summary>
        public string CustomElevationFile { get; set; } = "";
        public string EncodedLastMapPosition { get; set; } = "";
        public void Save() { }
    }
}
