namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class DoorTests
{
    static readonly string Host = Environment.GetEnvironmentVariable("IscHost") ?? "127.0.0.1:5100";
    static int _u;
    readonly AppFixture _app;
    readonly HttpClient _c;

    public DoorTests(AppFixture app)
    {
        (_app, _c) = (app, app.CreateClient());
        if (_u > 0) return;
        var u = new OrganNameResult { Name = "B6单位" };
        app.Seed(u);
        _u = u.ID;
        DoorInfoResult D(string n, string pf) => new() { Code = "B6-D" + n, Name = "B6门" + n, UnitID = _u, RoomCode = "B6-R", DeviceCode = "B6-C" + n, Platform = pf, IndexCode = "DOOR-001" };
        PersonTrackRecordResult P(string d, string dir, int h) => new() { DoorCode = "B6-D" + d, UserCode = "B6-U", Direction = dir, PassTime = new DateTime(2026, 1, 1, h, 0, 0) };
        app.Seed(new PandaDevice { Code = "B6-R", Name = "B6房" }, new PandaDevice { Code = "B6-C1" }, new DeviceSensor { DeviceCode = "B6-C1", Time = DateTime.Now },
            D("1", "ISC"), D("2", "SDK"), new DoorInfoResult { Code = "B6-D4", Ip = "127.0.0.1", IndexCode = "1" }, P("1", "进", 8), P("2", "出", 9), new AlarmRecord { DeviceCode = "B6-D1", Level = 2 },
            new DoorUserResult { DoorCode = "B6-D1", UserCode = "B6-U", UserName = "张三" }, new DoorUserResult { DoorCode = "B6-D1", UserCode = "B6-V", UserName = "" },
            new DeviceAccessUser { GroupID = 96, UserID = 96 }, new DeviceAccessDevice { GroupID = 96, DeviceCode = "B6-C1" });
    }

    [Theory]
    [InlineData("GetPersonTrackStaticsList?EndTime=2026-01-02", "userCode,count,firstTime,lastTime", "B6-U 2 2026-01-01T08:00:00 2026-01-01T09:00:00")]
    [InlineData("GetPersonTrackRecord?UserCode=B6-U&UnitID=@", "direction", "进;出")]
    [InlineData("GetMenJinOrganName", "name", "B6单位")]
    [InlineData("GetMenJinUserInfoResult", "code", "B6-V")]
    [InlineData("GetDoorAccessLog?Name=B6-U&StartTime=2026-01-01T08:30:00", "doorCode", "B6-D2")]
    [InlineData("DoorStatisAnalysis?UnitID=@", T, "2 1 1 1")]
    [InlineData("GetACSDevieSum?userID=96&userAccess=true", T, "1 1 0 1")]
    [InlineData("GetDoorRealInfo?Name=B6-D1", "onLine,lastPass,unitName", "True 2026-01-01T08:00:00 B6单位")]
    public async Task Reads(string url, string props, string expected) => Assert.Contains(expected, await J(url.Replace("@", _u + ""), props));

    [Fact]
    public async Task ConfigUsersAndBindings()
    {
        var user = new PandaUser { Account = "B6-A" };
        _app.Seed(user);
        var d3 = new { Code = "B6-D3", Name = "B6门3", UnitID = _u, RoomCode = "B6-R" };
        await Ok("SaveDoorInfo", d3 with { Name = "X" });
        await Ok("MultiSaveDoorInfo", new[] { d3 });
        Assert.Equal("B6门3 B6单位|B6-D1;B6-D2;B6-D3", await J("GetDoorInfoList?Name=B6-D3", "name,unitName") + "|" + await J("GetDoorInfoByCode?Code=B6-R", "code"));
        Assert.Matches("B6单位 .*B6-R.*B6-D3", await J("GetDoorTree?Name=B6门3", "name,children"));
        await Ok("SaveDoorUser", new { DoorCode = "B6-D3", UserIDs = new[] { user.ID, user.ID } });
        await Ok("BandDoorDevice", new { DoorCode = "B6-D3", DeviceCodes = new[] { "B6-C1", "B6-R" } });
        await Ok("DeleteDeviceDoorBand", new { DoorCode = "B6-D3", DeviceCodes = new[] { "B6-R" } });
        Assert.Matches("B6-A\\|.*B6-C1[^R]*$", await J("GetDoorUserByCode?Code=B6-D3", "userCode") + "|" + await J("GetDoorDetailByCode?code=B6-D3", "devices"));
        await Ok("DeleteDoorUserByCodes?codes=" + await J("GetDoorUserByCode?Code=B6-D3", "id"));
        Assert.Equal("", await J("GetDoorUserByCode?Code=B6-D3"));
        await Ok("DeleteDoorByCode?code=B6-D3");
        Assert.Equal("0", await J("GetDoorRealInfoNew?Name=B6-D3") + _app.Query(db => db.DoorDeviceBand.Count(d => d.DoorCode == "B6-D3")));
    }

    [Fact]
    public async Task ControlAndSyncThroughIscAndPlatformLists()
    {
        var isc = new { Host, AppKey = "26374819", AppSecret = "Vb3kQ9sLx2Rt7WmN" };
        Assert.Equal("True False;False False", await J("GetDoorAbility?Code=B6-D1", "open,close") + ";" + await J("GetDoorAbility?Code=B6-D2", "open,close"));
        await Ok("ControlDoor?Code=B6-D1&ControlType=2&UserName=B6op");
        Assert.Equal("False True 2 B6op 1", await J("GetDoorAbility?Code=B6-D1", "open,close") + " " + await J("GetDoorStatusData?Code=B6-D1", "lockState") + " "
            + await J("GetDoorControlLog?Code=B6-D1", "userName") + " " + _app.Query(db => db.RemoteOperationLog.Count(r => r.Content == "B6门1开门")));
        Assert.Equal("下发2人，失败1人", await (await Send("SyncDoorPerson")).Content.ReadAsStringAsync());
        Assert.Equal("泵房运维组;水厂值班组|ACS-001 127.0.0.1;ACS-002 10.20.1.12|1;2;2", await J("GetHKISCAccessList", "privilegeGroupName", isc) + "|"
            + await J("GetISCDeviceList", "acsDevIndexCode,acsDevIp", isc) + "|" + await J("GetISCDoorStatus", "doorState", isc));
        Assert.False((await Send("GetISCDoorList", isc with { AppSecret = "x" })).IsSuccessStatusCode);
    }

    [Fact]
    public async Task DoorControllerThroughSdk()
    {
        var (login, level) = ($"HKSDKDeviceLogin?ip=127.0.0.1&port={Host.Split(':')[1]}&user=admin&pass=", new[] { "B6-D4", "B6-D1" });
        Assert.Equal("DS-K2604T -1", await J("GetYSDeviceInfo?ip=" + Host, "model") + " " + await J(login + "x"));
        Assert.NotEqual("-1", await J(login + "hik12345"));
        Assert.Equal("True", await J("HKSDKSetAlarm?ip=127.0.0.1"));
        foreach (var m in new[] { 5, 1 })
            await new HttpClient().PostAsJsonAsync($"http://{Host}/SDK/events", new { dwMajor = m, struTime = DateTime.Now, dwDoorNo = 1, dwCardReaderNo = 2, sEmployeeNo = "B6-W" });
        for (var i = 0; i < 50 && await J("GetDoorAlarmRealLevelInfo", "value", level) == "0;2"; i++) await Task.Delay(100);
        Assert.Equal("1;2 出", await J("GetDoorAlarmRealLevelInfo", "value", level) + " " + await J("GetDoorAccessLog?Name=B6-W", "direction"));
        Assert.Equal("True False", await J("HKSDKDeleteDevice?ip=127.0.0.1") + " " + await J("HKSDKDeleteDevice?ip=127.0.0.1"));
    }

    const string T = "total,onLine,offLine,alarm";

    Task<HttpResponseMessage> Send(string url, object body = null) => body == null ? _c.GetAsync("/api/Door/" + url) : _c.PostAsJsonAsync("/api/Door/" + url, body);

    async Task Ok(string url, object body = null) => Assert.True((await Send(url, body)).IsSuccessStatusCode, url);

    // 各项（分页时list各项）的props属性：项内空格、项间分号分隔
    async Task<string> J(string url, string props = "", object body = null)
    {
        var e = await AppFixture.Json(await Send(url, body));
        e = e.ValueKind == JsonValueKind.Object && e.TryGetProperty("list", out var l) ? l : e;
        return string.Join(";", (e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().ToArray() : new[] { e })
            .Select(x => props == "" ? x.ToString() : string.Join(" ", props.Split(',').Select(p => x.GetProperty(p)))));
    }
}
