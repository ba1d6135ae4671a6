using System;
using System.IO;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Web.Tests
{
    [Collection("app")]
    public class MonitorViewTests
    {
        private readonly AppFixture _app;
        private static bool _seeded;
        static readonly DateTime N = DateTime.Now;

        public MonitorViewTests(AppFixture app)
        {
            _app = app;
            if (_seeded) return;
            _seeded = true;
            _app.Seed(new PandaDevice { Code = "B3-S1", DeviceType = "B3-站", BelongArea = "A1" }, new PandaDevice { Code = "B3-S2", DeviceType = "B3-站", BelongArea = "A1" },
                new PandaDevice { Code = "B3-S3", DeviceType = "B3-站", BelongArea = "A2" }, new PandaDevice { Code = "B3-L1", DeviceType = "B3-水厂" },
                new DeviceIndicatorConfig { DeviceType = "B3-站", Name = "压力", MinValue = 0, MaxValue = 4 }, S("B3-S1", 5, N), S("B3-S2", 2, N), S("B3-S3", .35, N.AddDays(-1)),
                new AlarmRecord { DeviceCode = "B3-S1", AlarmTime = N }, new AlarmRecord { DeviceCode = "B3-S2", AlarmTime = N }, new AlarmRecord { DeviceCode = "B3-S3", AlarmTime = N },
                new DeviceReceiveLog { DeviceCode = "B3-S1", Type = "B3-物联", Subclass = "MQTT", Time = N }, new DeviceReceiveLog { DeviceCode = "B3-S2", Type = "B3-物联", Subclass = "HTTP", Time = N });
            _app.Seed(new[] { ("出水累计流量", "00:00", 100), ("出水累计流量", "23:00", 340), ("进水累计流量", "00:00", 100), ("进水累计流量", "23:00", 400), ("出水瞬时流量", "02:30", 5),
                ("出水瞬时流量", "03:30", 7), ("出水瞬时流量", "12:00", 1), ("压力", "01:00", 1), ("压力", "02:00", 6) }
                .Select(h => new SensorHistory { DeviceCode = "B3-L1", SensorName = h.Item1, Time = DateTime.Parse("2026-01-07 " + h.Item2), Value = h.Item3 }).ToArray());
        }

        static DeviceSensor S(string c, double v, DateTime t) => new() { DeviceCode = c, Name = "压力", Value = v, Time = t };
        async Task<JsonElement> Post(string url, object body) => await AppFixture.Json(await _app.CreateClient().PostAsJsonAsync("/api/" + url, body));
        async Task<JsonElement> Get(string url) => await AppFixture.Json(await _app.CreateClient().GetAsync("/api/" + url));
        static int I(JsonElement e, string n) => e.GetProperty(n).GetInt32();
        static readonly object Q = new { DeviceType = "B3-站", SensorName = "压力", PageSize = 10 };

        [Fact]
        public async Task IndicatorStatesCountPerTypeMobileAndPressureBands()
        {
            var s = (await Post("AcrossTable/DevicesStatisAnalysis", new { DeviceTypes = "B3-站" }))[0];
            Assert.Equal(new[] { 3, 1, 1, 0, 1 }, new[] { "total", "over", "normal", "under", "offline" }.Select(n => I(s, n)));
            var url = await (await _app.CreateClient().PostAsJsonAsync("/api/AcrossTable/ExportDeviceRealInfo", new { AccountName = "B3-站", Fields = new[] { "压力" } })).Content.ReadAsStringAsync();
            Assert.True(File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "wwwroot" + url)));
            Assert.Equal(1, I(await Post("MobileDevice/DeviceStatusStatics", Q), "over"));
            Assert.Equal("超上限", (await Post("MobileDevice/RealIndicatorDevice", Q)).GetProperty("list")[0].GetProperty("state").GetString());
            var a = (await Post("MobileDevice/GetAlarmStatic", new { DeviceType = "B3-站" })).GetProperty("list")[0];
            Assert.Equal(("A1", 2), (a.GetProperty("area").GetString(), I(a, "count")));
            Assert.Equal(new[] { "0.3-0.4", "2.0-2.1", "5.0-5.1" }, (await Post("PipeManage/GetRealPressureStaticResult", Q)).EnumerateArray().Select(b => b.GetProperty("band").GetString()));
            Assert.Equal("2.0-2.1：1台；5.0-5.1：1台", (await Post("PipeManage/GetPressureStaticList", Q)).GetProperty("list")[0].GetProperty("text").GetString());
            Assert.Equal(1, (await Get("Prediction/GetRealDeviceList?deviceType=B3-站&sensorName=压力&status=超上限")).GetArrayLength());
        }

        [Fact]
        public async Task SeriesLeakageWaterLossAndForecastFromHistory()
        {
            var bi = (await Get("BI/GetNigitMinDatas?deviceType=B3-水厂&sensorName=压力&dateFrom=2026-01-07&dateTo=2026-01-08")).GetProperty("devices")[0];
            Assert.Equal(new[] { 1.0, 6, 3.5 }, new[] { "min", "max", "avg" }.Select(n => bi.GetProperty(n).GetDouble()));
            var q = "deviceType=B3-水厂&dateType=day&dateFrom=2026-01-07&dateTo=2026-01-07";
            Assert.Equal(50, (await Get("Leakage/GetTotalLeakageRate?" + q)).GetProperty("leakageRate").GetDouble());
            Assert.Equal(240, (await Get("Leakage/GetDeviceLeakageAnalysis?" + q)).GetProperty("list")[0].GetProperty("supply").GetDouble());
            var w = await Post("WaterWorks/GetWaterLossStatic", new { DeviceType = "B3-水厂", DateFrom = "2026-01-07", DateTo = "2026-01-08" });
            Assert.Equal(20, w.GetProperty("lossRate").GetDouble());
            var p = (await Post("Prediction/GetPredictCurve", new { DeviceCode = "B3-L1", SensorName = "压力", DateFrom = "2026-01-08 02:00", DateTo = "2026-01-08 03:00", Days = 1 }))[0];
            Assert.Equal(6, p.GetProperty("predict").GetDouble());
        }

        [Fact]
        public async Task UnifiedAccessCountsAndReceiveLog()
        {
            var t = (await Get("UnifiedAccess/GetIotDevieSum")).GetProperty("types").EnumerateArray().Single(x => x.GetProperty("type").GetString() == "B3-物联");
            Assert.Equal((2, 2), (I(t, "total"), I(t, "online")));
            Assert.Equal(1, I(await Get("UnifiedAccess/GetDeviceReciveLog?type=B3-物联&name=S1"), "totalCount"));
            Assert.Equal(2, (await Get("UnifiedAccess/GetLogSelect")).EnumerateArray().Single(x => x.GetProperty("type").GetString() == "B3-物联").GetProperty("subclasses").GetArrayLength());
            Assert.True((await Get("UnifiedAccess/PerformanceMonitoring")).GetProperty("memoryTotal").GetDouble() > 0);
        }
    }
}
