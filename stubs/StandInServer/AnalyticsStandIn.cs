// Stand-in for the analytics web function of 007: keeps posted launch/landing events in memory and
// answers them back; a call whose `code` query value is not the configured AnalyticsCode gets 401.
using BRAVEBEX.Analytics.Model;

namespace StandInServer;

public static class AnalyticsStandIn
{
    public static void Map(WebApplication app, string? authCode)
    {
        var launches = new List<AnalyticsEventDto>();
        var landings = new List<AnalyticsEventDto>();
        var api = app.MapGroup("/api").AddEndpointFilter(async (ctx, next) =>
            !string.IsNullOrEmpty(authCode) && ctx.HttpContext.Request.Query["code"] == authCode
                ? await next(ctx) : Results.Unauthorized());

        api.MapPost("/UploadLaunchEvent", (AnalyticsEventDto e) => Keep(launches, e));
        api.MapPost("/UploadLandingEvent", (AnalyticsEventDto e) => Keep(landings, e));
        api.MapGet("/GetLaunchEvents", () => { lock (launches) return launches.ToList(); });
        api.MapGet("/GetLandingEvents", () => { lock (landings) return landings.ToList(); });
    }

    private static AnalyticsEventDto Keep(List<AnalyticsEventDto> list, AnalyticsEventDto e)
    {
        lock (list) list.Add(e);
        return e;
    }
}
