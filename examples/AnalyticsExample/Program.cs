// Example: posts a launch and a landing event with the analytics client (007) and reads both lists back.
using BRAVEBEX.Analytics.Client;
using BRAVEBEX.Analytics.Model;

// Needs the function URL and the auth code; otherwise exits with code 1.
if (args.Length < 2) { Console.Error.WriteLine("usage: AnalyticsExample <function url> <auth code>"); return 1; }
var client = new AnalyticsClient(new AnalyticsClientOptions { BaseUrl = args[0], AuthCode = args[1] });
// Both events carry this one GUID, so they belong to the same flight.
var flight = Guid.NewGuid().ToString();
// Each call stamps the current UTC time in round-trip format; only the altitude differs, 520 for
// launch and 515 for landing.
AnalyticsEventDto Event(double alt) => new()
{
    FlightGuid = flight, DateTime = DateTime.UtcNow.ToString("O"),
    Position = new PositionDto { Latitude = 48.1, Longitude = 11.6, AltitudeMsl = alt },
    AutopilotEntry = new AutopilotDto { UavType = "example", Version = "1.0", SerialNumber = 1001, FlightCount = 3, FlightTime = 600 },
    Payload = new PayloadDto { Version = "1.0", CamId0 = 7 },
};

// The posts are awaited in array order, launch first. Null errors are dropped, and TrimEnd removes
// the trailing space when none remain.
foreach (var (job, result) in new[] { ("launch", await client.PostLaunchEvent(Event(520))), ("landing", await client.PostLandingEvent(Event(515))) })
    Console.WriteLine($"post {job}: {result.Status} {result.Value} {string.Join(" ", result.Errors.Where(e => e != null))}".TrimEnd());
// A null list is printed as refused.
Console.WriteLine($"launch events: {(await client.GetLaunchEvents())?.Count.ToString() ?? "none (refused)"}");
Console.WriteLine($"landing events: {(await client.GetLandingEvents())?.Count.ToString() ?? "none (refused)"}");
return 0;
