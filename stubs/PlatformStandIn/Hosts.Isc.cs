// Stands in for Hikvision's ISC platform: checks the signature, lists devices, doors and groups of ../door-devices.json,
// keeps door states in memory (closed until door control changes them) and refuses synced persons without a name.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

public static partial class Hosts
{
    static JsonNode _doors;

    static JsonNode DoorData(WebApplication app) => _doors ??= JsonNode.Parse(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "../door-devices.json")));

    static IEnumerable<JsonNode> Items(this JsonNode n) => n.AsArray();

    static partial void MapIsc(WebApplication app)
    {
        var data = DoorData(app);
        var states = new ConcurrentDictionary<string, int>(data["doors"].Items().ToDictionary(d => (string)d["doorIndexCode"], d => 2));
        app.MapPost("/artemis/api/{**api}", async (HttpContext c, string api) =>
        {
            var (q, isc, b) = (c.Request, data["isc"], await JsonNode.ParseAsync(c.Request.Body));
            var text = $"POST\n{q.Headers.Accept}\n{q.ContentType}\nx-ca-key:{q.Headers["X-Ca-Key"]}\n{q.Path}";
            var sign = HMACSHA256.HashData(Encoding.UTF8.GetBytes((string)isc["appSecret"]), Encoding.UTF8.GetBytes(text));
            if (q.Headers["X-Ca-Key"] != (string)isc["appKey"] || q.Headers["X-Ca-Signature"] != Convert.ToBase64String(sign)) return Results.Unauthorized();
            var doors = (b as JsonObject)?["doorIndexCodes"]?.Items().Select(x => (string)x);
            object answer = api switch
            {
                "resource/v1/acsDevice/acsDeviceList" => new { list = data["devices"] },
                "resource/v1/acsDoor/acsDoorList" => new { list = data["doors"] },
                "acs/v1/privilege/group" => new { list = data["groups"] },
                "acs/v1/door/states" => new { authDoorList = doors.Where(states.ContainsKey).Select(x => new { doorIndexCode = x, doorState = states[x] }) },
                // controlType 0常开 1门闭 2门开 3常闭 -> doorState 1开门 2关门；未知门禁点失败
                "acs/v1/door/doControl" => doors.Select(x => new { doorIndexCode = x, controlResultCode = states.TryUpdate(x, (int)b["controlType"] % 2 == 0 ? 1 : 2, states.GetValueOrDefault(x)) ? 0 : 0x53000c }).ToList(),
                "resource/v1/person/batch/add" => new
                {
                    successes = b.Items().Where(p => (string)p["personName"] != ""),
                    failures = b.Items().Where(p => (string)p["personName"] == "").Select(p => new { clientId = p["clientId"], msg = "personName is required" })
                },
                _ => null
            };
            return answer == null ? Results.NotFound() : Results.Json(new { code = "0", msg = "success", data = answer });
        });
    }
}
