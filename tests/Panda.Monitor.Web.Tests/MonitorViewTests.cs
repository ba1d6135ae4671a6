namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class MonitorViewTests(AppFixture app)
{
    const string T = "B3-站", L = "B3-水厂";
    static readonly object Q = new { DeviceType = T, SensorName = "压力" };

    async Task<JsonElement> Json(string url, object body = null) =>
        await AppFixture.Json(await (body == null ? app.CreateClient().GetAsync("/api/" + url) : app.CreateClient().PostAsJsonAsync("/api/" + url, body)));
    static string S(JsonElement e, params string[] p) => string.Join(",", p.Select(n => e.GetProperty(n)));

    [Fact]
    public async Task RealValuesGiveStatesPressureBandsAlarmsAndAccessCounts()
    {
        var n = DateTime.Now;
        app.Seed(new DeviceIndicatorConfig { DeviceType = T, Name = "压力", MaxValue = 4 });
        app.Seed(new[] { ("B3-S1", "A1", 5.0, 0), ("B3-S2", "A1", 2, 0), ("B3-S3", "A2", .35, -1) }.SelectMany(d => new object[] { new PandaDevice { Code = d.Item1, DeviceType = T, BelongArea = d.Item2 },
            new DeviceSensor { DeviceCode = d.Item1, Name = "压力", Value = d.Item3, Time = n.AddDays(d.Item4) }, new AlarmRecord { DeviceCode = d.Item1, AlarmTime = n },
            new DeviceReceiveLog { DeviceCode = d.Item1, Type = "B3-物联", Subclass = d.Item2, Time = n } }).ToArray());
        Assert.Equal("3,1,1,0,1", S((await Json("AcrossTable/DevicesStatisAnalysis", new { DeviceTypes = T }))[0], "total", "over", "normal", "under", "offLine"));
        var url = await (await app.CreateClient().PostAsJsonAsync("/api/AcrossTable/ExportDeviceRealInfo", new { AccountName = T, Fields = new[] { "压力" } })).Content.ReadAsStringAsync();
        Assert.True(File.Exists("wwwroot" + url));
        Assert.Equal("1,1", S(await Json("MobileDevice/DeviceStatusStatics", Q), "over", "offLine"));
        Assert.Equal("A1,2", S((await Json("MobileDevice/GetAlarmStatic", new { DeviceType = T })).GetProperty("list")[0], "area", "count"));
        Assert.Equal("A1,2.0-2.1：1台；5.0-5.1：1台", S((await Json("PipeManage/GetPressureStaticList", Q)).GetProperty("list")[0], "area", "text"));
        Assert.Equal("B3-S1", S((await Json($"Prediction/GetRealDeviceList?deviceType={T}&sensorName=压力&status=超上限")).EnumerateArray().Single(), "deviceCode"));
        Assert.Equal("3,2", S((await Json("UnifiedAccess/GetIotDevieSum")).GetProperty("types").EnumerateArray().Single(x => S(x, "type") == "B3-物联"), "total", "online"));
        Assert.Equal("1", S(await Json("UnifiedAccess/GetDeviceReciveLog?type=B3-物联&name=S1"), "totalCount"));
        Assert.Equal(2, (await Json("UnifiedAccess/GetLogSelect")).EnumerateArray().Single(x => S(x, "type") == "B3-物联").GetProperty("subclasses").GetArrayLength());
        Assert.True((await Json("UnifiedAccess/PerformanceMonitoring")).GetProperty("memoryTotal").GetDouble() > 0);
    }

    [Fact]
    public async Task HistoryGivesSeriesLeakageWaterLossAndForecast()
    {
        app.Seed(new[] { ("出水累计流量", 0, 100), ("出水累计流量", 23, 340), ("进水累计流量", 0, 100), ("进水累计流量", 23, 400), ("出水瞬时流量", 2, 5), ("出水瞬时流量", 3, 7), ("出水瞬时流量", 12, 1), ("压力", 1, 1), ("压力", 2, 6) }
            .Select(h => new SensorHistory { DeviceCode = "B3-L1", SensorName = h.Item1, Time = new DateTime(2026, 1, 7, h.Item2, 30, 0), Value = h.Item3 }).Append<object>(new PandaDevice { Code = "B3-L1", DeviceType = L }).ToArray());
        Assert.Equal("1,6,3.5", S((await Json($"BI/GetNigitMinDatas?deviceType={L}&sensorName=压力&dateFrom=2026-01-07&dateTo=2026-01-08")).GetProperty("devices")[0], "min", "max", "avg"));
        Assert.Equal("240,5,50", S(await Json($"Leakage/GetTotalLeakageRate?deviceType={L}&dateType=day&dateFrom=2026-01-07&dateTo=2026-01-07"), "supply", "nightFlow", "leakageRate"));
        Assert.Equal("60,20", S(await Json("WaterWorks/GetWaterLossStatic", new { DeviceType = L, DateFrom = "2026-01-07", DateTo = "2026-01-08" }), "loss", "lossRate"));
        Assert.Equal("6", S((await Json("Prediction/GetPredictCurve", new { DeviceCode = "B3-L1", SensorName = "压力", DateFrom = "2026-01-08 02:00", DateTo = "2026-01-08 03:00", Days = 1 }))[0], "predict"));
    }
}
