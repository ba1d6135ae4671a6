using System;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Web.Tests
{
    [Collection("app")]
    public class CityWaterReportTests
    {
        private readonly AppFixture _app;
        public CityWaterReportTests(AppFixture app) => _app = app;

        private static readonly DateTime T = new(2025, 3, 1);
        private static SensorHistory H(string c, string n, double h, double v, DateTime? t = null) => new() { DeviceCode = c, SensorName = n, Time = (t ?? T).AddHours(h), Value = v };
        private async Task<JsonElement> Get(string url) => await AppFixture.Json(await _app.CreateClient().GetAsync(url));
        private const string Q = "deviceType=B8-泵房&dateType=day&dateFrom=2025-03-01&dateTo=2025-03-01 12:00:00";

        [Fact]
        public async Task WaterElectUseSectionsAndRunSituation()
        {
            _app.Seed(new PandaDevice { Code = "B8-A1", DeviceType = "B8-泵房", BelongArea = "B8东" }, new PandaDevice { Code = "B8-A2", DeviceType = "B8-泵房" },
                H("B8-A1", "出水累计流量", 0, 100), H("B8-A1", "出水累计流量", 12, 300), H("B8-A1", "累计电量", 0, 10), H("B8-A1", "累计电量", 12, 60),
                H("B8-A2", "出水累计流量", 0, 0), H("B8-A2", "出水累计流量", 1, 100), H("B8-A2", "累计电量", 0, 0), H("B8-A2", "累计电量", 1, 50),
                H("B8-A1", "运行状态", 0, 1), H("B8-A1", "运行状态", 2, 0), H("B8-A1", "运行状态", 3, 1));
            var sum = await Get($"/api/Report/GetDeviceWaterElectSum?{Q}");
            Assert.Equal(300, sum.GetProperty("water").GetDouble());
            Assert.Equal(1 / 3.0, sum.GetProperty("dsdh").GetDouble(), 6);
            var rank = (await Get($"/api/Report/GetWaterElectRankReport?{Q}&sortInfo=DSDH desc&fields=累计电量&pageIndex=1&pageSize=1")).GetProperty("list")[0];
            Assert.Equal("B8-A2", rank.GetProperty("deviceCode").GetString());
            Assert.Equal(50, rank.GetProperty("fields").GetProperty("累计电量").GetDouble());
            var sec = await Get($"/api/Report/GetDeviceEnergyType?{Q}&energyType=0.3");
            Assert.Equal("1,1", $"{sec[0].GetProperty("count")},{sec[1].GetProperty("count")}");
            Assert.Equal(HttpStatusCode.InternalServerError, (await _app.CreateClient().GetAsync($"/api/Report/GetDeviceEnergyType?{Q}&energyType=a")).StatusCode);
            var run = (await Get($"/api/Report/GetRunSituationInfo?{Q}&deviceCode=B8-A1")).GetProperty("list")[0];
            Assert.Equal(11, run.GetProperty("runHours").GetDouble());
            var st = await AppFixture.Json(await System.Net.Http.Json.HttpClientJsonExtensions.PostAsJsonAsync(_app.CreateClient(), "/api/Report/GetRunSituationStaticResult",
                new { DeviceType = "B8-泵房", DeviceCode = "B8-A1", DateFrom = "2025-03-01", DateTo = "2025-03-01 12:00:00" }));
            Assert.Equal("B8东", st[0].GetProperty("name").GetString());
            Assert.Equal(11, st[0].GetProperty("now").GetProperty("runHours").GetDouble());
            Assert.Equal(0, st[0].GetProperty("before").GetProperty("water").GetDouble());
        }

        [Fact]
        public async Task DispatchSchemesFromRunningPumps()
        {
            _app.Seed(new PandaDevice { Code = "B8-S1", DeviceType = "B8-水源" }, H("B8-S1", "1#运行状态", 0, 1), H("B8-S1", "2#运行状态", 0, 0), H("B8-S1", "出水流量", 0, 100),
                H("B8-S1", "2#运行状态", 1, 1), H("B8-S1", "出水流量", 1, 300), H("B8-S1", "1#运行状态", 3, 0), H("B8-S1", "2#运行状态", 3, 0));
            const string q = "/api/SourceWater/GetDeviceRegulationSchemeReport?deviceType=B8-水源&status=1&field=运行状态&field1=出水流量&field2=压力&dateFrom=2025-03-01&dateTo=2025-03-02";
            var r = (await Get(q)).GetProperty("list");
            Assert.Equal("1#:1:100,1#,2#:2:300", $"{r[0].GetProperty("scheme")}:{r[0].GetProperty("hours")}:{r[0].GetProperty("field1")},{r[1].GetProperty("scheme")}:{r[1].GetProperty("hours")}:{r[1].GetProperty("field1")}");
            Assert.Equal(1, (await Get(q + "&deviceNum=2")).GetProperty("totalCount").GetInt32());
            var l = q.Replace("Report", "List").Replace("&field1=出水流量&field2=压力", "&minFlow=200");
            Assert.Equal("1#,2#", (await Get(l + "&targetName=出水流量,b,c,d")).GetProperty("list")[0].GetProperty("scheme").GetString());
            Assert.Equal(HttpStatusCode.InternalServerError, (await _app.CreateClient().GetAsync(l + "&targetName=a,b")).StatusCode);
        }

        [Fact]
        public async Task FlowPlanCorrectionsDeviceAndPermit()
        {
            var now = DateTime.Now;
            _app.Seed(new PandaDevice { Code = "B8-F1" }, new DeviceSensor { DeviceCode = "B8-F1", Name = "瞬时流量", Value = 50, Time = now },
                H("B8-F1", "累计流量", 0, 1000, now.AddSeconds(-2)), H("B8-F1", "累计流量", 0, 1600, now.AddSeconds(-1)),
                H("B8-P1", "累计流量", 0, 0, new DateTime(now.Year, 1, 1)), H("B8-P1", "累计流量", 9, 1200, new DateTime(now.Year, 1, 1)),
                new SourcePermit { Name = "B8-许可", WaterSourceCode = "B8-F0,B8-P1", Year = now.Year, Volume = 2400 });
            foreach (var s in new[] { "dayPlan&value=1000", "dayPlan&value=1200", "correct&value=600" })
                (await _app.CreateClient().GetAsync("/api/SourceWater/SaveFlowRealTimeData?deviceCode=B8-F1&type=" + s)).EnsureSuccessStatusCode();
            var f = await Get("/api/SourceWater/GetFlowRealTimeResult?deviceCode=B8-F1");
            Assert.Equal("50,1200,1200,1,1200", $"{f.GetProperty("flow")},{f.GetProperty("dayVolume")},{f.GetProperty("dayPlan")},{f.GetProperty("dayRate")},{f.GetProperty("monthVolume")}");
            Assert.True((await Get("/api/SourceWater/GetSourceDeviceInfo?deviceCode=B8-F1")).GetProperty("online").GetBoolean());
            var p = (await Get("/api/SourceWater/GetPermit?name=B8-许可&waterSourceCode=B8-P1"))[0];
            Assert.Equal(0.5, p.GetProperty("rate").GetDouble());
        }
    }
}
