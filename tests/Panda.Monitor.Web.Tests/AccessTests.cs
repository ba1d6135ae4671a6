using MiniExcelLibs;

namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class AccessTests(AppFixture app)
{
    // a url without a controller is DeviceAccess's
    async Task Is(string want, string url, string path = "totalCount", object body = null) =>
        Assert.Equal(want, await MonitorConfigTests.Get(app, (url.Contains('/') ? "" : "DeviceAccess/") + url + "&pageIndex=1&pageSize=9", path, body));
    static PandaDevice D(string code, string type = "B1-AT") => new() { Code = code, DeviceType = type };

    [Fact]
    public async Task AccessGroupsGrantsStatisticsDeviceTypesAttentionExportImportAndGroups()
    {
        app.Seed(new PandaUser { ID = 9201, Name = "甲", DeptName = "B1-d1" }, new PandaUser { ID = 9202, DeptName = "B1-d2" }, new GroupInfo { ID = 9211, Name = "B1-GI" },
            new IotDeviceTypeConfig { Name = "B1-A", Icon = "i" }, new IotDeviceTypeConfig { Name = "B1-AT", ParentName = "B1-A" },
            D("B1-A1"), D("B1-A2"), D("B1-A3", "B1-AU"), D("B1-A4"), new DeviceSensor { DeviceCode = "B1-A1", Time = DateTime.Now });
        var id = await MonitorConfigTests.Get(app, "DeviceAccess/SaveAccessInfo?userID=9209", "", new { Name = "B1-G", UserIDs = new[] { 9201, 9202 }, DeviceCodes = new[] { "B1-A1", "B1-A2", "B1-A3" } });
        await Is("1", "GetGroupsInfo?groupName=B1-G&loginUserId=9209");
        await Is("0", "GetGroupsInfo?groupName=B1-G&loginUserId=9203");
        var online = $"GetGroupDevicesInfo?groupID={id}&state=在线";
        await Is("2", online, "offlineCount");
        await Is("B1-A1", online, "devices.list.*.code");
        await Is("甲", "GetDeviceAllUsers?deviceCode=B1-A1&deptName=B1-d1", "list.*.name");
        await Is("2", $"GetGroupUsersInfo?groupID={id}");
        await Is("2", "GetUserAllDevices?userID=9201&deviceType=B1-AT");
        await Is("B1-d1:1,B1-d2:1", "GetAccessStatistic?groupKey=B1-A1&groupType=设备&statisticType=用户", "*");
        await Is("B1-AT:2,B1-AU:1", "GetAccessStatistic?groupKey=9201&groupType=用户&statisticType=设备", "*");
        Assert.Equal(500, (int)(await app.CreateClient().GetAsync("/api/DeviceAccess/GetAccessStatistic?groupKey=1&groupType=用户&statisticType=用户")).StatusCode);
        await Is("B1-AT:2", $"GetDeiceTypeStatistic?groupID={id}&deviceType=B1-AT", "*");
        var q = "Device/GetDeviceTypes?query=B1-A&isTree=true&userID=9201&userAccess=true&IsShowCount=true&IsDeviceLegend=true";
        await Is("i", q, "*.icon");
        await Is("2", q, "*.children.*.count");
        await Is("B1-AT", "Device/GetDeviceTypeList?userId=9201&userAccess=true", "*.name");
        foreach (var (call, answer) in new[] { ("StationAttention/Add", "True"), ("StationAttention/Add", "False"), ("StationAttention/Cancel", "True"), ("Device/SetDevice", ""), ("StationAttention/Add", "False") })
            await Is(answer, call + "Attention?userId=9201&deviceCode=B1-A1", "");
        var xlsx = new MemoryStream(await app.CreateClient().GetByteArrayAsync($"/api/DeviceAccess/ExportAccessDeviceList?groupID={id}&state=离线"));
        Assert.Equal("B1-A2,B1-A3", string.Join(",", xlsx.Query<PandaDevice>().Select(d => d.Code)));
        var up = new MemoryStream();
        up.SaveAs(new[] { "B1-A4", "B1-A1", "B1-ZZ" }.Select(c => new { c }));
        var r = await app.CreateClient().PostAsync($"/api/DeviceAccess/ImportAccessDevice?groupID={id}", new MultipartFormDataContent { { new ByteArrayContent(up.ToArray()), "file", "a.xlsx" } });
        Assert.Equal("成功导入1个设备；未知设备编码：B1-ZZ", await r.Content.ReadAsStringAsync());
        await Is("True", $"DeleteGroup?groupID={id}&userID=1", "");

        await Is("", "Group/GroupRelateUsers?", "", new { GroupID = 9211, UserIDs = new[] { 9201 } });
        foreach (var c in new[] { "B1-X", "B1-A3" })
            await Is("", "Group/GroupRelateDevices?", "", new { GroupID = 9211, DeviceCodes = new[] { "B1-A4", c } });
        await Is("B1-GI", "Group/GetGroupsInfo?groupIDs=9211&groupName=GI", "list.*.name");
        await Is("B1-AT,B1-AU", "Group/GetDeviceByGroup?groupsID=9211&getInfo=true", "0.devices.*.deviceType");
        await Is("甲", "Group/GetUsersByGroup?groupIds=9211", "0.users.*.name");
        await Is("B1-A3", "Group/GetDevicesByUser?userId=9201&deviceTypes=B1-AU,B1-Y", "*.code");
        await Is("True", "Group/DeleteGroup?groupID=9211", "");
    }
}
