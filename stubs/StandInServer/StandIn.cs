// Stand-in server set-up: one web application carrying the Fleethub and the analytics stand-ins.
namespace StandInServer;

public static class StandIn
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        var app = builder.Build();
        FleethubStandIn.Map(app);
        AnalyticsStandIn.Map(app, app.Configuration["AnalyticsCode"]);
        return app;
    }
}
