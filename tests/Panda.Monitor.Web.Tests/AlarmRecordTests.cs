using System;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Web.Tests
{
    [Collection("app")]
    public class AlarmRecordTests
    {
        private readonly AppFixture _app;

        public AlarmRecordTests(AppFixture app) => _app = app;

        private async Task<JsonElement> Get(string url) => await AppFixture.Json(await _app.CreateClient().GetAsync(url));

        private async Task<JsonElement> Post(string action, object body) => await AppFixture.Json(await _app.CreateClient().PostAsJsonAsync("/api/Device/" + action, body));

        private static string Ids(JsonElement list, string field = "deviceCode") => string.Join(",", list.EnumerateArray().Select(e => e.GetProperty(field).ToString()));

        [Fact]
        public async Task RecordsAndCountsFollowFiltersPermissionAndParents()
        {
            var now = DateTime.Now;
            _app.Seed(new PandaDevice { Code = "B5-R1", Name = "一号泵房", DeviceType = "B5-R" }, new PandaDevice { Code = "B5-R2", DeviceType = "B5-R", ParentCode = "B5-R1" }, new PandaDevice { Code = "B5-R3", DeviceType = "B5-R" },
                new DeviceAccessUser { GroupID = 95001, UserID = 95001 }, new DeviceAccessDevice { GroupID = 95001, DeviceCode = "B5-R3" }, new StationAttention { UserID = 95001, DeviceCode = "B5-R3" },
                new AlarmRecord { DeviceCode = "B5-R1", DeviceType = "B5-R", SensorName = "压力", Level = 3, Type = "故障", AlarmTime = now.AddHours(-1) },
                new AlarmRecord { DeviceCode = "B5-R2", DeviceType = "B5-R", SensorName = "压力", Level = 1, Type = "超限", AlarmTime = now.AddHours(-2), FeedBack = "复位" },
                new AlarmRecord { DeviceCode = "B5-R3", DeviceType = "B5-R", SensorName = "流量", Level = 2, Type = "超限", AlarmTime = now.AddHours(-3) },
                new AlarmRecord { DeviceCode = "B5-R1", DeviceType = "B5-R", SensorName = "压力", Level = 2, Type = "故障", AlarmTime = now.AddDays(-1), EndTime = now });
            const string q = "/api/Alarm/GetAlarmRealTime?deviceType=B5-R&type=全部";
            Assert.Equal("B5-R1,B5-R2,B5-R3", Ids(await Get(q + "&level=全部")));
            Assert.Equal("B5-R1", Ids(await Get(q + "&level=3")));
            Assert.Equal("B5-R3", Ids(await Get(q + "&level=全部&userID=95001&userAccess=true")));
            const string v3 = "/api/Alarm/GetAlarmRealTimeV3?deviceType=B5-R&type=全部&level=全部";
            Assert.Equal("B5-R2", Ids((await Get(v3 + "&isMarks=true")).GetProperty("list")));
            Assert.Equal("B5-R1,B5-R3", Ids((await Get(v3 + "&isIgnoreAlertFeedBack=true")).GetProperty("list")));
            Assert.Equal("B5-R1", Ids((await Get(v3 + "&name=一号")).GetProperty("list")));
            Assert.Equal("B5-R3", Ids((await Get(v3 + "&isFocus=true&userID=95001")).GetProperty("list")));
            var page = await Get(v3 + "&sortFields=level&direction=asc&pageIndex=1&pageSize=2");
            Assert.Equal("3:B5-R2,B5-R3", page.GetProperty("totalCount") + ":" + Ids(page.GetProperty("list")));

            var real = (await Post("GetAlarmRealTime", new { DeviceTypes = "B5-R", QueryInfo = "一号" })).GetProperty("list");
            Assert.Equal("一号泵房", real.EnumerateArray().Single().GetProperty("deviceName").GetString());
            Assert.Equal("2", Ids((await Post("GetAlarmHistoryByPage", new { DeviceTypes = "B5-R", StartTime = now.AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss") })).GetProperty("list"), "level"));
            var id = _app.Query(db => db.AlarmRecord.Single(a => a.DeviceCode == "B5-R1" && a.EndTime == null).ID);
            Assert.Equal("B5-R2", Ids((await Get($"/api/Device/GetAlarmInfo?deviceType=B5-R&id={id}&IsRealData=true")).GetProperty("relations")));

            Assert.Equal("3,1,0", Ids(await Post("GetAlarmRealLevelInfo", new[] { "B5-R1", "B5-R2", "B5-无" }), "value"));
            Assert.Equal("1", Ids((await Post("GetAlarmListHistory", new { DeviceTypes = "B5-R", DeviceCodes = new[] { "B5-R1" } })).GetProperty("list"), "count"));
            Assert.Equal("1,1,1", Ids((await Post("GetAlarmListRealTime", new { DeviceTypes = "B5-R" })).GetProperty("list"), "count"));
            Assert.Equal("流量,压力", string.Join(",", (await Post("GetAlarmSensorNameTotal", new { DeviceTypes = "B5-R" })).EnumerateArray().Select(e => e.GetString()).OrderByDescending(s => s)));
        }

        [Fact]
        public async Task MonitoringShowsLimitsAndState()
        {
            _app.Seed(new PandaDevice { Code = "B5-M1", DeviceType = "B5-M" }, new AlarmSchem { Name = "M", DeviceType = "B5-M", State = true },
                new AlarmRecord { DeviceCode = "B5-M1", SensorName = "浊度", AlarmTime = DateTime.Now });
            _app.Seed(new AlarmInfoDetail { SchemeID = _app.Query(db => db.AlarmSchem.Single(s => s.DeviceType == "B5-M").ID), SensorName = "浊度", UpperLimit = 1 });
            _app.Seed(new DeviceSensor { DeviceCode = "B5-M1", Name = "浊度", Value = 2 }, new DeviceSensor { DeviceCode = "B5-M1", Name = "温度", Value = 2 });
            var m = (await Get("/api/Device/GetDeviceAlarmMonitoring?deviceType=B5-M&deviceCode=B5-M1")).EnumerateArray().Single();
            Assert.Equal("浊度1True", m.GetProperty("name").GetString() + m.GetProperty("upperLimit") + m.GetProperty("isAlarm"));
        }

        [Fact]
        public async Task AnalysisOverPeriod()
        {
            DateTime d(int y, int m, int day) => new DateTime(y, m, day);
            AlarmRecord a(string code, int level, string type, DateTime t, string words = null) => new AlarmRecord { DeviceCode = code, DeviceType = "B5-A", Level = level, Type = type, AlarmTime = t, FeedBack = words, FeedBackTime = words == null ? null : t.AddHours(12) };
            _app.Seed(new PandaDevice { Code = "B5-A1", DeviceType = "B5-A" }, new PandaDevice { Code = "B5-A2", DeviceType = "B5-A" }, new PandaDevice { Code = "B5-A3", DeviceType = "B5-A" },
                new DeviceSensor { DeviceCode = "B5-A1", Name = "x", Time = DateTime.Now },
                a("B5-A1", 3, "故障", d(2026, 3, 2), "换泵"), a("B5-A1", 3, "故障", d(2026, 3, 3), "换泵"), a("B5-A2", 1, "超限", d(2026, 3, 10)), a("B5-A2", 1, "超限", d(2026, 2, 10)), a("B5-A1", 1, "超限", d(2025, 3, 5)));
            const string p = "?deviceType=B5-A&dateFrom=2026-03-01&dateTo=2026-04-01";
            Task<JsonElement> A(string action, string more = "") => Get("/api/Alarm/" + action + p + more);
            Assert.Equal("故障换泵2", string.Concat((await A("GetAlarmAdvice"))[0].EnumerateObject().Select(x => x.Value.ToString())));
            var yoy = await A("GetAlarmCompare", "&dateType=month");
            Assert.Equal("3,1,1,200,200", string.Join(",", yoy.EnumerateObject().Select(x => x.Value.ToString())));
            Assert.Equal("2,1", Ids(await Get("/api/Alarm/GetAlarmHistoryCurve" + p.Replace("04-01", "03-15") + "&dateType=week"), "count"));
            Assert.Equal("B5-A1:2", Ids(await A("GetAlarmFaultRank"), "code") + ":" + Ids(await A("GetAlarmFaultRank"), "count"));
            Assert.Equal("高风险,低风险", Ids(await A("GetAlarmRiskRank"), "name"));
            Assert.Equal("换泵", (await A("GetAlarmRiskSuggestions"))[0].GetProperty("content").GetString());
            Assert.Equal("100,66.67,66.67,100,66.67,33.33", Ids(await A("GetAlarmRiskFactor"), "rate"));
            var e = await A("GetCapabilityEvaluation");
            Assert.Equal("66.67,50,33.33,33.33,54.17", string.Join(",", e.EnumerateObject().Select(x => x.Value.ToString())));
            Assert.Equal("3:2,1", (await A("GetAlarmTypeStatics")).GetProperty("total") + ":" + Ids((await A("GetAlarmTypeStatics")).GetProperty("types"), "count"));
        }
    }
}
