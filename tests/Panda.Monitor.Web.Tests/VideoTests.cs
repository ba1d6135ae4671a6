namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class VideoTests(AppFixture app)
{
    private Task<string> Call(string url, object body = null) => DeviceRealTimeTests.Call(app, url, body);

    [Fact]
    public async Task CamerasBindingsAndPlayLists()
    {
        app.Seed(new PandaDevice { Code = "B2V-1", Name = "V1", DeviceType = "B2V" }, new PandaDevice { Code = "B2V-2", DeviceType = "B2V" },
            new SaveVideoAttentionParam { ID = 9201, Channel = 2, Area = "B2A" }, new SaveVideoAttentionParam { ID = 9202, Channel = 1, Area = "B2A" });
        await Call("Video/SaveVideoAttentionInfo", new { ID = 9201, Code = "B2V-C", Channel = 2, Area = "B2A" });
        Assert.Contains("'code':'B2V-C'", await Call("Video/GetVideoList?QueryInfo=B2V-C"));
        Assert.Contains("{'name':'B2A','count':2}", await Call("Video/GetVideoNumList?Type=Area"));
        foreach (var id in new[] { 9201, 9202 }) await Call("Video/SaveDeviceVideoRelationship", new { DeviceCode = "B2V-1", VideoID = id });
        await Call("Video/SaveDeviceVideoMenJin", new { DeviceCode = "B2V-G", VideoID = 9201, Type = "door" });
        Assert.Matches("'channel':1.*'channel':2", await Call("Video/GetVideoPlayListByDeviceCode?DeviceCode=B2V-1"));
        Assert.Matches("^\\[{'code':'B2V-1'[^\\]]*'channel':2[^\\]]*]}]$", await Call("Device/GetDeviceVideoList?deviceType=B2V&queryInfo=V1&pageSize=9"));
        Assert.Contains("{'name':'B2V','count':2}", await Call("Video/GetVideoNumList?Type=DeviceType"));
        var band = await Call("Video/GetVideoBandList?Code=B2V-G");
        Assert.Contains("'type':'door'", band);
        await Call("Video/DeleteDeviceVideoRelationship?id=" + band.Split("'relationID':")[1].Split(',')[0]);
        Assert.Equal("[]", await Call("Video/GetVideoBandList?Code=B2V-G"));
    }

    [Fact]
    public async Task FenmeViaRealInfoMapTipsAndRunLogs()
    {
        app.Seed(new IotDeviceTypeConfig { Name = "B2F" }, new PandaDevice { Code = "B2F-1", DeviceType = "B2F" }, new PandaDevice { Code = "B2F-2", DeviceType = "B2F" },
            new DeviceSensor { DeviceCode = "B2F-1", Name = "p", Time = DateTime.Now }, new DeviceMonitorConfig { DeviceType = "B2F", Theme = "B2F", SensorName = "p" },
            new SensorHistory { DeviceCode = "B2F-1", SensorName = "p", Value = 4, Time = new DateTime(2026, 1, 1, 1, 0, 0) });
        var r = await Call("FenmeViaServer/DeviceRealInfoNew", new { accountFieldParams = new[] { new { accountName = "B2F" } }, pageSize = 1 });
        Assert.Matches("'total':2,'onLine':1.*'totalCount':2", r);
        Assert.Single(r.Split("'code':").Skip(1));
        Assert.Matches("^\\[{'deviceType':'B2F'.*'B2F-1'.*'B2F-2'", await Call("FenmeViaServer/GetMapTipInfo?theme=B2F"));
        Assert.Contains("'values':{'p':4}", await Call("FenmeViaServer/GetRunLogHistorys", new[] { new { accountName = "B2F", sensorNames = "p", dateFrom = "2026-01-01", dateTo = "2026-01-02" } }));
    }
}
