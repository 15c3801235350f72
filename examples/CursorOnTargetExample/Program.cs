// Builds a CoT event, prints it as CoT XML and as an ATAK protobuf packet (base64), and parses both back.
using CursorOnTarget.Models;
using CursorOnTarget.Models.Subschemas;
using CursorOnTarget.Utility;

// One instant serves as time and start; the event goes stale five minutes later.
DateTime now = DateTime.UtcNow;
Event cotEvent = new()
{
    Version = 2.0M,
    Uid = "BRAVEBEX-UAV-1",
    Type = "a-f-A-M-F-Q",
    How = "m-g",
    Time = now,
    Start = now,
    Stale = now.AddMinutes(5),
    Point = new Point { Latitude = 48.137M, Longitude = 11.575M, HeightAboveEllipsoid = 620M, CircularError = 10M, LinearError = 15M },
    Detail = new Detail
    {
        Contact = new Contact { Callsign = "Vector-1" },
        Track = new Track { Course = 270M, Speed = 18.5M }
    }
};

foreach (SerializerType serializerType in new[] { SerializerType.XML, SerializerType.ATAKProtoBuf })
{
    string packet = Serializer.Serialize(cotEvent, serializerType);
    Console.WriteLine($"{serializerType}:");
    Console.WriteLine(packet);
    // The same parse call gets both packet forms; a null result prints as nothing.
    Event? parsed = Deserializer.DeserializeEvent(packet);
    // Times print in round-trip format, so they can be compared with the values set above.
    Console.WriteLine(parsed == null
        ? "parsed: nothing"
        : $"parsed: uid={parsed.Uid} type={parsed.Type} how={parsed.How} time={parsed.Time:O} stale={parsed.Stale:O} " +
          $"lat={parsed.Point.Latitude} lon={parsed.Point.Longitude} hae={parsed.Point.HeightAboveEllipsoid} " +
          $"callsign={parsed.Detail?.Contact?.Callsign} course={parsed.Detail?.Track?.Course} speed={parsed.Detail?.Track?.Speed}");
    Console.WriteLine();
}
