using MiniExcelLibs;

namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class AccessTests(AppFixture app)
{
    const string Pg = "&pageIndex=1&pageSize=9";
    async Task<string> At(string url, string path) => (await MonitorConfigTests.Call(app, url, null, path)).ToString();
    async Task<string> Pairs(string url) => string.Join(",", (await MonitorConfigTests.Call(app, url)).EnumerateArray().Select(x => $"{x.GetProperty("name")}:{x.GetProperty("count")}").Order());
    static PandaDevice D(string code, string type = "B1-AT") => new() { Code = code, DeviceType = type };
    int U(string account) => app.Query(db => db.PandaUser.Single(u => u.Account == account).ID);

    [Fact]
    public async Task AccessGroupGrantsStatisticsExportImportAndDelete()
    {
        app.Seed(new PandaUser { Account = "b1u1", Name = "甲", DeptName = "B1-d1" }, new PandaUser { Account = "b1u2", DeptName = "B1-d2" },
            D("B1-A1"), D("B1-A2"), D("B1-A3", "B1-AU"), D("B1-A4"), new DeviceSensor { DeviceCode = "B1-A1", Time = DateTime.Now });
        int u1 = U("b1u1"), id = (await MonitorConfigTests.Call(app, "DeviceAccess/SaveAccessInfo?userID=9201", new { Name = "B1-G", UserIDs = new[] { u1, U("b1u2") }, DeviceCodes = new[] { "B1-A1", "B1-A2", "B1-A3" } })).GetInt32();
        Assert.Equal("1", await At("DeviceAccess/GetGroupsInfo?groupName=B1-G&loginUserId=9201" + Pg, "totalCount"));
        Assert.Equal("0", await At("DeviceAccess/GetGroupsInfo?groupName=B1-G&loginUserId=9202" + Pg, "totalCount"));
        Assert.Equal("2", await At($"DeviceAccess/GetGroupDevicesInfo?groupID={id}&state=在线" + Pg, "offlineCount"));
        Assert.Equal("B1-A1", await At($"DeviceAccess/GetGroupDevicesInfo?groupID={id}&state=在线" + Pg, "devices.list.0.code"));
        Assert.Equal("甲", await At("DeviceAccess/GetDeviceAllUsers?deviceCode=B1-A1&deptName=B1-d1" + Pg, "list.0.name"));
        Assert.Equal("2", await At($"DeviceAccess/GetGroupUsersInfo?groupID={id}" + Pg, "totalCount"));
        Assert.Equal("2", await At($"DeviceAccess/GetUserAllDevices?userID={u1}&deviceType=B1-AT" + Pg, "totalCount"));
        Assert.Equal("B1-d1:1,B1-d2:1", await Pairs("DeviceAccess/GetAccessStatistic?groupKey=B1-A1&groupType=设备&statisticType=用户"));
        Assert.Equal("B1-AT:2,B1-AU:1", await Pairs($"DeviceAccess/GetAccessStatistic?groupKey={u1}&groupType=用户&statisticType=设备"));
        Assert.Equal(500, (int)(await app.CreateClient().GetAsync("/api/DeviceAccess/GetAccessStatistic?groupKey=1&groupType=用户&statisticType=用户")).StatusCode);
        Assert.Equal("B1-AT:2", await Pairs($"DeviceAccess/GetDeiceTypeStatistic?groupID={id}&deviceType=B1-AT"));
        var xlsx = await app.CreateClient().GetByteArrayAsync($"/api/DeviceAccess/ExportAccessDeviceList?groupID={id}&state=离线");
        Assert.Equal("B1-A2,B1-A3", string.Join(",", new MemoryStream(xlsx).Query(true).Select(r => ((IDictionary<string, object>)r)["Code"])));
        var up = new MemoryStream();
        up.SaveAs(new[] { "B1-A4", "B1-A1", "B1-ZZ" }.Select(c => new { c }));
        var r = await app.CreateClient().PostAsync($"/api/DeviceAccess/ImportAccessDevice?groupID={id}", new MultipartFormDataContent { { new ByteArrayContent(up.ToArray()), "file", "a.xlsx" } });
        Assert.Equal("成功导入1个设备；未知设备编码：B1-ZZ", await r.Content.ReadAsStringAsync());
        Assert.Equal("True", await At($"DeviceAccess/DeleteGroup?groupID={id}&userID=9201", ""));
        Assert.Equal(0, app.Query(db => db.DeviceAccessDevice.Count(d => d.GroupID == id)));
    }

    [Fact]
    public async Task GroupsRelateAndReadUsersAndDevices()
    {
        app.Seed(new GroupInfo { Name = "B1-GI" }, new PandaUser { Account = "b1u3", Name = "丙" }, D("B1-G1"), D("B1-G2", "B1-GT"));
        int id = app.Query(db => db.GroupInfo.Single(x => x.Name == "B1-GI").ID), u = U("b1u3");
        await MonitorConfigTests.Call(app, "Group/GroupRelateUsers", new { GroupID = id, UserIDs = new[] { u } });
        foreach (var c in new[] { "B1-X", "B1-G2" }) await MonitorConfigTests.Call(app, "Group/GroupRelateDevices", new { GroupID = id, DeviceCodes = new[] { "B1-G1", c } });
        Assert.Equal("B1-GI", await At($"Group/GetGroupsInfo?groupIDs={id}&groupName=GI", "list.0.name"));
        Assert.Equal("B1-GT", await At($"Group/GetDeviceByGroup?groupsID={id}&getInfo=true", "0.devices.1.deviceType"));
        Assert.Equal("丙", await At($"Group/GetUsersByGroup?groupIds={id}", "0.users.0.name"));
        Assert.Equal("B1-G2", await At($"Group/GetDevicesByUser?userId={u}&deviceTypes=B1-GT,B1-Y", "0.code"));
        Assert.Equal("True", await At($"Group/DeleteGroup?groupID={id}", ""));
        Assert.Equal(0, app.Query(db => db.GroupInfoDevice.Count(d => d.GroupID == id)));
    }
}
