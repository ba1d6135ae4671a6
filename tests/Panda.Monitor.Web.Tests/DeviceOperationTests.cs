namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class DeviceOperationTests(AppFixture app)
{
    async Task<string> Api(string url, object body = null)
    {
        var c = app.CreateClient();
        c.DefaultRequestHeaders.Add("UserLevel", "Cj");
        return await (await (body == null ? c.GetAsync("/api/" + url) : c.PostAsJsonAsync("/api/" + url, body))).Content.ReadAsStringAsync();
    }

    static SensorHistory H(string n, DateTime t, double v) => new() { DeviceCode = "B4-O", SensorName = n, Time = t, Value = v };

    [Fact]
    public async Task ControlRightsListsTotalsAndLog()
    {
        app.Seed(new PandaDevice { Code = "B4-C1", DeviceType = "B4-P" }, new PandaDevice { Code = "B4-C2", DeviceType = "B4-P" }, new DeviceSensor { DeviceCode = "B4-C1", Name = "F", Value = 45 },
            new DeviceIndicatorConfig { DeviceType = "B4-P", Name = "F", Type = "B4-T", IsControl = true }, new DeviceAccessUser { GroupID = 9402, UserID = 9401 });
        await Api("IOTPlatform/SaveControlRole?option=add", new { GroupID = 9402, DeviceCode = "B4-C1", SensorName = "F", CreatPeople = "a" });
        Assert.Matches("Count\":1,.*B4-C1.*\"value\":45", await Api("Device/GetDeviceCheckedList", new { UserID = 9401 }));
        Assert.Matches("Count\":2,.*\"F\"", await Api("IOTPlatform/DeviceControlList?accountTypes=B4-P&pageIndex=1&pageSize=1"));
        Assert.Contains("\"count\":1", await Api("IOTPlatform/GetControlList?typeName=B4-T"));
        Assert.Contains("B4-C1", await Api("IOTPlatform/GetControlRole?RoleID=9402"));
        await Api("Device/SaveControlRole", new { UserID = 9401, DeviceCode = "B4-C2", SensorName = "F" });
        Assert.Contains("\"B4-P\":2}", await Api("Device/GetDeviceAuthTotal?IsUser=true&UserId=9401"));
        Assert.Contains("Count\":1", await Api("Device/GetRemoteOperationLog", new { DeviceCode = "B4-C2" }));
    }

    [Fact]
    public async Task OperationPagesPumpAndTriggerLogs()
    {
        DateTime m = DateTime.Today.AddDays(1 - DateTime.Today.Day), now = DateTime.Now;
        app.Seed(new PandaDevice { Code = "B4-O", DeviceType = "B4-O" }, new DeviceIndicatorConfig { DeviceType = "B4-O", Name = "P", Type = "B4-Y", MaxValue = 1 },
            new DeviceIndicatorConfig { DeviceType = "B4-O", Name = "1运行状态", Type = "状态" },
            new DeviceSensor { DeviceCode = "B4-O", Name = "P", Value = 2 }, new DeviceSensor { DeviceCode = "B4-O", Name = "1运行状态" }, new AlarmRecord { DeviceCode = "B4-O", SensorName = "1运行状态", AlarmTime = now },
            H("累计流量", m.AddMonths(-1), 10), H("累计流量", m.AddDays(-1), 40), H("累计流量", m, 50), H("累计电量", m.AddDays(-1), 0), H("累计电量", m, 20),
            H("1运行状态", now.AddHours(-5), 1), H("1运行状态", now.AddHours(-3), 0), H("1运行状态", now.AddHours(-2), 1));
        Assert.Contains("thisSupply\":10,\"thisEnergy\":20,\"thisUnit\":2,\"lastSupply\":30", await Api("Device/GetDeviceOperationalAnalysis?deviceType=B4&deviceCode=B4-O"));
        Assert.Matches("B4-Y.*偏高", await Api("Device/GetDeviceOperationMonitor?deviceCode=B4-O&deviceType=B4-O&versionId=0"));
        Assert.Contains("runHours\":4,\"startCount\":2,\"alarmCount\":1", await Api("Device/GetDeviceOperatingCondition?deviceCode=B4-O&deviceType=B4"));
        Assert.Matches("Count\":2,.*stopTime\":null.*runMinutes\":120", await Api("Device/GetPumpLogList", new { DeviceCode = "B4-O" }));
        Assert.Contains("\"name\":\"1运行状态\"", await Api("Device/GetTriggerIndicator?deviceType=B4-O"));
        Assert.Matches("Count\":2,.*lastValue\":1,.*\"value\":0", await Api("Device/GetTiggerLog", new { DeviceType = "B4-O" }));
    }

    [Fact]
    public async Task FaultsLifeCycleLedgerNoticesAndMenus()
    {
        DeviceLifeCycle E(string t, int d) => new() { DeviceCode = "B4-F", Type = t, Time = new DateTime(2026, 1, d) };
        var n = new NoticeModel { Title = "B4-N" };
        app.Seed(n, new PandaDevice { Code = "B4-F" }, E("安装", 1), E("维修", 3), E("保养", 5), E("维修", 9), new AlarmRecord { DeviceCode = "B4-F", AlarmTime = new DateTime(2026, 1, 4) });
        Assert.Contains("alarmCount\":1,\"repairCount\":1,\"maintainCount\":1", await Api("Device/GetFaultRepairMaintenance?deviceCode=B4-F&startDate=2026-01-02&endDate=2026-01-06"));
        Assert.Matches("01-09.*01-05.*01-03.*01-01", await Api("Device/GetDeviceLifeCycleList?deviceCode=B4-F"));
        Assert.Contains("0001", await Api("Device/UpdateStationAttribute", new { DeviceCode = "B4-none" }));
        await Api("Device/UpdateStationAttribute", new { DeviceCode = "B4-F", Fields = new { Lon = "120.5" } });
        Assert.Equal(120.5, app.Query(db => db.PandaDevice.First(d => d.Code == "B4-F").Lon));
        foreach (var u in new[] { 1, 2, 1 }) await Api($"Device/GetNoticeInfo?id={n.ID}&userId={u}");
        Assert.Matches($"\"id\":{n.ID},[^}}]*\"readCount\":2", await Api("Device/GetNoticeList"));
        foreach (var menu in new[] { "a", "c" }) await Api("Device/SetUserMenuList", new { UserId = 9401, Menus = menu });
        Assert.Contains("\"menus\":\"c\"", await Api("Device/GetUserMenuList?userId=9401"));
    }
}
