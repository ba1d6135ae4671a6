namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class DeviceRealTimeTests(AppFixture app)
{
    internal static async Task<string> Call(AppFixture app, string url, object body = null)
    {
        var c = app.CreateClient();
        var r = body == null ? await c.GetAsync("/api/" + url) : await c.PostAsJsonAsync("/api/" + url, body);
        return (await r.EnsureSuccessStatusCode().Content.ReadAsStringAsync()).Replace('"', '\'');
    }

    private Task<string> Call(string url, object body = null) => Call(app, "Device/" + url, body);

    private async Task<string> Codes(string url, object body) => string.Join(",", (await Call(url, body)).Split("'code':'").Skip(1).Select(s => s[..4]));

    [Fact] // the tree writes B2-B (a child of B2-A) before B2-A's own fields
    public async Task TreeListsStationsStatisticsReportsAndStatusPeriods()
    {
        var now = DateTime.Now;
        app.Seed(new PandaDevice { Code = "B2-A", Name = "A", DeviceType = "B2-T1", BelongArea = "E", Pictures = "/p/1.jpg,/p/2.jpg" }, new PandaDevice { Code = "B2-B", DeviceType = "B2-T1", ParentCode = "B2-A" },
            new PandaDevice { Code = "B2-C", DeviceType = "B2-T2" }, new DeviceSensor { DeviceCode = "B2-A", Name = "p", Value = 0.5, Time = now }, new DeviceSensor { DeviceCode = "B2-A", Name = "f", Value = 9, Time = now },
            new DeviceSensor { DeviceCode = "B2-B", Name = "p", Value = 0.3, Time = now.AddHours(-2) }, new AlarmRecord { DeviceCode = "B2-A" }, new AlarmRecord { DeviceCode = "B2-B", EndTime = now },
            new DeviceIndicatorConfig { DeviceType = "B2-T1", Name = "p", MaxValue = 0.4 });
        Assert.Equal("B2-C,B2-B,B2-A", await Codes("DeviceTree", new { DeviceTypes = "B2-T2,B2-T1" }));
        var r = await Call("DeviceRealInfo", new { accountFieldParams = new[] { new { accountName = "B2-T1", fields = new[] { "p" } } }, orderField = "p" });
        Assert.Matches("'code':'B2-B'.*'online':true,'lastTime':'[^']*','alarmCount':1,'sensors':\\[{[^{]*'name':'p'[^{]*'code':'B2-A'", r);
        Assert.Contains("'values':{'f':9}", await Call("GetEquipmentDataReport", new { DeviceType = "B2-T1", SensorNames = "f", QueryInfo = "A" }));
        Assert.Matches("^{'deviceType':null,'total':3,'onLine':1,'offLine':2,'alarm':1,.*'B2-T1','total':2,'onLine':1,", await Call("GetDeviceOnLineStat?deviceTypes=B2-T1,B2-T2"));
        Assert.Contains("'value':9", await Call("SensorsDataForStation", new { stream = new[] { new { deviceCode = "B2-A", sensorName = "f" } } }));
        var all = await Call("GetAllSensorRealTime?deviceType=B2-T1&deviceCode=B2-A");
        Assert.True(all.Contains("'maxValue':0.4,'isOver':true") && all.Contains("'maxValue':null,'isOver':false"));
        Assert.Equal("B2-B,B2-A", await Codes("GetDeviceStateReport", new { deviceType = "B2-T1", sortFieldsAndDirection = "code desc" }));
        Assert.Equal("B2-A", await Codes("GetDeviceStateReport", new { deviceType = "B2-T1", belongArea = "E" }));
        var xlsx = await app.CreateClient().GetByteArrayAsync("/api/Device/ExportDeviceStateReport?deviceType=B2-T1&fields=p&isAll=true&onlineState=1&sortFieldsAndDirection=code desc");
        Assert.Equal(0.5, ((dynamic)MiniExcelLibs.MiniExcel.Query(new MemoryStream(xlsx), true).First()).p);
        app.Seed(new[] { 1, 1, 0, 0 }.Select((v, i) => new SensorHistory { DeviceCode = "B2-C", SensorName = "r", Value = v, Time = new DateTime(2026, 1, 1).AddMinutes(i * 10) }).ToArray());
        Assert.Equal("['/p/1.jpg','/p/2.jpg']", await Call("GetDevicePicture?deviceCode=B2-A"));
        var q = "GetDeviceSensorStatus?deviceType=B2-T2&sensorName=r&dateFrom=2026-01-01";
        Assert.Matches("'status':0.*'duration':10}.*'status':1.*'duration':20}]", await Call(q + "&direction=desc"));
        Assert.DoesNotContain("'status':0", await Call(q + "&startStatus=1"));
    }
}
