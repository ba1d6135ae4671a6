namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class AlarmRecordTests
{
    private readonly AppFixture _app;

    public AlarmRecordTests(AppFixture app) => _app = app;

    private async Task<JsonElement> J(string url, object body = null)
    {
        var c = _app.CreateClient();
        var e = await AppFixture.Json(await (body == null ? c.GetAsync("/api/" + url) : c.PostAsJsonAsync("/api/Device/" + url, body)));
        return e.ValueKind == JsonValueKind.Object && e.TryGetProperty("list", out var l) ? l : e;
    }

    private async Task<string> F(string url, string field, object body = null) => string.Join(",", (await J(url, body)).EnumerateArray().Select(e => e.GetProperty(field).ToString()));

    private static PandaDevice D(string code, string parent = null, string name = null) => new PandaDevice { Code = code, DeviceType = code[..4], ParentCode = parent, Name = name };

    private static AlarmRecord A(string code, int level, string type, DateTime t, string words = null, DateTime? end = null) =>
        new AlarmRecord { DeviceCode = code, DeviceType = code[..4], SensorName = type, Level = level, Type = type, AlarmTime = t, EndTime = end, FeedBack = words, FeedBackTime = words == null ? null : t.AddHours(12) };

    [Fact]
    public async Task RecordsAndCountsFollowFiltersPermissionAndParents()
    {
        var now = DateTime.Now;
        _app.Seed(D("B5-R1", null, "one"), D("B5-R2", "B5-R1"), D("B5-R3"), new DeviceAccessUser { GroupID = 95, UserID = 95 }, new DeviceAccessDevice { GroupID = 95, DeviceCode = "B5-R3" }, new StationAttention { UserID = 95, DeviceCode = "B5-R3" },
            A("B5-R1", 3, "f", now.AddHours(-1)), A("B5-R2", 1, "o", now.AddHours(-2), "w"), A("B5-R3", 2, "o", now.AddHours(-3)), A("B5-R1", 2, "f", now.AddDays(-1), null, now));
        const string q = "Alarm/GetAlarmRealTime?deviceType=B5-R&type=全部&level=全部", v = "Alarm/GetAlarmRealTimeV3?deviceType=B5-R&type=全部&level=全部";
        Assert.Equal("B5-R1,B5-R2,B5-R3", await F(q, "deviceCode"));
        Assert.Equal("B5-R3", await F(q + "&userID=95&userAccess=true", "deviceCode"));
        Assert.Equal("B5-R2", await F(v + "&isMarks=true", "deviceCode"));
        Assert.Equal("B5-R1,B5-R3", await F(v + "&isIgnoreAlertFeedBack=true", "deviceCode"));
        Assert.Equal("B5-R1", await F(v + "&name=on", "deviceCode"));
        Assert.Equal("B5-R3", await F(v + "&isFocus=true&userID=95", "deviceCode"));
        Assert.Equal("1,2", await F(v + "&sortFields=level&direction=asc&pageIndex=1&pageSize=2", "level"));
        Assert.Equal("one", await F("GetAlarmRealTime", "deviceName", new { DeviceTypes = "B5-R", QueryInfo = "on" }));
        Assert.Equal("2", await F("GetAlarmHistoryByPage", "level", new { DeviceTypes = "B5-R", StartTime = now.AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss") }));
        var id = _app.Query(db => db.AlarmRecord.Single(a => a.DeviceCode == "B5-R1" && a.Level == 3).ID);
        Assert.Equal("B5-R2", (await J($"Device/GetAlarmInfo?deviceType=B5-R&id={id}&IsRealData=true")).GetProperty("relations")[0].GetProperty("deviceCode").GetString());
        Assert.Equal("3,1,0", await F("GetAlarmRealLevelInfo", "value", new[] { "B5-R1", "B5-R2", "B5-X" }));
        Assert.Equal("1,1,1", await F("GetAlarmListRealTime", "count", new { DeviceTypes = "B5-R" }));
        Assert.Equal("1", await F("GetAlarmListHistory", "count", new { DeviceTypes = "B5-R" }));
        Assert.Equal("[\"f\",\"o\"]", (await J("GetAlarmSensorNameTotal", new { DeviceTypes = "B5-R" })).ToString());
    }

    [Fact]
    public async Task MonitoringShowsLimitsAndState()
    {
        var scheme = new AlarmSchem { DeviceType = "B5-M", State = true };
        _app.Seed(D("B5-M1"), scheme, A("B5-M1", 1, "t", DateTime.Now));
        _app.Seed(new AlarmInfoDetail { SchemeID = scheme.ID, SensorName = "t", UpperLimit = 1 });
        _app.Seed(new DeviceSensor { DeviceCode = "B5-M1", Name = "t", Value = 2 }, new DeviceSensor { DeviceCode = "B5-M1", Name = "x" });
        var m = (await J("Device/GetDeviceAlarmMonitoring?deviceType=B5-M&deviceCode=B5-M1")).EnumerateArray().Single();
        Assert.Equal("t1True", m.GetProperty("name").GetString() + m.GetProperty("upperLimit") + m.GetProperty("isAlarm"));
    }

    [Fact]
    public async Task AnalysisOverPeriod()
    {
        _app.Seed(D("B5-A1"), D("B5-A2"), D("B5-A3"), new DeviceSensor { DeviceCode = "B5-A1", Time = DateTime.Now }, A("B5-A1", 3, "故障", new(2026, 3, 2), "w"), A("B5-A1", 3, "故障", new(2026, 3, 3), "w"),
            A("B5-A2", 1, "o", new(2026, 3, 10)), A("B5-A2", 1, "o", new(2026, 2, 10)), A("B5-A1", 1, "o", new(2025, 3, 5)));
        const string p = "?deviceType=B5-A&dateFrom=2026-03-01&dateTo=2026-04-01";
        Task<JsonElement> Q(string action, string more = "") => J("Alarm/" + action + p + more);
        string Values(JsonElement e) => string.Join(",", e.EnumerateObject().Select(x => x.Value));
        Assert.Equal("故障,w,2", Values((await Q("GetAlarmAdvice"))[0]));
        Assert.Equal("3,1,1,200,200", Values(await Q("GetAlarmCompare", "&dateType=month")));
        Assert.Equal("2,1", await F("Alarm/GetAlarmHistoryCurve" + p.Replace("04-01", "03-15") + "&dateType=week", "count"));
        Assert.Equal("B5-A1,,2,100,w", Values((await Q("GetAlarmFaultRank"))[0]));
        Assert.Equal("高风险,低风险", await F("Alarm/GetAlarmRiskRank" + p, "name"));
        Assert.Equal("w", (await Q("GetAlarmRiskSuggestions"))[0].GetProperty("content").GetString());
        Assert.Equal("100,66.67,66.67,100,66.67,33.33", await F("Alarm/GetAlarmRiskFactor" + p, "rate"));
        Assert.Equal("66.67,50,33.33,33.33,54.17", Values(await Q("GetCapabilityEvaluation")));
        Assert.Equal("66.67,33.33", string.Join(",", (await Q("GetAlarmTypeStatics")).GetProperty("types").EnumerateArray().Select(t => t.GetProperty("rate"))));
    }
}
