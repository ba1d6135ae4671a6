// The platform's history: one value every 15 minutes, base + the hour of the day
using System.Text.Json;

public static partial class Hosts
{
    record HistoryDevice(string Code, Dictionary<string, double> Sensors);
    record RecomputeRequest(DateTime StartTime, DateTime EndTime, string DeviceType, string DeviceCode);

    static readonly List<RecomputeRequest> Recomputes = new();

    static partial void MapHistory(WebApplication app)
    {
        var devices = JsonSerializer.Deserialize<List<HistoryDevice>>(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "history-devices.json")),
            new JsonSerializerOptions(JsonSerializerDefaults.Web)).ToDictionary(d => d.Code);
        app.MapGet("/history/devices", () => devices.Keys);
        app.MapGet("/history/data", (string deviceCode, string sensorNames, DateTime from, DateTime to) =>
        {
            if (!devices.TryGetValue(deviceCode, out var d)) return Results.NotFound();
            var names = (sensorNames ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
            var start = from.Date.AddMinutes(Math.Ceiling((from - from.Date).TotalMinutes / 15) * 15);
            var times = Enumerable.Range(0, Math.Max(0, (int)((to - start).TotalMinutes / 15) + 1)).Select(i => start.AddMinutes(i * 15));
            return Results.Ok(d.Sensors.Where(s => names.Length == 0 || names.Contains(s.Key))
                .SelectMany(s => times.Select(t => new { deviceCode, sensorName = s.Key, time = t, value = s.Value + t.Hour })));
        });
        app.MapPost("/statistics/recompute", (RecomputeRequest r) =>
        {
            if (r.EndTime < r.StartTime) return Results.Text("结束时间早于开始时间", statusCode: 400);
            Recomputes.Add(r);
            return Results.Ok(new { days = (r.EndTime.Date - r.StartTime.Date).Days + 1, requests = Recomputes.Count });
        });
    }
}
