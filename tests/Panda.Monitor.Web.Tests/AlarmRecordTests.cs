namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class AlarmRecordTests(AppFixture app)
{
    static PandaDevice D(string c, string p = null) => new() { Code = c, DeviceType = c[..4], ParentCode = p, Name = c };

    static AlarmRecord A(string c, int l, string t, string d, string w = null, bool end = false) => new()
        { DeviceCode = c, DeviceType = c[..4], SensorName = t, Level = l, Type = t, AlarmTime = DateTime.Parse(d), EndTime = end ? DateTime.Parse(d) : null, FeedBack = w, FeedBackTime = w == null ? null : DateTime.Parse(d).AddHours(12) };

    [Fact]
    public async Task RecordsAndCounts()
    {
        var top = A("B5-R1", 3, "f", "2026-1-4");
        app.Seed(D("B5-R1"), D("B5-R2", "B5-R1"), D("B5-R3"), new DeviceAccessUser { GroupID = 95, UserID = 95 }, new DeviceAccessDevice { GroupID = 95, DeviceCode = "B5-R3" }, new StationAttention { UserID = 95, DeviceCode = "B5-R3" },
            top, A("B5-R2", 1, "o", "2026-1-3", "w"), A("B5-R3", 2, "o", "2026-1-2"), A("B5-R1", 2, "f", "2026-1-1", null, true));
        foreach (var (q, r) in new[] { ("?userID=95&userAccess=true", "3"), ("V3?isMarks=true", "2"), ("V3?name=1", "1"), ("V3?isFocus=true&userID=95", "3"), ("V3?isIgnoreAlertFeedBack=true&sortFields=level&direction=asc&pageIndex=1&pageSize=1", "3") })
            Assert.Equal(r, string.Concat(System.Text.RegularExpressions.Regex.Matches(await app.Api($"Alarm/GetAlarmRealTime{q}&deviceType=B5-R&type=全部&level=全部"), "Code':'B5-R(.)").Select(m => m.Groups[1])));
        Assert.Contains("'level':2", await app.Api("Device/GetAlarmHistoryByPage", new { DeviceTypes = "B5-R", StartTime = "2026-01-01" }));
        Assert.Contains("'B5-R2'", await app.Api($"Device/GetAlarmInfo?deviceType=B5-R&id={top.ID}&IsRealData=true"));
        Assert.Matches("'3'.+'1'.+'0'", await app.Api("Device/GetAlarmRealLevelInfo", new[] { "B5-R1", "B5-R2", "B5-X" }));
        Assert.Contains("'count':1", await app.Api("Device/GetAlarmListRealTime", new { DeviceTypes = "B5-R" }));
        Assert.Equal("['f','o']", await app.Api("Device/GetAlarmSensorNameTotal", new { DeviceTypes = "B5-R" }));
    }

    [Fact]
    public async Task Analysis()
    {
        app.Seed(D("B5-A1"), D("B5-A2"), D("B5-A3"), new DeviceSensor { DeviceCode = "B5-A1", Time = DateTime.Now }, A("B5-A1", 3, "故障", "2026-3-2", "w"), A("B5-A1", 3, "故障", "2026-3-3", "w"),
            A("B5-A2", 1, "o", "2026-3-10"), A("B5-A2", 1, "o", "2026-2-10"), A("B5-A1", 1, "o", "2025-3-5"));
        async Task M(string u, string r) => Assert.Matches(r, await app.Api($"Alarm/Get{u}?deviceType=B5-A&dateFrom=2026-03-01&dateTo=2026-04-01&dateType=month"));
        await M("AlarmAdvice", "'w','count':2");
        await M("AlarmCompare", "3,.+1,.+1,.+200,.+200}");
        await M("AlarmHistoryCurve", "3,'lastCount':1,'lastYearCount':1}]");
        await M("AlarmFaultRank", "'B5-A1'.+2,'rate':100");
        await M("AlarmRiskSuggestions", "高风险.+'w'}]$");
        await M("AlarmRiskFactor", "100,.+66.67,.+66.67,.+100,.+66.67,.+33.33,");
        await M("CapabilityEvaluation", "66.67,.+50,.+33.33,.+33.33,.+54.17}");
        await M("AlarmTypeStatics", "3,.+66.67.+33.33");
    }
}
