// Stands in for the door controllers of ../door-devices.json, found by the address called: the SDK login and alarm
// channel used by stubs/HKSdk, and the ISAPI device information. POST /SDK/events: a card swipe or alarm happening.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Xml.Linq;

public static partial class Hosts
{
    static partial void MapDoorDevice(WebApplication app)
    {
        var events = new ConcurrentDictionary<string, ConcurrentQueue<JsonNode>>();
        JsonNode Device(HttpContext c) => DoorData(app)["controllers"].Items().FirstOrDefault(d => (string)d["ip"] == c.Request.Host.Host);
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
