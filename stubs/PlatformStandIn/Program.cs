// Stand-in for the outside hosts that this machine lacks (the IoT platform, Hikvision's ISC platform and the
// door controllers' information page). Not the real hosts: a small program on loopback with in-memory state
// whose answers are computed from what it was sent and from the data file beside it. Each host has its own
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
        MapIsc(app);
        MapDoorDevice(app);
    }

    static partial void MapHistory(WebApplication app);
    static partial void MapAlarm(WebApplication app);
    static partial void MapIsc(WebApplication app);
    static partial void MapDoorDevice(WebApplication app);
}
