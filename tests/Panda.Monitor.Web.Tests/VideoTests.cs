/*
 * Seeds two cameras and two devices, then checks camera attention areas, device-camera bindings,
 * per-type camera counts and another service's real-info list.
 */
namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class VideoTests(AppFixture app)
{
    [Fact]
    public async Task CamerasBindingsAndFenmeVia()
    {
        app.Seed(new PandaDevice { Code = "B2V-1", DeviceType = "B2V" }, new PandaDevice { Code = "B2V-2", DeviceType = "B2V" }, new DeviceSensor { DeviceCode = "B2V-1", Time = DateTime.Now },
            new SaveVideoAttentionParam { ID = 9201 }, new SaveVideoAttentionParam { ID = 9202, Channel = 1 });
        // Updates camera 9201 with channel 2 and area B2A, giving that area a count of 1.
        await app.Api("Video/SaveVideoAttentionInfo", new { ID = 9201, Channel = 2, Area = "B2A" });
        Assert.Contains("{'name':'B2A','count':1}", await app.Api("Video/GetVideoNumList?Type=Area"));
        // After both cameras are bound to B2V-1, the play list must show channels 1 and 2.
        foreach (var id in new[] { 9201, 9202 }) await app.Api("Video/SaveDeviceVideoRelationship", new { DeviceCode = "B2V-1", VideoID = id });
        Assert.Matches("'channel':1.*'channel':2", await app.Api("Video/GetVideoPlayListByDeviceCode?DeviceCode=B2V-1"));
        Assert.Contains("{'name':'B2V','count':2}", await app.Api("Video/GetVideoNumList?Type=DeviceType"));
        // Even with pageSize 1, the totals must cover both devices, one of them online.
        Assert.Contains("'total':2,'onLine':1", await app.Api("FenmeViaServer/DeviceRealInfoNew", new { accountFieldParams = new[] { new { accountName = "B2V" } }, pageSize = 1 }));
    }
}
