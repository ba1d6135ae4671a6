namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class VideoTests
{
    private readonly AppFixture _app;
    public VideoTests(AppFixture app) => _app = app;
    private async Task<string> Get(string url) => (await _app.CreateClient().GetStringAsync("/api/" + url)).Replace('"', '\'');
    private async Task<string> Post(string url, object body) => (await (await _app.CreateClient().PostAsJsonAsync("/api/" + url, body)).EnsureSuccessStatusCode().Content.ReadAsStringAsync()).Replace('"', '\'');

    [Fact]
    public async Task CamerasBindingsAndPlayLists()
    {
        _app.Seed(new PandaDevice { Code = "B2V-1", Name = "V1", DeviceType = "B2V" }, new PandaDevice { Code = "B2V-2", DeviceType = "B2V" },
            new SaveVideoAttentionParam { Channel = 2, Area = "B2V" }, new SaveVideoAttentionParam { Channel = 1, Area = "B2V" });
        var ids = _app.Query(db => db.VideoCamera.Where(v => v.Area == "B2V").OrderBy(v => v.ID).Select(v => v.ID).ToList());
        await Post("Video/SaveVideoAttentionInfo", new { ID = ids[0], Code = "B2V-C", Channel = 2, Area = "B2V" });
        Assert.Contains("'code':'B2V-C'", await Get("Video/GetVideoList?QueryInfo=B2V-C"));
        Assert.Contains("{'name':'B2V','count':2}", await Get("Video/GetVideoNumList?Type=Area"));
        foreach (var id in ids) await Post("Video/SaveDeviceVideoRelationship", new { DeviceCode = "B2V-1", VideoID = id });
        await Post("Video/SaveDeviceVideoMenJin", new { DeviceCode = "B2V-G", VideoID = ids[0], Type = "door" });
        Assert.Matches("'channel':1.*'channel':2", await Get("Video/GetVideoPlayListByDeviceCode?DeviceCode=B2V-1"));
        Assert.Matches("'B2V-1'.*'channel':2.*'B2V-2','name':null,'children':\\[]", await Get("Video/GetVideoDeviceListByDeviceType?DeviceType=B2V"));
        var list = await Get("Device/GetDeviceVideoList?deviceType=B2V&queryInfo=V1&pageSize=9");
        Assert.True(list.StartsWith("[{'code':'B2V-1'") && list.Contains("'channel':2") && !list.Contains("B2V-2"));
        Assert.Contains("{'name':'B2V','count':2}", await Get("Video/GetVideoNumList?Type=DeviceType"));
        var band = await Get("Video/GetVideoBandList?Code=B2V-G");
        Assert.Contains("'type':'door'", band);
        await Get("Video/DeleteDeviceVideoRelationship?id=" + band.Split("'relationID':")[1].Split(',')[0]);
        Assert.Equal("[]", await Get("Video/GetVideoBandList?Code=B2V-G"));
    }

    [Fact]
    public async Task FenmeViaRealInfoWithTotalsAndMapTips()
    {
        _app.Seed(new IotDeviceTypeConfig { Name = "B2F" }, new PandaDevice { Code = "B2F-1", DeviceType = "B2F" }, new PandaDevice { Code = "B2F-2", DeviceType = "B2F" },
            new DeviceSensor { DeviceCode = "B2F-1", Name = "p", Time = DateTime.Now }, new DeviceMonitorConfig { DeviceType = "B2F", Theme = "B2F", SensorName = "p" });
        var r = await Post("FenmeViaServer/DeviceRealInfoNew", new { accountFieldParams = new[] { new { accountName = "B2F" } }, pageSize = 1 });
        Assert.True(r.Contains("'total':2,'onLine':1") && r.Contains("'totalCount':2") && r.Split("'code':").Length == 2);
        Assert.Matches("^\\[{'deviceType':'B2F'.*'B2F-1'.*'B2F-2'", await Get("FenmeViaServer/GetMapTipInfo?theme=B2F"));
    }

    [Fact] // EquipmentDataReport is issue 5's: passes once that is merged
    public async Task FenmeViaRunLogHistorysGiveEachReportsPage()
    {
        _app.Seed(new PandaDevice { Code = "B2H-1", DeviceType = "B2H" }, new SensorHistory { DeviceCode = "B2H-1", SensorName = "p", Value = 4, Time = new DateTime(2026, 1, 1, 1, 0, 0) });
        Assert.Contains("'values':{'p':4}", await Post("FenmeViaServer/GetRunLogHistorys", new[] { new { accountName = "B2H", sensorNames = "p", dateFrom = "2026-01-01", dateTo = "2026-01-02" } }));
    }
}
