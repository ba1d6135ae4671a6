using System;
using System.IO;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Web.Tests
{
    [Collection("app")]
    public class DeviceHistoryTests
    {
        private readonly AppFixture _app;
        private static bool _seeded;
        const string D = "2026-01-05 ";

        public DeviceHistoryTests(AppFixture app)
        {
            _app = app;
            if (_seeded) return;
            _seeded = true;
            _app.Seed(new PandaDevice { Code = "B3-R1", Name = "R1", DeviceType = "B3-泵房" }, new PandaDevice { Code = "B3-R2", DeviceType = "B3-泵房" },
                new PandaDevice { Code = "PLT-1", DeviceType = "B3-物联" }, new DeviceIndicatorConfig { DeviceType = "B3-泵房", Name = "压力", MinValue = 0, MaxValue = 4 },
                new DeviceSensor { DeviceCode = "B3-R1", Name = "压力", Time = DateTime.Now.AddDays(-1) }, new DeviceSensor { DeviceCode = "B3-R2", Name = "压力", Value = 9, Time = DateTime.Now },
                H("B3-R1", "压力", D + "10:05", 1), H("B3-R1", "流量", D + "10:05", 7), H("B3-R1", "压力", D + "10:35", 3), H("B3-R1", "压力", D + "11:10", 5), H("B3-R1", "压力", "2026-01-04 10:00", 1));
        }

        static SensorHistory H(string c, string s, string t, double v) => new() { DeviceCode = c, SensorName = s, Time = DateTime.Parse(t), Value = v };
        async Task<JsonElement> Post(string url, object body) => await AppFixture.Json(await _app.CreateClient().PostAsJsonAsync("/api/Device/" + url, body));
        async Task<string> Text(string url, object body) => await (await _app.CreateClient().PostAsJsonAsync("/api/Device/" + url, body)).Content.ReadAsStringAsync();
        async Task<JsonElement> Get(string url) => await AppFixture.Json(await _app.CreateClient().GetAsync("/api/Device/" + url));
        static double V(JsonElement row, string n) => row.GetProperty("values").GetProperty(n).GetDouble();

        [Fact]
        public async Task ReportsAggregatePerStepFromHistoryCurrentPointTablePlatformAndOnlineValues()
        {
            var q = new { accountName = "B3-泵房", dateFrom = D + "10:00", dateTo = D + "12:00" };
            var rows = (await Post("EquipmentDataReport", q)).GetProperty("list");
            Assert.Equal(new[] { 2.0, 5 }, rows.EnumerateArray().Select(r => V(r, "压力")));
            Assert.Equal(7, V(rows[0], "流量"));
            Assert.False((await Post("EquipmentDataReportByBack", q)).GetProperty("list")[0].GetProperty("values").TryGetProperty("流量", out _));
            Assert.Equal(9, V((await Post("EquipmentDataReports", new { querys = new[] { q } })).GetProperty("list")[2], "压力"));
            rows = (await Post("EquipmentDataReportV2", new { accountName = "B3-物联", sensorNames = "出水压力", dateFrom = D + "00:00", dateTo = D + "01:59" })).GetProperty("list");
            Assert.Equal(new[] { 0.2, 1.2 }, rows.EnumerateArray().Select(r => V(r, "出水压力")));
        }

        [Fact]
        public async Task RunLogListsValuesPerTimeAndExportWritesThem()
        {
            var q = new { DeviceCode = "B3-R1", StartTime = D + "00:00", EndTime = D + "23:00", PageIndex = 1, PageSize = 2 };
            var page = await Post("GetRunLogHistory", q);
            Assert.Equal(3, page.GetProperty("totalCount").GetInt32());
            Assert.Equal(7, V(page.GetProperty("list")[0], "流量"));
            var url = await Text("ExportDeviceHistoryInfo", q);
            Assert.True(File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "wwwroot" + url)));
        }

        [Fact]
        public async Task CurvesAggregateFillDropOutliersAndComeFromPlatformWhenAsked()
        {
            var across = new[] { new AcrossTableSensor { accountName = "B3-泵房", deviceCode = "B3-R1", sensorNames = new() { "压力" } } };
            var s = (await Post("GetSensorsDataForStation", new { acrossTables = across, dateFrom = D + "10:00", dateTo = D + "12:59", algorithmName = "max", algorithmValue = "60", isFill = true, isBoxPlots = true }))[0];
            Assert.Equal(new[] { 3.0, 5, 5 }, s.GetProperty("data").EnumerateArray().Select(p => p.GetProperty("value").GetDouble()));
            Assert.Equal(5, s.GetProperty("boxPlot")[2].GetDouble());
            var c = await Post("GetSensorsCleanDataForStation", new { acrossTables = across, dateFrom = D + "10:00", dateTo = D + "12:59" });
            Assert.Equal(2, c[0].GetProperty("data").GetArrayLength());
            var iot = await _app.Services.CreateScope().ServiceProvider.GetRequiredService<IDeviceManageService>().GetSensorsDataForStation(new IotSensorsStationSearch
            { acrossTables = new() { new AcrossTableSensor { deviceCode = "PLT-1", sensorNames = new() { "出水压力" } } }, dateFrom = D + "00:00", dateTo = D + "00:30" });
            Assert.Equal(3, iot[0].Data.Count);
        }

        [Fact]
        public async Task CompareIndexStatAndRunHours()
        {
            var cmp = await Get("GetSensorDataCompare?deviceType=B3-泵房&sensorName=压力&largeTime=" + D + "&smallTime=2026-01-04&queryInfo=R1");
            Assert.Equal(2, cmp[0].GetProperty("difference").GetDouble());
            _app.Seed(new DeviceDayStat { DeviceCode = "B3-R1", SensorName = "B3-供水", Day = new(2026, 1, 1), Value = 10 }, new DeviceDayStat { DeviceCode = "B3-R1", SensorName = "B3-供水", Day = new(2026, 1, 2), Value = 20 },
                new DeviceDayStat { DeviceCode = "B3-R1", SensorName = "B3-供水", Day = new(2026, 2, 1), Value = 5 });
            var st = await Get("GetIndexStat?BussinessIndicator=B3-供水&dType=B3-泵房&computeType=sum&startTime=2026-01-01&endTime=2026-03-01&dateType=month&staticType=device");
            Assert.Equal(35, st.GetProperty("total").GetDouble());
            Assert.Equal(30, st.GetProperty("list")[0].GetProperty("value").GetDouble());
            var y = DateTime.Today.AddDays(-1);
            _app.Seed(new[] { 1, 0, 1, 0 }.Select((v, i) => new SensorHistory { DeviceCode = "B3-R2", SensorName = "运行", Time = y.AddHours(i * 2), Value = v }).ToArray());
            var h = await Get("GetRunHourDataReport?accountName=B3-泵房&code=B3-R2&name=运行&type=week");
            Assert.Equal(4, h[5].GetProperty("value").GetDouble());
        }

        [Fact]
        public async Task CorrectionsReplaceHistoryRecomputeAndSetDailyStatsAndAreLogged()
        {
            _app.Seed(H("B3-C1", "累计流量", "2026-01-06 00:00", 100), H("B3-C1", "累计流量", "2026-01-06 01:00", 120), H("B3-C1", "累计流量", "2026-01-06 02:00", 200));
            Assert.Equal("已纠正1条", await Text("UpdateHisRecord", new { DeviceCode = "B3-C1", SensorName = "累计流量", Records = new[] { new { time = "2026-01-06T01:00:00", value = 150 } } }));
            var s = "UpdateStatByIot?userID=u&deviceCode=B3-C1&startTime=2026-01-06&endTime=";
            Assert.Equal("0000", (await Get(s + "2026-01-06")).GetProperty("statusCode").GetString());
            Assert.Equal(100, _app.Query(db => db.DeviceDayStat.Single(d => d.DeviceCode == "B3-C1").Value));
            Assert.Equal("结束时间早于开始时间", (await Get(s + "2026-01-05")).GetProperty("errMsg").GetString());
            var m = new { DeviceCode = "B3-C1", SensorName = "累计流量", StartTime = "2026-01-06", EndTime = "2026-01-06", Value = 90 };
            Assert.Equal("0000", (await Post("CorrectStatRecord", m)).GetProperty("statusCode").GetString());
            Assert.Equal("0001", (await Post("CorrectStatRecord", m with { SensorName = "无" })).GetProperty("statusCode").GetString());
            var log = await Get("GetErrorCorrectionRecords?code=B3-C1&pageIndex=1&pageSize=10");
            Assert.Equal(new[] { 90.0, 150 }, log.GetProperty("list").EnumerateArray().Where(r => r.GetProperty("newValue").ValueKind == JsonValueKind.Number).Select(r => r.GetProperty("newValue").GetDouble()));
        }
    }
}
