using BRAVEBEX.Analytics.Model;
using Microsoft.AspNetCore.Builder;
using MivoNix.Api.Model.Common;
using StandInServer;
using Xunit;

namespace BRAVEBEX.Analytics.Client.Tests;

public sealed class StandInFixture : IAsyncLifetime
{
    public WebApplication App { get; } = StandIn.Build(["--urls", "http://127.0.0.1:0", "--AnalyticsCode", "test-code"]);
    public Task InitializeAsync() => App.StartAsync();
    public Task DisposeAsync() => App.DisposeAsync().AsTask();
}

public class AnalyticsClientTests(StandInFixture server) : IClassFixture<StandInFixture>
{
    /// <summary>
    /// The address comes from App.Urls, read after the fixture has started the app; a code other
    /// than "test-code" would make every call get 401.
    /// </summary>
    private AnalyticsClient NewClient(string code) =>
        new(new AnalyticsClientOptions { BaseUrl = server.App.Urls.First(), AuthCode = code });

    /// <summary>
    /// A fresh FlightGuid per call keeps events apart, since both tests post into the same
    /// in-memory lists of the shared server.
    /// </summary>
    private static AnalyticsEventDto NewEvent() => new()
    {
        FlightGuid = Guid.NewGuid().ToString(), DateTime = "2025-05-01T10:00:00Z",
        Position = new PositionDto { Latitude = 48.1, Longitude = 11.6, AltitudeMsl = 520 },
        AutopilotEntry = new AutopilotDto { Version = "1.0", SerialNumber = 42, FlightCount = 3 },
        Payload = new PayloadDto { Version = "2", CamId0 = 7 },
    };

    [Fact]
    public async Task PostedEventsAreAnsweredBack()
    {
        var client = NewClient("test-code");
        var launch = NewEvent();
        var landing = NewEvent();
        var posted = await client.PostLaunchEvent(launch);
        Assert.Equal(ApiResultStatus.Ok, posted.Status);
        Assert.Equal(launch, posted.Value);
        Assert.Equal(landing, (await client.PostLandingEvent(landing)).Value);
    }

    [Fact]
    public async Task PostedEventsAreReadBack()
    {
        var client = NewClient("test-code");
        var launch = NewEvent();
        var landing = NewEvent();
        await client.PostLaunchEvent(launch);
        await client.PostLandingEvent(landing);
        var launches = await client.GetLaunchEvents();
        var landings = await client.GetLandingEvents();
        // Both tests add to the same lists in any order, so this checks membership rather than
        // exact contents or counts.
        Assert.Contains(launch, launches);
        Assert.DoesNotContain(landing, launches);
        Assert.Contains(landing, landings);
        Assert.DoesNotContain(launch, landings);
    }
}
