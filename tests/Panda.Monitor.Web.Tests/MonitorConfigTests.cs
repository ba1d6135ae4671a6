/*
 * Drives configuration endpoints through two tests that share small builders. One covers monitor
 * themes, indicators and point addresses; the other covers access groups, device groups, device
 * types and attention. Is appends paging to each URL and regex-matches the response. Negative
 * lookaheads at the start of a pattern assert that named items are absent.
 */
using MiniExcelLibs;

namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class MonitorConfigTests(AppFixture app)
{
    /// <summary>
    /// Appends with '&amp;', so every URL passed in must already contain '?'. That is why
    /// SaveBussinessConfList is written with a trailing '?'.
    /// </summary>
    async Task Is(string r, string u, object b = null) => Assert.Matches(r, await app.Api(u + "&pageIndex=1&pageSize=9", b));
    static PandaDevice D(string c, string t = "B1-AT") => new() { Code = c, DeviceType = t };
    static DeviceMonitorConfig M(string t, string u, string n, bool s = true) => new() { DeviceType = "B1-T", Theme = t, User = u, SensorName = n, IsShow = s };
    /// <summary>
    /// IsControl is true exactly when a type is given, so a and b are control indicators and c is
    /// not.
    /// </summary>
    static DeviceIndicatorConfig I(string n, string t = null) => new() { DeviceType = "B1-Q", Name = n, Type = t, IsControl = t != null };
    /// <summary>
    /// The ID is the version plus the first character's code. P(9100, "a") gets 9100 + 97 = 9197,
    /// so different names within a version never collide.
    /// </summary>
    static PointAddressEntry P(int v, string n) => new() { ID = v + n[0], VersionID = v, DeviceType = "B1-Q", SensorName = n, TagName = n + v };

    [Fact]
    public async Task MonitorConfigIndicatorsPointTables()
    {
        var m = "MonitorConfig/";
        app.Seed(M("a", null, "X1"), M("a", null, "X2", false), M("a", "u", "X3"), M("a", "v", "X4"), M("b", "v", "X5"));
        // For user u with showAll false, X1 (no user) and X3 (user u) are expected. X2 is hidden
        // and X4 belongs to user v.
        await Is("^(?!.*X[24]).*X1.*X3", m + "GetMonitorConf?deviceType=B1-T&theme=a&user=u&showAll=false");
        // Removes user v's rows, including X5, the only theme b row, so the theme list must return
        // a alone.
        await app.Api(m + "DeleteMonitorConf?deviceType=B1-T&type=user&condition=v");
        await Is(@"^\['a']$", m + "GetThemeConfigList?deviceType=B1-T");
        // Two empty configs are saved, and the response must contain 2.
        await Is("2", m + "SaveBussinessConfList?", new[] { new BussinessConf(), new() });
        await app.Api("Sensor/AddDeviceIndicatorConfig", new[] { I("a", "节能"), I("b", "经济"), I("c") });
        app.Seed(new PandaDevice { Code = "B1-D1", VersionID = 9100 }, P(9100, "a"), P(9100, "c"), P(9200, "a"), P(9200, "b"), P(9200, "c"));
        // Keyword b must leave sensor b and drop a and c.
        await Is("^(?!.*'[ac]').*'sensors.*'b'", "Sensor/GetDeviceSensors?deviceTypes=B1-Q&keyWord=b");
        // B1-D1 has version 9100, so only that version's tags, such as c9100, may come back.
        await Is("^(?!.*9200).*c9100", "PointAddress/GetPointAddress?code=B1-D1");
        // Both quota endpoints are expected to return a and neither b nor c.
        foreach (var q in new[] { "QuotaList?addrSchemeID=9100&flag=true", "QutaList?isCommonTag=true" })
            await Is("^(?!.*'[bc]').*'a'", $"Device/Get{q}&accountName=B1-Q");
    }

    [Fact]
    public async Task AccessGroupsDeviceTypesAttention()
    {
        // Only B1-A1 gets a reading. B1-A4 stays out of the access group so that the import below
        // can add it.
        app.Seed(new PandaUser { ID = 9201, DeptName = "B1-d1" }, new PandaUser { ID = 9202, DeptName = "B1-d2" }, new GroupInfo { ID = 9211 },
            new IotDeviceTypeConfig { Name = "B1-A", Icon = "i" }, new IotDeviceTypeConfig { Name = "B1-AT", ParentName = "B1-A" },
            D("B1-A1"), D("B1-A2"), D("B1-A3", "B1-AU"), D("B1-A4"), new DeviceSensor { DeviceCode = "B1-A1", Time = DateTime.Now });
        var a = "DeviceAccess/";
        // The returned text is used directly as the group ID in later URLs.
        var id = await app.Api(a + "SaveAccessInfo?userID=9209", new { Name = "B1-G", UserIDs = new[] { 9201, 9202 }, DeviceCodes = new[] { "B1-A1", "B1-A2", "B1-A3" } });
        await Is("Count':1", a + "GetGroupsInfo?loginUserId=9209");
        await Is("Count':0", a + "GetGroupsInfo?loginUserId=9203");
        // Of the three grouped devices only B1-A1 has a reading, so two are offline and the state
        // filter lists A1.
        await Is("offlineCount':2.*1,'list'.*A1'", a + $"GetGroupDevicesInfo?groupID={id}&state=在线");
        await Is("d1','count':1.*d2','count':1", a + "GetAccessStatistic?groupKey=B1-A1&groupType=设备&statisticType=用户");
        // This grouping combination is expected to fail, which Api reports as
        // HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => app.Api(a + "GetAccessStatistic?groupKey=1&groupType=用户&statisticType=用户"));
        var x = await app.CreateClient().GetByteArrayAsync($"/api/{a}ExportAccessDeviceList?groupID={id}&state=离线");
        // The offline export must hold B1-A2 and B1-A3, in that order.
        Assert.Equal("B1-A2,B1-A3", string.Join(",", new MemoryStream(x).Query<PandaDevice>().Select(d => d.Code)));
        var up = new MemoryStream();
        // The upload sheet holds one known device and one unknown code. The response must report
        // one import and name B1-ZZ.
        up.SaveAs(new[] { "B1-A4", "B1-ZZ" }.Select(c => new { c }));
        await Is("导入1个.*B1-ZZ", a + $"ImportAccessDevice?groupID={id}", new MultipartFormDataContent { { new ByteArrayContent(up.ToArray()), "file", "a.xlsx" } });
        await app.Api("Group/GroupRelateUsers", new { GroupID = 9211, UserIDs = new[] { 9201 } });
        // B1-A4 is related first with A2 and then with A3. The lookup below expects A2 to be gone
        // afterwards.
        foreach (var c in new[] { "B1-A2", "B1-A3" })
            await app.Api("Group/GroupRelateDevices", new { GroupID = 9211, DeviceCodes = new[] { "B1-A4", c } });
        await Is("^(?!.*A2').*'B1-AU'", "Group/GetDeviceByGroup?groupsID=9211&getInfo=true");
        // Filtering by type B1-AU must leave B1-A3 and drop B1-A4.
        await Is("^(?!.*A4').*A3'", "Group/GetDevicesByUser?userId=9201&deviceTypes=B1-AU");
        await Is(@"'children':\[\{'count':3.*'icon':'i'", "Device/GetDeviceTypes?query=B1-A&isTree=true&userID=9201&userAccess=true&IsShowCount=true&IsDeviceLegend=true");
        var s = "Attention?userId=9201&deviceCode=B1-A1";
        // Attention is set here first, so adding it again answers false and cancelling answers
        // true.
        await app.Api("Device/SetDevice" + s);
        await Is("false", "StationAttention/Add" + s);
        await Is("true", "StationAttention/Cancel" + s);
    }
}
