namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class DeviceRealTimeTests
{
    private readonly AppFixture _app;
    private static bool _seeded;

    public DeviceRealTimeTests(AppFixture app)
    {
        _app = app;
        if (_seeded) return;
        _seeded = true;
        var now = DateTime.Now;
        app.Seed(new PandaDevice { Code = "B2-A", Name = "A", DeviceType = "B2-T1", BelongArea = "E", Pictures = "/p/1.jpg,/p/2.jpg" }, new PandaDevice { Code = "B2-B", DeviceType = "B2-T1", ParentCode = "B2-A" },
            new PandaDevice { Code = "B2-C", DeviceType = "B2-T2" }, new DeviceSensor { DeviceCode = "B2-A", Name = "p", Value = 0.5, Time = now }, new DeviceSensor { DeviceCode = "B2-A", Name = "f", Value = 9, Time = now },
            new DeviceSensor { DeviceCode = "B2-B", Name = "p", Value = 0.3, Time = now.AddHours(-2) }, new AlarmRecord { DeviceCode = "B2-A" }, new AlarmRecord { DeviceCode = "B2-B", EndTime = now },
            new DeviceIndicatorConfig { DeviceType = "B2-T1", Name = "p", MaxValue = 0.4 });
    }

    private async Task<string> Get(string url) => (await _app.CreateClient().GetStringAsync("/api/Device/" + url)).Replace('"', '\'');
    private async Task<string> Post(string url, object body) => (await (await _app.CreateClient().PostAsJsonAsync("/api/Device/" + url, body)).EnsureSuccessStatusCode().Content.ReadAsStringAsync()).Replace('"', '\'');
    private static string Codes(string json) => string.Join(",", json.Split("'code':'").Skip(1).Select(s => s[..4]));

    [Fact] // B2-B is in B2-A's children, written before B2-A's own fields
    public async Task TreeNestsByParentInTypeOrder() => Assert.Equal("B2-C,B2-B,B2-A", Codes(await Post("DeviceTree", new { DeviceTypes = "B2-T2,B2-T1" })));

    [Fact]
    public async Task RealListsSortAndFilter()
    {
        var r = await Post("DeviceRealInfo", new { accountFieldParams = new[] { new { accountName = "B2-T1", fields = new[] { "p" } } }, orderField = "p" });
        Assert.Equal("B2-B,B2-A", Codes(r));
        Assert.Matches("'online':true,'lastTime':'[^']*','alarmCount':1,'isAttention':false,'sensors':\\[{[^{]*'name':'p'[^{]*'code':'B2-A'", r);
        Assert.Equal("B2-B", Codes(await Post("GetDeviceRealInfo", new { DeviceType = "B2-T1", OnlineState = "0" })));
        Assert.Contains("'values':{'f':9}", await Post("GetEquipmentDataReport", new { DeviceType = "B2-T1", SensorNames = "f", QueryInfo = "A" }));
        Assert.Contains("'name':'f'", await Post("RealDataBySensorType", new { DeviceType = "B2-T1", SensorName = "f,p", QueryInfo = "A" }));
    }

    [Fact]
    public async Task StationValuesAndRanges()
    {
        Assert.Contains("'value':9", await Post("SensorsDataForStation", new { stream = new[] { new { deviceCode = "B2-A", sensorName = "f" } } }));
        var all = await Get("GetAllSensorRealTime?deviceType=B2-T1&deviceCode=B2-A");
        Assert.True(all.Contains("'maxValue':0.4,'isOver':true") && all.Contains("'maxValue':null,'isOver':false"));
        Assert.Equal(3, (await Get("GetDeivceAllSensorValue?deviceCode=B2-A")).Split("'name':").Length);
    }

    [Fact]
    public async Task StatisticsCountOnlineOfflineAlarming()
    {
        var t = await Get("GetDeviceOnLineStat?deviceTypes=B2-T1,B2-T2");
        Assert.Matches("^{'deviceType':null,'total':3,'onLine':1,'offLine':2,'alarm':1,[^\\[]*'types':\\[{'deviceType':'B2-T1','total':2,'onLine':1", t);
    }

    [Fact]
    public async Task StateReportFiltersSortsAndExports()
    {
        Assert.Equal("B2-B,B2-A", Codes(await Post("GetDeviceStateReport", new { deviceType = "B2-T1", sortFieldsAndDirection = "code desc" })));
        Assert.Equal("B2-A", Codes(await Post("GetDeviceStateReport", new { deviceType = "B2-T1", belongArea = "E", onlineState = "1" })));
        var xlsx = new System.IO.MemoryStream(await _app.CreateClient().GetByteArrayAsync("/api/Device/ExportDeviceStateReport?deviceType=B2-T1&fields=p&isAll=true"));
        Assert.Equal(0.5, ((dynamic)MiniExcelLibs.MiniExcel.Query(xlsx, true).First()).p);
    }

    [Fact]
    public async Task InfoPicturesAndStatusPeriods()
    {
        Assert.Contains("'code':'B2-A'", await Get("GetDeviceInfo?deviceCode=B2-A"));
        Assert.Equal("['/p/1.jpg','/p/2.jpg']", await Get("GetDevicePicture?deviceCode=B2-A"));
        _app.Seed(new[] { 1, 1, 0, 0 }.Select((v, i) => new SensorHistory { DeviceCode = "B2-A", SensorName = "r", Value = v, Time = new DateTime(2026, 1, 1).AddMinutes(i * 10) }).ToArray());
        var q = "GetDeviceSensorStatus?deviceType=B2-T1&sensorName=r&dateFrom=2026-01-01";
        Assert.Matches("'status':0.*'duration':10}.*'status':1.*'duration':20}]", await Get(q + "&direction=desc"));
        Assert.DoesNotContain("'status':0", await Get(q + "&startStatus=1"));
    }
}
