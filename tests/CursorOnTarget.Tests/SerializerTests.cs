/*
 * Checks that CoT events survive a trip through the XML and ATAK protobuf serializers, and that
 * text in neither format parses to null. MakeEvent builds one fixed event, and AssertSameEvent
 * compares a parsed result with it field by field. So each round-trip test serializes the event,
 * parses it back and hands both to the comparer. The protobuf test also changes the process time
 * zone and restores it in a finally block.
 */
using CursorOnTarget.Models;
using CursorOnTarget.Models.Subschemas;
using CursorOnTarget.Utility;
using Xunit;

namespace CursorOnTarget.Tests;

public class SerializerTests
{
    /// <summary>
    /// A fixed UTC instant with 250 ms, so the serialized time has a fractional part: 12:30:15.250
    /// is written as 12:30:15.25Z, with the trailing zero dropped.
    /// </summary>
    private static readonly DateTime Now = new(2025, 7, 1, 12, 30, 15, 250, DateTimeKind.Utc);

    private static Event MakeEvent() => new()
    {
        Version = 2.0M,
        Uid = "UAV-7",
        Type = "a-f-A-M-F-Q",
        How = "m-g",
        Time = Now,
        Start = Now,
        Stale = Now.AddMinutes(5),
        Point = new Point { Latitude = 48.137M, Longitude = 11.575M, HeightAboveEllipsoid = 620M, CircularError = 10M, LinearError = 15M },
        Detail = new Detail
        {
            Contact = new Contact { Callsign = "Vector-1" },
            Track = new Track { Course = 270M, Speed = 18.5M },
            Remarks = new Remarks { Content = "survey leg 3" }
        }
    };

    /// <summary>
    /// Version, CircularError and LinearError are not compared, and the detail values are checked
    /// against the literals MakeEvent sets rather than against expected.
    /// </summary>
    private static void AssertSameEvent(Event expected, Event? actual)
    {
        Assert.NotNull(actual);
        Assert.Equal((expected.Uid, expected.Type, expected.How), (actual.Uid, actual.Type, actual.How));
        Assert.Equal((expected.Time, expected.Start, expected.Stale), (actual.Time, actual.Start, actual.Stale));
        Assert.Equal((expected.Point.Latitude, expected.Point.Longitude, expected.Point.HeightAboveEllipsoid),
            (actual.Point.Latitude, actual.Point.Longitude, actual.Point.HeightAboveEllipsoid));
        Assert.Equal("Vector-1", actual.Detail?.Contact?.Callsign);
        Assert.Equal((270M, 18.5M), (actual.Detail!.Track!.Course, actual.Detail.Track.Speed));
        Assert.Equal("survey leg 3", actual.Detail.Remarks?.Content);
    }

    [Fact]
    public void XmlRoundTrip()
    {
        Event cotEvent = MakeEvent();

        string xml = Serializer.Serialize(cotEvent, SerializerType.XML);

        // Pins the exact declaration, including standalone="yes" and the CRLF before the root
        // element.
        Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\r\n<event ", xml);
        Assert.Contains("time=\"2025-07-01T12:30:15.25Z\"", xml);
        AssertSameEvent(cotEvent, Deserializer.DeserializeEvent(xml));
    }

    // Runs with Europe/Berlin as the local zone, so a local offset leaking into the times would show.
    [Fact]
    public void ProtobufRoundTripKeepsUtcTimes()
    {
        string? oldTz = Environment.GetEnvironmentVariable("TZ");
        // ClearCachedData makes TimeZoneInfo.Local pick up the new TZ. The assertion below
        // confirms the switch took effect (UTC+2 on this July date), so the test cannot pass only
        // because the machine already runs in UTC.
        Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
        TimeZoneInfo.ClearCachedData();
        try
        {
            Assert.Equal(TimeSpan.FromHours(2), TimeZoneInfo.Local.GetUtcOffset(Now));
            Event cotEvent = MakeEvent();

            string packet = Serializer.Serialize(cotEvent, SerializerType.ATAKProtoBuf);
            byte[]? bytes = Serializer.SerializeBytes(cotEvent, SerializerType.ATAKProtoBuf);

            // The string form is the Base64 of the byte form, and the bytes begin with a fixed
            // three-byte prefix.
            Assert.Equal(Convert.FromBase64String(packet), bytes);
            Assert.Equal(new byte[] { 0xBF, 0x01, 0xBF }, bytes![..3]);
            Event? parsed = Serializer.Deserialize(packet);
            AssertSameEvent(cotEvent, parsed);
            // Reserializing the parsed event gives the identical packet, so nothing is lost or
            // shifted on the way through.
            Assert.Equal(packet, Serializer.Serialize(parsed!, SerializerType.ATAKProtoBuf));
            Assert.Contains("time=\"2025-07-01T12:30:15.25Z\"", Serializer.Serialize(parsed!, SerializerType.XML));
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", oldTz);
            TimeZoneInfo.ClearCachedData();
        }
    }

    [Theory]
    [InlineData("no CoT here")]
    [InlineData("vwG/CgU=")] // mesh header, then a cut-off takControl
    public void PacketThatIsNeitherXmlNorProtobufGivesNull(string packet)
    {
        // Both plain text and a cut-off binary packet give null instead of throwing.
        Assert.Null(Deserializer.DeserializeEvent(packet));
    }
}
