using Microsoft.Extensions.DependencyInjection;

namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class DeviceHistoryTests(AppFixture app)
{
    const string D = "2026-01-05 ", T = "B3-泵房", R = "B3-R1";

    static SensorHistory H(string c, string s, string t, double v) => new() { DeviceCode = c, SensorName = s, Time = DateTime.Parse(t), Value = v };
    Task<HttpResponseMessage> Send(string url, object body) => body == null ? app.CreateClient().GetAsync("/api/Device/" + url) : app.CreateClient().PostAsJsonAsync("/api/Device/" + url, body);
    async Task<JsonElement> Json(string url, object body = null) => await AppFixture.Json(await Send(url, body));
    async Task<string> Text(string url, object body) => await (await Send(url, body)).Content.ReadAsStringAsync();
    static IEnumerable<double> V(JsonElement e, string n) => e.EnumerateArray().Select(r => r.TryGetProperty("values", out var v) ? v.TryGetProperty(n, out var x) ? x.GetDouble() : -1 : r.GetProperty(n).GetDouble());

    [Fact]
    public async Task ReportsRunLogCurvesAndCompareComeFromHistory()
    {
        app.Seed(new PandaDevice { Code = R, DeviceType = T }, new PandaDevice { Code = "B3-R2", DeviceType = T }, new PandaDevice { Code = "PLT-1", DeviceType = "B3-物联" },
            new DeviceIndicatorConfig { DeviceType = T, Name = "压力", MaxValue = 4 }, new DeviceSensor { DeviceCode = R, Name = "压力" }, new DeviceSensor { DeviceCode = "B3-R2", Name = "压力", Value = 9, Time = DateTime.Now },
            H(R, "压力", D + "10:05", 1), H(R, "流量", D + "10:05", 7), H(R, "压力", D + "10:35", 3), H(R, "压力", D + "11:10", 5), H(R, "压力", "2026-01-04", 1));
        var q = new { accountName = T, dateFrom = D + "10:00", dateTo = D + "12:00" };
        Assert.Equal([2, 5, 9], V((await Json("EquipmentDataReports", new { querys = new[] { q } })).GetProperty("list"), "压力"));
        Assert.Equal([-1, -1], V((await Json("EquipmentDataReportByBack", q)).GetProperty("list"), "流量"));
        Assert.Equal([0.2, 1.2], V((await Json("EquipmentDataReportV2", new { accountName = "B3-物联", sensorNames = "出水压力", dateFrom = D, dateTo = D + "01:59" })).GetProperty("list"), "出水压力"));
        var log = new { DeviceCode = R, StartTime = D, EndTime = D + "23:00", PageSize = 2 };
        Assert.Equal(3, (await Json("GetRunLogHistory", log)).GetProperty("totalCount").GetInt32());
        Assert.True(File.Exists("wwwroot" + await Text("ExportDeviceHistoryInfo", log)));
        var a = new[] { new AcrossTableSensor { accountName = T, deviceCode = R, sensorNames = ["压力"] } };
        var s = (await Json("GetSensorsDataForStation", new { acrossTables = a, dateFrom = D + "10:00", dateTo = D + "12:59", algorithmName = "max", algorithmValue = "60", isFill = true, isBoxPlots = true }))[0];
        Assert.Equal([3, 5, 5, 5], V(s.GetProperty("data"), "value").Append(s.GetProperty("boxPlot")[2].GetDouble()));
        Assert.Equal([1, 3], V((await Json("GetSensorsCleanDataForStation", new { acrossTables = a, dateFrom = D, dateTo = D + "12:59" }))[0].GetProperty("data"), "value"));
        var iot = await app.Services.CreateScope().ServiceProvider.GetRequiredService<IDeviceManageService>().GetSensorsDataForStation(new() { acrossTables = [new() { deviceCode = "PLT-1", sensorNames = ["出水压力"] }], dateFrom = D, dateTo = D + "00:30" });
        Assert.Equal(3, iot[0].Data.Count);
        Assert.Equal(2, (await Json($"GetSensorDataCompare?deviceType={T}&sensorName=压力&largeTime={D}&smallTime=2026-01-04&queryInfo=R1"))[0].GetProperty("difference").GetDouble());
    }

    [Fact]
    public async Task CorrectionsAndRecomputedDailyStatsAreLoggedAndSummedWithRunHours()
    {
        string C = "B3-C1", F = "累计流量", Day = "2026-01-06", Y = $"{DateTime.Today.AddDays(-1):d} ";
        app.Seed(new PandaDevice { Code = C, DeviceType = T }, H(C, F, Day, 100), H(C, F, Day + " 01:00", 120), H(C, F, Day + " 02:00", 200), H(C, "运行", Y, 1), H(C, "运行", Y + "02:00", 0),
            new DeviceDayStat { DeviceCode = C, SensorName = F, Day = new(2026, 1, 20), Value = 10 }, new DeviceDayStat { DeviceCode = C, SensorName = F, Day = new(2026, 2, 1), Value = 5 });
        Assert.Equal("已纠正1条", await Text("UpdateHisRecord", new { DeviceCode = C, SensorName = F, Records = new[] { new { time = Day + "T01:00:00", value = 150 } } }));
        var s = $"UpdateStatByIot?userID=u&deviceCode={C}&startTime={Day}&endTime=";
        Assert.Equal("结束时间早于开始时间", (await Json(s + D)).GetProperty("errMsg").GetString());
        await Json(s + Day);
        await Json("CorrectStatRecord", new { DeviceCode = C, SensorName = F, StartTime = Day, EndTime = Day, Value = 90 });
        var log = (await Json($"GetErrorCorrectionRecords?code={C}&pageIndex=1&pageSize=9")).GetProperty("list").EnumerateArray();
        Assert.Equal(["统计纠正100>90", "统计重算>", "历史纠正120>150"], log.Select(r => $"{r.GetProperty("operaType")}{r.GetProperty("oldValue")}>{r.GetProperty("newValue")}"));
        var st = await Json($"GetIndexStat?BussinessIndicator={F}&dType={T}&staticType=device&deviceCodes={C}&computeType=sum&startTime=2026-01-01&endTime=2026-03-01&dateType=month");
        Assert.Equal([105, 100, 5], V(st.GetProperty("list"), "value").Prepend(st.GetProperty("total").GetDouble()));
        Assert.Equal(2, (await Json($"GetRunHourDataReport?accountName={T}&code={C}&name=运行&type=week"))[5].GetProperty("value").GetDouble());
    }
}
