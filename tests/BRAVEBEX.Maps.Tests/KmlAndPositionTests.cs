/*
 * Checks that KmlFileHandler reads back the point, polyline and polygon it wrote, with their
 * order, coordinates, name and line width. Also checks that an encoded map position decodes to the
 * same numbers when written under a culture that uses a decimal comma.
 */
using System.Globalization;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Maps.KML;
using BRAVEBEX.Maps.Utils;
using BRAVEBEX.Maps.VectorFeatureNS.Definitions;
using BRAVEBEX.Missions.Elements;
using Esri.ArcGISRuntime.Geometry;
using Xunit;

namespace BRAVEBEX.Maps.Tests;

public class KmlAndPositionTests
{
    [Fact]
    public void KmlFile_WrittenByKmlFileHandler_ReadsBack()
    {
        using var dir = new TempDir();
        string path = Path.Combine(dir.Path, "plan.kml");
        var writer = new KmlFileHandler();
        Assert.True(writer.CreateKMLFile(path));
        writer.AddPoint(new GeoPosition(47.1, 8.2, 500), StyleTypes.Waypoint);
        writer.AddPolyline([new(47.1, 8.2, 0), new(47.2, 8.3, 0)], StyleTypes.FlyZone, "b path");
        writer.AddPolygon([new(47.0, 8.0, 0), new(47.0, 8.1, 0), new(47.1, 8.1, 0)], StyleTypes.NoFlyZone, "c area");

        var read = new KmlFileHandler().GetGeometriesFromKmlFile(path);

        Assert.Equal([QSGeoType.Point, QSGeoType.Polyline, QSGeoType.Polygon], read.Select(g => g.Type));
        Assert.Equal([new GeoPosition(47.1, 8.2, 500)], read[0].Coordinates);
        Assert.Equal([new GeoPosition(47.1, 8.2, 0), new GeoPosition(47.2, 8.3, 0)], read[1].Coordinates);
        Assert.Equal("b path", read[1].Name);
        // The FlyZone style written for the polyline must come back with a line width of 5.
        Assert.Equal(5, read[1].OutlineStyle.Width);
        // The polygon was written with three points and reads back with four, the first repeated
        // at the end to close the ring.
        Assert.Equal(4, read[2].Coordinates.Count);
        Assert.Equal(read[2].Coordinates[0], read[2].Coordinates[3]);
    }

    [Fact]
    public void LastMapPosition_EncodedUnderADecimalCommaCulture_DecodesToTheSamePosition()
    {
        var culture = CultureInfo.CurrentCulture;
        try
        {
            // de-DE formats 957123.25 as "957123,25", so culture-dependent formatting in the
            // encoding would break the round trip.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            string encoded = Encodings.EncodePosition(new MapPoint(957123.25, 5987654.5, SpatialReferences.WebMercator), 36111.98);

            Assert.Equal((957123.25, 5987654.5, 36111.98), Encodings.DecodePosition(encoded));
        }
        finally
        {
            // CurrentCulture applies to the whole thread, so it is restored even when an assertion
            // fails, keeping later tests on that thread unaffected.
            CultureInfo.CurrentCulture = culture;
        }
    }
}
