/*
 * Walks the alarm scheme lifecycle for device B5-S1 and sensor p. It creates a scheme, adds an
 * upper limit of 5 and lowers it to 1, checks tag names and a pass rate over two history values,
 * and drives the live value through Open to watch an alarm open and close. It then removes and
 * registers the listener around ChangeToIOTAlarm, ends alarm mode, stops and deletes the scheme,
 * and finally checks feedback, automatic repair orders, and the cached alarm users.
 */
namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class AlarmSchemeTests(AppFixture app)
{
    [Fact]
    public async Task SchemesSourcesAndFeedBack()
    {
        SensorHistory H(double v) => new() { DeviceCode = "B5-S1", SensorName = "p", Time = new(2026, 1, 1), Value = v };
        app.Seed(new PandaDevice { Code = "B5-S1", DeviceType = "B5-S" }, new DeviceSensor { DeviceCode = "B5-S1", Name = "p", TagName = "T1" }, H(0.5), H(2));
        // Sets the live value of p, saves it, and returns the number of open alarms for B5-S1.
        int Open(double v) => app.Query(db => { db.DeviceSensor.Single(s => s.DeviceCode == "B5-S1").Value = v; db.SaveChanges(); return db.AlarmRecord.Count(a => a.DeviceCode == "B5-S1" && a.EndTime == null); });
        // Uses a plain GET rather than Api, so an error status does not throw and its text can be
        // checked.
        Task<string> Change() => app.CreateClient().GetAsync("/api/Alarm/ChangeToIOTAlarm").Result.Content.ReadAsStringAsync();
        var id = int.Parse(await app.Api("Alarm/InsertAlarmSchemeName", new AlarmSchem { DeviceType = "B5-S", DeviceCodes = "B5-S1", State = true }));
        await app.Api("Alarm/SaveAlarmInfoDetail", new AlarmInfoDetail { SchemeID = id, SensorName = "p", UpperLimit = 5 });
        var d = app.Query(db => db.AlarmInfoDetail.Single(d => d.SchemeID == id));
        d.UpperLimit = 1;
        await app.Api("Alarm/UpdateAlarmInfoDetail", d);
        Assert.Contains("'upperLimit':1,", await app.Api("Alarm/GetAlarmSchemeList?devicecodes=B5-S1"));
        Assert.Equal("['T1']", await app.Api("Alarm/GetTagNameList", new IndecatorM { DeviceCode = "B5-S1", IndexName = "p" }));
        // The expected 50 matches one of the two history values, 0.5 and 2, lying under the limit
        // of 1.
        Assert.Equal("50", await app.Api("Alarm/GetSensorPassRate?dateFrom=2025-1-1&dateTo=2027-1-1&deviceCodes=B5-S1&sensorIds=p"));
        // With the limit at 1, a value of 3 gives one open alarm, and dropping back to 1 below
        // gives none.
        Assert.Equal(1, Open(3));
        Assert.Matches("'upperLimit':1,.+'isAlarm':true", await app.Api("Device/GetDeviceAlarmMonitoring?deviceType=B5-S&deviceCode=B5-S1"));
        Assert.Equal(0, Open(1));
        await app.Api("Alarm/DeleteAlarmListener");
        // With no listener registered, the switch to alarm mode must report "失败".
        Assert.Contains("失败", await Change());
        await app.Api("Alarm/RegAlarmListener");
        Assert.Equal("", await Change());
        await Task.Delay(999); // a job run ends
        Assert.Equal(0, Open(9));
        await app.Api("Alarm/EndAlarm");
        // Once the alarm has ended, the switch reports "未运行" and the listener check answers false.
        Assert.Contains("未运行", await Change());
        Assert.Equal("false", await app.Api("Alarm/CheckAlarmListener"));
        await app.Api("Alarm/StopAlarmScheme?id=" + id);
        Assert.Equal("[]", await app.Api("Alarm/GetSensorAlarmRule?deviceCode=B5-S1&indexName=p"));
        await app.Api("Alarm/DeleteAlarmScheme?id=" + id);
        Assert.Equal("[]", await app.Api("Alarm/GetAlarmSchemeDetail?id=" + id));
        // An offline alarm that started h hours ago.
        AlarmRecord A(string c, int h) => new() { DeviceCode = c, Type = "离线", AlarmTime = DateTime.Now.AddHours(-h) };
        var a = A("B5-F1", 2);
        app.Seed(a, A("B5-F2", 2), A("B5-F3", 0), new PandaUser { Name = "B5-U", ReceiveAlarm = true });
        await app.Api($"Alarm/AddAlarmFeedBack?alertID={a.ID}&userName=u&words=ok&IsTransWorkOrder=true");
        await app.Api("Alarm/AutoTurnToRepairOrder");
        // "ok" is a's feedback. B5-F1's order is made by u through IsTransWorkOrder, B5-F2's by
        // "系统" through AutoTurnToRepairOrder, and B5-F3, started now, gets none.
        Assert.Equal("ok:B5-F1u,B5-F2系统", app.Query(db => db.AlarmRecord.Find(a.ID).FeedBack + ":" + string.Join(",", db.RepairOrder.Where(o => o.DeviceCode.StartsWith("B5-F")).Select(o => o.DeviceCode + o.Creator))));
        await app.Api("Alarm/AlertCacheUsers");
        // The cache key "AlarmUsers" must hold the user seeded with ReceiveAlarm.
        Assert.Contains(((ICacheService)app.Services.GetService(typeof(ICacheService))).Get<List<PandaUser>>("AlarmUsers"), u => u.Name == "B5-U");
    }
}
