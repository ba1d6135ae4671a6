namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class MonitorConfigTests(AppFixture app)
{
    Task<JsonElement> Get(string url, object body = null) => Call(app, url, body);
    internal static async Task<JsonElement> Call(AppFixture app, string url, object body = null, string path = "")
    {
        var r = await (body == null ? app.CreateClient().GetAsync("/api/" + url) : app.CreateClient().PostAsJsonAsync("/api/" + url, body));
        var s = await r.Content.ReadAsStringAsync();
        Assert.True(r.IsSuccessStatusCode, s);
        var e = JsonDocument.Parse(s == "" ? "0" : s).RootElement;
        foreach (var k in path.Split('.', StringSplitOptions.RemoveEmptyEntries)) e = int.TryParse(k, out var i) ? e[i] : e.GetProperty(k);
        return e;
    }
    async Task<string> At(string url, string path) => (await Call(app, url, null, path)).ToString();
    async Task<string> Names(string url, string p = "name", string path = "") => string.Join(",", (await Call(app, url, null, path)).EnumerateArray().Select(x => x.GetProperty(p)));
    static DeviceIndicatorConfig I(string n, string t = null) => new() { DeviceType = "B1-Q", Name = n, Type = t, IsControl = t == "节能" };
    static PointAddressEntry P(int v, string n) => new() { VersionID = v, DeviceType = "B1-Q", SensorName = n, TagName = n + v };
    static DeviceMonitorConfig M(string theme, string user, string n, bool show = true) => new() { DeviceType = "B1-T", Theme = theme, User = user, SensorName = n, IsShow = show };

    [Fact]
    public async Task MonitorConfFiltersThemeUserShownAndDeletes()
    {
        app.Seed(M("a", null, "x"), M("a", null, "y", false), M("a", "u", "z"), M("a", "v", "w"), M("b", "v", "w"));
        Assert.Equal("x,z", await Names("MonitorConfig/GetMonitorConf?deviceType=B1-T&theme=a&user=u&showAll=false", "sensorName"));
        await Get("MonitorConfig/DeleteMonitorConf?deviceType=B1-T&type=user&condition=v");
        Assert.Equal("a", await At("MonitorConfig/GetThemeConfigList?deviceType=B1-T", "0"));
        Assert.Equal(2, (await Get("MonitorConfig/SaveBussinessConfList", new BussinessConf[] { new() { Product = "B1-P" }, new() { Product = "B1-P" } })).GetInt32());
    }

    [Fact]
    public async Task IndicatorsPointTablesAndQuotas()
    {
        await Get("Sensor/AddDeviceIndicatorConfig", new[] { I("a", "节能"), I("b", "经济"), I("c") });
        app.Seed(new ScadaSensorType { Name = "B1-S" }, new PandaDevice { Code = "B1-D1", VersionID = 901 }, P(901, "a"), P(901, "c"), P(902, "a"), P(902, "b"));
        Assert.Equal("c", await Names("Sensor/GetDeviceIndicatorConfigList?deviceType=B1-Q&pageIndex=2&pageSize=2", path: "list"));
        Assert.Equal("b", await Names("Sensor/GetDeviceSensors?deviceTypes=B1-Q,B1-X&keyWord=b", path: "0.sensors"));
        Assert.Equal("B1-S", await Names("Sensor/GetSensorType?id=" + app.Query(db => db.ScadaSensorType.Single(t => t.Name == "B1-S").ID)));
        Assert.Equal("a901,c901", await Names("PointAddress/GetPointAddress?code=B1-D1", "tagName"));
        Assert.Equal("b", await Names("PointAddress/GetPointAddressEntry?versionId=902&deviceType=B1-Q&id=" + app.Query(db => db.PointAddressEntry.Single(e => e.TagName == "b902").ID), "sensorName"));
        Assert.Equal("a,c", await Names("Device/GetQuotaList?accountName=B1-Q&addrSchemeID=901"));
        Assert.Equal("a", await Names("Device/GetQuotaList?accountName=B1-Q&flag=true"));
        Assert.Equal("a,b", await Names("Device/GetQutaList?accountName=B1-Q"));
        Assert.Equal("a", await Names("Device/GetQutaList?accountName=B1-Q&isCommonTag=true"));
    }

    [Fact]
    public async Task DeviceTypesTreeCountsVisibleDevicesAndAttentionToggles()
    {
        app.Seed(new IotDeviceTypeConfig { Name = "B1-R", Icon = "i" }, new IotDeviceTypeConfig { Name = "B1-RA", ParentName = "B1-R" }, new IotDeviceTypeConfig { Name = "B1-V" },
            new PandaDevice { Code = "B1-D2", DeviceType = "B1-RA" }, new PandaDevice { Code = "B1-D3", DeviceType = "B1-RA" }, new DeviceAccessUser { GroupID = 9101, UserID = 9101 }, new DeviceAccessDevice { GroupID = 9101, DeviceCode = "B1-D2" });
        var t = await Get("Device/GetDeviceTypes?query=B1-R&isTree=true&userID=9101&userAccess=true&IsShowCount=true&IsDeviceLegend=true");
        Assert.Equal("1,i,1", $"{t.GetArrayLength()},{t[0].GetProperty("icon")},{t[0].GetProperty("children")[0].GetProperty("count")}");
        Assert.Equal("B1-RA", await Names("Device/GetDeviceTypeList?userId=9101&userAccess=true"));
        var q = "Attention?userId=9102&deviceCode=B1-D9";
        foreach (var (a, r) in new[] { ("StationAttention/Add", "True"), ("StationAttention/Add", "False"), ("StationAttention/Cancel", "True"), ("Device/SetDevice", "0") })
            Assert.Equal(r, (await Get(a + q)).ToString());
        Assert.Equal(1, app.Query(db => db.StationAttention.Count(a => a.DeviceCode == "B1-D9")));
    }
}