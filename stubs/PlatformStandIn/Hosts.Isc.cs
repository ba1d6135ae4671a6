// Stands in for Hikvision's ISC platform (its artemis gateway): checks each call's HMAC-SHA256 signature with the
// key and secret of stubs/door-devices.json and answers the device, door, door-state, access-group, door-control
// and person-sync calls from that file, from in-memory door states and from what it was sent.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

public static partial class Hosts
{
    static JsonNode _doorData;

    static JsonNode DoorData(WebApplication app) =>
        _doorData ??= JsonNode.Parse(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "..", "door-devices.json")));

    static JsonNode[] Items(this JsonNode n) => n.AsArray().ToArray();

    static partial void MapIsc(WebApplication app)
    {
        var data = DoorData(app);
        var states = new ConcurrentDictionary<string, int>(data["doors"].Items().ToDictionary(d => (string)d["indexCode"], d => (int)d["state"]));
        // controlType 0常开 1门闭 2门开 3常闭 -> doorState 1开门 2关门
        object Control(string code, int type)
        {
            var ok = states.ContainsKey(code);
            if (ok) states[code] = type % 2 == 0 ? 1 : 2;
            return new { doorIndexCode = code, controlResultCode = ok ? 0 : 0x0053000c, controlResultDesc = ok ? "success" : "door not found" };
        }
        static bool Named(JsonNode p) => !string.IsNullOrEmpty((string)p["personName"]);
        object Page(IEnumerable<object> list, JsonNode b) =>
            new { total = list.Count(), list = list.Skip(((int)b["pageNo"] - 1) * (int)b["pageSize"]).Take((int)b["pageSize"]) };
        app.MapPost("/artemis/api/{**api}", async (HttpContext c, string api) =>
        {
            var q = c.Request;
            var text = $"POST\n{q.Headers.Accept}\n{q.ContentType}\nx-ca-key:{q.Headers["X-Ca-Key"]}\n{q.Path}";
            var sign = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes((string)data["isc"]["appSecret"]), Encoding.UTF8.GetBytes(text)));
            if (q.Headers["X-Ca-Key"] != (string)data["isc"]["appKey"] || q.Headers["X-Ca-Signature"] != sign) return Results.Unauthorized();
            var b = await JsonNode.ParseAsync(q.Body);
            object answer = api switch
            {
                "resource/v1/acsDevice/acsDeviceList" => Page(data["devices"].Items().Select(d => new { acsDevIndexCode = d["indexCode"], acsDevName = d["name"], acsDevIp = d["ip"], acsDevPort = d["port"] }), b),
                "resource/v1/acsDoor/acsDoorList" => Page(data["doors"].Items().Select(d => new { doorIndexCode = d["indexCode"], doorName = d["name"], doorNo = d["doorNo"], acsDevIndexCode = d["device"] }), b),
                "acs/v1/privilege/group" => Page(data["groups"].Items(), b),
                "acs/v1/door/states" => new { authDoorList = b["doorIndexCodes"].Items().Select(x => (string)x).Where(states.ContainsKey).Select(x => new { doorIndexCode = x, doorState = states[x] }) },
                "acs/v1/door/doControl" => b["doorIndexCodes"].Items().Select(x => Control((string)x, (int)b["controlType"])).ToList(),
                "resource/v1/person/batch/add" => new
                {
                    successes = b.Items().Where(Named).Select(p => new { clientId = p["clientId"], personId = p["personId"] }),
                    failures = b.Items().Where(p => !Named(p)).Select(p => new { clientId = p["clientId"], code = "0x00052102", msg = "personName is required" })
                },
                _ => null
            };
            return answer == null ? Results.NotFound() : Results.Json(new { code = "0", msg = "success", data = answer });
        });
    }
}
