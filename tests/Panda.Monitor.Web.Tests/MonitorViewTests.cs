/*
 * Seeds three stations with current readings and receive logs, hourly history for B3-S1 and a
 * pressure limit. It then checks statistics endpoints in one loop, each by a substring of its
 * response. Every expected number is derived from that seed.
 */
namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class MonitorViewTests(AppFixture app)
{
    [Fact]
    public async Task ViewsComputeFromRealValuesAndHistory()
    {
        // q selects one day, with N as the instantaneous flow and O as the total flow.
        const string T = "B3-站", S = "B3-S1", Day = "2026-01-07", E = "2026-01-08", q = $"?deviceType={T}&dateType=day&dateFrom={Day}&dateTo={E}&sensorName=N&totalFlowName=O&instanceFlowName=N";
        // Readings of 5, 2 and 0.35 meet a limit of 4, and S3's reading is a day old. That gives
        // two online, one offline, one over the limit and one normal.
        app.Seed(new[] { (S, 5.0, 0), ("B3-S2", 2, 0), ("B3-S3", .35, -1) }.SelectMany(d => new object[] { new PandaDevice { Code = d.Item1, DeviceType = T },
            new DeviceSensor { DeviceCode = d.Item1, Name = "P", Value = d.Item2, Time = DateTime.Now.AddDays(d.Item3) }, new DeviceReceiveLog { DeviceCode = d.Item1, Type = "B3-iot" } })
            .Concat(new[] { ("O", 0, 100), ("O", 23, 340), ("I", 0, 100), ("I", 23, 400), ("N", 2, 5), ("N", 3, 7), ("N", 12, 1) }
                .Select(h => new SensorHistory { DeviceCode = S, SensorName = h.Item1, Time = DateTime.Parse(Day).AddHours(h.Item2), Value = h.Item3 }))
            .Append(new DeviceIndicatorConfig { DeviceType = T, Name = "P", MaxValue = 4 }).ToArray());
        var (states, p) = ("'onLine':2,'offLine':1,'alarm':1,'normal':1,'over':1", new { DeviceType = T, SensorName = "P" });
        // The export answers with a path that must exist under wwwroot.
        Assert.True(File.Exists("wwwroot" + await app.Api("AcrossTable/ExportDeviceRealInfo", new { AccountName = T })));
        foreach (var (url, body, part) in new (string, object, string)[] {
            ("AcrossTable/DevicesStatisAnalysis", new { DeviceTypes = T }, states), ("MobileDevice/DeviceStatusStatics", p, states),
            ("PipeManage/GetRealPressureStaticResult", p, "'2.0-2.1','count':1"), ("UnifiedAccess/GetIotDevieSum", null, "'B3-iot','total':3,'online':2"),
            ("BI/GetNigitMinDatas" + q, null, "'min':1,'max':7,'avg':4.3333"), ("Leakage/GetTotalLeakageRate" + q, null, "240,'nightFlow':5,'leakageRate':100"),
            ("WaterWorks/GetWaterLossStatic", new { DeviceType = T, InFlowName = "I", OutFlowName = "O", DateFrom = Day }, "'loss':60,'lossRate':20"),
            ("Prediction/GetPredictCurve", new { DeviceCode = S, SensorName = "N", DateFrom = E + " 02:00", DateTo = E + " 02:00" }, "'predict':5") })
            Assert.Contains(part, await app.Api(url, body));
    }
}
