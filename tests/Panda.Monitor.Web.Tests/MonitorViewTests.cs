namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class MonitorViewTests
{
    private readonly AppFixture _app;
    private static bool _seeded;
    static readonly DateTime N = DateTime.Now;
    static readonly object Q = new { DeviceType = "B3-站", SensorName = "压力" };

    public MonitorViewTests(AppFixture app)
    {
        _app = app;
        if (_seeded) return;
        _seeded = true;
        _app.Seed(new DeviceIndicatorConfig { DeviceType = "B3-站", Name = "压力", MaxValue = 4 }, new PandaDevice { Code = "B3-L1", DeviceType = "B3-水厂" });
        _app.Seed(new[] { ("B3-S1", "A1", 5.0, 0), ("B3-S2", "A1", 2, 0), ("B3-S3", "A2", .35, -1) }.SelectMany(d => new object[] { new PandaDevice { Code = d.Item1, DeviceType = "B3-站", BelongArea = d.Item2 },
            new DeviceSensor { DeviceCode = d.Item1, Name = "压力", Value = d.Item3, Time = N.AddDays(d.Item4) }, new AlarmRecord { DeviceCode = d.Item1, AlarmTime = N },
            new DeviceReceiveLog { DeviceCode = d.Item1, Type = "B3-物联", Subclass = d.Item2, Time = N } }).ToArray());
        _app.Seed(new[] { ("出水累计流量", 0, 100), ("出水累计流量", 23, 340), ("进水累计流量", 0, 100), ("进水累计流量", 23, 400), ("出水瞬时流量", 2, 5), ("出水瞬时流量", 3, 7), ("出水瞬时流量", 12, 1),
            ("压力", 1, 1), ("压力", 2, 6) }.Select(h => new SensorHistory { DeviceCode = "B3-L1", SensorName = h.Item1, Time = new DateTime(2026, 1, 7, h.Item2, 30, 0), Value = h.Item3 }).ToArray());
    }

    async Task<JsonElement> Post(string url, object body) => await AppFixture.Json(await _app.CreateClient().PostAsJsonAsync("/api/" + url, body));
    async Task<JsonElement> Get(string url) => await AppFixture.Json(await _app.CreateClient().GetAsync("/api/" + url));
    static string S(JsonElement e, params string[] p) => string.Join(",", p.Select(n => e.GetProperty(n)));

    [Fact]
    public async Task IndicatorStatesCountPerTypeMobileAndPressureBands()
    {
        Assert.Equal("3,1,1,0,1", S((await Post("AcrossTable/DevicesStatisAnalysis", new { DeviceTypes = "B3-站" }))[0], "total", "over", "normal", "under", "offLine"));
        var url = await (await _app.CreateClient().PostAsJsonAsync("/api/AcrossTable/ExportDeviceRealInfo", new { AccountName = "B3-站", Fields = new[] { "压力" } })).Content.ReadAsStringAsync();
        Assert.True(File.Exists(Directory.GetCurrentDirectory() + "/wwwroot" + url));
        Assert.Equal("1,1", S(await Post("MobileDevice/DeviceStatusStatics", Q), "over", "offLine"));
        Assert.Equal("超上限", S((await Post("MobileDevice/RealIndicatorDevice", Q)).GetProperty("list")[0], "state"));
        Assert.Equal("A1,2", S((await Post("MobileDevice/GetAlarmStatic", new { DeviceType = "B3-站" })).GetProperty("list")[0], "area", "count"));
        Assert.Equal("0.3-0.4,2.0-2.1,5.0-5.1", string.Join(",", (await Post("PipeManage/GetRealPressureStaticResult", Q)).EnumerateArray().Select(b => S(b, "band"))));
        Assert.Equal("A1,2.0-2.1：1台；5.0-5.1：1台", S((await Post("PipeManage/GetPressureStaticList", Q)).GetProperty("list")[0], "area", "text"));
        Assert.Equal(1, (await Get("Prediction/GetRealDeviceList?deviceType=B3-站&sensorName=压力&status=超上限")).GetArrayLength());
    }

    [Fact]
    public async Task SeriesLeakageWaterLossAndForecastFromHistory()
    {
        Assert.Equal("1,6,3.5", S((await Get("BI/GetNigitMinDatas?deviceType=B3-水厂&sensorName=压力&dateFrom=2026-01-07&dateTo=2026-01-08")).GetProperty("devices")[0], "min", "max", "avg"));
        var q = "?deviceType=B3-水厂&dateType=day&dateFrom=2026-01-07&dateTo=2026-01-07";
        Assert.Equal("240,5,50", S(await Get("Leakage/GetTotalLeakageRate" + q), "supply", "nightFlow", "leakageRate"));
        Assert.Equal("240", S((await Get("Leakage/GetDeviceLeakageAnalysis" + q)).GetProperty("list")[0], "supply"));
        Assert.Equal("60,20", S(await Post("WaterWorks/GetWaterLossStatic", new { DeviceType = "B3-水厂", DateFrom = "2026-01-07", DateTo = "2026-01-08" }), "loss", "lossRate"));
        Assert.Equal("6", S((await Post("Prediction/GetPredictCurve", new { DeviceCode = "B3-L1", SensorName = "压力", DateFrom = "2026-01-08 02:00", DateTo = "2026-01-08 03:00", Days = 1 }))[0], "predict"));
    }

    [Fact]
    public async Task UnifiedAccessCountsAndReceiveLog()
    {
        Assert.Equal("3,2", S((await Get("UnifiedAccess/GetIotDevieSum")).GetProperty("types").EnumerateArray().Single(x => S(x, "type") == "B3-物联"), "total", "online"));
        Assert.Equal("1", S(await Get("UnifiedAccess/GetDeviceReciveLog?type=B3-物联&name=S1"), "totalCount"));
        Assert.Equal(2, (await Get("UnifiedAccess/GetLogSelect")).EnumerateArray().Single(x => S(x, "type") == "B3-物联").GetProperty("subclasses").GetArrayLength());
        Assert.True((await Get("UnifiedAccess/PerformanceMonitoring")).GetProperty("memoryTotal").GetDouble() > 0);
    }
}
