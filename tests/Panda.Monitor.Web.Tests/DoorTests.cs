namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class DoorTests
{
    static readonly string Host = Environment.GetEnvironmentVariable("IscHost") ?? "127.0.0.1:5100";
    static bool _seeded;
    readonly AppFixture _app;
    readonly HttpClient _c;

    public DoorTests(AppFixture app)
    {
        (_app, _c) = (app, app.CreateClient(new() { BaseAddress = new("http://localhost/api/Door/") }));
        if (_seeded) return;
        _seeded = true;
        DoorInfoResult D(string n, string pf) => new() { Code = "6D" + n, Name = "门" + n, UnitID = 606, RoomCode = "6R", DeviceCode = "6C" + n, Platform = pf, IndexCode = "DOOR-1" };
        PersonTrackRecordResult P(string n, string dir, int h) => new() { DoorCode = "6D" + n, UserCode = "6U", Direction = dir, PassTime = new DateTime(2026, 1, 1, h, 0, 0) };
        app.Seed(new OrganNameResult { ID = 606, Name = "6单位" }, new PandaUser { ID = 606, Account = "6A" }, new PandaDevice { Code = "6R", Name = "6房" }, new PandaDevice { Code = "6C1" },
            new DeviceSensor { DeviceCode = "6C1", Time = DateTime.Now }, D("1", "ISC"), D("2", "SDK"), new DoorInfoResult { Code = "6D4", Ip = "127.0.0.1", IndexCode = "1" },
            P("1", "进", 8), P("2", "出", 9), new AlarmRecord { DeviceCode = "6D1", Level = 2 }, new DoorUserResult { DoorCode = "6D1", UserCode = "6U", UserName = "张三" },
            new DoorUserResult { DoorCode = "6D1", UserCode = "6V", UserName = "" }, new DeviceAccessUser { GroupID = 606, UserID = 606 }, new DeviceAccessDevice { GroupID = 606, DeviceCode = "6C1" });
    }

    [Theory]
    [InlineData("GetPersonTrackStaticsList", "userCode:6U,userName:null,count:2,firstTime:2026-01-01T08:00:00,lastTime:2026-01-01T09:00:00")]
    [InlineData("GetPersonTrackRecord?UserCode=6U&UnitID=606", "进.*出")]
    [InlineData("GetMenJinOrganName", "6单位")]
    [InlineData("GetMenJinUserInfoResult", "code:6V")]
    [InlineData("GetDoorAccessLog?Name=6U&StartTime=2026-01-01T08:30:00", "totalCount:1.*6D2")]
    [InlineData("DoorStatisAnalysis?UnitID=606", "total:2,onLine:1,offLine:1,alarm:1")]
    [InlineData("GetACSDevieSum?userID=606&userAccess=true", "total:1,onLine:1,offLine:0,alarm:1")]
    [InlineData("GetDoorRealInfo?Name=6D1", "onLine:true,lastPass:2026-01-01T08:00:00.*6单位")]
    [InlineData("GetDoorInfoByCode?Code=6R", "6D1.*6D2")]
    [InlineData("GetDoorListByCode?Code=6R", "^.{code:6C1,name:null}]$")]
    [InlineData("GetDoorAbility?Code=6D2", "open:false,close:false")]
    public async Task Reads(string url, string pattern) => Assert.Matches(pattern, await Get(url));

    [Fact]
    public async Task ConfigUsersAndBindings()
    {
        var d3 = new { Code = "6D3", Name = "门3", UnitID = 606, RoomCode = "6R" };
        await Get("SaveDoorInfo", d3 with { Name = "X" });
        await Get("MultiSaveDoorInfo", new[] { d3 });
        await Get("SaveDoorUser", new { DoorCode = "6D3", UserIDs = new[] { 606 } });
        await Get("BandDoorDevice", new { DoorCode = "6D3", DeviceCodes = new[] { "6C1", "6R" } });
        await Get("DeleteDeviceDoorBand", new { DoorCode = "6D3", DeviceCodes = new[] { "6R" } });
        Assert.Matches("totalCount:1.*unitName:6单位.*name:门3.*userCode:6A.*devices:.{code:6C1,name:null}],", await Get("GetDoorInfoList?Name=6D3")
            + await Get("GetDoorUserByCode?Code=6D3") + await Get("GetDoorDetailByCode?code=6D3"));
        Assert.Matches("6单位.*6房.*6D3", await Get("GetDoorTree?Name=门3"));
        await Get("DeleteDoorUserByCodes?codes=" + _app.Query(db => db.DoorUser.Single(u => u.DoorCode == "6D3").ID));
        Assert.Contains("totalCount:0", await Get("GetDoorUserByCode?Code=6D3"));
        await Get("DeleteDoorByCode?code=6D3");
        Assert.EndsWith("totalCount:0,list:[]}0", await Get("GetDoorRealInfoNew?Name=6D3") + _app.Query(db => db.DoorDeviceBand.Count(d => d.DoorCode == "6D3")));
    }

    [Fact]
    public async Task ControlSyncAndListsThroughIsc()
    {
        var isc = new { Host, AppKey = "26374819", AppSecret = "Vb3kQ9sLx2Rt7WmN" };
        await Get("ControlDoor?Code=6D1&ControlType=2&UserName=6op");
        Assert.Matches("open:false,close:true.*lockState:2.*userName:6op.*下发2人，失败1人", await Get("GetDoorAbility?Code=6D1") + await Get("GetDoorStatusData?Code=6D1")
            + await Get("GetDoorControlLog?Code=6D1") + await Get("SyncDoorPerson"));
        Assert.Equal(1, _app.Query(db => db.RemoteOperationLog.Count(r => r.Content == "门1开门")));
        Assert.Matches("运维组.*127.0.0.1.*10.20.1.12.*doorState:1}.*doorState:2}", await Get("GetHKISCAccessList", isc) + await Get("GetISCDeviceList", isc)
            + await Get("GetISCDoorStatus", isc));
        Assert.False((await Send("GetISCDoorList", isc with { AppSecret = "x" })).IsSuccessStatusCode);
    }

    [Fact]
    public async Task DoorControllerThroughSdk()
    {
        var (login, level) = ($"HKSDKDeviceLogin?ip=127.0.0.1&port={Host.Split(':')[1]}&user=admin&pass=", new[] { "6D4" });
        Assert.Matches("model:DS-K2604T.*}-1$", await Get("GetYSDeviceInfo?ip=" + Host) + await Get(login + "x"));
        Assert.NotEqual("-1", await Get(login + "hik12345"));
        Assert.Equal("true", await Get("HKSDKSetAlarm?ip=127.0.0.1"));
        foreach (var m in new[] { 5, 1 })
            await new HttpClient().PostAsJsonAsync($"http://{Host}/SDK/events", new { dwMajor = m, dwDoorNo = 1, dwCardReaderNo = 2, sEmployeeNo = "6W" });
        for (var i = 0; i < 50 && (await Get("GetDoorAlarmRealLevelInfo", level)).Contains("value:0"); i++) await Task.Delay(100);
        Assert.Matches("value:1.*direction:出", await Get("GetDoorAlarmRealLevelInfo", level) + await Get("GetDoorAccessLog?Name=6W"));
        Assert.Equal("truefalse", await Get("HKSDKDeleteDevice?ip=127.0.0.1") + await Get("HKSDKDeleteDevice?ip=127.0.0.1"));
    }

    Task<HttpResponseMessage> Send(string url, object body = null) => body == null ? _c.GetAsync(url) : _c.PostAsJsonAsync(url, body);

    // the answer without quotes: {name:value,...}
    async Task<string> Get(string url, object body = null)
    {
        var r = await Send(url, body);
        Assert.True(r.IsSuccessStatusCode, url);
        return (await r.Content.ReadAsStringAsync()).Replace("\"", "");
    }
}
