using Microsoft.Extensions.DependencyInjection;

namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class DeviceHistoryTests
{
    private readonly AppFixture _app;
    private static bool _seeded;
    const string D = "2026-01-05 ", T = "B3-泵房";

    public DeviceHistoryTests(AppFixture app)
    {
        _app = app;
        if (_seeded) return;
        _seeded = true;
        _app.Seed(new PandaDevice { Code = "B3-R1", DeviceType = T }, new PandaDevice { Code = "B3-R2", DeviceType = T }, new PandaDevice { Code = "PLT-1", DeviceType = "B3-物联" },
            new DeviceIndicatorConfig { DeviceType = T, Name = "压力", MaxValue = 4 }, new DeviceSensor { DeviceCode = "B3-R1", Name = "压力" }, new DeviceSensor { DeviceCode = "B3-R2", Name = "压力", Value = 9, Time = DateTime.Now },
            H("B3-R1", "压力", D + "10:05", 1), H("B3-R1", "流量", D + "10:05", 7), H("B3-R1", "压力", D + "10:35", 3), H("B3-R1", "压力", D + "11:10", 5), H("B3-R1", "压力", "2026-01-04", 1));
    }

    static SensorHistory H(string c, string s, string t, double v) => new() { DeviceCode = c, SensorName = s, Time = DateTime.Parse(t), Value = v };
    async Task<JsonElement> Post(string url, object body) => await AppFixture.Json(await _app.CreateClient().PostAsJsonAsync("/api/Device/" + url, body));
    async Task<string> Text(string url, object body) => await (await _app.CreateClient().PostAsJsonAsync("/api/Device/" + url, body)).Content.ReadAsStringAsync();
    async Task<JsonElement> Get(string url) => await AppFixture.Json(await _app.CreateClient().GetAsync("/api/Device/" + url));
    static double[] V(JsonElement rows, string n) => rows.GetProperty("list").EnumerateArray().Select(r => r.GetProperty("values").TryGetProperty(n, out var v) ? v.GetDouble() : -1).ToArray();

    [Fact]
    public async Task ReportsAggregatePerStepFromHistoryCurrentPointTablePlatformAndOnlineValues()
    {
        var q = new { accountName = T, dateFrom = D + "10:00", dateTo = D + "12:00" };
        Assert.Equal(new[] { 2.0, 5 }, V(await Post("EquipmentDataReport", q), "压力"));
        Assert.Equal(new[] { 7.0, -1 }, V(await Post("EquipmentDataHisReport", q), "流量"));
        Assert.Equal(new[] { -1.0, -1 }, V(await Post("EquipmentDataReportByBack", q), "流量"));
        Assert.Equal(new[] { 2.0, 5, 9 }, V(await Post("EquipmentDataReports", new { querys = new[] { q } }), "压力"));
        Assert.Equal(new[] { 0.2, 1.2 }, V(await Post("EquipmentDataReportV2", new { accountName = "B3-物联", sensorNames = "出水压力", dateFrom = D, dateTo = D + "01:59" }), "出水压力"));
    }

    [Fact]
    public async Task RunLogListsValuesPerTimeAndExportWritesThem()
    {
        var q = new { DeviceCode = "B3-R1", StartTime = D, EndTime = D + "23:00", PageIndex = 1, PageSize = 2 };
        var page = await Post("GetRunLogHistory", q);
        Assert.Equal((3, 7.0), (page.GetProperty("totalCount").GetInt32(), V(page, "流量")[0]));
        Assert.True(File.Exists(Directory.GetCurrentDirectory() + "/wwwroot" + await Text("ExportDeviceHistoryInfo", q)));
    }

    [Fact]
    public async Task CurvesAggregateFillDropOutliersAndComeFromPlatformWhenAsked()
    {
        var a = new[] { new AcrossTableSensor { accountName = T, deviceCode = "B3-R1", sensorNames = new() { "压力" } } };
        var s = (await Post("GetSensorsDataForStation", new { acrossTables = a, dateFrom = D + "10:00", dateTo = D + "12:59", algorithmName = "max", algorithmValue = "60", isFill = true, isBoxPlots = true }))[0];
        Assert.Equal(new[] { 3.0, 5, 5 }, s.GetProperty("data").EnumerateArray().Select(p => p.GetProperty("value").GetDouble()));
        Assert.Equal(5, s.GetProperty("boxPlot")[2].GetDouble());
        Assert.Equal(2, (await Post("GetSensorsCleanDataForStation", new { acrossTables = a, dateFrom = D + "10:00", dateTo = D + "12:59" }))[0].GetProperty("data").GetArrayLength());
        var iot = await _app.Services.CreateScope().ServiceProvider.GetRequiredService<IDeviceManageService>().GetSensorsDataForStation(new()
        { acrossTables = new() { new() { deviceCode = "PLT-1", sensorNames = new() { "出水压力" } } }, dateFrom = D, dateTo = D + "00:30" });
        Assert.Equal(3, iot[0].Data.Count);
    }

    [Fact]
    public async Task CompareIndexStatAndRunHours()
    {
        var cmp = await Get($"GetSensorDataCompare?deviceType={T}&sensorName=压力&largeTime={D}&smallTime=2026-01-04&queryInfo=R1");
        Assert.Equal(2, cmp[0].GetProperty("difference").GetDouble());
        _app.Seed(new[] { (1, 1, 10), (1, 2, 20), (2, 1, 5) }.Select(x => new DeviceDayStat { DeviceCode = "B3-R1", SensorName = "B3-供水", Day = new(2026, x.Item1, x.Item2), Value = x.Item3 }).ToArray());
        var st = await Get($"GetIndexStat?BussinessIndicator=B3-供水&dType={T}&computeType=sum&startTime=2026-01-01&endTime=2026-03-01&dateType=month&staticType=device");
        Assert.Equal((35, 30), (st.GetProperty("total").GetDouble(), st.GetProperty("list")[0].GetProperty("value").GetDouble()));
        _app.Seed(new[] { 1, 0, 1, 0 }.Select((v, i) => new SensorHistory { DeviceCode = "B3-R2", SensorName = "运行", Time = DateTime.Today.AddHours(i * 2 - 24), Value = v }).ToArray());
        Assert.Equal(4, (await Get($"GetRunHourDataReport?accountName={T}&code=B3-R2&name=运行&type=week"))[5].GetProperty("value").GetDouble());
    }

    [Fact]
    public async Task CorrectionsReplaceHistoryRecomputeAndSetDailyStatsAndAreLogged()
    {
        string C = "B3-C1", F = "累计流量", Day = "2026-01-06";
        _app.Seed(H(C, F, Day, 100), H(C, F, Day + " 01:00", 120), H(C, F, Day + " 02:00", 200));
        Assert.Equal("已纠正1条", await Text("UpdateHisRecord", new { DeviceCode = C, SensorName = F, Records = new[] { new { time = Day + "T01:00:00", value = 150 } } }));
        var s = $"UpdateStatByIot?userID=u&deviceCode={C}&startTime={Day}&endTime=";
        Assert.Equal("0000", (await Get(s + Day)).GetProperty("statusCode").GetString());
        Assert.Equal(100, _app.Query(db => db.DeviceDayStat.Single(d => d.DeviceCode == C).Value));
        Assert.Equal("结束时间早于开始时间", (await Get(s + "2026-01-05")).GetProperty("errMsg").GetString());
        var m = new { DeviceCode = C, SensorName = F, StartTime = Day, EndTime = Day, Value = 90 };
        Assert.Equal("0000", (await Post("CorrectStatRecord", m)).GetProperty("statusCode").GetString());
        Assert.Equal("0001", (await Post("CorrectStatRecord", m with { SensorName = "无" })).GetProperty("statusCode").GetString());
        var log = (await Get($"GetErrorCorrectionRecords?code={C}&pageIndex=1&pageSize=9")).GetProperty("list").EnumerateArray();
        Assert.Equal(new[] { "统计纠正:90", "统计重算:", "历史纠正:150" }, log.Select(r => r.GetProperty("operaType") + ":" + r.GetProperty("newValue")));
    }
}
