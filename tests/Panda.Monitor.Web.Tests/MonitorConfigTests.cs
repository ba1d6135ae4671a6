namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class MonitorConfigTests(AppFixture app)
{
    // path: names or indexes; * maps an array; an object shows its values
    internal static async Task<string> Get(AppFixture app, string url, string path, object body = null)
    {
        var c = app.CreateClient();
        var r = await (body == null ? c.GetAsync("/api/" + url) : c.PostAsJsonAsync("/api/" + url, body));
        var s = await r.Content.ReadAsStringAsync();
        Assert.True(r.IsSuccessStatusCode, s);
        return s == "" ? s : Pick(JsonDocument.Parse(s).RootElement, path.Split('.'));
    }

    static string Pick(JsonElement e, string[] path) => path is [] or [""] ? e.ValueKind == JsonValueKind.Object ? string.Join(":", e.EnumerateObject().Select(p => p.Value)) : e.ToString()
        : path[0] == "*" ? string.Join(",", e.EnumerateArray().Select(x => Pick(x, path[1..])))
        : Pick(int.TryParse(path[0], out var i) ? e[i] : e.GetProperty(path[0]), path[1..]);

    async Task Is(string want, string url, string path = "*.name", object body = null) => Assert.Equal(want, await Get(app, url, path, body));
    static DeviceMonitorConfig M(string theme, string user, string n, bool show = true) => new() { DeviceType = "B1-T", Theme = theme, User = user, SensorName = n, IsShow = show };
    static DeviceIndicatorConfig I(string n, string t = null) => new() { DeviceType = "B1-Q", Name = n, Type = t, IsControl = t == "节能" };
    static PointAddressEntry P(int v, string n) => new() { ID = v + n[0], VersionID = v, DeviceType = "B1-Q", SensorName = n, TagName = n + v };

    [Fact]
    public async Task MonitorPagesBusinessIndicatorsPointTablesAndQuotas()
    {
        app.Seed(M("a", null, "x"), M("a", null, "y", false), M("a", "u", "z"), M("a", "v", "w"), M("b", "v", "w"));
        await Is("x,z", "MonitorConfig/GetMonitorConf?deviceType=B1-T&theme=a&user=u&showAll=false", "*.sensorName");
        await Is("", "MonitorConfig/DeleteMonitorConf?deviceType=B1-T&type=user&condition=v");
        await Is("a", "MonitorConfig/GetThemeConfigList?deviceType=B1-T", "*");
        await Is("2", "MonitorConfig/SaveBussinessConfList", "", new[] { new BussinessConf(), new() });
        await Is("", "Sensor/AddDeviceIndicatorConfig", "", new[] { I("a", "节能"), I("b", "经济"), I("c") });
        app.Seed(new ScadaSensorType { ID = 9101, Name = "B1-S" }, new PandaDevice { Code = "B1-D1", VersionID = 9100 }, P(9100, "a"), P(9100, "c"), P(9200, "a"), P(9200, "b"));
        await Is("c", "Sensor/GetDeviceIndicatorConfigList?deviceType=B1-Q&pageIndex=2&pageSize=2", "list.*.name");
        await Is("b", "Sensor/GetDeviceSensors?deviceTypes=B1-Q,B1-X&keyWord=b", "0.sensors.*.name");
        await Is("B1-S", "Sensor/GetSensorType?id=9101");
        await Is("a9100,c9100", "PointAddress/GetPointAddress?code=B1-D1", "*.tagName");
        await Is("b9200", "PointAddress/GetPointAddressEntry?versionId=9200&id=9298", "*.tagName");
        await Is("a,c", "Device/GetQuotaList?accountName=B1-Q&addrSchemeID=9100");
        await Is("a", "Device/GetQuotaList?accountName=B1-Q&flag=true");
        await Is("a,b", "Device/GetQutaList?accountName=B1-Q");
        await Is("a", "Device/GetQutaList?accountName=B1-Q&isCommonTag=true");
    }
}
