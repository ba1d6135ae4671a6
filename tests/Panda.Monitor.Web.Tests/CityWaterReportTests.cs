/*
 * Seeds two B8P devices, a live flow value of 50, a 1200 source permit, and history on B8-A1. It
 * then checks the energy ranking, run-situation, regulation scheme, and flow and permit endpoints,
 * plus two requests that must fail.
 */
namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class CityWaterReportTests(AppFixture app)
{
    /// <summary>
    /// v holds pairs of (hour offset, value): ("w", d, 0, 100, 12, 300) gives 100 at 00:00 and 300
    /// at 12:00. An odd count leaves a last chunk of one, and p[1] then throws.
    /// </summary>
    IEnumerable<object> H(string n, DateTime t, params double[] v) => v.Chunk(2).Select(p => new SensorHistory { DeviceCode = "B8-A1", SensorName = n, Time = t.AddHours(p[0]), Value = p[1] });
    /// <summary>
    /// Passes on any exception, including the HttpRequestException Api raises on a failure status.
    /// </summary>
    Task Bad(string u) => Assert.ThrowsAnyAsync<Exception>(() => app.Api(u));

    [Fact]
    public async Task WaterElectRunSituationSchemesFlowAndPermit()
    {
        // t is the current time; the permit uses its year, and the 累计流量 readings fall 0.001 hours,
        // 3.6 seconds, before it and at it.
        DateTime d = new(2025, 3, 1), t = DateTime.Now;
        app.Seed([new PandaDevice { Code = "B8-A1", DeviceType = "B8P", BelongArea = "b8" }, new PandaDevice { Code = "B8-A2", DeviceType = "B8P" },
            new DeviceSensor { DeviceCode = "B8-A1", Name = "f", Value = 50, Time = t }, new SourcePermit { Name = "B8L", WaterSourceCode = "B8-A1", Year = t.Year, Volume = 1200 },
            .. H("w", d, 0, 100, 12, 300), .. H("e", d, 0, 10, 12, 70), .. H("r", d, 0, 1, 2, 0, 3, 1), .. H("1s", d, 0, 1, 3, 0), .. H("2s", d, 0, 0, 1, 1, 3, 0),
            .. H("f", d, 0, 100, 1, 300), .. H("累计流量", t, -0.001, 1000, 0, 1600)]);
        var q = "Report/GetDeviceEnergyType?deviceType=B8P&dateType=day&dateFrom=2025-3-1&dateTo=2025-3-2&names=w,e&";
        // The two replies are concatenated, so one regex checks both in order; w rising 100→300
        // gives water 200, and e rising 10→70 gives 60.
        Assert.Matches("A2.*'dsdh':0}.*'e':60},'water':200,.*0.3}]}.+'count':1},.+'count':1}]", await app.Api(q.Replace("DeviceEnergyType", "WaterElectRankReport") + "sortInfo=DSDH&fields=e") + await app.Api(q + "energyType=0.3"));
        // A non-numeric energyType must fail.
        await Bad(q + "energyType=a");
        Assert.Matches("b8','now':{'runHours':23,.*'before':{'runHours':0,", await app.Api("Report/GetRunSituationStaticResult", new { DeviceCode = "B8-A1", DateFrom = "2025-3-1", DateTo = "2025-3-2", Names = "w,e", RunName = "r" }));
        q = "SourceWater/GetDeviceRegulationSchemeList?deviceType=B8P&status=1&field=s&dateFrom=2025-3-1&dateTo=2025-3-2&minFlow=200&targetName=f,b";
        // The same request succeeds with targetName "f,b,c,d" and must fail with "f,b" alone.
        Assert.Matches("'totalCount':1,.*'1,2','hours':2,'targets':{'f':300", await app.Api(q + ",c,d"));
        await Bad(q);
        q = "SourceWater/SaveFlowRealTimeData?deviceCode=B8-A1&flowName=f&type=";
        // Saves a day plan of 1200 and then a correction of 600 for flow f before reading the flow
        // and permit results together.
        await app.Api(q + "dayPlan&value=1200");
        await app.Api(q + "correct&value=600");
        Assert.Matches("'flow':50,'dayVolume':1200,'dayPlan':1200.+'rate':0.5", await app.Api(q.Replace("SaveFlowRealTimeData", "GetFlowRealTimeResult")) + await app.Api("SourceWater/GetPermit?name=B8L"));
    }
}
