namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class CityWaterReportTests
{
    private readonly AppFixture _app;
    public CityWaterReportTests(AppFixture app) => _app = app;

    private static IEnumerable<object> H(string c, string n, DateTime t, params double[] hv) => hv.Chunk(2).Select(p => new SensorHistory { DeviceCode = c, SensorName = n, Time = t.AddHours(p[0]), Value = p[1] });
    private Task<HttpResponseMessage> Call(string url) => _app.CreateClient().GetAsync("/api/" + url);
    private async Task<JsonElement> Get(string url) => await AppFixture.Json(await Call(url));
    private static string V(JsonElement e, string names) => string.Join(" ", names.Split(',').Select(n => n.Split('.').Aggregate(e, (x, p) => x.GetProperty(p))));
    private static string Rows(JsonElement e, string names) => string.Join("|", (e.ValueKind == JsonValueKind.Array ? e : e.GetProperty("list")).EnumerateArray().Select(x => V(x, names)));
    private static readonly DateTime Day = new(2025, 3, 1);

    [Fact]
    public async Task WaterElectUseSectionsAndRunSituation()
    {
        _app.Seed([new PandaDevice { Code = "B8-A1", DeviceType = "B8P", BelongArea = "east" }, new PandaDevice { Code = "B8-A2", DeviceType = "B8P" },
            .. H("B8-A1", "w", Day, 0, 100, 12, 300), .. H("B8-A1", "e", Day, 0, 10, 12, 60), .. H("B8-A1", "r", Day, 0, 1, 2, 0, 3, 1)]);
        const string q = "?deviceType=B8P&dateType=day&dateFrom=2025-03-01&dateTo=2025-03-01 12:00&names=w,e&runName=r&";
        Assert.Equal("""B8-A2 0 {"e":0}|B8-A1 0.25 {"e":50}""", Rows(await Get("Report/GetWaterElectRankReport" + q + "sortInfo=DSDH&fields=e"), "deviceCode,dsdh,fields"));
        Assert.Equal("1|1", Rows(await Get("Report/GetDeviceEnergyType" + q + "energyType=0.1"), "count"));
        Assert.False((await Call("Report/GetDeviceEnergyType" + q + "energyType=a")).IsSuccessStatusCode);
        Assert.Equal("11 200", Rows(await Get("Report/GetRunSituationInfo" + q + "deviceCode=B8-A1"), "runHours,water"));
        var st = await AppFixture.Json(await _app.CreateClient().PostAsJsonAsync("/api/Report/GetRunSituationStaticResult",
            new { DeviceCode = "B8-A1", DateFrom = "2025-03-01", DateTo = "2025-03-01 12:00", Names = "w,e", RunName = "r" }));
        Assert.Equal("east 11 200 0", Rows(st, "name,now.runHours,now.water,before.water"));
    }

    [Fact]
    public async Task DispatchSchemesFromRunningPumps()
    {
        _app.Seed([new PandaDevice { Code = "B8-S1", DeviceType = "B8S" }, .. H("B8-S1", "1s", Day, 0, 1, 3, 0), .. H("B8-S1", "2s", Day, 0, 0, 1, 1, 3, 0), .. H("B8-S1", "f", Day, 0, 100, 1, 300)]);
        const string q = "SourceWater/GetDeviceRegulationSchemeReport?deviceType=B8S&status=1&field=s&field1=f&field2=p&dateFrom=2025-03-01&dateTo=2025-03-02";
        Assert.Equal("1 1 100|1,2 2 300", Rows(await Get(q), "scheme,hours,targets.f"));
        var l = q.Replace("Report", "List") + "&minFlow=200&targetName=f,";
        Assert.Equal("1,2", Rows(await Get(l + "b,c,d"), "scheme"));
        Assert.False((await Call(l + "b")).IsSuccessStatusCode);
    }

    [Fact]
    public async Task FlowPlanCorrectionsAndPermit()
    {
        var now = DateTime.Now;
        _app.Seed([new PandaDevice { Code = "B8-F1" }, new DeviceSensor { DeviceCode = "B8-F1", Name = "f", Value = 50, Time = now }, .. H("B8-F1", "t", now, -0.001, 1000, 0, 1600),
            .. H("B8-P1", "累计流量", new(now.Year, 1, 1), 0, 0, 9, 1200), new SourcePermit { Name = "B8L", WaterSourceCode = "B8-F0,B8-P1", Year = now.Year, Volume = 2400 }]);
        foreach (var s in new[] { "dayPlan&value=1000", "dayPlan&value=1200", "correct&value=600" })
            (await Call("SourceWater/SaveFlowRealTimeData?deviceCode=B8-F1&type=" + s)).EnsureSuccessStatusCode();
        Assert.Equal("50 1200 1200 1", V(await Get("SourceWater/GetFlowRealTimeResult?deviceCode=B8-F1&flowName=f&totalName=t"), "flow,dayVolume,dayPlan,dayRate"));
        Assert.Equal("50", Rows((await Get("SourceWater/GetSourceDeviceInfo?deviceCode=B8-F1")).GetProperty("sensors"), "value"));
        Assert.Equal("0.5", Rows(await Get("SourceWater/GetPermit?name=B8L&waterSourceCode=B8-P1"), "rate"));
    }
}
