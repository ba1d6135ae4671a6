/*
 * Seeds three B5-R devices (B5-R2 a child of B5-R1), a focus entry for user 95 on B5-R3, and six
 * alarms, three of them still open, then checks the Alarm and Device endpoints against them.
 * Real-time queries are checked by the order of the device codes in each reply; the statistics
 * endpoints over January 2026 are matched by regex on their numbers.
 */
namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class AlarmRecordTests(AppFixture app)
{
    static PandaDevice D(string c, string p = null) => new() { Code = c, DeviceType = "B5-R", ParentCode = p, Name = c };

    /// <summary>
    /// The type t doubles as the sensor name. end closes the alarm at its own start time, and
    /// feedback w gets a time 12 hours after the alarm.
    /// </summary>
    static AlarmRecord A(string c, int l, string t, string d, string w = null, bool end = false)
    {
        var at = DateTime.Parse(d);
        return new() { DeviceCode = c, DeviceType = "B5-R", SensorName = t, Level = l, Type = t, AlarmTime = at, EndTime = end ? at : null, FeedBack = w, FeedBackTime = w == null ? null : at.AddHours(12) };
    }

    [Fact]
    public async Task RecordsCountsAndAnalysis()
    {
        var top = A("B5-R1", 3, "故障", "2026-1-4");
        app.Seed(D("B5-R1"), D("B5-R2", "B5-R1"), D("B5-R3"), new StationAttention { UserID = 95, DeviceCode = "B5-R3" }, top, A("B5-R2", 1, "o", "2026-1-3", "w"), A("B5-R3", 2, "o", "2026-1-2"),
            A("B5-R1", 2, "故障", "2026-1-1", null, true), A("B5-R2", 1, "o", "2025-12-10", null, true), A("B5-R1", 1, "o", "2025-1-5", null, true));
        // The reply is split on "Code':'B5-R" and the first character of each later piece is kept,
        // so a reply listing B5-R1 and then B5-R3 gives "13".
        foreach (var (q, r) in new[] { ("?", "123"), ("V3?isMarks=true", "2"), ("V3?name=1", "1"), ("V3?isFocus=true&userID=95", "3"), ("V3?isIgnoreAlertFeedBack=true&sortFields=level&direction=asc&pageSize=1", "3") })
            Assert.Equal(r, string.Concat((await app.Api($"Alarm/GetAlarmRealTime{q}&deviceType=B5-R&type=全部&level=全部")).Split("Code':'B5-R").Skip(1).Select(s => s[0])));
        Assert.Contains("'level':2", await app.Api("Device/GetAlarmHistoryByPage", new { DeviceTypes = "B5-R" }));
        // top.ID has been filled in by the save inside Seed.
        Assert.Contains("'B5-R2'", await app.Api($"Device/GetAlarmInfo?deviceType=B5-R&id={top.ID}&IsRealData=true"));
        Assert.Matches("'3'.+'1'", await app.Api("Device/GetAlarmRealLevelInfo", new[] { "B5-R1", "B5-R2" }));
        Assert.Equal("['故障','o']", await app.Api("Device/GetAlarmSensorNameTotal", new { DeviceTypes = "B5-R" }));
        // Queries each statistics endpoint by month from 1 Jan to 1 Feb 2026.
        async Task M(string u, string r) => Assert.Matches(r, await app.Api($"Alarm/Get{u}?deviceType=B5-R&dateFrom=2026-1-1&dateTo=2026-2-1&dateType=month"));
        await M("AlarmCompare", "4,.+1,.+1,.+300,.+300}");
        await M("AlarmFaultRank", "'B5-R1'.+2,'rate':100");
        await M("AlarmRiskFactor", "100,.+100,.+50,.+100,.+25,.+75");
        await M("CapabilityEvaluation", "25,.+50,.+0,.+25,.+37.5}");
        await M("AlarmTypeStatics", "4,.+50.+50");
    }
}
