// Stand-in for the IoT platform, which this machine lacks. Not the real host: a small program on loopback with
// in-memory state whose answers are computed from what it was sent. Each part of the platform has its own
// Hosts.*.cs file.
var app = WebApplication.CreateBuilder(args).Build();
app.MapGet("/", () => "PlatformStandIn");
Hosts.Map(app);
app.Run();

public static partial class Hosts
{
    public static void Map(WebApplication app)
    {
        MapHistory(app);
        MapAlarm(app);
    }

    static partial void MapHistory(WebApplication app);
    static partial void MapAlarm(WebApplication app);
}
