using Microsoft.Extensions.DependencyInjection;

namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class AlarmSchemeTests
{
    private readonly AppFixture _app;

    public AlarmSchemeTests(AppFixture app) => _app = app;

    private async Task<string> Call(string url, object body = null)
    {
        var c = _app.CreateClient();
        return await (await (body == null ? c.GetAsync("/api/" + url) : c.PostAsJsonAsync("/api/" + url, body))).Content.ReadAsStringAsync();
    }

    private async Task<JsonElement> J(string url, object body = null) => JsonDocument.Parse(await Call(url, body)).RootElement;

    private void Sensor(double v) => _app.Query(db => { db.DeviceSensor.Single(s => s.DeviceCode == "B5-E1").Value = v; return db.SaveChanges(); });

    [Fact]
    public async Task SchemesGiveRulesTagsAndPassRate()
    {
        SensorHistory H(double v) => new SensorHistory { DeviceCode = "B5-S1", SensorName = "p", Time = new DateTime(2026, 1, 1), Value = v };
        _app.Seed(new PandaDevice { Code = "B5-S1", DeviceType = "B5-S" }, new DeviceSensor { DeviceCode = "B5-S1", Name = "p", TagName = "T1" }, H(0.5), H(2));
        var id = await Call("Alarm/InsertAlarmSchemeName", new AlarmSchem { Name = "B5", DeviceType = "B5-S", DeviceCodes = "B5-S1", State = true });
        await Call("Alarm/SaveAlarmInfoDetail", new AlarmInfoDetail { SchemeID = int.Parse(id), SensorName = "p", UpperLimit = 5, LowerLimit = 0 });
        var detail = _app.Query(db => db.AlarmInfoDetail.Single(d => d.SchemeID == int.Parse(id)));
        detail.UpperLimit = 1;
        Assert.Equal("修改成功", await Call("Alarm/UpdateAlarmInfoDetail", detail));
        Assert.Equal(1, (await J("Alarm/GetAlarmSchemeList?deviceType=B5-S&devicecodes=B5-S1"))[0].GetProperty("details").GetArrayLength());
        Assert.Equal("报警策略明细不存在", await Call("Alarm/UpdateAlarmInfoDetail", new AlarmInfoDetail()));
        Assert.Equal("[\"T1\"]", await Call("Alarm/GetTagNameList", new IndecatorM { DeviceCode = "B5-S1", IndexName = "p" }));
        Assert.Equal(1, (await J("Alarm/GetSensorAlarmRule?deviceCode=B5-S1&indexName=p"))[0].GetProperty("upperLimit").GetDouble());
        Assert.Equal("50", await Call("Alarm/GetSensorPassRate?dateFrom=2025-12-01&dateTo=2026-02-01&deviceCodes=B5-S1&sensorIds=p"));
        Assert.Equal("B5", (await J("Device/GetDeviceAlarmScheme", new[] { new AlarmSchemeSearch { DeviceCode = "B5-S1", SensorName = "p" } }))[0].GetProperty("rules")[0].GetProperty("schemeName").GetString());
        await Call("Alarm/StopAlarmScheme?id=" + id);
        Assert.Equal("[]", await Call("Alarm/GetSensorAlarmRule?deviceCode=B5-S1&indexName=p"));
        await Call("Alarm/DeleteAlarmScheme?id=" + id);
        Assert.Equal("[]", await Call("Alarm/GetAlarmSchemeDetail?id=" + id));
    }

    [Fact]
    public async Task DatabaseJobOpensAndEndsAlarmsAndSourceSwitchesToPlatform()
    {
        var scheme = new AlarmSchem { DeviceType = "B5-E", State = true };
        _app.Seed(new PandaDevice { Code = "B5-E1", DeviceType = "B5-E" }, scheme);
        _app.Seed(new AlarmInfoDetail { SchemeID = scheme.ID, SensorName = "h", UpperLimit = 3, Level = 3 });
        _app.Seed(new DeviceSensor { DeviceCode = "B5-E1", Name = "h", Value = 5 });
        List<AlarmRecord> Alarms() => _app.Query(db => db.AlarmRecord.Where(a => a.DeviceCode == "B5-E1").ToList());
        Assert.True(Alarms().Single().EndTime == null && Alarms().Single().Level == 3);
        Sensor(1);
        Assert.NotNull(Alarms().Single().EndTime);
        Assert.Equal("true", await Call("Alarm/CheckAlarmListener"));
        await Call("Alarm/DeleteAlarmListener");
        Assert.Contains("启动物联报警服务失败！", await Call("Alarm/ChangeToIOTAlarm"));
        await Call("Alarm/RegAlarmListener");
        Assert.Equal("", await Call("Alarm/ChangeToIOTAlarm"));
        Assert.Equal("true", await Call("Alarm/IsIOTAlarm"));
        Sensor(9);
        Assert.Single(Alarms());
        await Call("Alarm/EndAlarm");
        Assert.Equal("false", await Call("Alarm/IsIOTAlarm"));
        Assert.Contains("数据库报警任务未运行", await Call("Alarm/ChangeToIOTAlarm"));
        Assert.Equal("false", await Call("Alarm/CheckAlarmListener"));
    }

    [Fact]
    public async Task FeedBackOpensRepairOrdersAndContactsAreCached()
    {
        AlarmRecord A(string code, int hours) => new AlarmRecord { DeviceCode = code, Type = "离线", AlarmTime = DateTime.Now.AddHours(-hours) };
        _app.Seed(A("B5-F1", 2), A("B5-F2", 2), A("B5-F3", 0), new AlarmEvent { Name = "B5-E" }, new PandaUser { Name = "B5-U", ReceiveAlarm = true });
        var id = _app.Query(db => db.AlarmRecord.Single(a => a.DeviceCode == "B5-F1").ID);
        await Call($"Alarm/AddAlarmFeedBack?alertID={id}&userName=u&words=ok&IsTransWorkOrder=true");
        await Call("Alarm/AutoTurnToRepairOrder");
        await Call("Alarm/AutoTurnToRepairOrder");
        Assert.Equal("ok", _app.Query(db => db.AlarmRecord.Find(id).FeedBack));
        Assert.Equal("B5-F1u,B5-F2系统", _app.Query(db => string.Join(",", db.RepairOrder.Where(o => o.DeviceCode.StartsWith("B5-F")).OrderBy(o => o.DeviceCode).Select(o => o.DeviceCode + o.Creator))));
        Assert.Contains("\"B5-E\"", await Call("Alarm/GetAlarmEventTypeList"));
        Assert.Equal("true", await Call("Alarm/AlertCacheUsers"));
        Assert.Contains(_app.Services.GetRequiredService<ICacheService>().Get<List<PandaUser>>("AlarmUsers"), u => u.Name == "B5-U");
    }
}
