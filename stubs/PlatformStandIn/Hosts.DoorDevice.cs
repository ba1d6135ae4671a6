// Stands in for the door controllers of stubs/door-devices.json, each found by the address it is called at: the HK
// device SDK's login and alarm channel (called by the managed SDK stand-in stubs/HKSdk) and the ISAPI basic-information
// page. POST /SDK/events is what a card swipe or a door alarm at the controller causes.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Xml.Linq;

public static partial class Hosts
{
    static partial void MapDoorDevice(WebApplication app)
    {
        var events = new ConcurrentDictionary<string, ConcurrentQueue<JsonNode>>();
        JsonNode Device(HttpContext c) => DoorData(app)["devices"].Items().FirstOrDefault(d => (string)d["ip"] == c.Request.Host.Host);
        ConcurrentQueue<JsonNode> Queue(HttpContext c) => events.GetOrAdd(c.Request.Host.Host, _ => new());
        app.MapPost("/SDK/login", async (HttpContext c) =>
        {
            var (d, b) = (Device(c), await JsonNode.ParseAsync(c.Request.Body));
            return (string)d?["user"] == (string)b["user"] && (string)d?["password"] == (string)b["pass"] ? Results.Ok() : Results.Unauthorized();
        });
        app.MapPost("/SDK/events", async (HttpContext c) => Queue(c).Enqueue(await JsonNode.ParseAsync(c.Request.Body)));
        app.MapGet("/SDK/events", (HttpContext c) => Enumerable.Range(0, Queue(c).Count).Select(_ => Queue(c).TryDequeue(out var e) ? e : null).ToList());
        app.MapGet("/ISAPI/System/deviceInfo", (HttpContext c) =>
        {
            XNamespace ns = "http://www.hikvision.com/ver20/XMLSchema";
            var d = Device(c);
            return d == null ? Results.NotFound() : Results.Content(new XElement(ns + "DeviceInfo", new[] { "model", "serialNumber", "firmwareVersion" }.Select(n => new XElement(ns + n, (string)d[n]))).ToString(), "application/xml");
        });
    }
}
