namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class AlarmRecordTests(AppFixture app)
{
    private static PandaDevice D(string code, string parent = null, string name = null) => new() { Code = code, DeviceType = code[..4], ParentCode = parent, Name = name };

    private static AlarmRecord A(string code, int level, string type, DateTime t, string words = null, DateTime? end = null) =>
        new() { DeviceCode = code, DeviceType = code[..4], SensorName = type, Level = level, Type = type, AlarmTime = t, EndTime = end, FeedBack = words, FeedBackTime = words == null ? null : t.AddHours(12) };

    [Fact]
    public async Task RecordsAndCountsFollowFiltersPermissionAndParents()
    {
        var top = A("B5-R1", 3, "f", new(2026, 1, 4));
        app.Seed(D("B5-R1", null, "one"), D("B5-R2", "B5-R1"), D("B5-R3"), new DeviceAccessUser { GroupID = 95, UserID = 95 }, new DeviceAccessDevice { GroupID = 95, DeviceCode = "B5-R3" },
            new StationAttention { UserID = 95, DeviceCode = "B5-R3" }, top, A("B5-R2", 1, "o", new(2026, 1, 3), "w"), A("B5-R3", 2, "o", new(2026, 1, 2)), A("B5-R1", 2, "f", new(2026, 1, 1), null, new(2026, 1, 1)));
        foreach (var (query, codes) in new[] { ("?", "B5-R1,B5-R2,B5-R3"), ("?userID=95&userAccess=true", "B5-R3"), ("V3?isMarks=true", "B5-R2"), ("V3?isIgnoreAlertFeedBack=true", "B5-R1,B5-R3"),
            ("V3?name=on", "B5-R1"), ("V3?isFocus=true&userID=95", "B5-R3"), ("V3?sortFields=level&direction=asc&pageIndex=1&pageSize=2", "B5-R2,B5-R3") })
            Assert.Equal(codes, await app.F("Alarm/GetAlarmRealTime" + query + "&deviceType=B5-R&type=全部&level=全部", "deviceCode"));
        Assert.Equal("one", await app.F("Device/GetAlarmRealTime", "deviceName", new { DeviceTypes = "B5-R", QueryInfo = "on" }));
        Assert.Equal("2", await app.F("Device/GetAlarmHistoryByPage", "level", new { DeviceTypes = "B5-R", StartTime = "2026-01-01" }));
        Assert.Contains("\"B5-R2\"", await app.F($"Device/GetAlarmInfo?deviceType=B5-R&id={top.ID}&IsRealData=true", "relations"));
        Assert.Equal("3,1,0", await app.F("Device/GetAlarmRealLevelInfo", "value", new[] { "B5-R1", "B5-R2", "B5-X" }));
        Assert.Equal("1,1,1", await app.F("Device/GetAlarmListRealTime", "count", new { DeviceTypes = "B5-R" }));
        Assert.Equal("[\"f\",\"o\"]", await app.Call("Device/GetAlarmSensorNameTotal", new { DeviceTypes = "B5-R" }));
    }

    [Fact]
    public async Task AnalysisOverPeriod()
    {
        app.Seed(D("B5-A1"), D("B5-A2"), D("B5-A3"), new DeviceSensor { DeviceCode = "B5-A1", Time = DateTime.Now }, A("B5-A1", 3, "故障", new(2026, 3, 2), "w"), A("B5-A1", 3, "故障", new(2026, 3, 3), "w"),
            A("B5-A2", 1, "o", new(2026, 3, 10)), A("B5-A2", 1, "o", new(2026, 2, 10)), A("B5-A1", 1, "o", new(2025, 3, 5)));
        const string p = "?deviceType=B5-A&dateFrom=2026-03-01&dateTo=2026-04-01";
        Assert.Equal("故障 w 2", await app.F("Alarm/GetAlarmAdvice" + p));
        Assert.Equal("3 1 1 200 200", await app.F("Alarm/GetAlarmCompare" + p + "&dateType=month"));
        Assert.Equal("2,1", await app.F("Alarm/GetAlarmHistoryCurve" + p.Replace("04-01", "03-15") + "&dateType=week", "count"));
        Assert.Equal("B5-A1  2 100 w", await app.F("Alarm/GetAlarmFaultRank" + p));
        Assert.Equal("高风险,低风险", await app.F("Alarm/GetAlarmRiskRank" + p, "name"));
        Assert.Equal("w", await app.F("Alarm/GetAlarmRiskSuggestions" + p, "content"));
        Assert.Equal("100,66.67,66.67,100,66.67,33.33", await app.F("Alarm/GetAlarmRiskFactor" + p, "rate"));
        Assert.Equal("66.67 50 33.33 33.33 54.17", await app.F("Alarm/GetCapabilityEvaluation" + p));
        Assert.Matches("^3 .+66.67.+33.33", await app.F("Alarm/GetAlarmTypeStatics" + p));
    }
}
