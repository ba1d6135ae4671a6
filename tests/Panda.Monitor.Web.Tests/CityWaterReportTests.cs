namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class CityWaterReportTests
{
    private readonly AppFixture _app;
    public CityWaterReportTests(AppFixture app) => _app = app;

    private static SensorHistory H(string c, string n, double h, double v, DateTime? t = null) => new() { DeviceCode = c, SensorName = n, Time = (t ?? new DateTime(2025, 3, 1)).AddHours(h), Value = v };
    private async Task<JsonElement> Get(string url) => await AppFixture.Json(await _app.CreateClient().GetAsync("/api/" + url));
    private async Task<bool> Fails(string url) => !(await _app.CreateClient().GetAsync("/api/" + url)).IsSuccessStatusCode;
    private const string Q = "?deviceType=B8-泵房&dateType=day&dateFrom=2025-03-01&dateTo=2025-03-01 12:00:00";

    [Fact]
    public async Task WaterElectUseSectionsAndRunSituation()
    {
        _app.Seed(new PandaDevice { Code = "B8-A1", DeviceType = "B8-泵房", BelongArea = "B8东" }, new PandaDevice { Code = "B8-A2", DeviceType = "B8-泵房" },
            H("B8-A1", "出水累计流量", 0, 100), H("B8-A1", "出水累计流量", 12, 300), H("B8-A1", "累计电量", 0, 10), H("B8-A1", "累计电量", 12, 60),
            H("B8-A2", "累计电量", 0, 0), H("B8-A2", "累计电量", 1, 50), H("B8-A1", "运行状态", 0, 1), H("B8-A1", "运行状态", 2, 0), H("B8-A1", "运行状态", 3, 1));
        var rank = (await Get($"Report/GetWaterElectRankReport{Q}&sortInfo=DSDH desc&fields=累计电量&pageSize=1")).GetProperty("list")[0];
        Assert.Equal("B8-A1,200,0.25,50", $"{rank.GetProperty("deviceCode")},{rank.GetProperty("water")},{rank.GetProperty("dsdh")},{rank.GetProperty("fields").GetProperty("累计电量")}");
        var sec = await Get($"Report/GetDeviceEnergyType{Q}&energyType=0.1");
        Assert.Equal("1,1", $"{sec[0].GetProperty("count")},{sec[1].GetProperty("count")}");
        Assert.True(await Fails($"Report/GetDeviceEnergyType{Q}&energyType=a"));
        Assert.Equal(11, (await Get($"Report/GetRunSituationInfo{Q}&deviceCode=B8-A1")).GetProperty("list")[0].GetProperty("runHours").GetDouble());
        var st = (await AppFixture.Json(await _app.CreateClient().PostAsJsonAsync("/api/Report/GetRunSituationStaticResult",
            new { DeviceCode = "B8-A1", DateFrom = "2025-03-01", DateTo = "2025-03-01 12:00:00" })))[0];
        Assert.Equal("B8东,200,0", $"{st.GetProperty("name")},{st.GetProperty("now").GetProperty("water")},{st.GetProperty("before").GetProperty("water")}");
    }

    [Fact]
    public async Task DispatchSchemesFromRunningPumps()
    {
        _app.Seed(new PandaDevice { Code = "B8-S1", DeviceType = "B8-水源" }, H("B8-S1", "1#运行状态", 0, 1), H("B8-S1", "2#运行状态", 0, 0), H("B8-S1", "出水流量", 0, 100),
            H("B8-S1", "2#运行状态", 1, 1), H("B8-S1", "出水流量", 1, 300), H("B8-S1", "1#运行状态", 3, 0), H("B8-S1", "2#运行状态", 3, 0));
        const string q = "SourceWater/GetDeviceRegulationSchemeReport?deviceType=B8-水源&status=1&field=运行状态&field1=出水流量&field2=压力&dateFrom=2025-03-01&dateTo=2025-03-02";
        var r = (await Get(q)).GetProperty("list").EnumerateArray().Select(x => $"{x.GetProperty("scheme")}:{x.GetProperty("hours")}:{x.GetProperty("targets").GetProperty("出水流量")}");
        Assert.Equal("1#:1:100 1#,2#:2:300", string.Join(" ", r));
        var l = q.Replace("Report", "List") + "&minFlow=200&targetName=出水流量,";
        Assert.Equal("1#,2#", (await Get(l + "b,c,d")).GetProperty("list").EnumerateArray().Single().GetProperty("scheme").GetString());
        Assert.True(await Fails(l + "b"));
    }

    [Fact]
    public async Task FlowPlanCorrectionsAndPermit()
    {
        var now = DateTime.Now;
        _app.Seed(new PandaDevice { Code = "B8-F1" }, new DeviceSensor { DeviceCode = "B8-F1", Name = "瞬时流量", Value = 50, Time = now }, H("B8-F1", "累计流量", 0, 1000, now.AddSeconds(-2)), H("B8-F1", "累计流量", 0, 1600, now.AddSeconds(-1)),
            H("B8-P1", "累计流量", 0, 0, new DateTime(now.Year, 1, 1)), H("B8-P1", "累计流量", 9, 1200, new DateTime(now.Year, 1, 1)),
            new SourcePermit { Name = "B8-许可", WaterSourceCode = "B8-F0,B8-P1", Year = now.Year, Volume = 2400 });
        foreach (var s in new[] { "dayPlan&value=1000", "dayPlan&value=1200", "correct&value=600" })
            (await _app.CreateClient().GetAsync("/api/SourceWater/SaveFlowRealTimeData?deviceCode=B8-F1&type=" + s)).EnsureSuccessStatusCode();
        var f = await Get("SourceWater/GetFlowRealTimeResult?deviceCode=B8-F1");
        Assert.Equal("50,1200,1200,1,1200", $"{f.GetProperty("flow")},{f.GetProperty("dayVolume")},{f.GetProperty("dayPlan")},{f.GetProperty("dayRate")},{f.GetProperty("monthVolume")}");
        Assert.Equal(1, (await Get("SourceWater/GetSourceDeviceInfo?deviceCode=B8-F1")).GetProperty("sensors").GetArrayLength());
        Assert.Equal(0.5, (await Get("SourceWater/GetPermit?name=B8-许可&waterSourceCode=B8-P1"))[0].GetProperty("rate").GetDouble());
    }
}
