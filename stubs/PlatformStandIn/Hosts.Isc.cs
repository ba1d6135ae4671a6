// Stands in for Hikvision's ISC platform (signed calls; lists, door states, control, person sync) and the door
// controllers of ../door-devices.json by address (SDK login and events for stubs/HKSdk, ISAPI device information).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

public static partial class Hosts
{
    static JsonNode _doors;

    static JsonNode DoorData(WebApplication app) => _doors ??= JsonNode.Parse(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "../door-devices.json")));

    static partial void MapIsc(WebApplication app)
    {
        var data = DoorData(app);
        var states = new ConcurrentDictionary<string, int>(data["doors"].AsArray().ToDictionary(d => (string)d["doorIndexCode"], d => 2));
        app.MapPost("/artemis/api/{**api}", async (HttpContext c, string api) =>
        {
            var (q, isc, b) = (c.Request, data["isc"], await JsonNode.ParseAsync(c.Request.Body));
            var text = $"POST\n{q.Headers.Accept}\n{q.ContentType}\nx-ca-key:{q.Headers["X-Ca-Key"]}\n{q.Path}";
            var sign = HMACSHA256.HashData(Encoding.UTF8.GetBytes((string)isc["appSecret"]), Encoding.UTF8.GetBytes(text));
            if (q.Headers["X-Ca-Key"] != (string)isc["appKey"] || q.Headers["X-Ca-Signature"] != Convert.ToBase64String(sign)) return Results.Unauthorized();
            var doors = (b as JsonObject)?["doorIndexCodes"]?.AsArray().Select(x => (string)x);
            object answer = api switch
            {
                "resource/v1/acsDevice/acsDeviceList" => new { list = data["devices"] },
                "resource/v1/acsDoor/acsDoorList" => new { list = data["doors"] },
                "acs/v1/privilege/group" => new { list = data["groups"] },
                "acs/v1/door/states" => new { authDoorList = doors.Where(states.ContainsKey).Select(x => new { doorIndexCode = x, doorState = states[x] }) },
                // controlType 0 always open, 1 close, 2 open, 3 always closed -> doorState 1 open, 2 closed
                "acs/v1/door/doControl" => doors.Select(x => new { doorIndexCode = x, controlResultCode = states.TryUpdate(x, (int)b["controlType"] % 2 == 0 ? 1 : 2, states.GetValueOrDefault(x)) ? 0 : 0x53000c }),
                "resource/v1/person/batch/add" => new { failures = b.AsArray().Where(p => (string)p["personName"] == "").Select(p => new { clientId = p["clientId"], msg = "personName is required" }) },
                _ => null
            };
            return answer == null ? Results.NotFound() : Results.Json(new { code = "0", msg = "success", data = answer });
        });
    }

    static partial void MapDoorDevice(WebApplication app)
    {
        var events = new ConcurrentDictionary<string, ConcurrentQueue<JsonNode>>();
        JsonNode Device(HttpContext c) => DoorData(app)["controllers"].AsArray().FirstOrDefault(d => (string)d["ip"] == c.Request.Host.Host);
        ConcurrentQueue<JsonNode> Queue(HttpContext c) => events.GetOrAdd(c.Request.Host.Host, _ => new());
        app.MapPost("/SDK/login", async (HttpContext c) =>
        {
            var (d, b) = (Device(c), await JsonNode.ParseAsync(c.Request.Body));
            return (string)d?["user"] == (string)b["user"] && (string)d?["password"] == (string)b["pass"] ? Results.Ok() : Results.Unauthorized();
        });
        // a card swipe or alarm happening at the controller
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
