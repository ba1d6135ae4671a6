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
    [InlineData("GetPersonTrackStaticsList", "userCode,count,firstTime,lastTime", "6U 2 2026-01-01T08:00:00 2026-01-01T09:00:00")]
    [InlineData("GetPersonTrackRecord?UserCode=6U&UnitID=606", "direction", "进;出")]
    [InlineData("GetMenJinOrganName", "name", "6单位")]
    [InlineData("GetMenJinUserInfoResult", "code", "6V")]
    [InlineData("GetDoorAccessLog?Name=6U&StartTime=2026-01-01T08:30:00", "doorCode", "6D2")]
    [InlineData("DoorStatisAnalysis?UnitID=606", T, "2 1 1 1")]
    [InlineData("GetACSDevieSum?userID=606&userAccess=true", T, "1 1 0 1")]
    [InlineData("GetDoorRealInfo?Name=6D1", "onLine,lastPass,unitName", "True 2026-01-01T08:00:00 6单位")]
    [InlineData("GetDoorInfoByCode?Code=6R", "code", "6D1;6D2")]
    [InlineData("GetDoorListByCode?Code=6R", "code", "6C1")]
    [InlineData("GetDoorAbility?Code=6D2", "open,close", "False False")]
    public async Task Reads(string url, string props, string expected) => Assert.Contains(expected, await J(url, props));

    [Fact]
    public async Task ConfigUsersAndBindings()
    {
        var d3 = new { Code = "6D3", Name = "门3", UnitID = 606, RoomCode = "6R" };
        await Ok("SaveDoorInfo", d3 with { Name = "X" });
        await Ok("MultiSaveDoorInfo", new[] { d3 });
        await Ok("SaveDoorUser", new { DoorCode = "6D3", UserIDs = new[] { 606 } });
        await Ok("BandDoorDevice", new { DoorCode = "6D3", DeviceCodes = new[] { "6C1", "6R" } });
        await Ok("DeleteDeviceDoorBand", new { DoorCode = "6D3", DeviceCodes = new[] { "6R" } });
        Assert.Equal("门3 6单位|6A|[{\"code\":\"6C1\",\"name\":null}]", await J("GetDoorInfoList?Name=6D3", "name,unitName") + "|"
            + await J("GetDoorUserByCode?Code=6D3", "userCode") + "|" + await J("GetDoorDetailByCode?code=6D3", "devices"));
        Assert.Matches("6单位 .*6R.*6D3", await J("GetDoorTree?Name=门3", "name,children"));
        await Ok("DeleteDoorUserByCodes?codes=" + await J("GetDoorUserByCode?Code=6D3", "id"));
        Assert.Equal("", await J("GetDoorUserByCode?Code=6D3"));
        await Ok("DeleteDoorByCode?code=6D3");
        Assert.Equal("0", await J("GetDoorRealInfoNew?Name=6D3") + _app.Query(db => db.DoorDeviceBand.Count(d => d.DoorCode == "6D3")));
    }

    [Fact]
    public async Task ControlSyncAndListsThroughIsc()
    {
        var isc = new { Host, AppKey = "26374819", AppSecret = "Vb3kQ9sLx2Rt7WmN" };
        await Ok("ControlDoor?Code=6D1&ControlType=2&UserName=6op");
        Assert.Equal("False True 2 6op 1", await J("GetDoorAbility?Code=6D1", "open,close") + " " + await J("GetDoorStatusData?Code=6D1", "lockState") + " "
            + await J("GetDoorControlLog?Code=6D1", "userName") + " " + _app.Query(db => db.RemoteOperationLog.Count(r => r.Content == "门1开门")));
        Assert.Equal("下发2人，失败1人", await (await Send("SyncDoorPerson")).Content.ReadAsStringAsync());
        Assert.Equal("运维组|127.0.0.1;10.20.1.12|1;2", await J("GetHKISCAccessList", "privilegeGroupName", isc) + "|"
            + await J("GetISCDeviceList", "acsDevIp", isc) + "|" + await J("GetISCDoorStatus", "doorState", isc));
        Assert.False((await Send("GetISCDoorList", isc with { AppSecret = "x" })).IsSuccessStatusCode);
    }

    [Fact]
    public async Task DoorControllerThroughSdk()
    {
        var (login, level) = ($"HKSDKDeviceLogin?ip=127.0.0.1&port={Host.Split(':')[1]}&user=admin&pass=", new[] { "6D4" });
        Assert.Equal("DS-K2604T -1", await J("GetYSDeviceInfo?ip=" + Host, "model") + " " + await J(login + "x"));
        Assert.NotEqual("-1", await J(login + "hik12345"));
        Assert.Equal("True", await J("HKSDKSetAlarm?ip=127.0.0.1"));
        foreach (var m in new[] { 5, 1 })
            await new HttpClient().PostAsJsonAsync($"http://{Host}/SDK/events", new { dwMajor = m, dwDoorNo = 1, dwCardReaderNo = 2, sEmployeeNo = "6W" });
        for (var i = 0; i < 50 && await J("GetDoorAlarmRealLevelInfo", "value", level) == "0"; i++) await Task.Delay(100);
        Assert.Equal("1 出", await J("GetDoorAlarmRealLevelInfo", "value", level) + " " + await J("GetDoorAccessLog?Name=6W", "direction"));
        Assert.Equal("True False", await J("HKSDKDeleteDevice?ip=127.0.0.1") + " " + await J("HKSDKDeleteDevice?ip=127.0.0.1"));
    }

    const string T = "total,onLine,offLine,alarm";

    Task<HttpResponseMessage> Send(string url, object body = null) => body == null ? _c.GetAsync(url) : _c.PostAsJsonAsync(url, body);

    async Task Ok(string url, object body = null) => Assert.True((await Send(url, body)).IsSuccessStatusCode, url);

    // props of each item (of list when paged): ' ' within an item, ';' between items
    async Task<string> J(string url, string props = "", object body = null)
    {
        var e = await AppFixture.Json(await Send(url, body));
        e = e.ValueKind == JsonValueKind.Object && e.TryGetProperty("list", out var l) ? l : e;
        return string.Join(";", (e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().ToArray() : new[] { e })
            .Select(x => props == "" ? x.ToString() : string.Join(" ", props.Split(',').Select(p => x.GetProperty(p)))));
    }
}
