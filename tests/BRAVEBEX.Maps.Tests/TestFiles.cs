using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using BitMiracle.LibTiff.Classic;

// AlosMD5, AlosTileNames and the elevation folders are process-wide.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BRAVEBEX.Maps.Tests;

/// <summary>A temporary folder, removed afterwards.</summary>
internal sealed class TempDir : IDisposable
{
    /// <summary>
    /// Each instance gets its own unique folder under the system temp folder.
    /// </summary>
    public string Path { get; } = Directory.CreateTempSubdirectory("maps-tests-").FullName;

    public string Sub(string name) => Directory.CreateDirectory(System.IO.Path.Combine(Path, name)).FullName;

    public void Dispose() => Directory.Delete(Path, true);
}

/// <summary>Small files the tests make.</summary>
internal static class TestFiles
{
    /// <summary>
    /// The extender that was set before this one; AddGeoTiffTags passes each TIFF on to it.
    /// </summary>
    static readonly Tiff.TiffExtendProc? Parent;

    // a static constructor (not a field initialiser), so the tags are known before the first TIFF is written
    static TestFiles() => Parent = Tiff.SetTagExtender(AddGeoTiffTags);

    static void AddGeoTiffTags(Tiff tiff)
    {
        // The earlier extender runs first, so the tags it registers stay known.
        Parent?.Invoke(tiff);
        TiffFieldInfo[] fields =
        [
            new(TiffTag.GEOTIFF_MODELPIXELSCALETAG, -1, -1, TiffType.DOUBLE, FieldBit.Custom, true, true, "ModelPixelScale"),
            new(TiffTag.GEOTIFF_MODELTIEPOINTTAG, -1, -1, TiffType.DOUBLE, FieldBit.Custom, true, true, "ModelTiepoint"),
            new(TiffTag.GEOTIFF_GEOKEYDIRECTORYTAG, -1, -1, TiffType.SHORT, FieldBit.Custom, true, true, "GeoKeyDirectory"),
        ];
        // Only tags the library doesn't know yet are merged; with none left, the merge is skipped.
        fields = fields.Where(f => tiff.FindFieldInfo(f.Tag, TiffType.ANY) == null).ToArray();
        if (fields.Length > 0)
            tiff.MergeFieldInfo(fields, fields.Length);
    }

    /// <summary>
    /// Uncompressed Int16 TIFF, row 0 = northern edge, one row per strip (several strips, as in ALOS tiles).
    /// With <paramref name="geo"/> a GeoTIFF in WGS 84: west longitude, north latitude, pixel size in degrees.
    /// </summary>
    public static byte[] Tiff16(int width, int height, short[] data, (double lonWest, double latNorth, double pixel)? geo = null)
    {
        var stream = new MemoryStream();
        using (Tiff tiff = Tiff.ClientOpen("tile", "w", stream, new TiffStream()))
        {
            tiff.SetField(TiffTag.IMAGEWIDTH, width);
            tiff.SetField(TiffTag.IMAGELENGTH, height);
            tiff.SetField(TiffTag.BITSPERSAMPLE, 16);
            tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
            tiff.SetField(TiffTag.SAMPLEFORMAT, SampleFormat.INT);
            tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
            tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            tiff.SetField(TiffTag.COMPRESSION, Compression.NONE);
            // One row per strip gives height strips, as in ALOS tiles.
            tiff.SetField(TiffTag.ROWSPERSTRIP, 1);
            if (geo is var (lon, lat, pixel))
            {
                // Scale is (x, y, z) = (pixel, pixel, 0).
                tiff.SetField(TiffTag.GEOTIFF_MODELPIXELSCALETAG, 3, new[] { pixel, pixel, 0 });
                // The tie point maps raster (0, 0, 0), the top-left corner, to (lon, lat, 0).
                tiff.SetField(TiffTag.GEOTIFF_MODELTIEPOINTTAG, 6, new[] { 0, 0, 0, lon, lat, 0 });
                // version 1.1.0, 3 keys: model type geographic, raster pixel-is-area, WGS 84
                short[] keys = [1, 1, 0, 3, 1024, 0, 1, 2, 1025, 0, 1, 1, 2048, 0, 1, 4326];
                tiff.SetField(TiffTag.GEOTIFF_GEOKEYDIRECTORYTAG, keys.Length, keys);
            }
            // Two bytes per Int16 sample. BlockCopy counts in bytes, so row y starts at byte y x
            // width x 2; data needs at least width x height values.
            var row = new byte[width * 2];
            for (int y = 0; y < height; y++)
            {
                Buffer.BlockCopy(data, y * row.Length, row, 0, row.Length);
                tiff.WriteScanline(row, y);
            }
        }
        // Read after the Tiff is disposed so the file is complete; ToArray also works on a closed
        // MemoryStream.
        return stream.ToArray();
    }

    /// <summary>
    /// Lowercase hex, 32 characters.
    /// </summary>
    public static string Md5(byte[] bytes) => Convert.ToHexStringLower(MD5.HashData(bytes));
}

/// <summary>Serves the last path segment of each request from <c>content</c> (null = 404) on 127.0.0.1, a free port.</summary>
internal sealed class TileServer : IDisposable
{
    readonly HttpListener _listener = new();

    public string Url { get; }

    public TileServer(Func<string, byte[]?> content)
    {
        // HttpListener takes no port 0, so a TcpListener finds a free port and releases it for the
        // listener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // HttpListener prefixes must end with a slash.
        Url = $"http://127.0.0.1:{port}/tiles/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Dispose closes the listener, which ends the loop.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                // Requests are served one at a time. For ".../tiles/X" the name passed is "X".
                byte[]? body = content(context.Request.Url!.Segments[^1]);
                if (body == null)
                    context.Response.StatusCode = 404;
                else
                    await context.Response.OutputStream.WriteAsync(body);
                // Close sends the response; a 404 goes out with an empty body.
                context.Response.Close();
            }
        });
    }

    public void Dispose() => _listener.Close();
}
