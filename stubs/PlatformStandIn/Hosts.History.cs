// The platform's history: one value every 15 minutes, base + the hour of the day
public static partial class Hosts
{
    record RecomputeRequest(DateTime StartTime, DateTime EndTime);

    static readonly Dictionary<string, Dictionary<string, double>> HistoryDevices = new()
    {
        ["PLT-1"] = new() { ["出水压力"] = 0.2, ["出水累计流量"] = 1000 },
        ["PLT-2"] = new() { ["出水压力"] = 0.3 }
    };

    static partial void MapHistory(WebApplication app)
    {
        app.MapGet("/history/devices", () => HistoryDevices.Keys);
        app.MapGet("/history/data", (string deviceCode, string sensorNames, DateTime from, DateTime to) =>
        {
            var names = (sensorNames ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
            var start = from.Date.AddMinutes(Math.Ceiling((from - from.Date).TotalMinutes / 15) * 15);
            var times = Enumerable.Range(0, Math.Max(0, (int)((to - start).TotalMinutes / 15) + 1)).Select(i => start.AddMinutes(i * 15));
            return HistoryDevices[deviceCode].Where(s => names.Length == 0 || names.Contains(s.Key))
                .SelectMany(s => times.Select(t => new { deviceCode, sensorName = s.Key, time = t, value = s.Value + t.Hour }));
        });
        app.MapPost("/statistics/recompute", (RecomputeRequest r) => r.EndTime < r.StartTime ? Results.Text("结束时间早于开始时间", statusCode: 400) : Results.Ok());
    }
}
