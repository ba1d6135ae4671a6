namespace Panda.Monitor.Web.Tests;

public static class AlarmApi
{
    public static async Task<string> Call(this AppFixture app, string url, object body = null)
    {
        var c = app.CreateClient();
        return await (await (body == null ? c.GetAsync("/api/" + url) : c.PostAsJsonAsync("/api/" + url, body))).Content.ReadAsStringAsync();
    }

    // per item (a paged answer's list; an object is one item): the fields named, or all values
    public static async Task<string> F(this AppFixture app, string url, string fields = null, object body = null)
    {
        var e = JsonDocument.Parse(await app.Call(url, body)).RootElement;
        List<JsonElement> items = e.ValueKind == JsonValueKind.Array ? [.. e.EnumerateArray()] : e.TryGetProperty("list", out var l) ? [.. l.EnumerateArray()] : [e];
        return string.Join(",", items.Select(i => string.Join(" ", fields?.Split(' ').Select(f => i.GetProperty(f)) ?? i.EnumerateObject().Select(p => p.Value))));
    }
}

[Collection("app")]
public class AlarmSchemeTests(AppFixture app)
{
    [Fact]
    public async Task SchemesGiveRulesTagsPassRateAndMonitoring()
    {
        SensorHistory H(double v) => new() { DeviceCode = "B5-S1", SensorName = "p", Time = new(2026, 1, 1), Value = v };
        app.Seed(new PandaDevice { Code = "B5-S1", DeviceType = "B5-S" }, new DeviceSensor { DeviceCode = "B5-S1", Name = "p", TagName = "T1", Value = 9 },
            new DeviceSensor { DeviceCode = "B5-S1", Name = "x" }, new AlarmRecord { DeviceCode = "B5-S1", SensorName = "p" }, H(0.5), H(2));
        var id = await app.Call("Alarm/InsertAlarmSchemeName", new AlarmSchem { Name = "B5", DeviceType = "B5-S", DeviceCodes = "B5-S1", State = true });
        await app.Call("Alarm/SaveAlarmInfoDetail", new AlarmInfoDetail { SchemeID = int.Parse(id), SensorName = "p", UpperLimit = 5 });
        var detail = app.Query(db => db.AlarmInfoDetail.Single(d => d.SchemeID == int.Parse(id)));
        detail.UpperLimit = 1;
        Assert.Equal("修改成功", await app.Call("Alarm/UpdateAlarmInfoDetail", detail));
        Assert.Equal("报警策略明细不存在", await app.Call("Alarm/UpdateAlarmInfoDetail", new AlarmInfoDetail()));
        Assert.Contains("\"upperLimit\":1,", await app.F("Alarm/GetAlarmSchemeList?devicecodes=B5-S1", "details"));
        Assert.Equal("[\"T1\"]", await app.Call("Alarm/GetTagNameList", new IndecatorM { DeviceCode = "B5-S1", IndexName = "p" }));
        Assert.Equal("B5 1", await app.F("Alarm/GetSensorAlarmRule?deviceCode=B5-S1&indexName=p", "schemeName upperLimit"));
        Assert.Equal("50", await app.Call("Alarm/GetSensorPassRate?dateFrom=2025-12-01&dateTo=2026-02-01&deviceCodes=B5-S1&sensorIds=p"));
        Assert.Contains("\"B5\"", await app.Call("Device/GetDeviceAlarmScheme", new[] { new AlarmSchemeSearch { DeviceCode = "B5-S1", SensorName = "p" } }));
        Assert.Equal("p 1 True", await app.F("Device/GetDeviceAlarmMonitoring?deviceType=B5-S&deviceCode=B5-S1", "name upperLimit isAlarm"));
        await app.Call("Alarm/StopAlarmScheme?id=" + id);
        Assert.Equal("[]", await app.Call("Alarm/GetSensorAlarmRule?deviceCode=B5-S1&indexName=p"));
        await app.Call("Alarm/DeleteAlarmScheme?id=" + id);
        Assert.Equal("[]", await app.Call("Alarm/GetAlarmSchemeDetail?id=" + id));
    }

    [Fact]
    public async Task DatabaseJobOpensAndEndsAlarmsAndSourceSwitchesToPlatform()
    {
        var scheme = new AlarmSchem { DeviceType = "B5-E", State = true };
        app.Seed(new PandaDevice { Code = "B5-E1", DeviceType = "B5-E" }, scheme, new DeviceSensor { DeviceCode = "B5-E1", Name = "h" });
        app.Seed(new AlarmInfoDetail { SchemeID = scheme.ID, SensorName = "h", UpperLimit = 3, Level = 3 });
        int Alarms(double v) => app.Query(db =>
        {
            db.DeviceSensor.Single(s => s.DeviceCode == "B5-E1").Value = v;
            db.SaveChanges();
            return db.AlarmRecord.Where(a => a.DeviceCode == "B5-E1" && a.EndTime == null).Sum(a => a.Level);
        });
        Assert.Equal(3, Alarms(5));
        Assert.Equal(0, Alarms(1));
        Assert.Equal("true", await app.Call("Alarm/CheckAlarmListener"));
        await app.Call("Alarm/DeleteAlarmListener");
        Assert.Contains("启动物联报警服务失败！", await app.Call("Alarm/ChangeToIOTAlarm"));
        await app.Call("Alarm/RegAlarmListener");
        Assert.Equal("", await app.Call("Alarm/ChangeToIOTAlarm"));
        Assert.Equal(0, Alarms(9));
        await app.Call("Alarm/EndAlarm");
        Assert.Equal("false", await app.Call("Alarm/IsIOTAlarm"));
        Assert.Contains("数据库报警任务未运行", await app.Call("Alarm/ChangeToIOTAlarm"));
        Assert.Equal("false", await app.Call("Alarm/CheckAlarmListener"));
    }

    [Fact]
    public async Task FeedBackOpensRepairOrdersAndContactsAreCached()
    {
        AlarmRecord A(string code, int hours) => new() { DeviceCode = code, Type = "离线", AlarmTime = DateTime.Now.AddHours(-hours) };
        var a = A("B5-F1", 2);
        app.Seed(a, A("B5-F2", 2), A("B5-F3", 0), new AlarmEvent { Name = "B5-E" }, new PandaUser { Name = "B5-U", ReceiveAlarm = true });
        await app.Call($"Alarm/AddAlarmFeedBack?alertID={a.ID}&userName=u&words=ok&IsTransWorkOrder=true");
        await app.Call("Alarm/AutoTurnToRepairOrder");
        Assert.Equal("ok:B5-F1u,B5-F2系统", app.Query(db => db.AlarmRecord.Find(a.ID).FeedBack + ":" + string.Join(",", db.RepairOrder.Where(o => o.DeviceCode.StartsWith("B5-F")).OrderBy(o => o.DeviceCode).Select(o => o.DeviceCode + o.Creator))));
        Assert.Contains("\"B5-E\"", await app.Call("Alarm/GetAlarmEventTypeList"));
        Assert.Equal("true", await app.Call("Alarm/AlertCacheUsers"));
        Assert.Contains(((ICacheService)app.Services.GetService(typeof(ICacheService))).Get<List<PandaUser>>("AlarmUsers"), u => u.Name == "B5-U");
    }
}
